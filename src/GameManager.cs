/*
 * Runs an endless-runner scene in Unity: menus, the intro, play and end of a round, timed
 * powerups, the tutorial, the shop, audio channels, and syncing with Google Play Games
 * (achievements, leaderboards and cloud saves). Start sets up audio, loads progress from disk and
 * signs in, then acts on the static restartMode, because Restart reloads the whole scene and only
 * static fields and global settings survive. Each frame, Update branches on inPlay, introPlaying,
 * levelEnded and showLevelEnded to count down powerups and ease time scale, light and vignette.
 * All player data lives in mProgress: SaveProgress writes it to disk and cloud when it is dirty,
 * and ReportAllProgress pushes achievements, scores and the cloud copy. Cloud results come back
 * through the listener methods OnStateLoaded, OnStateConflict and OnStateSaved, which merge them
 * into mProgress.
 */
using UnityEngine;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Implements OnStateLoadedListener so that LoadState and UpdateState, which are passed this
/// instance, report back through OnStateLoaded, OnStateConflict and OnStateSaved.
/// </summary>
public class GameManager : MonoBehaviour, OnStateLoadedListener {
	/// <summary>
	/// At most one powerup is tracked at a time, in the static CurrentPowerup; when its timer runs
	/// out, Update uses this value to pick the matching Stop method.
	/// </summary>
	public enum PowerupTypes {
		none, headStart, slowMo, invincible, coinMagnet
	};
	
	/// <summary>
	/// Set to on while the tutorial is unfinished, then to jump, slide or glide when TutorialGoNext
	/// spawns that challenge, and back to off on completion.
	/// </summary>
	public enum TutorialStage {
		off, on, jump, slide, glide
	};

	/// <summary>
	/// Selects the Play Games leaderboard ids and enables cloud saves; in Authenticate it also
	/// activates PlayGamesPlatform.
	/// </summary>
	private bool androidMode = true;

	private bool desktopMode = false;
	/// <summary>
	/// Static, so it survives scene reloads; when true, sign-in is skipped and the highscore
	/// buttons are hidden.
	/// </summary>
	public static bool desktopOrWebMode = false;
	private bool debugMode = false;
	private List<string> debugPopupQueue = new List<string>();

	public bool DEBUGMODE = false;
	public bool INVINCIBILITY_MODE = false;
	public bool WIPE_SAVE_GAME = false;
	public int GIVE_MONEY = 0;
	
	/// <summary>
	/// Lets a purchase go through whatever the wallet holds; the price is still deducted from
	/// TotalWalletCoins.
	/// </summary>
	public bool SHOP_IS_FREE = false;

	//Game object references
	public MainCamera mainCamera;
	public ObstacleManager obstacleManager;

	//Interface references
	public UIPanel StartMenu;
	public UILabel StartCoinsText;
	public UILabel StartDistanceText;
	public UIWidget StartTouchAnywhereToPlay;

	public UIPanel InGameMenu;
	public UILabel InGameCoinsText;
	public UILabel InGameDistanceText;

	public UIPanel EndLevelMenu;
	public UILabel EndLevelDistance;
	public UILabel EndLevelCoins;
	public UILabel EndLevelTotalCoins;
	public UILabel EndLevelBanner;
	public UILabel EndLevelDistanceNewBest;
	public UILabel EndLevelCoinsNewBest;

	public UIPanel PauseMenu;
	public UIPanel GUIMover;
	public UISprite Vignette;

	public UIPanel Headstarts;
	public UIWidget HeadstartsTweener;

	public UISprite Headstart1;
	public UISprite Headstart2;
	public UISprite Headstart3;

	public UIPanel DeadMenu;
	public UIWidget DeadMenuTweener;
	public UISprite Revive;
	
	public UIWidget AlertsContainer;
	
	public UISprite AchievementsBtn;
	public UISprite AchievementsShadow;
	public UISprite QuitBtn;
	public UISprite HighscoresBtn;
	public UISprite HighscoresShadow;
	public UISprite EndLevelAchievementsBtn;
	public UISprite EndLevelAchievementsShadow;
	public UISprite EndLevelHighscoresBtn;
	public UISprite EndLevelHighscoresShadow;
	
	/// <summary>
	/// Limits the player to one paid revive per round. ReviveStart sets it to tutorialCompleted, so
	/// revives inside the tutorial do not use it up. Restart resets it by reloading the scene.
	/// </summary>
	private bool ReviveUsed = false;

	//Prefab references
	public GameObject SignInPopupResource;
	public GameObject SettingsPopupResource;
	public GameObject CreditsPopupResource;
	public GameObject ModalPopupResource;
	public GameObject ShopItemsResource;
	public GameObject LoadingOverlayResource;
	public GameObject AlertSpriteResource;
	public GameObject TutorialTextResource;

	//Player reference
	public Runner runner;
	/// <summary>
	/// Prefab that ReviveLiftComplete instantiates to replace the runner after a revive.
	/// </summary>
	public Object backupRunnerResource;

	//Sound references
	public AudioClip ShopBuySound;

	//State
	private bool levelEnded = false;
	private float levelEndedTimeout = 0;
	private bool showLevelEnded = false;
	
	private bool inPlay = false;
	private bool introPlaying = false;
	/// <summary>
	/// Edge guard for the Restart button. Start seeds it with that frame's button state, so the
	/// release that triggered a reload does not also start a round.
	/// </summary>
	private bool enterPressed = false;
	private bool reviving = false;
	private bool gamePaused = false;
	public bool controlTouch = false;
	/// <summary>
	/// Static so it survives Application.LoadLevel: 0 shows the main menu, 1 starts a round at
	/// once, 2 opens the shop. Start reads it and then resets it to 0.
	/// </summary>
	public static int restartMode = 0;
	
	/// <summary>
	/// Non-null only while the sign-in popup is open. DoSignIn and SignInSuccessful check it to
	/// decide whether to show the loading overlay and the success message.
	/// </summary>
	GameObject signInPopupInstance = null;
	GameObject loadingOverlayInstance = null;

	/// <summary>
	/// Distance the head start runs to; 0 means no head start. A nonzero value blocks a second head
	/// start and all collectable powerups.
	/// </summary>
	private int headStartTarget = 0;
 	/// <summary>
 	/// Counts down in real seconds; Update divides deltaTime by timeScale, so slow motion does not
 	/// stretch a powerup's duration.
 	/// </summary>
 	public float PowerupTimer = 0.0f;
	public static PowerupTypes CurrentPowerup = PowerupTypes.none;

	public bool tutorialCompleted = false;
	public TutorialStage tutorialStage = TutorialStage.off;
	/// <summary>
	/// tutorialSection picks the step array and tutorialTextNum indexes into it; TutorialGoNext
	/// advances both.
	/// </summary>
	private int tutorialTextNum = 0;
	private string[] tutorialTextArray = null;
	private int tutorialSection = 0;

	//Audio
	public bool musicMuted = false;
	public bool soundFXMuted = false;

	private AudioSource MusicSource;
	private AudioSource MusicEffectsAudioSource;
	private AudioSource PowerupAudioSource;
	private AudioSource GUIAudioSource;
	private AudioSource ObstacleAudioSource;
	/// <summary>
	/// Groups the sources for muting and pitch: music holds the two music sources, FX holds the
	/// powerup, GUI and obstacle sources plus every runner's own sources.
	/// </summary>
	private List<AudioSource> musicChannel = new List<AudioSource>();
	private List<AudioSource> soundFXChannel = new List<AudioSource>();

	public AudioClip Honky;
	public AudioClip LBIntro;
	public AudioClip LBLoop;
	public AudioClip SlowMoIn;
	public AudioClip SlowMoOut;
	public AudioClip CoinMagnetIn;
	public AudioClip CoinMagnetLoop;
	public AudioClip CoinMagnetOut;
	public AudioClip[] LevelEndScratches;
	public AudioClip LevelStartScratch;
	public AudioClip ReviveWhistle;

	/// <summary>
	/// ChangeTimeScale fills start and target and resets T to 0; UpdateTimeScale advances T toward
	/// 1 each frame.
	/// </summary>
	private float timeScaleLerpSpeed = 1.0f;
	private float timeScaleStart = 1.0f;
	private float timeScaleTarget = 1.0f;
	private float timeScaleLerpT = 1.0f;
	
