/*
 * Plays rounds through the Play harness and checks the runner, the HUD, level building and the
 * camera. Most tests begin from Play.Done progress and StartRound, and they move time forward with
 * "frames N" commands.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests {
	[Fact]
	public void StartMenuShowsWalletAndBestThenATapStartsARound() {
		using (Play play = new Play(p => { Play.Done(p); p.TotalWalletCoins = 120; p.SetRoundProgress(345, 0); })) {
			string menu = play.Run("click SkipButton", "frames 1", "show");
			// Menu numbers are zero-padded to five digits: 120 shows as 00120.
			Assert.Contains("StartCoinsText: 00120", menu);
			Assert.Contains("StartDistanceText: BEST: 00345m", menu);
			Assert.Contains("intro", play.Run("click StartTouchAnywhereToPlay", "frames 30"));
			Assert.Contains("in play", play.Run("frames 60"));
		}
	}

	[Fact]
	public void ARoundCountsDistanceAndCoinsAndSpeedsUp() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			float speed = play.Runner.walkSpeed;
			// One coin hit gives 00001. After 300 frames the distance must be 1 to 99m, and the
			// walk speed must have risen from its starting value.
			play.Run("hit c_coin", "frames 300");
			Assert.True(play.Runner.walkSpeed > speed);
			string hud = play.Run("show");
			Assert.Contains("InGameCoinsText: 00001", hud);
			Assert.Matches("InGameDistanceText: 000(0[1-9]|[1-9][0-9])m", hud);
		}
	}

	[Fact]
	public void LeftTouchJumpsAndGlidesWhileHeldAndRightTouchSlides() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			Animator animator = play.Runner.GetComponent<Animator>();
			play.Run("touch left", "frames 10");
			Assert.True(play.Runner.transform.position.y > 0.5f);
			// Glide only starts after the jump's rise, so the test waits up to 120 frames for the
			// animator flag. It then expects a slow descent of 0.05 to 0.3 over 10 frames.
			Assert.True(play.Until(() => animator.GetBool("glide"), 120));
			float gliding = play.Runner.transform.position.y;
			play.Run("frames 10");
			Assert.InRange(gliding - play.Runner.transform.position.y, 0.05f, 0.3f);
			play.Run("lift");
			Assert.True(play.Until(() => play.Runner.transform.position.y == 0, 120));
			play.Run("touch right", "frames 2");
			Assert.True(animator.GetBool("slide"));
			play.Run("lift", "frames 2");
			Assert.False(animator.GetBool("slide"));
		}
	}

	/// <summary>
	/// Names of active SpawnWrapper children that start with the prefix and lie at an x beyond the
	/// runner.
	/// </summary>
	static string[] ActiveAhead(Play play, string prefix) {
		float x = play.Runner.transform.position.x;
		return GameObject.Find("SpawnWrapper").transform.Cast<Transform>()
			.Where(t => t.gameObject.activeSelf && t.name.StartsWith(prefix) && t.position.x > x).Select(t => t.name).ToArray();
	}

	[Fact]
	public void TheLevelIsBuiltAheadPooledBehindAndChangesLevel() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			foreach (string kind in new[] { "o_", "b_", "f_", "s_" }) Assert.NotEmpty(ActiveAhead(play, kind));
			Assert.Equal("Street", play.host.LevelTitle);
			Assert.Contains("t_ministry_street", ActiveAhead(play, "t_"));
			int pooled = GameObject.Find("SpawnWrapper").transform.childCount;
			// Runs until the level changes from Street. By then nothing active except s_ objects
			// may sit more than 10 units behind the runner.
			Assert.True(play.Until(() => play.host.LevelTitle == "Park" || play.host.LevelTitle == "Bridge"));
			Transform[] behind = GameObject.Find("SpawnWrapper").transform.Cast<Transform>()
				.Where(t => t.gameObject.activeSelf && t.position.x < play.Runner.distanceTraveled - 10 && !t.name.StartsWith("s_")).ToArray();
			Assert.Empty(behind);
			// The child count may grow by at most 40 over that distance, so behind-the-runner
			// objects must be reused rather than new ones spawned.
			Assert.InRange(GameObject.Find("SpawnWrapper").transform.childCount, pooled, pooled + 40);
		}
	}

	[Fact]
	public void TheCameraFollowsTheRunnerAndSwitchesViews() {
		using (Play play = new Play(Play.Done)) {
			MainCamera camera = GameObject.Find("Main Camera").GetComponent<MainCamera>();
			play.Run("click SkipButton", "click StartTouchAnywhereToPlay", "frames 55");
			// The camera starts at its intro offset, moves to the indoor offset once running, and
			// reaches the outside offset after the runner hits the ministry street tile.
			Assert.InRange(camera.transform.position.z - play.Runner.transform.position.z, camera.introOffset.z - 0.6f, camera.introOffset.z + 0.3f);
			play.Run("frames 200");
			Assert.InRange(camera.transform.position.z, camera.indoorOffset.z - 0.3f, camera.indoorOffset.z + 0.3f);
			Assert.InRange(camera.transform.position.x - play.Runner.transform.position.x, camera.indoorOffset.x - 1.5f, camera.indoorOffset.x + 0.3f);
			play.Run("hit t_ministry_street", "frames 200");
			Assert.InRange(camera.transform.position.z, camera.outsideOffset.z - 0.3f, camera.outsideOffset.z + 0.3f);
		}
	}
}
