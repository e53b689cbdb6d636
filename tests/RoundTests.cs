using Xunit;

public class RoundTests {
	[Fact]
	public void StartMenuShowsWalletAndBestThenATapStartsARound() {
		using (Play play = new Play(p => { Play.Done(p); p.TotalWalletCoins = 120; p.SetRoundProgress(345, 0); })) {
			string menu = play.Run("click SkipButton", "frames 1", "show");
			Assert.Contains("StartCoinsText: 00120", menu);
			Assert.Contains("StartDistanceText: BEST: 00345m", menu);
			Assert.Contains("intro", play.Run("click StartTouchAnywhereToPlay", "frames 30"));
			Assert.Contains("in play", play.Run("frames 60"));
		}
	}
}
