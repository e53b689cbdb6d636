// The start: `dotnet run --project host [-- --screen WIDTHxHEIGHT] [--prefs FILE]`, then one
// command a line on standard input; the end of input ends the program.
using System;
using System.IO;

namespace Host {
	static class Program {
		static int Main(string[] args) {
			string prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "runner-game", "playerprefs.json");
			int width = 1920, height = 1080;
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--prefs") {
					prefs = args[i + 1];
				} else if (args[i] == "--screen") {
					string[] size = args[i + 1].Split('x');
					if (size.Length != 2 || !int.TryParse(size[0], out width) || !int.TryParse(size[1], out height)) {
						Console.Error.WriteLine("--screen takes WIDTHxHEIGHT, e.g. 1280x720");
						return 2;
					}
				}
			}
			GameHost host = new GameHost(prefs, width, height);
			Console.WriteLine("Runner: screen " + width + "x" + height + ", quality level " + UnityEngine.QualitySettings.level + ", progress kept in " + prefs + ".");
			string line;
			while (!host.ended && (line = Console.ReadLine()) != null) {
				host.Command(line);
			}
			return 0;
		}
	}
}
