// Stand-in for the game engine's runtime services (UnityEngine: Time, Input, Screen,
// QualitySettings, Application, PlayerPrefs, Resources, Debug and two editor attributes). The host
// sets the clock, the input and the screen for each frame and carries out LoadLevel and Quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		public static float timeScale = 1f;
		/// <summary>Seconds of the last frame, scaled by timeScale.</summary>
		public static float deltaTime;
		/// <summary>Seconds of the last frame, as the clock on the wall sees them.</summary>
		public static float unscaledDeltaTime;
		public static float time;
		public static float realtimeSinceStartup;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Buttons and touches as the host sets them for a frame.</summary>
	public static class Input {
		public static readonly HashSet<string> buttonsDown = new HashSet<string>();
		public static readonly HashSet<string> buttonsUp = new HashSet<string>();
		public static Touch[] touches = new Touch[0];
		public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
	}

	public struct Resolution {
		public int width, height;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen {
		public static int width = 1920;
		public static int height = 1080;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public static class QualitySettings {
		/// <summary>The level a phone starts with; 0 is the lowest.</summary>
		public static int level = 3;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}

	public static class Application {
		public static int targetFrameRate;
		public static string loadedLevelName = "Game";
		/// <summary>Set by LoadLevel; the host loads the scene again at the end of the frame.</summary>
		public static string levelToLoad;
		/// <summary>Set by Quit; the host ends the program after the frame.</summary>
		public static bool quitRequested;
		public static void LoadLevel(string name) { levelToLoad = name; }
		public static void Quit() { quitRequested = true; }
	}

	/// <summary>Kept in a JSON file, written on every change, so progress survives a restart.</summary>
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static string filePath;
		static Store store;

		/// <summary>The file's place; set it before the first use (tests use a temporary one).</summary>
		public static string path {
			get { return filePath; }
			set { filePath = value; store = null; }
		}

		static Store Data {
			get {
				if (store == null) {
					store = (filePath != null && File.Exists(filePath)) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(filePath)) : new Store();
				}
				return store;
			}
		}

		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Data.strings[key] = value; Save(); }

		public static void Save() {
			if (filePath == null) return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(filePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
		}
	}

	/// <summary>The assets the host supplies, one object a path; null for a path it does not know.</summary>
	public static class Resources {
		public static Func<string, Object> provider;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) {
			Object asset;
			if (!loaded.TryGetValue(path, out asset)) {
				asset = provider == null ? null : provider(path);
				loaded[path] = asset;
			}
			return asset;
		}
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		/// <summary>Draws in the editor's scene view only; nothing is drawn here.</summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		/// <summary>Pauses the editor; there is no editor here.</summary>
		public static void Break() { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}
