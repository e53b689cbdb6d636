// Fixed ids, texts and shop lists of the game.
public static class GameConsts {
	// Leaderboards on the Play Games service.
	public const string PlayGamesLeaderboardBestDistanceId = "PLAYGAMES_LEADERBOARD_BEST_DISTANCE_ID_PLACEHOLDER";
	public const string PlayGamesLeaderboardBestCoinsId = "PLAYGAMES_LEADERBOARD_BEST_COINS_ID_PLACEHOLDER";
	public const string PlayGamesLeaderboardBestDistancePlusCoinsId = "PLAYGAMES_LEADERBOARD_BEST_DISTANCE_PLUS_COINS_ID_PLACEHOLDER";
	public const string PlayGamesLeaderboardBestCoinsTotalId = "PLAYGAMES_LEADERBOARD_BEST_COINS_TOTAL_ID_PLACEHOLDER";

	// Leaderboards on other platforms.
	public const string LeaderboardBestDistanceId = "LEADERBOARD_BEST_DISTANCE_ID_PLACEHOLDER";
	public const string LeaderboardBestCoinsId = "LEADERBOARD_BEST_COINS_ID_PLACEHOLDER";
	public const string LeaderboardBestDistancePlusCoinsId = "LEADERBOARD_BEST_DISTANCE_PLUS_COINS_ID_PLACEHOLDER";
	public const string LeaderboardBestCoinsTotalId = "LEADERBOARD_BEST_COINS_TOTAL_ID_PLACEHOLDER";

	// Banner of the end screen, one picked at random.
	public static readonly string[] EndLevelExclamations = new string[] {
		"Oh dear!",
		"Bother!",
		"Blast!",
		"Good grief!",
		"Crikey!",
		"How awkward!"
	};

	// Button of a modal popup, one picked at random (shown upper-cased).
	public static readonly string[] ModalPopupOkText = new string[] {
		"Righto",
		"Very well",
		"Jolly good",
		"Noted",
		"Understood"
	};

	// Tutorial texts, one per click. In the jump, slide and glide steps, index 2 is the
	// challenge itself and is never shown, index 3 follows a fall (then the challenge runs
	// again), and index 4 on follow a success.
	public static readonly string[] TutorialStartSteps = new string[] {
		"Good morning. The Ministry thanks you for your years of service. Now run along.",
		"Home is that way. Rather a long way, as it turns out. Possibly forever.",
		"Some things may be in the way. The Ministry regrets nothing."
	};

	public static readonly string[] TutorialJumpSteps = new string[] {
		"A tea trolley, left in the corridor. Unattended, as usual.",
		"Tap the LEFT half of the screen to jump over it.",
		"",
		"The trolley wins that one. Tap the LEFT half to jump, and try again.",
		"Splendid. Not a drop spilt."
	};

	public static readonly string[] TutorialSlideSteps = new string[] {
		"A light fitting, hanging rather lower than regulations allow.",
		"Tap the RIGHT half of the screen to slide under it.",
		"",
		"A sore head, and a form to fill in. Tap the RIGHT half to slide, and have another go.",
		"Tidy work. Nobody saw a thing."
	};

	public static readonly string[] TutorialGlideSteps = new string[] {
		"A wet floor. Far too wide for a mere jump.",
		"Tap the LEFT half to jump, then keep holding it on the way down to glide with your brolly.",
		"",
		"Damp socks. Jump with the LEFT half and keep holding to float across.",
		"Elegant. The brolly has paid for itself."
	};

	public static readonly string[] TutorialEndSteps = new string[] {
		"That is the training done. The rest is streets, a park, a bridge and a great many pigeons.",
		"Pick up coins as you go. The shop will happily take them off you.",
		"Off you pop. Do try not to be late."
	};

	// What the shop sells. Suit 0 is worn free; power-up ids 1 to 7 are fixed (see GameManager).
	public static class ShopItems {
		public static readonly ShopItem[] SuitItems = new ShopItem[] {
			new ShopItem(0, "Standard Issue Suit", 0, 0, 0f, "suit_standard"),
			new ShopItem(8, "Pinstripe Suit", 1000, 0, 0f, "suit_pinstripe"),
			new ShopItem(9, "Tweed Suit", 2500, 0, 0f, "suit_tweed"),
			new ShopItem(10, "Seaside Stripes", 5000, 0, 0f, "suit_seaside"),
			new ShopItem(11, "Golden Suit", 10000, 0, 0f, "suit_gold")
		};

		public static readonly ShopItem[] PowerupItems = new ShopItem[] {
			new ShopItem(1, "Revive", 500, 100, 0f, ""),
			new ShopItem(2, "250m Head Start", 250, 50, 0f, ""),
			new ShopItem(3, "500m Head Start", 500, 100, 0f, ""),
			new ShopItem(4, "1000m Head Start", 1000, 200, 0f, ""),
			new ShopItem(5, "Slow Motion Upgrade", 500, 500, 2f, ""),
			new ShopItem(6, "Invincibility Upgrade", 500, 500, 2f, ""),
			new ShopItem(7, "Coin Magnet Upgrade", 500, 500, 2f, "")
		};
	}
}