	/// <summary>
	/// Set to musicIntroDelay when a round starts; Update counts it down before the intro track
	/// plays.
	/// </summary>
	private float musicChangeTimer = 0f;
	/// <summary>
	/// Target and rate in volume units per real second, read by UpdateMusicVolume.
	/// </summary>
	private float musicVolumeTarget = 1f;
	private float musicVolumeIncrement = 0.5f;
	private float musicIntroDelay = 1.98f;
	
	/// <summary>
	/// Vignette and light fades work the same way as the time-scale fade: a Change method records
	/// start and target, and an Update method lerps by T.
	/// </summary>
	private float vignetteLerpT = 1.0f;
	public Color SlowMoLightColor;
	public Color SlowMoVignetteColor;
	private float vignetteLerpSpeed = 1.0f;
	private Color vignetteTargetColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	private Color vignetteStartColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	private float colorLerpT = 1.0f;
	private float colorLerpSpeed = 1.0f;
	private Color lightTargetColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private Color lightStartColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private Color defaultLightColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	public Light MainDirectionalLight;

	//Shop
	private List<ShopItem> suitItemArray;
	private List<ShopItem> powerupItemArray;
	/// <summary>
	/// Array.Clone copies only the array, so these ShopItem objects are shared with GameConsts;
	/// setting shopItemRow on them also sets it there.
	/// </summary>
	private ShopItem[] SuitItems;
	private ShopItem[] PowerupItems;

	//Game Progress
	private GameProgress mProgress;

	private bool playerSignedInBefore = false;
	
	private bool mAuthenticating = false;
	/// <summary>
	/// Per-session record of ids already reported, so UnlockAchievement sends each id at most once.
	/// </summary>
	private Dictionary<string,bool> mUnlockedAchievements = new Dictionary<string,bool>();
	/// <summary>
	/// Steps added by IncrementAchievement that have not been sent yet, keyed by achievement id.
	/// </summary>
	private Dictionary<string,int> mPendingIncrements = new Dictionary<string,int>();
	
	/// <summary>
	/// Highest score posted to each leaderboard this session; PostToLeaderboard reports only values
	/// above these.
	/// </summary>
	private int mHighestPostedDistance = 0;
	private int mHighestPostedCoins = 0;
	private int mHighestPostedDistanceAndCoins = 0;
	private int mHighestPostedTotalCoins = 0;

	private OnStateLoadedListener mAppStateListener;

	/// <summary>
	/// Pushes achievements, leaderboard scores and the cloud save in that order. Each step does
	/// nothing without authentication.
	/// </summary>
	private void ReportAllProgress() {
		FlushAchievements();
		PostToLeaderboard();
		SaveToCloud();
	}

	public GameProgress Progress {
		get { return mProgress; }
	}
	
	/// <summary>
	/// Writes only when mProgress reports Dirty. OnStateSaved sets Dirty again when a cloud save
	/// fails, so a later call writes again.
	/// </summary>
	public void SaveProgress()
	{
		if ( mProgress.Dirty ) {
			mProgress.SaveToDisk();
			SaveToCloud();
		}
	}

	private void UnlockProgressBasedAchievements() {
	}
	
	// If the achievement is still locked, unlock it.
	public void UnlockAchievement(string achId) {
		if (Authenticated && !mUnlockedAchievements.ContainsKey(achId)) {
			Social.ReportProgress(achId, 100.0f, (bool success) => { 
			});
			mUnlockedAchievements[achId] = true;
		}
	}
	
	// Increment the specified achievement by the specified number of steps.
	public void IncrementAchievement(string achId, int steps) {
		if (mPendingIncrements.ContainsKey(achId)) {
			steps += mPendingIncrements[achId];
		}
		mPendingIncrements[achId] = steps;
	}	

	// Flushes all pending achievement increments and sends them to the backend.
	public void FlushAchievements() {
		if (Authenticated) {
			foreach (string achId in mPendingIncrements.Keys) {
				int inc = mPendingIncrements[achId];
				PlayGamesPlatform platform = (PlayGamesPlatform) Social.Active;
				platform.IncrementAchievement(achId, inc, (bool success) => {
				});
			}
			mPendingIncrements.Clear();
		}
	}

	public void QuitGame() {
		Application.Quit();
	}

	// Authenticates the local player.
	public void Authenticate() {		
		if (desktopOrWebMode) {
			mAuthenticating = false;
		} else if (androidMode) {			
			// Prevents stacking a second sign-in on top of one that is already running or
			// complete.
			if (Authenticated || mAuthenticating) {
				return;
			}

			PlayGamesPlatform.DebugLogEnabled = false;

			// Activate the Play Games platform. This will make it the default
			// implementation of Social.Active
			PlayGamesPlatform.Activate();

			// Only sign in straight away if the player has signed in before
			if (playerSignedInBefore) {
				DoSignIn();
			}
		}
		else {
			DoSignIn();
		}
	}

	/// <summary>
	/// Stores the flag both in this field and in mProgress so it persists, then silences every
	/// music source. The four mute methods work the same way.
	/// </summary>
	public void MuteMusic() {
		musicMuted = mProgress.MusicMuted = true;
		SaveProgress();
		ToggleChannelVolume(musicChannel, false);
	}

	public void UnMuteMusic() {
		musicMuted = mProgress.MusicMuted = false;
		SaveProgress();
		ToggleChannelVolume(musicChannel, true);
	}

	public void MuteSoundFX() {
		soundFXMuted = mProgress.SoundFXMuted = true;
		SaveProgress();
		ToggleChannelVolume(soundFXChannel, false);
	}
	
	public void UnMuteSoundFX() {
		soundFXMuted = mProgress.SoundFXMuted = false;
		SaveProgress();
		ToggleChannelVolume(soundFXChannel, true);
	}

	/// <summary>
	/// Sets volume to exactly 1 or 0; whatever volume a source had before muting is not restored.
	/// </summary>
	void ToggleChannelVolume(List<AudioSource> channel, bool onOff) {
		foreach(AudioSource source in channel) {
			source.volume = onOff ? 1 : 0;
		}
	}

	/// <summary>
	/// The label shows the sign-in state at the moment the popup opens.
	/// </summary>
	public void ShowSettingsPopup() {
		GameObject SettingsPopupInstance = NGUITools.AddChild(GUIMover.gameObject, SettingsPopupResource);
		SettingsPopupInstance.name = SettingsPopupResource.name;
		
		SettingsPopup popup = SettingsPopupInstance.GetComponent<SettingsPopup>();
		popup.signedInLabel.text = (Authenticated ? "SIGNED IN" : "NOT SIGNED IN");
	}

	public void ShowCreditsPopup() {
		GameObject CreditsPopupInstance = NGUITools.AddChild(GUIMover.gameObject, CreditsPopupResource);
		CreditsPopupInstance.name = CreditsPopupResource.name;
	}

	/// <summary>
	/// Wires the popup's buttons to DoSignIn, SkipSignIn and SignOut, and shows sign in or sign out
	/// depending on the current state.
	/// </summary>
	public void ShowSignInPopup() {
		signInPopupInstance = NGUITools.AddChild(GUIMover.gameObject, SignInPopupResource);
		signInPopupInstance.name = SignInPopupResource.name;
		
		SignInPopup popup = signInPopupInstance.GetComponent<SignInPopup>();
		
		EventDelegate.Add(popup.signInButton.GetComponent<UIButton>().onClick, DoSignIn);
		EventDelegate.Add(popup.skipButton.GetComponent<UIButton>().onClick, SkipSignIn);
		EventDelegate.Add(popup.signOutButton.GetComponent<UIButton>().onClick, SignOut);

		NGUITools.SetActive(popup.signInButton.gameObject, !Authenticated);
		NGUITools.SetActive(popup.signOutButton.gameObject, Authenticated);
		
		string skipButtonTitle = (Authenticated ? "Close" : "Sign in later");
		popup.skipButtonLabel.text = skipButtonTitle;
	}

	/// <summary>
	/// Clearing the reference also tells DoSignIn and SignInSuccessful that no popup is open.
	/// </summary>
	public void HideSignInPopup() {
		if (signInPopupInstance != null) {
			signInPopupInstance.GetComponent<PopupDissmisser>().DismissWithAnimation();
			signInPopupInstance = null;
		}
	}

	public void ShowLoadingOverlay() {
		loadingOverlayInstance = NGUITools.AddChild(GUIMover.gameObject, LoadingOverlayResource);
		loadingOverlayInstance.name = LoadingOverlayResource.name;
	}
	
