using System.Linq;
using UnityEngine;
using Xunit;

public class PickupTests {
	/// <summary>The element the host's hit would meet: the nearest active one ahead with a collider on.</summary>
	static GameObject Ahead(Play play, string prefix) {
		// Example: with the runner at x 10, an element at 9.6 still counts and one at 9.4 does
		// not. Of those that pass the filter, the smallest x wins, and null is returned when none
		// pass.
		float x = play.Runner.transform.position.x;
		return GameObject.Find("SpawnWrapper").transform.Cast<Transform>()
			.Where(t => t.gameObject.activeInHierarchy && t.name.StartsWith(prefix) && t.position.x >= x - 0.5f && t.GetComponent<Collider>() != null && t.GetComponent<Collider>().enabled)
			.OrderBy(t => t.position.x).Select(t => t.gameObject).FirstOrDefault();
	}

	[Fact]
	public void APowerUpRunsForItsUpgradedTimeThenStops() {
		// Ids 5, 6 and 7 are each bought once before the round starts.
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(5, 1); p.AddPurchase(6, 1); p.AddPurchase(7, 1); })) {
			play.StartRound();
			Assert.True(play.Until(() => Ahead(play, "c_powerup") != null, 20000));
			Assert.Equal(GameManager.PowerupTypes.none, GameManager.CurrentPowerup);
			play.Run("hit c_powerup", "frames 1");
			// The frame is read right after the pickup, so the later difference counts only the
			// frames the power-up lasted.
			int collected = play.host.frame;
			Assert.NotEqual(GameManager.PowerupTypes.none, GameManager.CurrentPowerup);
			Assert.InRange(play.Game.PowerupTimer, 11.5f, 12f);
			// Which power-up comes is not fixed, so the checks for invincible and slowMo run only
			// when that type was collected.
			if (GameManager.CurrentPowerup == GameManager.PowerupTypes.invincible) Assert.True(play.Runner.invincibility_mode);
			if (GameManager.CurrentPowerup == GameManager.PowerupTypes.slowMo) Assert.True(play.Until(() => Time.timeScale == 0.5f, 120));
			Assert.True(play.Until(() => GameManager.CurrentPowerup == GameManager.PowerupTypes.none, 800));
			// The power-up must end within 715 to 725 frames of its pickup. After that,
			// invincibility must be off and the time scale must return to 1.
			Assert.InRange(play.host.frame - collected, 715, 725);
			Assert.False(play.Runner.invincibility_mode);
			Assert.True(play.Until(() => Time.timeScale == 1f, 120));
		}
	}

	/// <summary>A coin within the magnet's reach, on an element far enough ahead not to be cleared behind the runner first.</summary>
	static CollectableScript NearCoin() {
		// A coin whose renderer is still enabled is one not yet collected, and the test below
		// relies on this. Checking the position of the coin's parent's parent keeps the coin far
		// enough ahead.
		return Engine.objects.Select(g => g.GetComponent<CollectableScript>()).FirstOrDefault(c => c != null && c.gameObject.activeInHierarchy
			&& c.collectableType == CollectableScript.CollectableType.Coin && c.renderer.enabled && Vector3.Distance(c.transform.position, Runner.centerPosition) < 7.5f
			&& c.transform.parent.parent.position.x > Runner.centerPosition.x + 6);
	}

	[Fact]
	public void TheCoinMagnetDrawsNearCoinsIn() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			Assert.True(play.Until(() => {
				// Any other power-up ahead is collected to clear it, until a coin magnet comes
				// into reach.
				if (Ahead(play, "c_powerup") != null && Ahead(play, "c_powerup_coin_magnet") == null) play.Run("hit c_powerup");
				return Ahead(play, "c_powerup_coin_magnet") != null;
			}, 40000));
			play.Run("hit c_powerup_coin_magnet", "frames 1");
			Assert.Equal(GameManager.PowerupTypes.coinMagnet, GameManager.CurrentPowerup);
			CollectableScript coin = null;
			// The assignment inside the lambda keeps the coin that made the condition true.
			Assert.True(play.Until(() => (coin = NearCoin()) != null, 600));
			int coins = play.Runner.totalCoins;
			Vector3 placed = coin.transform.position;
			play.Run("frames 1");
			// After one frame the coin must be closer to the runner's center than where it was
			// first seen.
			Assert.True(Vector3.Distance(coin.transform.position, Runner.centerPosition) < Vector3.Distance(placed, Runner.centerPosition));
			// The disabled renderer marks the coin as taken, and the runner's coin count must have
			// risen.
			Assert.True(play.Until(() => !coin.renderer.enabled, 240));
			Assert.True(play.Runner.totalCoins > coins);
		}
	}

	[Fact]
	public void AMovingObstacleRaisesOneAlertThatGoesWhenItsFadeEnds() {
		// Sound effects are muted, so the alert sound is expected to play at volume 0.
		using (Play play = new Play(p => { Play.Done(p); p.SoundFXMuted = true; })) {
			play.StartRound();
			Transform alerts = GameObject.Find("AlertsContainer").transform;
			Assert.True(play.Until(() => alerts.childCount > 0, 20000));
			Transform alert = alerts.GetChild(0);
			// The alert must sit at the right edge of the screen. The cast to int drops the
			// fraction before it is compared with Screen.width.
			Assert.Equal(Screen.width, (int)(UICamera.currentCamera.WorldToScreenPoint(alert.position).x));
			Assert.Contains(GameObject.Find("Main Camera").GetComponents<AudioSource>(), source => source.lastOneShot != null && source.lastOneShot.name == "Alert" && source.volume == 0f);
			ObstacleScript mover = GameObject.Find("SpawnWrapper").transform.Cast<Transform>().Select(t => t.GetComponent<ObstacleScript>())
				.Where(o => o != null && o.moving && o.transform.position.x > play.Runner.transform.position.x).OrderBy(o => o.transform.position.x).First();
			// A destroyed alert compares equal to null through the stub's Object equality. By that
			// time the mover must be 0 to 10 units ahead of the runner.
			Assert.True(play.Until(() => alert == null, 600));
			Assert.InRange(mover.transform.position.x - play.Runner.transform.position.x, 0f, 10f);
		}
	}

	[Fact]
	public void DeathShowsTheDeadMenuThenTheEndScreenSavesAndPostsScores() {
		using (Play play = new Play(Play.Done)) {
			play.Run("click SignInButton", "click OkButton", "click StartTouchAnywhereToPlay");
			Assert.True(play.Until(() => play.host.State == "in play"));
			// One coin is taken before the obstacle hit, and the end screen expects exactly that
			// coin.
			play.Run("hit c_coin", "frames 120", "hit o_", "frames 1");
			Assert.False(play.Runner.alive);
			Assert.Equal(play.Runner.spine1_loResSpine1, GameObject.Find("Main Camera").GetComponent<MainCamera>().target);
			Assert.True(play.Game.DeadMenu.gameObject.activeSelf);
			Assert.False(play.Game.Revive.gameObject.activeSelf);
			string end = play.Run("frames 180", "show");
			Assert.Contains("EndLevelDistance: 0000", end);
			// Distances are shown padded to four digits and coins to five.
			Assert.Contains("EndLevelCoins: 00001", end);
			Assert.Contains("EndLevelDistanceNewBest: NEW BEST!", end);
			Assert.Contains("EndLevelTotalCoins: 00001", end);
			Assert.Matches("EndLevelBanner: .+", end);
			Assert.Contains("posted to PLAYGAMES_LEADERBOARD_BEST_COINS", end);
			play.Restart();
			// After Restart, a BestCoins of 1 shows that the round's single coin reached the saved
			// progress.
			Assert.Equal(1, play.Game.Progress.BestCoins);
		}
	}

	[Fact]
	public void AReviveLiftsTheRunnerAndANewOneCarriesOnInvincibleOnce() {
		// Item 1 is bought once, and a revive spends it, so its count falls to 0 in the assertion
		// that follows.
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(1, 1); p.SoundFXMuted = true; })) {
			play.StartRound();
			play.Run("hit c_coin", "frames 120");
			Runner first = play.Runner;
			int distance = first.distanceTraveled;
			play.Run("hit o_", "frames 30");
			Assert.True(play.Game.Revive.gameObject.activeInHierarchy);
			play.Run("click Revive", "frames 1");
			Assert.Equal(0, play.Game.Progress.GetNumPurchased(1));
			// The dead runner's spine must have been pushed upward.
			Assert.True(first.spine1_loResSpine1.GetComponent<Rigidbody>().addedForce.y > 0);
			// A new Runner object replaces the dead one, and it must keep the coin and about the
			// same distance.
			Assert.True(play.Until(() => play.Runner != first, 200));
			play.Run("frames 1");
			Assert.True(play.Runner.alive);
			Assert.Equal(1, play.Runner.totalCoins);
			Assert.All(play.Runner.GetComponents<AudioSource>(), source => Assert.Equal(0f, source.volume));
			Assert.InRange(play.Runner.distanceTraveled, distance, distance + 3);
			Assert.Equal("in play", play.host.State);
			// The first hit after the revive does not kill the runner because it is still
			// invincible. After invincibility ends, the same kind of hit does kill it.
			play.Run("hit o_", "frames 1");
			Assert.True(play.Runner.alive);
			Assert.True(play.Until(() => !play.Runner.invincibility_mode, 400));
			play.Run("hit o_", "frames 1");
			Assert.False(play.Runner.alive);
			// The dead menu must still be almost fully transparent on that frame.
			Assert.True(play.Game.DeadMenuTweener.alpha < 0.1f);
		}
	}

	[Fact]
	public void AnInvincibleRunnerBlastsAnObstacleAway() {
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(1, 1); p.SoundFXMuted = true; })) {
			play.StartRound();
			// The hit and the revive run in one call. The test then waits until the new runner is
			// alive and invincible.
			play.Run("hit o_", "click Revive");
			Assert.True(play.Until(() => play.Runner.alive && play.Runner.invincibility_mode, 300));
			GameObject obstacle = Ahead(play, "o_");
			play.Run("hit o_", "frames 1");
			Assert.True(play.Runner.alive);
			// The obstacle must be pushed forward and lose its collider, so it cannot be hit
			// again.
			Assert.True(obstacle.GetComponent<Rigidbody>().addedForce.x > 0);
			Assert.False(obstacle.GetComponent<Collider>().enabled);
			Assert.Contains(GameObject.Find("Main Camera").GetComponents<AudioSource>(), source => source.lastOneShot != null && source.lastOneShot.name == "ObstacleDeath" && source.volume == 0f);
		}
	}

	[Fact]
	public void AHeadStartRunsAheadTakesTheItemThenTheRunnerWalksAgain() {
		// Two of item 2 and one of item 4 are bought. Buttons 1 and 3 must appear and button 2
		// must not.
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(2, 2); p.AddPurchase(4, 1); })) {
			play.Run("click SkipButton", "click StartTouchAnywhereToPlay", "frames 2");
			Assert.True(play.Game.Headstart1.gameObject.activeInHierarchy);
			Assert.False(play.Game.Headstart2.gameObject.activeInHierarchy);
			Assert.True(play.Game.Headstart3.gameObject.activeInHierarchy);
			play.Run("click Headstart1");
			// Using Headstart1 takes one of item 2, so the count goes from 2 to 1.
			Assert.Equal(1, play.Game.Progress.GetNumPurchased(2));
			Assert.True(play.Until(() => play.Runner.distanceTraveled >= 250, 3000));
			Assert.True(play.Until(() => GameManager.CurrentPowerup == GameManager.PowerupTypes.none, 60));
			// The head start must end between 250 and 270 units. Two frames later the walk speed
			// modifier must be back to 0.
			Assert.InRange(play.Runner.distanceTraveled, 250, 270);
			play.Run("frames 2");
			Assert.Equal(0f, play.Runner.walkSpeedModifier);
			Assert.True(play.Runner.alive);
		}
	}

	[Fact]
	public void AReviveClearsAWaitingPowerUpAndLaterOnesStillCome() {
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(1, 1); })) {
			play.StartRound();
			Assert.True(play.Until(() => Ahead(play, "c_powerup") != null, 20000));
			GameObject waiting = Ahead(play, "c_powerup");
			play.Run("hit o_", "click Revive", "frames 1");
			// The power-up that was waiting ahead when the runner died is deactivated by the
			// revive. A new one must still come later.
			Assert.False(waiting.activeSelf);
			Assert.True(play.Until(() => Ahead(play, "c_powerup") != null, 20000));
		}
	}

	[Fact]
	public void TheWalkChangesAtRandomAndNeverRepeatsMoreThanThreeTimes() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			Animator animator = play.Runner.GetComponent<Animator>();
			int run = 1, last = animator.GetInteger("walkNum");
			bool changed = false;
			for (int i = 0; i < 60; i++) {
				play.Run("anim pickNewWalkNum");
				int walk = animator.GetInteger("walkNum");
				// run counts how many picks in a row gave the same walk. Example: 2, 2, 2 gives
				// run 3, which passes, and a fourth 2 would give 4 and fail.
				run = walk == last ? run + 1 : 1;
				changed |= walk != last;
				last = walk;
				Assert.InRange(run, 1, 3);
			}
			// At least one of the 60 picks must differ from the pick before it.
			Assert.True(changed);
		}
	}
}
