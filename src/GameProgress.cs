using UnityEngine;
using System.Collections.Generic;
using System.Text;

// The player's saved progress. Disk and cloud share one plain UTF-8 text form, a "key=value"
// line each, purchases as "purchase.<id>=<count>"; unknown keys are skipped and missing ones
// keep their fresh values.
public class GameProgress {
	private const string PrefsKey = "runner-progress";
	private const int FormatVersion = 1;

	private const string KeyVersion = "version";
	private const string KeyMusicMuted = "musicMuted";
	private const string KeySoundFXMuted = "soundFXMuted";
	private const string KeyCurrentSuitId = "currentSuitId";
	private const string KeyTutorialCompleted = "tutorialCompleted";
	private const string KeyBestDistance = "bestDistance";
	private const string KeyBestCoins = "bestCoins";
	private const string KeyTotalCoins = "totalCoins";
	private const string KeyTotalWalletCoins = "totalWalletCoins";
	private const string PurchasePrefix = "purchase.";

	private bool mDirty = false;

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

	// The last round's figures, for the end screen; not saved.
	private int mRoundEndDistance = 0;
	private int mRoundEndCoins = 0;
	private bool mLastRoundWasBestDistance = false;
	private bool mLastRoundWasBestCoins = false;

	public GameProgress() {
	}

	public static GameProgress LoadFromDisk() {
		if (!PlayerPrefs.HasKey(PrefsKey)) {
			Debug.Log("No saved progress, starting fresh.");
			return new GameProgress();
		}
		string text = PlayerPrefs.GetString(PrefsKey, "");
		if (text == null || text.Length == 0) {
			return new GameProgress();
		}
		return FromBytes(Encoding.UTF8.GetBytes(text));
	}

	public void SaveToDisk() {
		PlayerPrefs.SetString(PrefsKey, Encoding.UTF8.GetString(ToBytes()));
		PlayerPrefs.Save();
		mDirty = false;
	}