	public void HideLoadingOverlay() {
		if (loadingOverlayInstance != null) {
			loadingOverlayInstance.GetComponent<PopupDissmisser>().DismissWithAnimation();
			loadingOverlayInstance = null;
		}
	}

	/// <summary>
	/// The loading overlay appears only when the player started sign-in from the popup; a silent
	/// sign-in shows nothing. mAuthenticating stays true until the callback runs.
	/// </summary>
	public void DoSignIn() {
		if (signInPopupInstance != null) {
			ShowLoadingOverlay();
		}

		mAuthenticating = true;
		Social.localUser.Authenticate((bool success) => {
			mAuthenticating = false;
			if (success) {
				SignInSuccessful();
			} else {
				HideLoadingOverlay();
			}
		});
	}

	/// <summary>
	/// Storing the PlayerPrefs flag makes Authenticate sign in silently on the next launch.
	/// LoadFromCloud returns at once, and its result arrives later in OnStateLoaded.
	/// </summary>
	void SignInSuccessful() {
		PlayerPrefs.SetInt("runner-signed-in-before", 1);
		playerSignedInBefore = true;
		
		LoadFromCloud();
		
		if (signInPopupInstance != null) {
			ShowModalPopup("Signed in successfully.");
		}
		HideLoadingOverlay();
		HideSignInPopup();
	}

	/// <summary>
	/// A null payload means the slot has never been written. Otherwise the cloud progress is merged
	/// in, and the suit and mute settings are applied again because the merge may have changed
	/// them; the merged data can only turn muting on here, not off.
	/// </summary>
	void ProcessCloudData(byte[] cloudData)
	{
		if (cloudData == null) {
			Debug.Log("No data saved to the cloud yet...");
			return;
		}
		
		Debug.Log("Decoding cloud data from bytes.");
		GameProgress cloudProgress = GameProgress.FromBytes(cloudData);
		
		// merge the game progress
		Debug.Log("Merging with existing game progress.");
		mProgress.MergeWith(cloudProgress);

		ShopWearItem(mProgress.CurrentSuitId);

		if (mProgress.MusicMuted) {
			MuteMusic();
		}

		if (mProgress.SoundFXMuted) {
			MuteSoundFX();
		}
	}

	/// <summary>
	/// Slot 0 holds the whole progress blob; SaveToCloud writes the same slot.
	/// </summary>
	void LoadFromCloud() {
		if (androidMode) {
			Debug.Log("Loading game progress from the cloud.");
			((PlayGamesPlatform) Social.Active).LoadState(0, this);
		}
	}
	
	void SaveToCloud(){
		if (androidMode && Authenticated) {
			Debug.Log("Saving progress to the cloud...");
			((PlayGamesPlatform) Social.Active).UpdateState(0, mProgress.ToBytes(), this);
		}
	}

	/// <summary>
	/// Runs ReportAllProgress after every load, whether or not it succeeded, so local gains reach
	/// the services once the player is signed in.
	/// </summary>
	public void OnStateLoaded(bool success, int slot, byte[] data) {
		Debug.Log("Cloud load callback, success=" + success);
		if (success) {
			ProcessCloudData(data);
		} else {
			Debug.LogWarning("Failed to load from cloud. Network problems?");
		}
		
		mAuthenticating = false;

		ReportAllProgress();
	}
	
	/// <summary>
	/// A missing side counts as fresh progress. The returned merged bytes become the resolved state
	/// for the slot.
	/// </summary>
	public byte[] OnStateConflict(int slot, byte[] local, byte[] server) {
		Debug.Log("Conflict callback called. Resolving conflict.");
		GameProgress localProgress = local == null ? new GameProgress() : GameProgress.FromBytes(local);
		GameProgress serverProgress = server == null ? new GameProgress() : GameProgress.FromBytes(server);
		
		// resolve the conflict by just merging the two instances
		localProgress.MergeWith(serverProgress);
		
		// and return the merged data
		return localProgress.ToBytes();
	}

	public void OnStateSaved(bool success, int slot) {
		if (!success) {
			Debug.LogWarning("Failed to save state to the cloud.");
			mProgress.Dirty = true;
		}
	}
	
	public bool Authenticating {
		get { return mAuthenticating; }
	}
	
	/// <summary>
	/// Read from Social.Active on every access, so it always shows the current platform state.
	/// </summary>
	public bool Authenticated {
		get { return Social.Active.localUser.authenticated; }
	}

	/// <summary>
	/// Resets the PlayerPrefs flag so the next launch will not sign in silently.
	/// </summary>
	public void SignOut() {
		((PlayGamesPlatform) Social.Active).SignOut();
		PlayerPrefs.SetInt("runner-signed-in-before", 0);
		playerSignedInBefore = false;
		HideSignInPopup();
		ShowModalPopup("Signed out successfully.\nYou can sign in again at any time.");
	}

	// Show the leaderboards UI
	public void ShowLeaderboardUI() {
		if (Authenticated) {
	    	Social.ShowLeaderboardUI();
		} else if (androidMode) {
			ShowSignInPopup();
		} else {
			DoSignIn();
		}
	}

	// Show all UI
	public void ShowAchievementsUI() {
		if (Authenticated) {
	    	Social.ShowAchievementsUI();
		} else if (androidMode) {
			ShowSignInPopup();
		} else {
			DoSignIn();
		}
	}

	/// <summary>
	/// Posts four boards: best distance, best coins, their sum and total coins. For example, a best
	/// of 1200 m and 300 coins posts 1500 to the combined board. A board is posted only if its
	/// value beats the highest already posted this session.
	/// </summary>
	public void PostToLeaderboard() {
		if (Authenticated) {
			int newVal = mProgress.BestDistance;
			if ( newVal > mHighestPostedDistance) {
				string leaderboardId = androidMode ? GameConsts.PlayGamesLeaderboardBestDistanceId : GameConsts.LeaderboardBestDistanceId;
				Social.ReportScore(newVal, leaderboardId, (bool success) => {
					// callback
				});
				mHighestPostedDistance = newVal;
			}
			
			newVal = mProgress.BestCoins;
			if ( newVal > mHighestPostedCoins) {
				string leaderboardId = androidMode ? GameConsts.PlayGamesLeaderboardBestCoinsId : GameConsts.LeaderboardBestCoinsId;
				Social.ReportScore(newVal, leaderboardId, (bool success) => {
					// callback
				});
				mHighestPostedCoins = newVal;
			}
			
			newVal = mProgress.BestDistance + mProgress.BestCoins;
			if ( newVal > mHighestPostedDistanceAndCoins) {
				string leaderboardId = androidMode ? GameConsts.PlayGamesLeaderboardBestDistancePlusCoinsId : GameConsts.LeaderboardBestDistancePlusCoinsId;
				Social.ReportScore(newVal, leaderboardId, (bool success) => {
					// callback
				});
				mHighestPostedDistanceAndCoins = newVal;
			}
			
			newVal = mProgress.TotalCoins;
			if ( newVal > mHighestPostedTotalCoins) {
				string leaderboardId = androidMode ? GameConsts.PlayGamesLeaderboardBestCoinsTotalId : GameConsts.LeaderboardBestCoinsTotalId;
				Social.ReportScore(newVal, leaderboardId, (bool success) => {
					// callback
				});
				mHighestPostedTotalCoins = newVal;
			}
		}
	}

	/// <summary>
	/// The PlayerPrefs flag stops Start from showing the sign-in popup on later launches.
	/// </summary>
	public void SkipSignIn()
	{
		PlayerPrefs.SetInt("runner-skipped-sign-in", 1);
		HideSignInPopup();
	}
	
	public static bool iPhoneMode = false;

	/// <summary>
	/// On Android, a screen at most 720 pixels tall switches to the IPhone3 quality level (a
	/// 1280x720 screen qualifies); frame rate is capped at 60.
	/// </summary>
	void Awake() {
		bool lowRes = false;
		if (iPhoneMode == true) {
		} else if (androidMode == true) {
			if (Screen.currentResolution.height <= 720) {
				lowRes = true;		
			}
		} 

		if (lowRes) {
			QualitySettings.SetQualityLevel((int)GameQualityLevel.IPhone3, true);
		}

		Application.targetFrameRate = 60;
	}

