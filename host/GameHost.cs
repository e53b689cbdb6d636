// The start: does the engine's part for the game's scripts. It makes the scene (Scene.cs), runs the
// frame loop at 60 frames a second of game time, plays the runner's animation events as its clips
// would send them, and carries out the commands read from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
	/// <summary>
	/// Drives the game's scripts as an engine would. The constructor clears what an earlier start
	/// left in the static engine state, builds the scene and runs one frame; after that, Frames
	/// advances game time a sixtieth of a second at a time. Each frame copies the queued presses,
	/// releases and fingers into Input, starts new behaviours, sends the update messages, plays the
	/// runner's animation events, runs due invokes and flushes destroyed objects, then handles a
	/// quit or a level load. Command turns one input line into these queues or into direct calls
	/// such as Click and Hit. Status, State and Show read the game's fields back, some of them by
	/// reflection.
	/// </summary>
	public class GameHost {
		/// <summary>
		/// One frame of game time. Time.deltaTime is this times Time.timeScale, so at a time scale
		/// of 0.5 a frame moves Time.time by 1/120 s while realtimeSinceStartup still moves by
		/// 1/60.
		/// </summary>
		const float FrameSeconds = 1f / 60f;

		/// <summary>
		/// Counts the frames run since this start, including the constructor's first one; Status
		/// prints it.
		/// </summary>
		public int frame;
		/// <summary>
		/// Set once the game asks to quit. After that Frames runs nothing and the frames command
		/// prints no status.
		/// </summary>
		public bool ended;
		/// <summary>
		/// Buttons named by press and release commands. They wait here until the next frame copies
		/// them into Input.buttonsDown and Input.buttonsUp for that one frame.
		/// </summary>
		readonly HashSet<string> pressNext = new HashSet<string>();
		readonly HashSet<string> releaseNext = new HashSet<string>();
		/// <summary>
		/// Fingers placed by touch, copied into Input.touches at the start of each frame. After the
		/// frame, Began phases become Stationary and Ended fingers are dropped.
		/// </summary>
		readonly List<Touch> fingers = new List<Touch>();
		/// <summary>
		/// The game time at which WalkStart is due, or -1 when none is waiting. walkStartRunner
		/// keeps the runner that got GameStart, and WalkStart goes to it only if that object still
		/// exists.
		/// </summary>
		float walkStartAt = -1;
		Runner walkStartRunner;

		/// <summary>A fresh start of the program, as a new process would have it.</summary>
		public GameHost(string prefsPath, int screenWidth = 1920, int screenHeight = 1080) {
			// What an earlier start left (in tests, which start the game many times) is gone.
			foreach (GameObject go in Engine.objects.ToArray()) Object.Destroy(go);
			// Carries out the destroys now, before the new scene is built, rather than waiting for
			// a frame's end.
			Engine.FlushDestroyed();
			// Without this, invokes scheduled by the old scripts would fire in the new run.
			Engine.invokes.Clear();
			// Static engine and game state outlives a GameHost within one process. Each value a
			// fresh process would start with is set back here, before Build makes objects whose
			// Awake may read it.
			Time.timeScale = 1f;
			Time.time = Time.realtimeSinceStartup = 0f;
			Input.touches = new Touch[0];
			Screen.width = screenWidth;
			Screen.height = screenHeight;
			QualitySettings.level = 3;
			Application.levelToLoad = null;
			Application.quitRequested = false;
			PlayerPrefs.path = prefsPath;
			Social.Reset();
			GooglePlayGames.PlayGamesPlatform.Reset();
			GameManager.restartMode = 0;
			GameManager.CurrentPowerup = GameManager.PowerupTypes.none;
			ObstacleManager.firstTimeLoad = true;
			Scene.Build();
			// The engine runs the loaded scene's first frame at once.
			Frame();
		}

		/// <summary>
		/// Both look the object up by name on every call. After a level load they return the
		/// current object, or null if none exists.
		/// </summary>
		public GameManager Game { get { return Find<GameManager>("_GameManager"); } }
		public Runner Runner { get { return Find<Runner>("Runner"); } }

		/// <summary>
		/// Returns null when no object has the name. Otherwise it returns whatever GetComponent
		/// gives for T on that object, which may itself be null.
		/// </summary>
		public static T Find<T>(string name) where T : Component {
			GameObject go = GameObject.Find(name);
			return go == null ? null : go.GetComponent<T>();
		}

		/// <summary>
		/// Stops early once the game has quit: if the quit comes on the 10th frame, frames 100 runs
		/// only 10.
		/// </summary>
		public void Frames(int count) {
			for (int i = 0; i < count && !ended; i++) Frame();
		}

		void Frame() {
			frame++;
			Time.unscaledDeltaTime = FrameSeconds;
			Time.deltaTime = FrameSeconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += FrameSeconds;
			// Presses and releases queued by commands show in exactly one frame and are then
			// cleared.
			Input.buttonsDown.Clear();
			Input.buttonsDown.UnionWith(pressNext);
			Input.buttonsUp.Clear();
			Input.buttonsUp.UnionWith(releaseNext);
			pressNext.Clear();
			releaseNext.Clear();
			Input.touches = fingers.ToArray();

			// Behaviours made or enabled since the last pass get Start here, before any of this
			// frame's messages, so Start always comes before a behaviour's first Update.
			StartNew();
			Send("FixedUpdate");
			Send("Update");
			Send("LateUpdate");
			AnimationEvents();
			// Loops over a copy because a called method may add or cancel invokes. A repeating
			// invoke moves its due time on by one rate, so one that has fallen behind fires once
			// per frame until it catches up. A one-shot invoke is removed before the call, so a
			// new invoke made from inside it is kept.
			foreach (Engine.PendingInvoke due in Engine.invokes.ToArray()) {
				if (due.due <= Time.time && due.target) {
					if (due.rate > 0) due.due += due.rate; else Engine.invokes.Remove(due);
					Engine.Call(due.target, due.method);
				}
			}
			// Objects destroyed anywhere in this frame are removed here, so the finger cleanup and
			// the level load below see the scene as it ends the frame.
			Engine.FlushDestroyed();

			// A lifted finger is gone after the frame that saw it end; a held one stays.
			fingers.RemoveAll(f => f.phase == TouchPhase.Ended);
			// Touch is a struct, so each one is copied, changed and stored back.
			for (int i = 0; i < fingers.Count; i++) {
				Touch t = fingers[i];
				t.phase = TouchPhase.Stationary;
				fingers[i] = t;
			}

			// A quit takes precedence over a level load asked for in the same frame.
			if (Application.quitRequested) {
				ended = true;
				Console.WriteLine("The game quit.");
			} else if (Application.levelToLoad != null) {
				// Cleared before the build, so a load requested by the new scene's scripts is seen
				// on the next frame.
				Application.levelToLoad = null;
				Engine.UnloadScene();
				Scene.Build();
				// The new scene starts before anything else can reach it.
				StartNew();
			}
		}

		/// <summary>Start, before an object's first Update, in creation order.</summary>
		static void StartNew() {
			// Loops over a copy because Start may create behaviours. Those new ones are started on
			// the next call, not this one.
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) {
				if (Runs(mb) && !Engine.IsStarted(mb)) Engine.Start(mb);
			}
		}

		/// <summary>
		/// A destroyed behaviour tests false, so it never runs even while it is still in
		/// Engine.behaviours.
		/// </summary>
		static bool Runs(MonoBehaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

		/// <summary>
		/// Unstarted behaviours are skipped. A behaviour enabled during Update gets no message
		/// until the next frame's StartNew has started it.
		/// </summary>
		static void Send(string message) {
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) {
				if (Runs(mb) && Engine.IsStarted(mb)) Engine.Call(mb, message);
			}
		}

		/// <summary>The runner's clips: GameStart plays StandingUp, then WalkStart a second later.</summary>
		void AnimationEvents() {
			// GameStart is the only trigger with an effect here. Every other trigger set this
			// frame is cleared without being played.
			Runner runner = Runner;
			if (runner == null) return;
			Animator animator = runner.GetComponent<Animator>();
			if (animator.triggers.Remove("GameStart")) {
				runner.SendMessage("StandingUp");
				// The delay is one second of game time, so at Time.timeScale 0.5 WalkStart comes
				// 120 frames later. A second GameStart before it fires moves the time on.
				walkStartAt = Time.time + 1f;
				walkStartRunner = runner;
			}
			animator.triggers.Clear();
			if (walkStartAt >= 0 && Time.time >= walkStartAt) {
				walkStartAt = -1;
				if (walkStartRunner) walkStartRunner.SendMessage("WalkStart");
			}
		}

		/// <summary>Carries out one command line; false for one it does not know.</summary>
		public bool Command(string line) {
			// Splits on spaces and ignores extra ones. A blank line does nothing and counts as
			// known.
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			string arg = words.Length > 1 ? words[1] : null;
			switch (words[0]) {
				case "frames":
					int count;
					// A missing, non-numeric or negative count is refused. frames 0 runs nothing
					// but still prints the status.
					if (arg == null || !int.TryParse(arg, out count) || count < 0) {
						Console.WriteLine("frames takes a whole number, e.g. frames 60");
						return false;
					}
					Frames(count);
					if (!ended) Console.WriteLine(Status());
					return true;
				// press and release only queue the button; it takes effect in the next frame that
				// runs.
				case "press": if (arg == null) break; pressNext.Add(arg); return true;
				case "release": if (arg == null) break; releaseNext.Add(arg); return true;
				case "touch":
					if (arg != "left" && arg != "right") break;
					// left puts finger 0 at a quarter of the screen width and right puts finger 1
					// at three quarters, both halfway up; on 1920 by 1080 that is (480, 540) or
					// (1440, 540). A finger already down with that id is replaced by a new Began
					// touch.
					float x = arg == "left" ? Screen.width * 0.25f : Screen.width * 0.75f;
					fingers.RemoveAll(f => f.fingerId == (arg == "left" ? 0 : 1));
					fingers.Add(new Touch { fingerId = arg == "left" ? 0 : 1, position = new Vector2(x, Screen.height / 2f), phase = TouchPhase.Began });
					return true;
				case "lift":
					// Ends every finger at once. The next frame reports them as Ended and then
					// drops them.
					for (int i = 0; i < fingers.Count; i++) {
						Touch t = fingers[i];
						t.phase = TouchPhase.Ended;
						fingers[i] = t;
					}
					return true;
				case "click": if (arg == null) break; return Click(arg);
				// hit with no prefix matches every name.
				case "hit": Hit(arg ?? ""); return true;
				case "anim":
					if (arg == null || Runner == null) break;
					// Calls the named method on the runner, passing the optional third word as its
					// argument. A false result is reported as a missing event.
					if (!Engine.Call(Runner, arg, words.Length > 2 ? words[2] : null)) {
						Console.WriteLine("The runner has no animation event " + arg + ".");
						return false;
					}
					return true;
				case "focus":
					if (arg != "on" && arg != "off") break;
					foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) {
						if (Runs(mb)) {
							// focus on sends OnApplicationFocus(true) and
							// OnApplicationPause(false); off sends the opposite pair. These go to
							// every running behaviour, whether it has started or not.
							Engine.Call(mb, "OnApplicationFocus", arg == "on");
							Engine.Call(mb, "OnApplicationPause", arg == "off");
						}
					}
					return true;
				case "gizmos":
					foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) {
						if (Runs(mb)) Engine.Call(mb, "OnDrawGizmos");
					}
					return true;
				case "show": Console.Write(Show()); return true;
			}
			Console.WriteLine("Unknown command: " + line.Trim() + ". Commands: frames N, press B, release B, touch left|right, lift, click NAME, hit [PREFIX], anim EVENT [ARG], focus on|off, gizmos, show.");
			return false;
		}

		/// <summary>
		/// The engine's click on the newest active object of that name that is showing; a name such
		/// as PowerupGrid/1SuitItemRow/BuyBtn also names the objects it lies under.
		/// </summary>
		public bool Click(string name) {
			// The last match in Engine.objects wins, so a later object with the same path hides an
			// earlier one.
			GameObject target = null;
			foreach (GameObject go in Engine.objects) {
				// The name is split on '/' and matched from the object upward through its parents.
				if (go.activeInHierarchy && Named(go.transform, name.Split('/')) && Visible(go)) target = go;
			}
			if (target == null) {
				Console.WriteLine("Nothing showing is named " + name + ".");
				return false;
			}
			// OnClick reaches the object's components by SendMessage, as a tap reaches a button.
			target.SendMessage("OnClick");
			return true;
		}

		/// <summary>The runner meets the nearest active element ahead whose name (or whose parent's) starts with the prefix.</summary>
		public void Hit(string prefix) {
			// A candidate needs an enabled Collider, an active object, and a position no more than
			// half a unit behind the runner. The runner's own parts and anything tagged Ground are
			// left out. The smallest x wins: with the runner at x 5, a coin at 4.6 beats an
			// obstacle at 8, while one at 4.4 is skipped.
			Runner runner = Runner;
			Collider best = null;
			foreach (GameObject go in Engine.objects.ToArray()) {
				Collider c = go.GetComponent<Collider>();
				if (c == null || !c.enabled || !go.activeInHierarchy || go.transform.position.x < runner.transform.position.x - 0.5f) continue;
				if (IsUnder(go.transform, runner.transform) || go.CompareTag("Ground")) continue;
				Transform parent = go.transform.parent;
				if (!go.name.StartsWith(prefix) && !(parent != null && parent.name.StartsWith(prefix))) continue;
				if (best == null || go.transform.position.x < best.transform.position.x) best = c;
			}
			if (best == null) {
				Console.WriteLine("Nothing ahead" + (prefix.Length > 0 ? " named " + prefix + "..." : "") + " to hit.");
				return;
			}
			Collider own = runner.GetComponent<CharacterController>();
			Console.WriteLine("The runner meets " + best.name + (best.isTrigger ? " (trigger)." : "."));
			// For a trigger, both sides get OnTriggerEnter with the other's collider, and the
			// runner's side is its CharacterController. For a solid collider, both sides get
			// OnCollisionEnter with a Collision that names the other party.
			if (best.isTrigger) {
				runner.SendMessage("OnTriggerEnter", best);
				best.SendMessage("OnTriggerEnter", own);
			} else {
				Rigidbody body = best.GetComponent<Rigidbody>();
				// A piece with no Rigidbody of its own uses its parent's.
				if (body == null && best.transform.parent != null) body = best.transform.parent.GetComponent<Rigidbody>();
				runner.SendMessage("OnCollisionEnter", new Collision { gameObject = best.gameObject, collider = best, rigidbody = body });
				best.SendMessage("OnCollisionEnter", new Collision { gameObject = runner.gameObject, collider = own, rigidbody = runner.GetComponent<Rigidbody>() });
			}
		}

		/// <summary>
		/// Walks the path from its last part up through the parents: 'A/B' matches an object B
		/// whose parent is A, whatever lies above A.
		/// </summary>
		static bool Named(Transform t, string[] path) {
			for (int i = path.Length - 1; i >= 0; i--, t = t.parent) {
				if (t == null || t.name != path[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// Also true when t is root itself.
		/// </summary>
		static bool IsUnder(Transform t, Transform root) {
			for (; t != null; t = t.parent) if (t == root) return true;
			return false;
		}

		/// <summary>
		/// A widget is not seen where its alpha, or one above it, is 0 with no fade under way (a
		/// popup that has just opened is seen), or where it is slid off the screen.
		/// </summary>
		static bool Visible(GameObject go) {
			// Checks the widget and each of its parents. An alpha below 0.01 with no enabled
			// TweenAlpha on that same object hides it, and so does a local x of 1000 or more in
			// either direction, such as a shop tab placed at 2000.
			for (Transform t = go.transform; t != null; t = t.parent) {
				UIRect rect = t.GetComponent<UIRect>();
				TweenAlpha fade = t.GetComponent<TweenAlpha>();
				if (rect != null && ((rect.alpha < 0.01f && !(fade != null && fade.enabled)) || Mathf.Abs(t.localPosition.x) >= 1000)) return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a field by name, public or not, declared on the object's own type. T must match
		/// the field's type.
		/// </summary>
		static T Field<T>(object target, string name) {
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		/// <summary>
		/// The checks run in this order, so a paused game reads paused even while in play, and an
		/// ended level takes precedence over in play.
		/// </summary>
		public string State {
			get {
				GameManager gm = Game;
				if (Field<bool>(gm, "gamePaused")) return "paused";
				if (Field<bool>(gm, "showLevelEnded") || Field<bool>(gm, "levelEnded")) return "ended";
				if (Field<bool>(gm, "inPlay")) return "in play";
				if (Field<bool>(gm, "introPlaying")) return "intro";
				return "menu";
			}
		}

		public string LevelTitle {
			get {
				ObstacleManager om = Find<ObstacleManager>("ObstacleManager");
				List<Level> levels = Field<List<Level>>(om, "levelArray");
				// currentLevelNum indexes the ObstacleManager's level list; an empty list shows
				// '-'.
				return levels.Count == 0 ? "-" : levels[Field<int>(om, "currentLevelNum")].title;
			}
		}

		/// <summary>
		/// Height appears only above 0.01 m, and a power-up's remaining time only while its timer
		/// is positive. The invariant culture keeps the decimal point a dot, as in '1.20m up'.
		/// </summary>
		public string Status() {
			Runner runner = Runner;
			float height = runner.transform.position.y;
			float timer = Game.PowerupTimer;
			string powerup = GameManager.CurrentPowerup == GameManager.PowerupTypes.none ? ""
				: ", " + GameManager.CurrentPowerup + (timer > 0 ? string.Format(CultureInfo.InvariantCulture, " {0:0.0}s left", timer) : "");
			return string.Format(CultureInfo.InvariantCulture, "frame {0}: {1}, distance {2}m, coins {3}, {4}{5}{6}, level {7}", frame, State,
				runner.distanceTraveled, runner.totalCoins, runner.alive ? "alive" : "dead", height > 0.01f ? string.Format(CultureInfo.InvariantCulture, " {0:0.00}m up", height) : "", powerup, LevelTitle);
		}

		/// <summary>
		/// Lists each showing, non-empty label as parent/name: text, with line breaks turned into
		/// spaces. Then come each visible alert's height, the popups under GUIMover, and the saved
		/// progress with a count for every owned shop item.
		/// </summary>
		public string Show() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (GameObject go in Engine.objects) {
				UILabel label = go.GetComponent<UILabel>();
				if (label != null && go.activeInHierarchy && Visible(go) && label.text.Length > 0) {
					text.AppendLine("  " + (go.transform.parent != null ? go.transform.parent.name + "/" : "") + go.name + ": " + label.text.Replace("\n", " "));
				}
			}
			foreach (Transform alert in Game.AlertsContainer.transform) {
				if (Visible(alert.gameObject)) text.AppendLine(string.Format(CultureInfo.InvariantCulture, "  alert at height {0:0.00}", alert.position.y));
			}
			List<string> popups = new List<string>();
			// Every child of GUIMover is listed, whether visible or not.
			foreach (Transform popup in GameObject.Find("GUIMover").transform) popups.Add(popup.name);
			text.AppendLine("popups: " + (popups.Count == 0 ? "none" : string.Join(", ", popups)));
			GameProgress p = Game.Progress;
			List<string> owned = new List<string>();
			List<ShopItem> items = new List<ShopItem>(GameConsts.ShopItems.PowerupItems);
			items.AddRange(GameConsts.ShopItems.SuitItems);
			foreach (ShopItem item in items) {
				if (p.GetNumPurchased(item.id) > 0) owned.Add(item.id + " x" + p.GetNumPurchased(item.id));
			}
			text.AppendLine(string.Format("progress: wallet {0}, best distance {1}m, best coins {2}, total coins {3}, suit {4}, tutorial {5}, music {6}, sound {7}, owned {8}",
				p.TotalWalletCoins, p.BestDistance, p.BestCoins, p.TotalCoins, p.CurrentSuitId, p.TutorialCompleted ? "done" : "not done",
				p.MusicMuted ? "off" : "on", p.SoundFXMuted ? "off" : "on", owned.Count == 0 ? "nothing" : string.Join(", ", owned)));
			return text.ToString();
		}
	}
}
