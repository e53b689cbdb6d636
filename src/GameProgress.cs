/*
 * Holds the player's settings, records and purchase counts, writes them to the "key=value" text
 * and reads them back, and combines two copies into one. Every setter and mutator goes through Set
 * or sets Dirty itself, so Dirty tells the caller that a save is due, and only SaveToDisk clears
 * it. LoadFromDisk and FromBytes build fresh objects whose fields are assigned directly, so a
 * loaded copy starts clean. MergeWith folds another copy into this one, and SetRoundProgress folds
 * one finished round into the records and the coin counts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The player's progress. Disk and cloud share one plain text form: a "key=value" line each,
/// purchases as "purchase.id=count"; unknown keys and bad values are skipped. Every change sets
/// Dirty.
/// </summary>
public class GameProgress {
	private const string PrefsKey = "runner-progress";
	private const string PurchasePrefix = "purchase.";

	private bool mMusicMuted = false;
	private bool mSoundFXMuted = false;
	private int mCurrentSuitId = 0;
	private bool mTutorialCompleted = false;
	private int mBestDistance = 0;
	private int mBestCoins = 0;
	private int mTotalCoins = 0;
	private int mTotalWalletCoins = 0;
	// item id -> number owned; only counts above 0 are kept
	private Dictionary<int,int> mPurchases = new Dictionary<int,int>();

	/// <summary>
	/// A new object starts false, and only SaveToDisk sets it back to false.
	/// </summary>
	public bool Dirty { get; set; }

	// The last round's figures, for the end screen; not saved.
	public int RoundEndDistance { get; private set; }
	public int RoundEndCoins { get; private set; }
	public bool LastRoundWasBestDistance { get; private set; }
	public bool LastRoundWasBestCoins { get; private set; }

	public bool MusicMuted { get { return mMusicMuted; } set { Set(ref mMusicMuted, value); } }
	public bool SoundFXMuted { get { return mSoundFXMuted; } set { Set(ref mSoundFXMuted, value); } }
	public int CurrentSuitId { get { return mCurrentSuitId; } set { Set(ref mCurrentSuitId, value); } }
	public bool TutorialCompleted { get { return mTutorialCompleted; } set { Set(ref mTutorialCompleted, value); } }
	public int BestDistance { get { return mBestDistance; } }
	public int BestCoins { get { return mBestCoins; } }
	// All coins ever collected.
	public int TotalCoins { get { return mTotalCoins; } }
	// Coins left to spend in the shop.
	public int TotalWalletCoins { get { return mTotalWalletCoins; } set { Set(ref mTotalWalletCoins, value); } }

	/// <summary>
	/// Dirty is set only when the value really changes, so setting MusicMuted to the value it
	/// already has leaves Dirty as it was.
	/// </summary>
	private void Set<T>(ref T field, T value) {
		if (!EqualityComparer<T>.Default.Equals(field, value)) {
			field = value;
			Dirty = true;
		}
	}

	public static GameProgress LoadFromDisk() {
		string text = PlayerPrefs.GetString(PrefsKey, "");
		// An empty string means nothing was saved and gives the defaults. Otherwise the text goes
		// through UTF-8 bytes so that disk and cloud share the one parser.
		return text.Length == 0 ? new GameProgress() : FromBytes(Encoding.UTF8.GetBytes(text));
	}

	public void SaveToDisk() {
		PlayerPrefs.SetString(PrefsKey, Encoding.UTF8.GetString(ToBytes()));
		PlayerPrefs.Save();
		Dirty = false;
	}

	public static GameProgress FromBytes(byte[] bytes) {
		// Fields are assigned directly rather than through Set, so the object returned has Dirty
		// false.
		GameProgress progress = new GameProgress();
		foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n')) {
			// Trim removes a trailing '\r' and spaces, so text with Windows line ends still
			// parses. A line with a second '=' splits into three parts and is skipped, and so is
			// the empty part after the last '\n'.
			string[] pair = line.Trim().Split('=');
			int number, id;
			// Example: "bestCoins=12" gives pair ["bestCoins", "12"] and number 12, while
			// "bestCoins=abc" fails to parse and the line is dropped.
			if (pair.Length != 2 || !int.TryParse(pair[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) {
				continue;
			}
			switch (pair[0]) {
				// Any nonzero number reads as true. ToBytes only ever writes 1 or 0.
				case "musicMuted": progress.mMusicMuted = number != 0; break;
				case "soundFXMuted": progress.mSoundFXMuted = number != 0; break;
				case "currentSuitId": progress.mCurrentSuitId = number; break;
				case "tutorialCompleted": progress.mTutorialCompleted = number != 0; break;
				case "bestDistance": progress.mBestDistance = number; break;
				case "bestCoins": progress.mBestCoins = number; break;
				case "totalCoins": progress.mTotalCoins = number; break;
				case "totalWalletCoins": progress.mTotalWalletCoins = number; break;
				default:
					// "purchase.5=2" gives id 5 with count 2. A count of 0 or less is dropped,
					// which keeps the rule that stored counts are above 0. If a key repeats, the
					// later line wins.
					if (pair[0].StartsWith(PurchasePrefix) && int.TryParse(pair[0].Substring(PurchasePrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && number > 0) {
						progress.mPurchases[id] = number;
					}
					break;
			}
		}
		return progress;
	}

	public byte[] ToBytes() {
		StringBuilder text = new StringBuilder();
		Line(text, "musicMuted", mMusicMuted ? 1 : 0);
		Line(text, "soundFXMuted", mSoundFXMuted ? 1 : 0);
		Line(text, "currentSuitId", mCurrentSuitId);
		Line(text, "tutorialCompleted", mTutorialCompleted ? 1 : 0);
		Line(text, "bestDistance", mBestDistance);
		Line(text, "bestCoins", mBestCoins);
		Line(text, "totalCoins", mTotalCoins);
		Line(text, "totalWalletCoins", mTotalWalletCoins);
		// Purchase lines come in the dictionary's enumeration order. FromBytes does not depend on
		// line order.
		foreach (KeyValuePair<int,int> purchase in mPurchases) {
			Line(text, PurchasePrefix + purchase.Key.ToString(CultureInfo.InvariantCulture), purchase.Value);
		}
		return Encoding.UTF8.GetBytes(text.ToString());
	}

	private static void Line(StringBuilder text, string key, int value) {
		text.Append(key).Append('=').Append(value.ToString(CultureInfo.InvariantCulture)).Append('\n');
	}

	/// <summary>
	/// Merges rather than chooses: bests, totals, wallet and purchases take the larger, the
	/// tutorial counts as done if either copy did it, suit and mute settings come from other.
	/// </summary>
	public void MergeWith(GameProgress other) {
		// Each Max only marks Dirty when other holds the larger value.
		Set(ref mBestDistance, System.Math.Max(mBestDistance, other.mBestDistance));
		Set(ref mBestCoins, System.Math.Max(mBestCoins, other.mBestCoins));
		Set(ref mTotalCoins, System.Math.Max(mTotalCoins, other.mTotalCoins));
		Set(ref mTotalWalletCoins, System.Math.Max(mTotalWalletCoins, other.mTotalWalletCoins));
		foreach (KeyValuePair<int,int> purchase in other.mPurchases) {
			// GetNumPurchased gives 0 for an item not owned, so every item in other is copied when
			// it is missing here.
			if (purchase.Value > GetNumPurchased(purchase.Key)) {
				mPurchases[purchase.Key] = purchase.Value;
				Dirty = true;
			}
		}
		Set(ref mTutorialCompleted, mTutorialCompleted || other.mTutorialCompleted);
		// Suit and mute settings always take other's values, so which copy is passed as other
		// decides which settings survive.
		Set(ref mCurrentSuitId, other.mCurrentSuitId);
		Set(ref mMusicMuted, other.mMusicMuted);
		Set(ref mSoundFXMuted, other.mSoundFXMuted);
	}

	public void SetRoundProgress(int distance, int coins) {
		RoundEndDistance = distance;
		RoundEndCoins = coins;
		// A new best only when strictly above the old one.
		LastRoundWasBestDistance = distance > mBestDistance;
		LastRoundWasBestCoins = coins > mBestCoins;
		Set(ref mBestDistance, System.Math.Max(mBestDistance, distance));
		Set(ref mBestCoins, System.Math.Max(mBestCoins, coins));
		// TotalCoins and the wallet both grow by the round's coins. Of the two, only the wallet
		// has a public setter for spending.
		Set(ref mTotalCoins, mTotalCoins + coins);
		Set(ref mTotalWalletCoins, mTotalWalletCoins + coins);
	}

	public int GetNumPurchased(int id) {
		int count;
		return mPurchases.TryGetValue(id, out count) ? count : 0;
	}

	public void AddPurchase(int id, int n) {
		// Example: owning 2 and adding 1 stores 3. An item not yet owned starts from 0.
		mPurchases[id] = GetNumPurchased(id) + n;
		Dirty = true;
	}

	// Never goes below 0: removing what is not owned changes nothing.
	public void RemovePurchase(int id, int n) {
		int owned = GetNumPurchased(id);
		if (owned > 0) {
			// Example: owning 3 and removing 1 leaves 2. Removing 1 or more from an owned count of
			// 1 deletes the entry, so no zero count is ever stored.
			if (owned > n) {
				mPurchases[id] = owned - n;
			} else {
				mPurchases.Remove(id);
			}
			Dirty = true;
		}
	}
}