	void Start () {
		// Time.timeScale is global and survives a scene reload, so a restart from the pause menu,
		// where it is 0, would otherwise stay frozen.
		Time.timeScale = 1.0f;
		// Static, so a powerup active before a reload would otherwise carry over.
		CurrentPowerup = PowerupTypes.none;

		NGUITools.SetActive(AchievementsBtn.gameObject, false);
		NGUITools.SetActive(AchievementsShadow.gameObject, false);
		NGUITools.SetActive(EndLevelAchievementsBtn.gameObject, false);
		NGUITools.SetActive(EndLevelAchievementsShadow.gameObject, false);
		// Desktop
		if (desktopOrWebMode) {
			NGUITools.SetActive(HighscoresBtn.gameObject, false);
			NGUITools.SetActive(HighscoresShadow.gameObject, false);
			NGUITools.SetActive(EndLevelHighscoresBtn.gameObject, false);
			NGUITools.SetActive(EndLevelHighscoresShadow.gameObject, false);
		}
		// iPhone
		if (iPhoneMode) {
			NGUITools.SetActive(QuitBtn.gameObject, false);
		}

		//initialize debug variables
		runner.INVINCIBILITY_MODE_OVERRIDE = INVINCIBILITY_MODE;

		//load shop arrays
		SuitItems = GameConsts.ShopItems.SuitItems.Clone() as ShopItem[];
		PowerupItems = GameConsts.ShopItems.PowerupItems.Clone() as ShopItem[];

		//setup audio
		MusicSource = mainCamera.gameObject.AddComponent<AudioSource>();
		MusicEffectsAudioSource = mainCamera.gameObject.AddComponent<AudioSource>();

		PowerupAudioSource = mainCamera.gameObject.AddComponent<AudioSource>();
		ObstacleAudioSource = mainCamera.gameObject.AddComponent<AudioSource>();
		GUIAudioSource = mainCamera.gameObject.AddComponent<AudioSource>();

		musicChannel.Add(MusicEffectsAudioSource);
		musicChannel.Add(MusicSource);

		soundFXChannel.Add(PowerupAudioSource);
		soundFXChannel.Add(GUIAudioSource);
		soundFXChannel.Add(ObstacleAudioSource);
		foreach (AudioSource channel in runner.audioSources) {
			soundFXChannel.Add(channel);
		}

		// Menu music loops until ActuallyStartRound stops it.
		MusicSource.clip = Honky;
		MusicSource.loop = true;
		MusicSource.Play();

		// Must be read before Authenticate, which uses playerSignedInBefore to decide on a silent
		// sign-in.
		if (PlayerPrefs.HasKey("runner-signed-in-before") && PlayerPrefs.GetInt("runner-signed-in-before") == 1) {
			playerSignedInBefore = true;
		}

		// Progress is loaded before sign-in because the cloud load that sign-in triggers merges
		// into mProgress.
		mProgress = GameProgress.LoadFromDisk();

		//Authenticate with Google Play Games
		Authenticate();

		// Android shows the popup unless the player skipped it before; other non-desktop platforms
		// sign in straight away.
		if (!Authenticated && !desktopOrWebMode) {
			if (androidMode) {
				if (!PlayerPrefs.HasKey("runner-skipped-sign-in") || PlayerPrefs.GetInt("runner-skipped-sign-in") == 0) {
					ShowSignInPopup();
				}
			} else {
				DoSignIn();
			}
		}

		// Puts the saved suit on the runner; ShopWearItem also saves and reports progress.
		ShopWearItem(mProgress.CurrentSuitId);
		
		tutorialCompleted = mProgress.TutorialCompleted;
		if (tutorialCompleted == false) {
			tutorialStage = TutorialStage.on;
		}
		
		obstacleManager.InitLevelGenerator();

		if (mProgress.MusicMuted) {
			MuteMusic();
		}
		
		if (mProgress.SoundFXMuted) {
			MuteSoundFX();
		}

		enterPressed = Input.GetButtonUp("Restart");
		// Acts on the intent set just before the reload: 1 from PauseRestart, 2 from shopClicked.
		switch (restartMode) {
			case 0 : {
				//Nothing going on, or normal start, so just display Main Menu
				break;
			}

			case 1 : {
				//Restart pressed, so skip the main menu
				StartRound(true);
				break;
			}
			
			case 2 : {
				//Shop button pressed, so skip the menu and display the shop
				shopClicked();
				break;
			}
		}
		restartMode = 0;
	}
	
	/// <summary>
	/// Nothing here runs while paused. In the menu, releasing Restart starts a round; enterPressed
	/// blocks only the frame right after a release it has already handled.
	/// </summary>
	void Update () {
		if (gamePaused == false) {
			//Menu
			if (inPlay == false && introPlaying == false && showLevelEnded == false) {
				if (enterPressed == false && Input.GetButtonUp("Restart")) {
					enterPressed = true;
					StartRound();
				} else {
					enterPressed = false;
				}

				// PadLeft gives fixed-width counters; for example, 42 is shown as 00042.
				StartCoinsText.text = mProgress.TotalWalletCoins.ToString().PadLeft(5, '0');
				StartDistanceText.text = "BEST: " + mProgress.BestDistance.ToString().PadLeft(5, '0') + "m";
				
				//Game in Play
			} else if (inPlay == true) {
				InGameCoinsText.text = runner.totalCoins.ToString().PadLeft(5, '0');
				InGameDistanceText.text = runner.distanceTraveled.ToString().PadLeft(5, '0') + "m";
				
				if (PowerupTimer > 0.0f) {
					// Time.deltaTime is scaled by timeScale, so dividing by it yields real
					// seconds. At timeScale 0.5, a 0.01 s scaled step counts as 0.02 s.
					PowerupTimer -= Time.deltaTime / Time.timeScale;
					
				} else if (CurrentPowerup != PowerupTypes.none) {
					if (CurrentPowerup == PowerupTypes.headStart) {
						// A head start has no timer, so this branch runs every frame once
						// PowerupTimer reaches 0, until the distance target is met.
						if (runner.distanceTraveled < headStartTarget) {
							// normalize the current time between 0 and 1 (it's a bell curve)
							float time = 1 - Mathf.Abs((((float)runner.distanceTraveled / headStartTarget) - 0.5f) * 2);

							// Extra speed peaks at 0.45 times the target; for target 500 it peaks
							// at 225. Pitch rises to 5 at the peak, which ChangeSoundPitch allows
							// as its maximum.
							runner.walkSpeedModifier = headStartTarget * 0.45f * time;
							ChangeSoundPitch(1.0f + 4.0f * time);
						} else {
							runner.ToggleHeadStartMode(false);
							runner.walkSpeedModifier = 0;
							mainCamera.ToggleDamping(true);
							headStartTarget = 0;
							CurrentPowerup = PowerupTypes.none;
							ChangeTimeScale(1.0f);
						}
					} else if (CurrentPowerup == PowerupTypes.slowMo) {
						StopSlowMo();
					} else if (CurrentPowerup == PowerupTypes.invincible) {
						StopInvincible();
					} else if (CurrentPowerup == PowerupTypes.coinMagnet) {
						StopCoinMagnet();
					}
				}
			} 
			
			//update in-game vars
			if (inPlay == true || introPlaying == true) {
				
				UpdateLightColor();
				UpdateVignetteColor();
				// UpdateTimeScale is skipped during a head start so that its pitch and time scale
				// do not overwrite the curve above.
				if (CurrentPowerup != PowerupTypes.headStart) {
					UpdateTimeScale();
				}
				
				// During the intro, LBIntro plays once after musicIntroDelay. When it ends, the
				// block below starts LBLoop on loop.
				if (introPlaying == true && musicChangeTimer>0f) {
					musicChangeTimer -= Time.deltaTime;
					if (musicChangeTimer <= 0f && !MusicSource.isPlaying) {
						MusicSource.clip = LBIntro;
						MusicSource.loop = false;
						MusicSource.Play();
					}
				}
				// A source paused by EndRound or ReviveStart reports isPlaying false; the
				// levelEnded and reviving checks stop the loop from restarting during death or a
				// revive.
				if (musicChangeTimer <= 0f && levelEnded != true && !MusicSource.isPlaying && !reviving) {
					MusicSource.clip = LBLoop;
					MusicSource.loop = true;
					MusicSource.Play();
				}
			}
			
			//Time to show level end
			if (levelEnded == true && showLevelEnded == false) {
				levelEndedTimeout -= Time.deltaTime;
				if (levelEndedTimeout <= 0f) {
					showLevelEnded = true;
					
					ShowEndLevelGUI();
				}
			}
		}
	}
	