	public static GameProgress FromBytes(byte[] bytes) {
		GameProgress progress = new GameProgress();
		if (bytes == null || bytes.Length == 0) {
			return progress;
		}

		string text = Encoding.UTF8.GetString(bytes);
		string[] lines = text.Split('\n');
		foreach (string rawLine in lines) {
			string line = rawLine.Trim().TrimStart('\uFEFF');
			if (line.Length == 0 || line[0] == '#') {
				continue;
			}
			int equals = line.IndexOf('=');
			if (equals <= 0) {
				continue;
			}
			progress.ReadValue(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
		}
		progress.mDirty = false;
		return progress;
	}

	public byte[] ToBytes() {
		StringBuilder text = new StringBuilder();
		WriteLine(text, KeyVersion, IntToText(FormatVersion));
		WriteLine(text, KeyMusicMuted, BoolToText(mMusicMuted));
		WriteLine(text, KeySoundFXMuted, BoolToText(mSoundFXMuted));
		WriteLine(text, KeyCurrentSuitId, IntToText(mCurrentSuitId));
		WriteLine(text, KeyTutorialCompleted, BoolToText(mTutorialCompleted));
		WriteLine(text, KeyBestDistance, IntToText(mBestDistance));
		WriteLine(text, KeyBestCoins, IntToText(mBestCoins));
		WriteLine(text, KeyTotalCoins, IntToText(mTotalCoins));
		WriteLine(text, KeyTotalWalletCoins, IntToText(mTotalWalletCoins));

		List<int> ids = new List<int>(mPurchases.Keys);
		ids.Sort();
		foreach (int id in ids) {
			WriteLine(text, PurchasePrefix + IntToText(id), IntToText(mPurchases[id]));
		}
		return Encoding.UTF8.GetBytes(text.ToString());
	}

	// Merges rather than chooses: bests, totals, wallet and purchases take the larger, the
	// tutorial counts as done if either copy did it, suit and mute settings come from other.
	public void MergeWith(GameProgress other) {
		if (other == null) {
			return;
		}
		bool changed = false;

		if (other.mBestDistance > mBestDistance) {
			mBestDistance = other.mBestDistance;
			changed = true;
		}
		if (other.mBestCoins > mBestCoins) {
			mBestCoins = other.mBestCoins;
			changed = true;
		}
		if (other.mTotalCoins > mTotalCoins) {
			mTotalCoins = other.mTotalCoins;
			changed = true;
		}
		if (other.mTotalWalletCoins > mTotalWalletCoins) {
			mTotalWalletCoins = other.mTotalWalletCoins;
			changed = true;
		}
		foreach (KeyValuePair<int,int> purchase in other.mPurchases) {
			if (purchase.Value > GetNumPurchased(purchase.Key)) {
				mPurchases[purchase.Key] = purchase.Value;
				changed = true;
			}
		}
		if (other.mTutorialCompleted && !mTutorialCompleted) {
			mTutorialCompleted = true;
			changed = true;
		}
		if (other.mCurrentSuitId != mCurrentSuitId) {
			mCurrentSuitId = other.mCurrentSuitId;
			changed = true;
		}
		if (other.mMusicMuted != mMusicMuted) {
			mMusicMuted = other.mMusicMuted;
			changed = true;
		}
		if (other.mSoundFXMuted != mSoundFXMuted) {
			mSoundFXMuted = other.mSoundFXMuted;
			changed = true;
		}

		if (changed) {
			mDirty = true;
		}
	}

	public bool Dirty {
		get { return mDirty; }
		set { mDirty = value; }
	}

	public bool MusicMuted {
		get { return mMusicMuted; }
		set {
			if (mMusicMuted != value) {
				mMusicMuted = value;
				mDirty = true;
			}
		}
	}

	public bool SoundFXMuted {
		get { return mSoundFXMuted; }
		set {
			if (mSoundFXMuted != value) {
				mSoundFXMuted = value;
				mDirty = true;
			}
		}
	}

	public int CurrentSuitId {
		get { return mCurrentSuitId; }
		set {
			if (mCurrentSuitId != value) {
				mCurrentSuitId = value;
				mDirty = true;
			}
		}
	}

	public bool TutorialCompleted {
		get { return mTutorialCompleted; }
		set {
			if (mTutorialCompleted != value) {
				mTutorialCompleted = value;
				mDirty = true;
			}
		}
	}

	public int BestDistance {
		get { return mBestDistance; }
	}

	public int BestCoins {
		get { return mBestCoins; }
	}

	// All coins ever collected.
	public int TotalCoins {
		get { return mTotalCoins; }
	}

	// Coins left to spend in the shop.
	public int TotalWalletCoins {
		get { return mTotalWalletCoins; }
		set {
			if (mTotalWalletCoins != value) {
				mTotalWalletCoins = value;
				mDirty = true;
			}
		}
	}

	public int RoundEndDistance {
		get { return mRoundEndDistance; }
	}

	public int RoundEndCoins {
		get { return mRoundEndCoins; }
	}

	public bool LastRoundWasBestDistance {
		get { return mLastRoundWasBestDistance; }
	}

	public bool LastRoundWasBestCoins {
		get { return mLastRoundWasBestCoins; }
	}

	public void SetRoundProgress(int distance, int coins) {
		mRoundEndDistance = distance;
		mRoundEndCoins = coins;

		// A new best only when strictly above the old one.
		mLastRoundWasBestDistance = distance > mBestDistance;
		mLastRoundWasBestCoins = coins > mBestCoins;

		if (mLastRoundWasBestDistance) {
			mBestDistance = distance;
			mDirty = true;
		}
		if (mLastRoundWasBestCoins) {
			mBestCoins = coins;
			mDirty = true;
		}
		if (coins > 0) {
			mTotalCoins += coins;
			mTotalWalletCoins += coins;
			mDirty = true;
		}
	}

	public int GetNumPurchased(int id) {
		int count;
		if (mPurchases.TryGetValue(id, out count)) {
			return count;
		}
		return 0;
	}

	public void AddPurchase(int id, int n) {
		if (n <= 0) {
			return;
		}
		mPurchases[id] = GetNumPurchased(id) + n;
		mDirty = true;
	}

	// Never goes below 0: removing what is not owned changes nothing.
	public void RemovePurchase(int id, int n) {
		int owned = GetNumPurchased(id);
		if (n <= 0 || owned == 0) {
			return;
		}
		int left = owned - n;
		if (left > 0) {
			mPurchases[id] = left;
		} else {
			mPurchases.Remove(id);
		}
		mDirty = true;
	}

	// Applies one key and value read from the text form; unknown keys and bad values are skipped.
	private void ReadValue(string key, string value) {
		int number;
		bool flag;
		if (key.StartsWith(PurchasePrefix, System.StringComparison.Ordinal)) {
			int id;
			if (TextToInt(key.Substring(PurchasePrefix.Length), out id) && TextToInt(value, out number)) {
				if (number > 0) {
					mPurchases[id] = number;
				} else {
					mPurchases.Remove(id);
				}
			}
			return;
		}
		switch (key) {
			case KeyMusicMuted:
				if (TextToBool(value, out flag)) {
					mMusicMuted = flag;
				}
				break;
			case KeySoundFXMuted:
				if (TextToBool(value, out flag)) {
					mSoundFXMuted = flag;
				}
				break;
			case KeyCurrentSuitId:
				if (TextToInt(value, out number)) {
					mCurrentSuitId = number;
				}
				break;
			case KeyTutorialCompleted:
				if (TextToBool(value, out flag)) {
					mTutorialCompleted = flag;
				}
				break;
			case KeyBestDistance:
				if (TextToInt(value, out number)) {
					mBestDistance = number;
				}
				break;
			case KeyBestCoins:
				if (TextToInt(value, out number)) {
					mBestCoins = number;
				}
				break;
			case KeyTotalCoins:
				if (TextToInt(value, out number)) {
					mTotalCoins = number;
				}
				break;
			case KeyTotalWalletCoins:
				if (TextToInt(value, out number)) {
					mTotalWalletCoins = number;
				}
				break;
		}
	}

	private static void WriteLine(StringBuilder text, string key, string value) {
		text.Append(key).Append('=').Append(value).Append('\n');
	}

	// Plain ASCII digits with a leading '-', whatever the device's language.
	private static string IntToText(int value) {
		if (value < 0) {
			return "-" + (-(long)value).ToString();
		}
		return value.ToString();
	}

	private static string BoolToText(bool value) {
		return value ? "true" : "false";
	}

	private static bool TextToInt(string text, out int value) {
		value = 0;
		if (text == null || text.Length == 0) {
			return false;
		}
		bool negative = text[0] == '-';
		int start = negative ? 1 : 0;
		if (start >= text.Length) {
			return false;
		}
		long result = 0;
		for (int i = start; i < text.Length; i++) {
			char c = text[i];
			if (c < '0' || c > '9') {
				return false;
			}
			result = result * 10 + (c - '0');
			if (result > 2147483648L) {
				return false;
			}
		}
		if (negative) {
			result = -result;
		}
		if (result > int.MaxValue || result < int.MinValue) {
			return false;
		}
		value = (int)result;
		return true;
	}

	private static bool TextToBool(string text, out bool value) {
		string lower = text.ToLowerInvariant();
		if (lower == "true" || lower == "1") {
			value = true;
			return true;
		}
		if (lower == "false" || lower == "0") {
			value = false;
			return true;
		}
		value = false;
		return false;
	}
}
