// Stand-in for the Play Games plug-in (GooglePlayGames): a sign-in, cloud-save, leaderboard and
// achievement service that cannot be had here. Signing in succeeds; saved slots, scores and
// achievements are kept for the run and printed.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi {
	public interface OnStateLoadedListener {
		void OnStateLoaded(bool success, int slot, byte[] data);
		byte[] OnStateConflict(int slot, byte[] localData, byte[] serverData);
		void OnStateSaved(bool success, int slot);
	}
}

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser {
		static PlayGamesPlatform instance;
		public static bool DebugLogEnabled;

		/// <summary>Whether the service can be reached; a test may take it away.</summary>
		public bool online = true;
		bool signedIn;
		/// <summary>The service's copy of each slot, and how many times each was written.</summary>
		public readonly Dictionary<int, byte[]> slots = new Dictionary<int, byte[]>();
		readonly Dictionary<int, int> slotVersions = new Dictionary<int, int>();
		readonly Dictionary<int, int> versionsSeen = new Dictionary<int, int>();
		public readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		public readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
		public readonly Dictionary<string, int> increments = new Dictionary<string, int>();

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		/// <summary>Forgets the run's service, as a new start of the program does.</summary>
		public static void Reset() { instance = null; }

		public static PlayGamesPlatform Activate() {
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return signedIn; } }

		public void Authenticate(Action<bool> callback) {
			signedIn = online;
			Debug.Log(signedIn ? "Play Games: signed in." : "Play Games: sign-in failed, no connection.");
			callback(signedIn);
		}

		public void SignOut() {
			signedIn = false;
			Debug.Log("Play Games: signed out.");
		}

		/// <summary>Another device writes a slot (the next save from here then meets a conflict).</summary>
		public void WriteFromOtherDevice(int slot, byte[] data) {
			slots[slot] = data;
			slotVersions[slot] = Version(slotVersions, slot) + 1;
		}

		static int Version(Dictionary<int, int> versions, int slot) { int v; return versions.TryGetValue(slot, out v) ? v : 0; }

		public void LoadState(int slot, OnStateLoadedListener listener) {
			if (!signedIn || !online) {
				listener.OnStateLoaded(false, slot, null);
				return;
			}
			byte[] data;
			slots.TryGetValue(slot, out data);
			versionsSeen[slot] = Version(slotVersions, slot);
			listener.OnStateLoaded(true, slot, data);
		}

		public void UpdateState(int slot, byte[] data, OnStateLoadedListener listener) {
			if (!signedIn || !online) {
				listener.OnStateSaved(false, slot);
				return;
			}
			if (Version(slotVersions, slot) != Version(versionsSeen, slot)) {
				// The service's copy changed since this device last saw it: the game resolves it.
				Debug.Log("Play Games: slot " + slot + " conflict.");
				data = listener.OnStateConflict(slot, data, slots[slot]);
			}
			WriteFromOtherDevice(slot, data);
			versionsSeen[slot] = slotVersions[slot];
			Debug.Log("Play Games: slot " + slot + " saved, " + data.Length + " bytes.");
			listener.OnStateSaved(true, slot);
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			if (signedIn) {
				long best;
				if (!scores.TryGetValue(board, out best) || score > best) scores[board] = score;
				Debug.Log("Play Games: score " + score + " posted to " + board + ".");
			}
			callback(signedIn);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (signedIn) {
				achievements[achievementID] = progress;
				Debug.Log("Play Games: achievement " + achievementID + " at " + progress + "%.");
			}
			callback(signedIn);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) {
			if (signedIn) {
				int total;
				increments.TryGetValue(achievementID, out total);
				increments[achievementID] = total + steps;
				Debug.Log("Play Games: achievement " + achievementID + " incremented by " + steps + ", now " + (total + steps) + ".");
			}
			callback(signedIn);
		}

		public void ShowLeaderboardUI() {
			Debug.Log("Play Games leaderboards:" + (scores.Count == 0 ? " none posted yet." : ""));
			foreach (KeyValuePair<string, long> s in scores) Debug.Log("  " + s.Key + ": " + s.Value);
		}

		public void ShowAchievementsUI() {
			Debug.Log("Play Games achievements:" + (achievements.Count + increments.Count == 0 ? " none yet." : ""));
			foreach (KeyValuePair<string, double> a in achievements) Debug.Log("  " + a.Key + ": unlocked");
			foreach (KeyValuePair<string, int> i in increments) Debug.Log("  " + i.Key + ": " + i.Value + " steps");
		}
	}
}
