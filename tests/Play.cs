// Runs the game through the host, as the program joins it, with a temporary progress file, and
// collects what it prints. The game's state is the engine's (static), so tests run one at a time.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable {
	readonly string prefs = Path.Combine(Path.GetTempPath(), "runner-test-" + Guid.NewGuid().ToString("N") + ".json");
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();
	public GameHost host;

	/// <summary>Starts the game; with progress set up first (through GameProgress, as the game saves it).</summary>
	public Play(Action<GameProgress> progress = null, int screenHeight = 1080) {
		Console.SetOut(output);
		PlayerPrefs.path = prefs;
		if (progress != null) {
			GameProgress p = GameProgress.LoadFromDisk();
			progress(p);
			p.SaveToDisk();
		}
		host = new GameHost(prefs, 1920, screenHeight);
	}

	public GameManager Game { get { return host.Game; } }
	public Runner Runner { get { return host.Runner; } }

	/// <summary>Carries out the commands; returns what the game printed meanwhile.</summary>
	public string Run(params string[] commands) {
		int from = output.GetStringBuilder().Length;
		foreach (string command in commands) host.Command(command);
		return output.ToString().Substring(from);
	}

	/// <summary>Runs frames until the condition holds (or the limit passes); true if it held.</summary>
	public bool Until(Func<bool> condition, int limit = 6000) {
		for (int i = 0; i < limit; i++) {
			if (condition()) return true;
			host.Frames(1);
		}
		return condition();
	}

	/// <summary>The program started again on the same progress file.</summary>
	public void Restart() { host = new GameHost(prefs); }

	/// <summary>Skips sign-in and plays from the menu into a round, past the intro.</summary>
	public void StartRound() {
		Run("click SkipButton", "click StartTouchAnywhereToPlay");
		Assert.True(Until(() => host.State == "in play"));
	}

	public static void Done(GameProgress p) { p.TutorialCompleted = true; }

	public void Dispose() {
		Console.SetOut(console);
		File.Delete(prefs);
	}
}