	/// <summary>
	/// SetRoundProgress records the round and sets the new-best flags that the labels below read;
	/// progress is saved and reported before the screen is built.
	/// </summary>
	public void ShowEndLevelGUI() {
		int RoundEndDistance = runner.distanceTraveled;
		int RoundEndCoins = runner.totalCoins;

		mProgress.SetRoundProgress(RoundEndDistance, RoundEndCoins);
		SaveProgress();
		ReportAllProgress();
		
//		END LEVEL MENU GUI
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		EndLevelMenu.gameObject.SetActive(true);
		
		EndLevelDistance.text = mProgress.RoundEndDistance.ToString().PadLeft(5, '0') + "m";
		NGUITools.SetActive(EndLevelDistanceNewBest.gameObject, mProgress.LastRoundWasBestDistance);

		EndLevelCoins.text = mProgress.RoundEndCoins.ToString().PadLeft(5, '0');
		NGUITools.SetActive(EndLevelCoinsNewBest.gameObject, mProgress.LastRoundWasBestCoins);
		
		EndLevelTotalCoins.text = mProgress.TotalWalletCoins.ToString().PadLeft(5, '0');
		
		EndLevelBanner.text = GameConsts.EndLevelExclamations[Random.Range(0,GameConsts.EndLevelExclamations.Length)];
		
		// Pitch and volume are reset because StartAlert randomises GUIAudioSource's pitch.
		if (!mProgress.SoundFXMuted) {
			GUIAudioSource.pitch = 1.0f;
			GUIAudioSource.volume = 1.0f;
			GUIAudioSource.PlayOneShot(runner.negativeResultSounds[Random.Range(0,runner.negativeResultSounds.Length)]);
		}
	}
				

