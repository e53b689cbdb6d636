/*
 * Checks GameProgress by itself, with no scene: best-round flags, wallet totals, purchase counts
 * kept at zero or above, and the text round trip through ToBytes and FromBytes.
 */
using System.Text;
using Xunit;

public class ProgressTests {
	[Fact]
	public void ProgressReadsBackItsOwnTextSkipsWhatItDoesNotKnowAndKeepsCountsAtZeroOrMore() {
		GameProgress p = new GameProgress();
		p.SetRoundProgress(120, 9);
		Assert.True(p.LastRoundWasBestDistance && p.LastRoundWasBestCoins);
		// An equal distance of 120 and fewer coins (3 < 9) set neither best flag. The wallet still
		// gains both rounds: 9 + 3 = 12.
		p.SetRoundProgress(120, 3);
		Assert.False(p.LastRoundWasBestDistance || p.LastRoundWasBestCoins);
		Assert.Equal(12, p.TotalWalletCoins);
		p.AddPurchase(4, 2);
		// Removing 5 from 2, or 1 from none, leaves the count at 0, never negative.
		p.RemovePurchase(4, 5);
		p.RemovePurchase(1, 1);
		Assert.Equal(0, p.GetNumPurchased(4));
		Assert.Equal(0, p.GetNumPurchased(1));
		p.AddPurchase(6, 3);
		p.CurrentSuitId = 10;
		string text = Encoding.UTF8.GetString(p.ToBytes());
		// An unknown key, a line with no '=' and a value that won't parse are all skipped. Writing
		// back gives the original text, and a freshly read copy is not dirty.
		GameProgress read = GameProgress.FromBytes(Encoding.UTF8.GetBytes(text + "\nnewThing=7\ngarbage\nbestCoins=many\n"));
		Assert.Equal(text, Encoding.UTF8.GetString(read.ToBytes()));
		Assert.False(read.Dirty);
		read.AddPurchase(6, 1);
		Assert.True(read.Dirty);
	}
}
