/*
 * Drives the whole game through the Play harness against the PlayGamesPlatform singleton, standing
 * in for a device that signs in to Play Games. Service.slots holds the cloud save bytes, and
 * WriteFromOtherDevice plants another device's copy there before the game reads it. Flipping
 * Service.online makes saves fail. Each test checks what Run reports, what the scene shows and
 * what ends up in the slot, so their order of steps is the order the game needs.
 */
using System.Text;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class PlayGamesTests {
	static PlayGamesPlatform Service { get { return PlayGamesPlatform.Instance; } }

	[Fact]
	public void SigningInLoadsMergesPostsAndSavesThenHappensByItselfNextTime() {
		// Local copy: wallet 50, best distance 400, 7 coins in that round. The cloud copy below
		// has wallet 900 plus purchases, suit and settings, so the merge must take fields from
		// both.
		using (Play play = new Play(p => { p.TotalWalletCoins = 50; p.SetRoundProgress(400, 7); })) {
			GameProgress cloud = new GameProgress();
			cloud.TotalWalletCoins = 900;
			cloud.AddPurchase(1, 2);
			cloud.CurrentSuitId = 9;
			cloud.AddPurchase(9, 1);
			cloud.MusicMuted = true;
			cloud.TutorialCompleted = true;
			Service.WriteFromOtherDevice(0, cloud.ToBytes());
			Assert.Contains("popups: SignInPopup", play.Run("show"));
			string said = play.Run("click SignInButton", "show");
			Assert.Contains("popups: SignInPopup, LoadingOverlay", said);
			// The local best of 400 is posted on sign-in while the loading overlay is still up.
			Assert.Contains("score 400 posted to PLAYGAMES_LEADERBOARD_BEST_DISTANCE_ID_PLACEHOLDER", said);
			// This board gets distance plus coins: 400 + 7 = 407.
			Assert.Contains("score 407 posted to PLAYGAMES_LEADERBOARD_BEST_DISTANCE_PLUS_COINS_ID_PLACEHOLDER", said);
			said = play.Run("frames 1", "show");
			Assert.Contains("ModalPopup/Title: Signed in successfully.", said);
			// Merged result: the cloud's larger wallet of 900 and its suit, purchases and settings
			// are kept, and the local best of 400m and 7 coins are kept.
			Assert.Contains("progress: wallet 900, best distance 400m, best coins 7, total coins 7, suit 9, tutorial done, music off, sound on, owned 1 x2, 9 x1", said);
			// The merged suit 9 has to reach the runner's material, not just the saved data.
			Assert.Equal("suit_tweed", play.Runner.skinnedMeshRenderer.material.GetTexture("_MainTex").name);
			// The cloud copy had music muted, so the camera's music source is silenced after the
			// merge.
			Assert.Equal(0f, GameObject.Find("Main Camera").GetComponent<AudioSource>().volume);
			// After the merge the slot holds exactly the in-memory progress, byte for byte.
			Assert.Equal(Encoding.UTF8.GetString(play.Game.Progress.ToBytes()), Encoding.UTF8.GetString(Service.slots[0]));
			Assert.Contains("popups: none", play.Run("click OkButton", "frames 40", "show"));
			// A restart after a successful sign-in signs in again with no popup.
			play.Restart();
			Assert.True(play.Game.Authenticated);
			Assert.Contains("popups: none", play.Run("show"));
		}
	}

	[Fact]
	public void SignInLaterIsRememberedAndSignOutSaysSo() {
		using (Play play = new Play()) {
			// Choosing to skip is stored, so the next start shows no sign-in popup. Opening
			// highscores asks for sign-in again.
			play.Run("click SkipButton", "frames 40");
			play.Restart();
			Assert.Contains("popups: none", play.Run("show"));
			Assert.Contains("popups: SignInPopup", play.Run("click HighscoresBtn", "frames 1", "show"));
			play.Run("click SignInButton", "click OkButton", "frames 40", "click SettingsBtn", "frames 1");
			Assert.Contains("SignedInLabel: SIGNED IN", play.Run("show"));
			play.Run("click SignInBtn", "frames 1");
			// When already signed in, the popup's skip button reads Close.
			Assert.Contains("SkipButtonLabel: Close", play.Run("show"));
			Assert.Contains("Signed out successfully.", play.Run("click SignOutButton", "frames 1", "show"));
			Assert.False(play.Game.Authenticated);
			play.Restart();
			// Signing out is remembered across a restart.
			Assert.False(play.Game.Authenticated);
		}
	}

	[Fact]
	public void AConflictMergesBothCopiesAndAFailedSaveIsTriedAgain() {
		// Local wallet 1000. The other device's copy, written after sign-in, has 3 of item 2 and
		// an 800m best, so the next save hits a conflict.
		using (Play play = new Play(p => p.TotalWalletCoins = 1000)) {
			play.Run("click SignInButton", "click OkButton");
			GameProgress other = new GameProgress();
			other.AddPurchase(2, 3);
			other.SetRoundProgress(800, 0);
			Service.WriteFromOtherDevice(0, other.ToBytes());
			Assert.Contains("Resolving conflict", play.Run("click SettingsBtn", "click MusicOffBtn"));
			GameProgress saved = GameProgress.FromBytes(Service.slots[0]);
			Assert.Equal(3, saved.GetNumPurchased(2));
			Assert.Equal(800, saved.BestDistance);
			// The resolved save keeps both sides: 3 of item 2 and 800m from the other copy, wallet
			// 1000 from the local one.
			Assert.Equal(1000, saved.TotalWalletCoins);
			// While offline the save fails: progress stays dirty and the slot still holds the old
			// sound setting.
			Service.online = false;
			play.Run("click SoundOffBtn");
			Assert.True(play.Game.Progress.Dirty);
			Assert.False(GameProgress.FromBytes(Service.slots[0]).SoundFXMuted);
			Service.online = true;
			play.Run("click MusicOnBtn");
			// The next save once back online also carries the sound change that failed before.
			Assert.True(GameProgress.FromBytes(Service.slots[0]).SoundFXMuted);
			Assert.False(play.Game.Progress.Dirty);
		}
	}

	[Fact]
	public void ScoresArePostedOnlyWhenBeatenPurchasesUnlockOnceAndDeathsAreCounted() {
		// Wallet 1000 covers both powerups. The achievement must be reported exactly once for the
		// two buys, and buying posts no score.
		using (Play play = new Play(p => { Play.Done(p); p.TotalWalletCoins = 1000; })) {
			play.Run("click SignInButton", "click OkButton", "click ShopBtn", "click PowerupsTab", "frames 40");
			string said = play.Run("click PowerupGrid/0SuitItemRow/BuyBtn", "click PowerupGrid/1SuitItemRow/BuyBtn");
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(said, "achievement ACHIEVEMENT_ID_PLACEHOLDER at 100%"));
			Assert.DoesNotContain("posted to", said);
			Assert.Contains("1 x1, 2 x1", play.Run("click CloseShopBtn", "frames 40", "show"));
			play.StartRound();
			said = play.Run("frames 120", "hit o_", "frames 200");
			// Hitting an obstacle kills the runner, which increments the death counter and posts
			// the beaten distance.
			Assert.Contains("DEATHBY_ACHIEVEMENT_ID_PLACEHOLDER incremented by 1, now 1", said);
			Assert.Contains("posted to PLAYGAMES_LEADERBOARD_BEST_DISTANCE_ID_PLACEHOLDER", said);
			said = play.Run("click EndLevelHighscoresBtn");
			Assert.Contains("Play Games leaderboards:", said);
			Assert.Contains("  PLAYGAMES_LEADERBOARD_BEST_DISTANCE_ID_PLACEHOLDER: ", said);
		}
	}

	[Fact]
	public void QuitEndsTheProgram() {
		using (Play play = new Play()) {
			Assert.Contains("The game quit.", play.Run("click SkipButton", "click QuitBtn", "frames 5"));
			Assert.True(play.host.ended);
		}
	}

	[Fact]
	public void TheGizmoDrawsAFrustumOrAnOrthographicBox() {
		using (Play play = new Play()) {
			string drawn = play.Run("gizmos");
			Assert.Contains("gizmo frustum: centre (0.00, 0.00, 0.00), fov 60, far 1000, near 0.3, aspect 1.78", drawn);
			Assert.Contains("gizmo wire cube: centre (0.00, 0.00, 0.00), size (3.56, 2.00, 20.00)", drawn);
		}
	}

	/// <summary>
	/// Only the second Play argument changes: 720 starts at the IPhone3 level, 1080 does not.
	/// </summary>
	[Fact]
	public void ASmallScreenStartsAtTheLowestQuality() {
		using (Play play = new Play(null, 720)) Assert.Equal((int)GameQualityLevel.IPhone3, QualitySettings.level);
		using (Play play = new Play(null, 1080)) Assert.NotEqual((int)GameQualityLevel.IPhone3, QualitySettings.level);
	}

	[Fact]
	public void ProgressIsKeptWhenTheGameStartsAgain() {
		// Wallet 1500, less 1000 for suit row 1, leaves 500. Suit 8, and sound off, must survive
		// the restart unchanged.
		using (Play play = new Play(p => p.TotalWalletCoins = 1500)) {
			play.Run("click SkipButton", "click ShopBtn", "click SuitGrid/1SuitItemRow/BuyBtn", "click SuitGrid/1SuitItemRow/WearBtn", "click CloseShopBtn",
				"click SettingsBtn", "click SoundOffBtn", "frames 40");
			string before = play.Run("show");
			play.Restart();
			string after = play.Run("show");
			Assert.Contains("progress: wallet 500, best distance 0m, best coins 0, total coins 0, suit 8, tutorial not done, music on, sound off, owned 8 x1", after);
			Assert.Equal(before.Substring(before.IndexOf("progress:")), after.Substring(after.IndexOf("progress:")));
			Assert.Equal("suit_pinstripe", play.Runner.skinnedMeshRenderer.material.GetTexture("_MainTex").name);
		}
	}
}
