/*
 * Covers the menu screens (shop, pause, tutorial, settings) through Play's click and frame
 * commands. Each test reads the result back from "show" text, play.host state and the saved
 * progress.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests {
	/// <summary>
	/// Every AudioSource on the main camera, where index 0 is checked as music.
	/// </summary>
	static AudioSource[] Sources(Play play) { return GameObject.Find("Main Camera").GetComponents<AudioSource>(); }

	[Fact]
	public void TheShopSellsAtRisingPricesRefusesWithoutCoinsWearsAndCloses() {
		using (Play play = new Play(p => p.TotalWalletCoins = 2100)) {
			play.Run("click SkipButton", "click ShopBtn", "frames 30");
			Assert.DoesNotContain("TAP ANYWHERE", play.Run("show"));
			// Powerup row 0 costs 500 from a wallet of 2100, leaving 1600. Its next price rises to
			// 600.
			play.Run("click PowerupsTab", "frames 40", "click PowerupGrid/0SuitItemRow/BuyBtn", "frames 1");
			string shop = play.Run("show");
			Assert.Contains("0SuitItemRow/Price: 600", shop);
			Assert.Contains("0SuitItemRow/Owned: 1", shop);
			Assert.Contains("wallet 1600", shop);
			// Suit row 2 costs more than 1600, so a popup refuses the buy and the wallet is left
			// as it was.
			play.Run("click SuitsTab", "frames 40", "click SuitGrid/2SuitItemRow/BuyBtn", "frames 1");
			shop = play.Run("show");
			Assert.Contains("ModalPopup/Title: You don't have enough coins yet!", shop);
			Assert.Contains("wallet 1600", shop);
			// Suit row 1 takes 1600 down to 600 and becomes suit 8. Only the worn row shows
			// WEARING.
			play.Run("click OkButton", "click SuitGrid/1SuitItemRow/BuyBtn", "click SuitGrid/1SuitItemRow/WearBtn", "frames 30");
			shop = play.Run("show");
			Assert.Contains("1SuitItemRow/Wearing: WEARING", shop);
			Assert.DoesNotContain("0SuitItemRow/Wearing", shop);
			Assert.Contains("wallet 600, best distance 0m, best coins 0, total coins 0, suit 8", shop);
			Assert.Equal("suit_pinstripe", play.Runner.skinnedMeshRenderer.material.GetTexture("_MainTex").name);
			play.Run("click CloseShopBtn", "frames 60");
			string menu = play.Run("show");
			Assert.Contains("popups: none", menu);
			Assert.Contains("TAP ANYWHERE TO PLAY", menu);
		}
	}

	[Fact]
	public void TheShopOpensFromTheEndOfARoundByReloading() {
		using (Play play = new Play(Play.Done)) {
			play.StartRound();
			// The end-of-round shop button goes back to the menu state and opens the ShopItems
			// popup there.
			play.Run("hit o_", "frames 200", "click EndLevelShopBtn", "frames 2");
			Assert.Equal("menu", play.host.State);
			Assert.Contains("popups: ShopItems", play.Run("show"));
		}
	}

	[Fact]
	public void PauseStopsTimeAndResumeRestartAndQuitLeaveIt() {
		using (Play play = new Play(p => { Play.Done(p); p.AddPurchase(4, 1); })) {
			play.Run("click SkipButton", "click StartTouchAnywhereToPlay", "frames 2", "click Headstart3");
			Assert.True(play.Until(() => play.host.State == "in play"));
			play.Run("click PauseBtn", "frames 30");
			// Pausing sets timeScale to 0, so 60 more frames leave the runner's x unchanged.
			Assert.Equal(0f, Time.timeScale);
			Assert.Contains("PausedTitle: PAUSED", play.Run("show"));
			float x = play.Runner.transform.position.x;
			play.Run("frames 60");
			Assert.Equal(x, play.Runner.transform.position.x);
			play.Run("click ResumeBtn", "frames 60");
			Assert.Equal("in play", play.host.State);
			Assert.DoesNotContain("PAUSED", play.Run("show"));
			Assert.True(play.Runner.transform.position.x > x);
			// Losing focus while playing pauses the game.
			play.Run("focus off", "frames 1");
			Assert.Equal("paused", play.host.State);
			// Restart goes back to the intro, clears the active powerup and restores timeScale to
			// 1.
			play.Run("click RestartBtn", "frames 2");
			Assert.Equal("intro", play.host.State);
			Assert.Equal(GameManager.PowerupTypes.none, GameManager.CurrentPowerup);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(play.Until(() => play.host.State == "in play"));
			play.Run("click PauseBtn", "click QuitToMenuBtn", "frames 2");
			Assert.Equal("menu", play.host.State);
			Assert.Contains("TAP ANYWHERE TO PLAY", play.Run("show"));
		}
	}

	[Fact]
	public void TheTutorialTeachesRetriesForFreeIsSavedAndCanBeReset() {
		using (Play play = new Play(p => p.AddPurchase(1, 1))) {
			play.StartRound();
			Assert.Contains("TutorialText/Text: Good morning", play.Run("frames 1", "show"));
			// Five taps get through the opening lines. The obstacle hit then kills the runner and
			// shows the tutorial's death text.
			play.Run("click TutorialText", "click TutorialText", "click TutorialText", "click TutorialText", "click TutorialText");
			Assert.Contains("The runner meets o_ministry_trolly", play.Run("hit o_", "frames 1"));
			Assert.False(play.Runner.alive);
			Assert.Contains("The trolley wins", play.Run("show"));
			play.Run("click TutorialText");
			// After the retry the count of item 1 is still 1.
			Assert.True(play.Until(() => play.Runner.alive && play.Runner.transform.position.y == 0, 400));
			Assert.Equal(1, play.Game.Progress.GetNumPurchased(1));
			string[] moves = { "touch left", "touch right", "touch left" };
			string[] praise = { "Splendid", "Tidy work", "Elegant" };
			// Each move followed by a tutorial obstacle hit shows its own praise line and needs
			// three taps to go on.
			for (int i = 0; i < 3; i++) {
				play.Run(moves[i], "frames 30", "lift", "hit o_tutorial", "frames 1");
				Assert.Contains(praise[i], play.Run("show"));
				play.Run("click TutorialText", "click TutorialText", "click TutorialText");
			}
			Assert.Contains("Off you pop", play.Run("frames 1", "show"));
			// TutorialCompleted is set only when the last line is tapped away, not when it
			// appears.
			Assert.False(play.Game.Progress.TutorialCompleted);
			play.Run("click TutorialText", "frames 1");
			Assert.True(play.Game.Progress.TutorialCompleted);
			Assert.Contains("InGameDistanceText", play.Run("frames 60", "show"));
			// Resetting the tutorial in settings clears the flag, so the next round starts from
			// the opening again.
			play.Run("click PauseBtn", "click QuitToMenuBtn", "frames 1", "click SettingsBtn", "click ResetTutorialBtn", "frames 1");
			Assert.False(play.Game.Progress.TutorialCompleted);
			play.StartRound();
			Assert.Contains("Good morning", play.Run("frames 1", "show"));
		}
	}

	[Fact]
	public void SettingsShowSignInAndKeepMusicAndSoundChoices() {
		using (Play play = new Play()) {
			Assert.Contains("SignedInLabel: NOT SIGNED IN", play.Run("click SkipButton", "click SettingsBtn", "frames 1", "show"));
			play.Run("click MusicOffBtn", "click SoundOffBtn");
			// Muting both silences every camera source and every runner source. Sound on brings
			// the runner back to volume 1.
			Assert.True(Sources(play).All(s => s.volume == 0));
			Assert.All(play.Runner.GetComponents<AudioSource>(), s => Assert.Equal(0f, s.volume));
			play.Run("click SoundOnBtn");
			Assert.Equal(1f, play.Runner.GetComponent<AudioSource>().volume);
			Assert.Contains("CreditsText", play.Run("click CreditsBtn", "frames 1", "show"));
			// After a restart, muted music and unmuted sound are read back from the saved progress
			// and applied to the camera's music source.
			play.Restart();
			Assert.True(play.Game.Progress.MusicMuted);
			Assert.False(play.Game.Progress.SoundFXMuted);
			Assert.Equal(0f, Sources(play)[0].volume);
			play.Run("click SkipButton", "click SettingsBtn", "click MusicOnBtn");
			Assert.Equal(1f, Sources(play)[0].volume);
			Assert.False(play.Game.Progress.MusicMuted);
		}
	}
}