	/// <summary>
	/// Playing the menu tweens in reverse brings the start menu back.
	/// </summary>
	public void ShowStartMenu() {
		UITweener[] tweeners = StartMenu.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in tweeners) {
			tweener.PlayReverse();
		}
	}
	
	/// <summary>
	/// Pauses on any pause or focus event during play or intro; focusStatus is ignored, so gaining
	/// focus also pauses.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (inPlay || introPlaying) {
				PauseGame();
		}
	}
	
	void OnApplicationFocus(bool focusStatus) {
		if (inPlay || introPlaying) {
				PauseGame();
		}
	}
	
	/// <summary>
	/// Time scale 0 freezes movement and scaled timers; the screen is allowed to sleep again.
	/// </summary>
	public void PauseGame() {
		gamePaused = true;
		Time.timeScale = 0.0f;

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		MusicSource.Pause();
		PauseMenu.gameObject.SetActive(true);
		UITweener[] tweeners = PauseMenu.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in tweeners) {
			tweener.PlayForward();
		}
	}
	
	/// <summary>
	/// Time scale goes straight to 1. Outside a head start, the next UpdateTimeScale sets it back
	/// to the value of the running lerp, which restores slow motion.
	/// </summary>
	public void ResumePauseGame() {
		gamePaused = false;
		Time.timeScale = 1.0f;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		MusicSource.Play();

		UITweener[] tweeners = PauseMenu.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in tweeners) {
			tweener.PlayReverse();
		}
	}
	
	/// <summary>
	/// Restart reloads the scene, and Start then sees mode 1 and begins a round at once.
	/// </summary>
	public void PauseRestart() {
		restartMode = 1;
		Restart();
	}
	
	/// <summary>
	/// The reload leaves restartMode at 0, so Start shows the main menu.
	/// </summary>
	public void PauseQuit() {
		Restart();
	}

	/// <summary>
	/// During or after a round, the shop is opened by reloading the scene with mode 2 so it starts
	/// from a fresh menu. From the menu, tween group 1 plays forward first. Each suit and powerup
	/// gets one row, and each grid ends with a promo row.
	/// </summary>
	public void shopClicked() {
		if (inPlay || levelEnded) {
			restartMode = 2;
			Restart();
			return;
		} else {
			UITweener[] tweeners = StartMenu.GetComponentsInChildren<UITweener>();
			foreach (UITweener tweener in tweeners) {
				if (tweener.tweenGroup == 1) {
					tweener.PlayForward();
				}
			}
		}

		GameObject ShopItemsInstance = NGUITools.AddChild(GUIMover.gameObject, ShopItemsResource);
		ShopItemsInstance.name = ShopItemsResource.name;

		ShopItems popup = ShopItemsInstance.GetComponent<ShopItems>();

		GameObject ShopItemRow = (GameObject)Resources.Load("GUI/ShopItems/SuitItemRow");
		
		popup.suitScrollView.ResetPosition();
		suitItemArray = new List<ShopItem>();
		int index = 0;
		foreach (ShopItem item in SuitItems) {
			GameObject newRow = NGUITools.AddChild(popup.suitGrid.gameObject, ShopItemRow);
			// The index prefix gives each row a distinct name.
			newRow.name = index + ShopItemRow.name;
			
			item.shopItemRow = newRow.GetComponent<ShopItemRow>();
			item.shopItemRow.Init(item, this, mProgress.GetNumPurchased(item.id));
			
			// Marks the suit currently worn.
			if (mProgress.CurrentSuitId == item.id) {
				item.shopItemRow.SetWearing(true);
			}
			
			suitItemArray.Add(item);

			index++;
		}
		GameObject ShopItemRowPromo = (GameObject)Resources.Load("GUI/ShopItems/SuitItemRowPromo");
		GameObject newRowPromo = NGUITools.AddChild(popup.suitGrid.gameObject, ShopItemRowPromo);
		newRowPromo.name = index + ShopItemRowPromo.name;
		index++;
		
		popup.suitGrid.Reposition();
		
		// Background height is 24 plus one cell per row, promo row included; 5 suits plus the
		// promo row with 100-pixel cells gives 624.
		int height = 24 + (index * (int)popup.suitGrid.cellHeight);
		popup.suitBackgroundSprite.height = height;
		popup.suitScrollView.ResetPosition();
		popup.suitScrollView.ResetPosition();

		powerupItemArray = new List<ShopItem>();
		index = 0;
		foreach (ShopItem item in PowerupItems) {
			GameObject newRow = NGUITools.AddChild(popup.powerupGrid.gameObject, ShopItemRow);
			newRow.name = index + ShopItemRow.name;
			
			item.shopItemRow = newRow.GetComponent<ShopItemRow>();
			item.shopItemRow.Init(item, this, mProgress.GetNumPurchased(item.id));
			
			powerupItemArray.Add(item);
			index++;
		}
		newRowPromo = NGUITools.AddChild(popup.powerupGrid.gameObject, ShopItemRowPromo);
		newRowPromo.name = index + ShopItemRowPromo.name;
		index++;
		
		popup.powerupGrid.Reposition();

		height = 24 + (index * (int)popup.powerupGrid.cellHeight);
		popup.powerupBackgroundSprite.height = height;
		popup.powerupScrollView.ResetPosition();
	}

	/// <summary>
	/// Suits are searched before powerups, so an id found in both resolves to the suit. Returns
	/// null when no item matches.
	/// </summary>
	private ShopItem GetShopItemWithID(int itemID) {
		for (int i = 0; i < SuitItems.Length; i++) {
			if (SuitItems[i].id == itemID) {
				return SuitItems[i];
			}
		}
		for (int i = 0; i < PowerupItems.Length; i++) {
			if (PowerupItems[i].id == itemID) {
				return PowerupItems[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches powerups first. An unknown id returns 0, so no bonus duration is added.
	/// </summary>
	private float GetShopItemLevelIncrementWithID(int itemID) {
		for (int i = 0; i < PowerupItems.Length; i++) {
			if (PowerupItems[i].id == itemID) {
				return PowerupItems[i].levelIncrement;
			}
		}
		for (int i = 0; i < SuitItems.Length; i++) {
			if (SuitItems[i].id == itemID) {
				return SuitItems[i].levelIncrement;
			}
		}
		return 0f;
	}
	
	/// <summary>
	/// Price rises with each copy owned: base 100, increment 50 and 2 owned give 200. An unknown id
	/// is ignored without any message.
	/// </summary>
	public void ShopBuyItem(int itemID) {
		ShopItem item = GetShopItemWithID(itemID);
		if (item != null) {
			
			int actualPrice = item.price + (item.priceIncrement * mProgress.GetNumPurchased(itemID));
			if (mProgress.TotalWalletCoins >= actualPrice || SHOP_IS_FREE == true) {
				GUIAudioSource.PlayOneShot(ShopBuySound);
				
				mProgress.TotalWalletCoins -= actualPrice;
				UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
				mProgress.AddPurchase(itemID, 1);
				SaveProgress();
				ReportAllProgress();
				item.shopItemRow.SetNumPurchased(mProgress.GetNumPurchased(itemID));
			} else {
				ShowModalPopup("You don't have enough coins yet!");
			}

		}

	}
	
	/// <summary>
	/// Id 0 can be worn without buying it. Rows exist only after the shop has been opened, hence
	/// the null checks. Progress is saved and reported even when the suit did not change.
	/// </summary>
	public void ShopWearItem(int itemID) {
		if (itemID == 0 || mProgress.GetNumPurchased(itemID) > 0) {
			foreach(ShopItem item in SuitItems) {
				if (item.id == itemID) {
					runner.SetTexture(item.skinTexture);
					mProgress.CurrentSuitId = itemID;

					if (item.shopItemRow != null) {
						item.shopItemRow.SetWearing(true);
					}
				} else {
					if (item.shopItemRow != null && item.shopItemRow.Wearing) {
						item.shopItemRow.SetWearing(false);
					}
				}
			}

			SaveProgress();
			ReportAllProgress();
		}
	}
	
	/// <summary>
	/// Uses a random OK label from GameConsts, upper-cased.
	/// </summary>
	public void ShowModalPopup(string title) {
		DoShowModalPopup(title, GameConsts.ModalPopupOkText[Random.Range(0,GameConsts.ModalPopupOkText.Length)].ToUpper());
	}

	public void ShowModalPopup(string title, string buttonText) {
		DoShowModalPopup(title, buttonText);
	}

	private void DoShowModalPopup(string title, string buttonText) {
		GameObject ModalPopupInstance = NGUITools.AddChild(GUIMover.gameObject, ModalPopupResource);
		ModalPopupInstance.name = ModalPopupResource.name;
		ModalPopupInstance.GetComponent<ModalPopup>().Title = title;
		ModalPopupInstance.GetComponent<ModalPopup>().ButtonText = buttonText;
	}

	/// <summary>
	/// Outside the tutorial a death ends the round. Setting PowerupTimer to 0 lets Update stop the
	/// active powerup on the next frame, since inPlay is still true.
	/// </summary>
	public void EndRound() {
		if (tutorialCompleted == true) {
			MusicEffectsAudioSource.PlayOneShot(LevelEndScratches[Random.Range(0, LevelEndScratches.Length)]);
			
			MusicSource.Pause();
			PowerupTimer = 0.0f;
			levelEnded = true;
			levelEndedTimeout = 3f;
			
					// The dead menu appears only if the revive is unused; its revive button shows
					// only if item 1 is owned.
					if (ReviveUsed == false) {
						//Display the dead menu
						
						NGUITools.SetActive(Revive.gameObject, mProgress.GetNumPurchased(1) > 0);
						NGUITools.SetActive(DeadMenu.gameObject, true);
					}
		} else {
			// In the tutorial a death counts as a failed challenge, which starts the retry text.
			TutorialChallengeEnded(false);
		}
	}

	/// <summary>
	/// Reloading resets every instance field; only statics and global settings such as
	/// Time.timeScale carry over.
	/// </summary>
	private void Restart() {
		Application.LoadLevel(Application.loadedLevelName);
	}

	public void ShowDebugPopup(string message) {
		debugPopupQueue.Add(message);
	}

	public void StartRound() {
		ActuallyStartRound(false);
	}

	public void StartRound(bool fromRestart) {
		ActuallyStartRound(fromRestart);
	}
	
	/// <summary>
	/// When fromRestart is set the menu was never shown, so it is hidden at once; otherwise
	/// IntroComplete hides it later. In-game tweens in group 2 play now, and the rest are reset to
	/// wait for showInGameMenu.
	/// </summary>
	private void ActuallyStartRound(bool fromRestart) {
		
		runner.GameStart();
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		if (fromRestart) {
			NGUITools.SetActive(StartMenu.gameObject, false);
		}
		
		NGUITools.SetActive(InGameMenu.gameObject, true);
		
		UITweener[] tweeners = InGameMenu.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in tweeners) {
			if (tweener.tweenGroup != 2) {
				tweener.ResetToBeginning();
			} else {
				tweener.PlayForward();
			}
		}

		introPlaying = true;

		//Setup audio
		MusicEffectsAudioSource.PlayOneShot(LevelStartScratch);
		
		MusicSource.Stop();
		// Menu music stops here; the intro track waits musicIntroDelay seconds, counted in Update.
		musicChangeTimer = musicIntroDelay;

		// Head-start buttons appear only after the tutorial, each one only if its item (2, 3 or 4)
		// is owned.
		if (tutorialCompleted) {
			NGUITools.SetActive(Headstart1.gameObject, mProgress.GetNumPurchased(2) > 0);
			NGUITools.SetActive(Headstart2.gameObject, mProgress.GetNumPurchased(3) > 0);
			NGUITools.SetActive(Headstart3.gameObject, mProgress.GetNumPurchased(4) > 0);

			NGUITools.SetActive(Headstarts.gameObject, true);
		}
	}

	/// <summary>
	/// Switches from intro to play. If a head start was picked during the intro, camera damping is
	/// turned off until it ends. If none was picked, the head-start panel is tweened away. A fresh
	/// tutorial begins its first step here.
	/// </summary>
	public void IntroComplete() {
		inPlay = true;
		introPlaying = false;

		obstacleManager.inPlay = true;
		
		NGUITools.SetActive(StartMenu.gameObject, false);
		
		if (CurrentPowerup == PowerupTypes.headStart) {
			mainCamera.ToggleDamping(false);
		}
		mainCamera.GoToIndoorCamera();

		if (tutorialCompleted) {
			showInGameMenu();
			if (headStartTarget == 0) {
				HeadstartsTweener.GetComponent<UITweener>().PlayReverse();
			}
		} else {
			if (tutorialSection == 0) {
				TutorialGoNext();
			}
		}
	}

	/// <summary>
	/// Section 0 shows the start steps. Sections 1 to 3 each spawn a challenge when tutorialTextNum
	/// reaches 2; a failure leaves 3, which shows the retry text and goes back to 2 to spawn again.
	/// A success jumps to 4, past the retry text. After the end steps of section 4 run out, the
	/// section becomes 5 and the tutorial completes.
	/// </summary>
	public void TutorialGoNext() {
		if (tutorialTextArray == null) {
			tutorialTextNum = 0;
			tutorialTextArray = GameConsts.TutorialStartSteps;
		} else if (tutorialTextNum == tutorialTextArray.Length) {
			tutorialTextNum = 0;
			tutorialSection++;
		}

		switch (tutorialSection) {
		case 1:
			tutorialTextArray = GameConsts.TutorialJumpSteps;
			break;
		case 2:
			tutorialTextArray = GameConsts.TutorialSlideSteps;
			break;
		case 3:
			tutorialTextArray = GameConsts.TutorialGlideSteps;
			break;
		case 4:
			tutorialTextArray = GameConsts.TutorialEndSteps;
			break;
		}
		
		if (tutorialSection == 1 && tutorialTextNum == 2) {
			//jump challenge
			tutorialStage = TutorialStage.jump;

			// Before spawning a challenge again after a failure, the dead runner is revived and
			// the old obstacles are cleared.
			if (runner.alive == false) {
				ReviveStart();
				obstacleManager.destroyAllObstacles();
			}
			obstacleManager.SpawnTutorialChallenge("jump");
		} else if (tutorialSection == 2 && tutorialTextNum == 2) {
			//slide challenge
			tutorialStage = TutorialStage.slide;

			if (runner.alive == false) {
				ReviveStart();
				obstacleManager.destroyAllObstacles();
			}
			obstacleManager.SpawnTutorialChallenge("slide");
		} else if (tutorialSection == 3 && tutorialTextNum == 2) {
			//glide challenge
			tutorialStage = TutorialStage.glide;

			if (runner.alive == false) {
				ReviveStart();
				obstacleManager.destroyAllObstacles();
			}
			obstacleManager.SpawnTutorialChallenge("glide");
		} else if (tutorialSection > 0 && tutorialSection < 4 && tutorialTextNum == 3) {
			ShowTutorialText(tutorialTextArray[tutorialTextNum]);
			// Set to 1 so that the increment below makes it 2, and the next call spawns the
			// challenge again.
			tutorialTextNum = 1;
		} else if (tutorialSection > 4) {
			//end
			tutorialCompleted = mProgress.TutorialCompleted = true;
			SaveProgress();
			tutorialStage = TutorialStage.off;
			// The current x position becomes the runner's new starting x once the tutorial ends.
			runner.initialPositionX = runner.transform.position.x;
			obstacleManager.TutorialComplete();
			showInGameMenu();
		} else {
			ShowTutorialText(tutorialTextArray[tutorialTextNum]);
		}

		tutorialTextNum++;
	}
	
	public void TutorialChallengeEnded(bool result) {
		if (result == true) {
			tutorialTextNum = 4;
		}
		TutorialGoNext();
	}

	void ShowTutorialText(string text){
		GameObject TutorialTextMenu = NGUITools.AddChild(GUIMover.gameObject, TutorialTextResource);
		TutorialTextMenu.name = TutorialTextResource.name;
		
		TutorialText textBox = TutorialTextMenu.GetComponent<TutorialText>();
		// The text box gets a reference back to this manager.
		textBox.gm = this;
		
		textBox.text = text;
		
	}
		
	/// <summary>
	/// Clears the saved flag and reloads, so Start turns the tutorial on again.
	/// </summary>
	public void ResetTutorial() {
		tutorialCompleted = mProgress.TutorialCompleted = false;
		SaveProgress();
		Restart();
	}
	
	void showInGameMenu() {
		UITweener[] tweeners = InGameMenu.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in tweeners) {
			tweener.PlayForward();
		}
	}
	
	/// <summary>
	/// Coins go to the runner; the three powerup types start their effects; any other type is
	/// ignored.
	/// </summary>
	public void Collected(CollectableScript collectable) {
		switch(collectable.collectableType) {
			case CollectableScript.CollectableType.Coin: {
				runner.CoinCollect(collectable.transform.position);
				break;
		 	}
			case CollectableScript.CollectableType.SlowMo: {
				GoSlowMo(collectable);
				break;
			}
			case CollectableScript.CollectableType.Invincible: {
				GoInvincible();
				break;
			}
			case CollectableScript.CollectableType.CoinMagnet: {
				GoCoinMagnet(collectable);
				break;
			}
		}
	}

	/// <summary>
	/// Starts from the current scale, so a change made mid-fade continues smoothly.
	/// </summary>
	private void ChangeTimeScale(float newTimeScale) {
		timeScaleLerpT = 0.0f;
		timeScaleTarget = newTimeScale;
		timeScaleStart = Time.timeScale;
	}
	
	/// <summary>
	/// T grows at lerpSpeed per real second, so with speed 1 a fade takes about one second. Halfway
	/// from 1 to 0.5 gives 0.75. Pitch follows the time scale so the audio slows with the game.
	/// </summary>
	private void UpdateTimeScale() {
		if (timeScaleLerpT > 1.0f) {
			timeScaleLerpT = 1.0f;
		}
		
		float lerp = Mathf.Lerp (timeScaleStart, timeScaleTarget, timeScaleLerpT); 
		Time.timeScale = lerp;
		ChangeSoundPitch(lerp); 
		timeScaleLerpT += timeScaleLerpSpeed * (Time.deltaTime / Time.timeScale);
	}
	
	/// <summary>
	/// Pitch is capped at 5. The FX list is walked backwards so that removing entries for destroyed
	/// sources, such as a replaced runner's, skips nothing; Unity's == reports a destroyed source
	/// as null.
	/// </summary>
	private void ChangeSoundPitch(float newPitch) {
		if (newPitch > 5.0f) newPitch = 5.0f;
		foreach(AudioSource channel in musicChannel) {
			channel.pitch = newPitch;
		}
		if (soundFXChannel != null && soundFXChannel.Count > 0) {
			for (int i = soundFXChannel.Count - 1; i >= 0; i--) {
				AudioSource channel = soundFXChannel[i];
				if (channel == null) {
					soundFXChannel.RemoveAt(i);
				} else {
					channel.pitch = newPitch;
				}
			}
		}
	}
	
	/// <summary>
	/// The fade starts from the sprite's current colour; StopSlowMo later fades back to the start
	/// colour recorded here.
	/// </summary>
	private void ChangeVignetteColor(Color newColor) {
		vignetteLerpT = 0.0f;
		vignetteTargetColor = newColor;
		vignetteStartColor = Vignette.color;
	}
	
	private void UpdateVignetteColor() {
		if (vignetteLerpT > 1.0f) {
			vignetteLerpT = 1.0f;
		}
		
		Vignette.color = Color.Lerp(vignetteStartColor, vignetteTargetColor, vignetteLerpT); 
		vignetteLerpT += vignetteLerpSpeed * (Time.deltaTime / Time.timeScale);
	}
	
	private void ChangeLightColor(Color newColor) {
		colorLerpT = 0.0f;
		lightTargetColor = newColor;
		lightStartColor = MainDirectionalLight.color;
	}
	
	private void UpdateLightColor() {
		if (colorLerpT > 1.0f) {
			colorLerpT = 1.0f;
		}
		
		MainDirectionalLight.color = Color.Lerp(lightStartColor, lightTargetColor, colorLerpT); 
		colorLerpT += colorLerpSpeed * (Time.deltaTime / Time.timeScale);
	}
	
	/// <summary>
	/// Moves the music volume toward its target by musicVolumeIncrement per real second, without
	/// overshooting. From 1 to 0.2 at 0.5 per second takes 1.6 s.
	/// </summary>
	private void UpdateMusicVolume() {
		if ((musicVolumeTarget < MusicSource.volume)) {
			MusicSource.volume -= musicVolumeIncrement * (Time.deltaTime / Time.timeScale);
			if (musicVolumeTarget > MusicSource.volume) {
				MusicSource.volume = musicVolumeTarget;
			}
		} else if (musicVolumeTarget > MusicSource.volume) {
			MusicSource.volume += musicVolumeIncrement * (Time.deltaTime / Time.timeScale);
			if (musicVolumeTarget < MusicSource.volume) {
				MusicSource.volume = musicVolumeTarget;
			}
		}
	}

	/// <summary>
	/// Each head start uses up one item (ids 2, 3 and 4) and runs 250, 500 or 1000 distance units;
	/// the headStartTarget check stops a second one.
	/// </summary>
	public void HeadStart1() {
		if (headStartTarget == 0) {
			mProgress.RemovePurchase(2, 1);
			DoHeadStart(250);
		}
	}

	public void HeadStart2() {
		if (headStartTarget == 0) {
			mProgress.RemovePurchase(3, 1);
			DoHeadStart(500);
		}
	}

	public void HeadStart3() {
		if (headStartTarget == 0) {
			mProgress.RemovePurchase(4, 1);
			DoHeadStart(1000);
		}
	}
	
	/// <summary>
	/// No PowerupTimer is set; Update's expiry branch drives the speed curve until the distance
	/// target is reached.
	/// </summary>
	private void DoHeadStart(int target) {
		HeadstartsTweener.GetComponent<UITweener>().PlayReverse();
		
		runner.ToggleHeadStartMode(true);
		headStartTarget = target;
		CurrentPowerup = PowerupTypes.headStart;
	}

	/// <summary>
	/// Clearing levelEnded stops the end-screen countdown, and reviving keeps the loop music from
	/// restarting. One revive item is used only after the tutorial.
	/// </summary>
	public void ReviveStart() {
		if (ReviveUsed == false) {
			levelEnded = false;
			reviving = true;
			// Revive item id 1 is consumed only after the tutorial; the tutorial's revives, triggered
			// by TutorialGoNext rather than by the player, are free.
			if (tutorialCompleted) {
				mProgress.RemovePurchase(1, 1);
			}
			
			obstacleManager.destroyAllPowerups();
			
			MusicSource.Pause();
			PowerupAudioSource.PlayOneShot(ReviveWhistle);
			
			DeadMenuTweener.GetComponent<UITweener>().PlayReverse();

			ReviveUsed = tutorialCompleted;
			runner.Revive();
		}
	}

	/// <summary>
	/// Swaps in a fresh runner from backupRunnerResource, copying its position, settings and coin
	/// count, and destroys the old one with its ragdoll parts. The new runner's sources join the FX
	/// channel and are muted if needed; the old ones are pruned later by ChangeSoundPitch. After
	/// the tutorial, the runner gets 5 seconds of invincibility.
	/// </summary>
	public void ReviveLiftComplete() {
		mainCamera.alreadyStarted = true;
		
		GameObject go = (GameObject)Instantiate(backupRunnerResource);
		Runner newRunner = go.GetComponent<Runner>();
		newRunner.name = "Runner";
		
		newRunner.reinit(this, mainCamera, runner.transform.position, runner.initialPositionX, runner.walkSpeed, runner.walkAccelaration, runner.spine1_loResSpine1, runner.blobShadow, runner.blobShadowOrigin, runner.leftFootInvincibleSounds, runner.rightFootInvincibleSounds, runner.negativeResultSounds);
		newRunner.SetTexture(GetShopItemWithID(mProgress.CurrentSuitId).skinTexture);
		newRunner.totalCoins = runner.totalCoins;
		
		Destroy(runner.ragdollBriefcase);
		Destroy(runner.ragdollBrolly);
		Destroy(runner.gameObject);

		runner = newRunner;
		obstacleManager.setNewRunnerInstance( newRunner );

		foreach (AudioSource channel in runner.audioSources) {
			soundFXChannel.Add(channel);
		}
		if (soundFXMuted) {
			ToggleChannelVolume(soundFXChannel, false);
		}

		if (tutorialCompleted) {
			GoInvincible(5f);
		}
		
		MusicSource.Play();
		reviving = false;
		levelEnded = false;
	}

	/// <summary>
	/// Ignored during a head start. Duration is 10 s plus owned copies of item 5 times its
	/// increment: 2 owned at 2.5 gives 15 s.
	/// </summary>
	private void GoSlowMo(CollectableScript collectable) {
		if (headStartTarget == 0) {
			ChangeTimeScale(0.5f);
			ChangeLightColor(SlowMoLightColor);
			// Only the colour channels change at once, with alpha kept, so the fade that follows
			// changes only the alpha.
			Vignette.color = new Color(SlowMoVignetteColor.r, SlowMoVignetteColor.g, SlowMoVignetteColor.b, Vignette.color.a);
			ChangeVignetteColor(SlowMoVignetteColor);
			CurrentPowerup = PowerupTypes.slowMo;
			PowerupTimer = 10f + (mProgress.GetNumPurchased(5) * GetShopItemLevelIncrementWithID(5));

			PowerupAudioSource.PlayOneShot(SlowMoIn);
			runner.ToggleSlowMoParticles(true);
		}
	}
	
	private void StopSlowMo() {
		CurrentPowerup = PowerupTypes.none;
		runner.ToggleSlowMoParticles(false);
		// vignetteStartColor is the tint with its pre-slow-mo alpha, so this fades the alpha back
		// while keeping the tint.
		ChangeVignetteColor( vignetteStartColor );
		ChangeLightColor( defaultLightColor );
	    ChangeTimeScale(1.0f);
		if (!levelEnded) {
			PowerupAudioSource.PlayOneShot(SlowMoOut);
		}
	}

	/// <summary>
	/// A timer of 0 means the shop duration: 10 s plus the bonus for item 6. The revive passes 5
	/// directly.
	/// </summary>
	private void GoInvincible(float timer = 0) {
		if (headStartTarget == 0) {
			CurrentPowerup = PowerupTypes.invincible;
			if (timer == 0.0f) {
				PowerupTimer = 10f + (mProgress.GetNumPurchased(6) * GetShopItemLevelIncrementWithID(6));
			} else {
				PowerupTimer = timer;
			}
			runner.ToggleInvincible(true);
		}
	}
	
	private void StopInvincible() {
		CurrentPowerup = PowerupTypes.none;
		runner.ToggleInvincible(false);
		runner.ToggleInvincibleParticles(false);
		runner.ResetTexture();
	}

	/// <summary>
	/// The loop clip first plays when the intro clip ends, then replays every loop length until
	/// StopCoinMagnet cancels it. Duration uses item 7.
	/// </summary>
	private void GoCoinMagnet(CollectableScript collectable) {
		if (headStartTarget == 0) {
			CurrentPowerup = PowerupTypes.coinMagnet;
			PowerupTimer = 10f + (mProgress.GetNumPurchased(7) * GetShopItemLevelIncrementWithID(7));
			PowerupAudioSource.PlayOneShot(CoinMagnetIn);
			InvokeRepeating("StartMagnetSoundLoop", CoinMagnetIn.length, CoinMagnetLoop.length);
			runner.ToggleCoinMagnetParticles(true);
		}
	}
	
	/// <summary>
	/// Stops the previous one-shot before playing the loop again.
	/// </summary>
	void StartMagnetSoundLoop() {
		PowerupAudioSource.Stop();
		PowerupAudioSource.PlayOneShot(CoinMagnetLoop);
	}
	
	/// <summary>
	/// The repeat is cancelled first, so the loop cannot start again after the closing clip.
	/// </summary>
	private void StopCoinMagnet() {
		CurrentPowerup = PowerupTypes.none;
		runner.ToggleCoinMagnetParticles(false);
		CancelInvoke("StartMagnetSoundLoop");
		PowerupAudioSource.Stop();
		PowerupAudioSource.PlayOneShot(CoinMagnetOut);
	}
	
	/// <summary>
	/// Places the alert at the right edge of the UI view, at the height where the obstacle appears
	/// on screen: world to screen through the main camera, then screen to world through the UI
	/// camera, keeping only y. The fade starts timeToImpact − 1 seconds in, so the alert disappears
	/// about a second before impact.
	/// </summary>
	public void StartAlert(Vector3 obstaclePosition, float timeToImpact, AudioClip[] alertSounds) {
		
		GameObject AlertInstance = NGUITools.AddChild(AlertsContainer.gameObject, AlertSpriteResource);
		AlertInstance.name = AlertSpriteResource.name;
		UISprite Alert = AlertInstance.GetComponent<UISprite>();
		
		Vector3 worldRight = UICamera.currentCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));
		Vector2 outputPos = (Vector2)Camera.main.WorldToScreenPoint(obstaclePosition);
		float yValue = UICamera.currentCamera.ScreenToWorldPoint(outputPos).y;
		
		Alert.transform.position = new Vector3(worldRight.x, yValue, 0.0f);
		TweenAlpha tweenAlpha = TweenAlpha.Begin(AlertInstance, 0.1f, 0f);
		tweenAlpha.delay = timeToImpact - 1;
		// The delay follows the game's time scale, so in slow motion it matches the obstacle's
		// slower approach.
		tweenAlpha.ignoreTimeScale = false;
		EventDelegate.Add(tweenAlpha.onFinished, onAlertFinishedHandler);
		
		// No alert sound during a head start; when muted, the sound still plays but at volume 0.
		if (alertSounds != null && alertSounds.Length > 0 && CurrentPowerup != PowerupTypes.headStart) {
			GUIAudioSource.pitch = Random.Range(0.9f, 1.0f);
			GUIAudioSource.volume = soundFXMuted ? 0f : 1.0f;
			GUIAudioSource.PlayOneShot(alertSounds[Random.Range(0,alertSounds.Length)]);
		}
	}
	
	/// <summary>
	/// The array must have at least one clip; Random.Range picks one by index.
	/// </summary>
	public void PlayObstacleDeathSound(AudioClip[] deathSounds) {
		ObstacleAudioSource.pitch = Random.Range(0.9f, 1.0f);
		ObstacleAudioSource.volume = soundFXMuted ? 0f : 0.8f;
		ObstacleAudioSource.PlayOneShot(deathSounds[Random.Range(0,deathSounds.Length)]);
	}

	public void onAlertFinishedHandler() {
		// UITweener.current is the tweener whose onFinished is firing, so each alert destroys
		// itself.
		Destroy(UITweener.current.gameObject);
	}

	/// <summary>
	/// Fills width × height pixels with one colour; Apply uploads the pixels to the texture.
	/// </summary>
	private Texture2D MakeTex(int width, int height, Color col) {
		Color[] pix = new Color[width * height];
		for(int i = 0; i < pix.Length; i++) {
			pix[i] = col;
		}
		
		Texture2D result = new Texture2D(width, height);
		result.SetPixels(pix);
		result.Apply();
		return result;
	}	
}
