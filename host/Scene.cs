// The scene and the assets, made in code: no engine loads a scene file here. The objects are made
// in the scene's order (the scripts' Start order depends on it); public fields the scene would fill
// get blank objects of their type; the buttons run what a player's tap on them reaches.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
	/// <summary>
	/// Builds the game's scene and its assets in code, at each start and each level load. Build
	/// keeps Engine.building set while it makes the camera, the runner, the obstacle manager, the
	/// game manager with its interface and popups, and the light, filling every public field the
	/// scripts read. Only then does it call Engine.AwakeTree on each root, so no Awake runs before
	/// the wiring is finished. The popups, the spare runner, the brolly and briefcase models and
	/// whatever Asset returns to Resources.Load are made with Engine.makingAssets set. Small
	/// helpers make the children, labels, buttons and fades, whose names are the ones GameHost's
	/// commands match.
	/// </summary>
	public static class Scene {
		/// <summary>
		/// Each clip is a blank AudioClip with only a name; Clips wraps one in a one-element array.
		/// </summary>
		static AudioClip Clip(string name) { return new AudioClip { name = name }; }
		static AudioClip[] Clips(string name) { return new[] { Clip(name) }; }

		/// <summary>
		/// Positions are local, and z is always 0. Every named piece is made through this helper,
		/// so these names are what Click, Hit and Show match.
		/// </summary>
		static GameObject Child(GameObject parent, string name, float x = 0, float y = 0) {
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.localPosition = new Vector3(x, y, 0);
			return go;
		}

		/// <summary>
		/// Makes the child and adds T to it, returning the component rather than the object.
		/// </summary>
		static T Add<T>(GameObject parent, string name, float x = 0, float y = 0) where T : Component, new() {
			return Child(parent, name, x, y).AddComponent<T>();
		}

		static UILabel Label(GameObject parent, string name, string text = "") {
			UILabel label = Add<UILabel>(parent, name);
			label.text = text;
			return label;
		}

		/// <summary>
		/// Every button gets a red sprite. A null onClick leaves its handler list empty. A text
		/// adds a child label named after the button plus Label.
		/// </summary>
		static UIButton Button(GameObject parent, string name, EventDelegate.Callback onClick, string text = null) {
			GameObject go = Child(parent, name);
			go.AddComponent<UISprite>().spriteName = "button_red";
			UIButton button = go.AddComponent<UIButton>();
			if (onClick != null) EventDelegate.Add(button.onClick, onClick);
			if (text != null) Label(go, name + "Label", text);
			return button;
		}

		/// <summary>A fade that shows what is under it when played forward.</summary>
		static TweenAlpha Fade(GameObject go, float from, float to, int group = 0, bool playNow = false) {
			TweenAlpha tween = go.AddComponent<TweenAlpha>();
			tween.from = from;
			tween.to = to;
			tween.tweenGroup = group;
			tween.enabled = playNow;
			UIRect rect = go.GetComponent<UIRect>();
			if (rect != null && playNow) rect.alpha = from;
			return tween;
		}

		public static void Build() {
			// Stays set until every object and field is in place. The Awake pass at the end of
			// Build runs only after it is cleared.
			Engine.building = true;
			// From here on, Resources.Load calls go to Asset.
			Resources.provider = Asset;

			GameObject cameraObject = new GameObject("Main Camera");
			cameraObject.tag = "MainCamera";
			cameraObject.transform.position = new Vector3(3, 2, -10);
			cameraObject.AddComponent<Camera>();
			MainCamera mainCamera = cameraObject.AddComponent<MainCamera>();
			cameraObject.AddComponent<CameraFrustumGizmo>();

			Runner runner = MakeRunner("Runner");
			// The camera follows the scene's runner, not the spare one made later.
			mainCamera.target = runner.transform;

			GameObject managerObject = new GameObject("ObstacleManager");
			managerObject.transform.position = new Vector3(10, 0, 0);
			ObstacleManager obstacleManager = managerObject.AddComponent<ObstacleManager>();
			obstacleManager.runner = runner;
			// The start scene sits 10 units left of the manager, at world x 0.
			GameObject startScene = Child(managerObject, "StartScene", -10);
			startScene.AddComponent<MeshRenderer>();
			obstacleManager.StartSceneGameObject = startScene;

			new GameObject("SpawnWrapper").tag = "SpawnWrapper";

			GameManager gm = new GameObject("_GameManager").AddComponent<GameManager>();
			gm.controlTouch = true;
			gm.mainCamera = mainCamera;
			gm.obstacleManager = obstacleManager;
			gm.runner = runner;
			// The game manager and the runner each hold a link to the other and to the camera.
			runner.gameManager = gm;
			runner.mainCamera = mainCamera;
			// BuildInterface ends by making GUIMover, the panel under which GameHost.Show lists
			// popups.
			BuildInterface(gm);
			BuildPopups(gm);
			gm.ShopBuySound = Clip("ShopBuy");
			gm.Honky = Clip("Honky");
			gm.LBIntro = Clip("LBIntro");
			gm.LBLoop = Clip("LBLoop");
			gm.SlowMoIn = Clip("SlowMoIn");
			gm.SlowMoOut = Clip("SlowMoOut");
			gm.CoinMagnetIn = Clip("CoinMagnetIn");
			gm.CoinMagnetLoop = Clip("CoinMagnetLoop");
			gm.CoinMagnetOut = Clip("CoinMagnetOut");
			gm.LevelEndScratches = Clips("LevelEndScratch");
			gm.LevelStartScratch = Clip("LevelStartScratch");
			gm.ReviveWhistle = Clip("ReviveWhistle");
			gm.SlowMoLightColor = new Color(0.6f, 0.7f, 1f, 1f);
			gm.SlowMoVignetteColor = new Color(0.2f, 0.3f, 0.8f, 0.6f);
			// MakeRunner saves and restores makingAssets itself, so setting it around this call
			// keeps the whole spare runner an asset, models included.
			Engine.makingAssets = true;
			gm.backupRunnerResource = MakeRunner("Runner").gameObject;
			Engine.makingAssets = false;

			GameObject lightObject = new GameObject("Directional Light");
			gm.MainDirectionalLight = lightObject.AddComponent<Light>();

			Engine.building = false;
			// Awake runs over each root's whole tree, in creation order. The loop uses a copy
			// because Awake may add objects.
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.transform.parent == null) Engine.AwakeTree(go);
			}
		}

		/// <summary>The runner, for the scene and (made as an asset) for a revive.</summary>
		static Runner MakeRunner(string name) {
			// The scene runner and the spare runner get the same parts: the collider, body and
			// joint, an Animator, five AudioSources, the visual children and one particle system
			// per effect.
			GameObject go = new GameObject(name);
			go.tag = "Player";
			go.layer = 8;
			Runner runner = go.AddComponent<Runner>();
			go.AddComponent<CharacterController>();
			go.AddComponent<Rigidbody>();
			go.AddComponent<ConfigurableJoint>();
			go.AddComponent<RunnerCollider>();
			go.AddComponent<Animator>();
			for (int i = 0; i < 5; i++) go.AddComponent<AudioSource>();

			// Spine1 lies under the runner's transform, so GameHost.Hit skips it as part of the
			// runner.
			GameObject spine = Child(go, "Spine1", 0, 1);
			spine.AddComponent<Rigidbody>();
			spine.AddComponent<RunnerCollider>();
			spine.AddComponent<Collider>();
			runner.spine1_loResSpine1 = spine.transform;
			runner.skinnedMeshRenderer = Add<SkinnedMeshRenderer>(go, "Body");
			runner.Brolly = Child(go, "Brolly", 0.4f, 1);
			runner.Briefcase = Child(go, "Briefcase", -0.4f, 0.6f);
			runner.BrollyClosedColliders = Child(go, "BrollyClosedColliders");
			runner.BrollyOpenColliders = Child(go, "BrollyOpenColliders");
			runner.centerHelper = Child(go, "CenterHelper", 0, 1);
			runner.blobShadow = Child(go, "BlobShadow");
			runner.blobShadow.AddComponent<MeshRenderer>();
			runner.Newspaper = Child(go, "Newspaper", 0.3f, 1.2f);
			runner.Newspaper.AddComponent<Animator>();
			runner.SlowMoParticleSystems = new[] { Add<ParticleSystem>(go, "SlowMoParticles") };
			runner.InvincibleParticleSystemsLeft = new[] { Add<ParticleSystem>(go, "InvincibleParticlesLeft") };
			runner.InvincibleParticleSystemsRight = new[] { Add<ParticleSystem>(go, "InvincibleParticlesRight") };
			runner.CoinMagnetParticleSystems = new[] { Add<ParticleSystem>(go, "CoinMagnetParticles") };
			runner.SlideParticleSystem = new[] { Add<ParticleSystem>(go, "SlideParticles") };

			// The flag is saved and put back rather than cleared, so when the spare runner is made
			// as an asset it stays an asset after its models.
			bool wasMakingAssets = Engine.makingAssets;
			Engine.makingAssets = true;
			runner.BrollyClosedModel = Model("BrollyClosed");
			runner.BrollyOpenModel = Model("BrollyOpen");
			runner.BriefcaseModel = Model("BriefcaseModel");
			Engine.makingAssets = wasMakingAssets;

			runner.jumpSounds = Clips("Jump");
			runner.clearThroatSounds = Clips("ClearThroat");
			runner.deathSounds = Clips("Death");
			runner.negativeResultSounds = Clips("NegativeResult");
			runner.positiveResultSounds = Clips("PositiveResult");
			runner.slideSounds = Clips("Slide");
			runner.leftFootSounds = Clips("LeftFoot");
			runner.rightFootSounds = Clips("RightFoot");
			runner.leftFootInvincibleSounds = Clips("LeftFootInvincible");
			runner.rightFootInvincibleSounds = Clips("RightFootInvincible");
			runner.brollySounds = Clips("Brolly");
			runner.coinSounds = Clips("Coin");
			runner.invincibleSkinTexture = new Texture { name = "invincible" };
			runner.reviveShader = new Shader { name = "Revive" };
			return runner;
		}

		/// <summary>A loose brolly or briefcase, for the ragdoll.</summary>
		static GameObject Model(string name) {
			// Each model is a root with a Rigidbody and a child mesh named after the model plus
			// Mesh, and its UmbrellaBriefcaseSkinScript points at that mesh.
			GameObject go = new GameObject(name);
			go.AddComponent<Rigidbody>();
			go.AddComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer = Add<SkinnedMeshRenderer>(go, name + "Mesh");
			return go;
		}

		static void BuildInterface(GameManager gm) {
			GameObject root = new GameObject("UI Root");
			Camera uiCamera = root.AddComponent<Camera>();
			uiCamera.orthographic = true;
			uiCamera.orthographicSize = 1;
			uiCamera.nearClipPlane = -10;
			uiCamera.farClipPlane = 10;
			root.AddComponent<UICamera>();
			root.AddComponent<CameraFrustumGizmo>();
			// UICamera.currentCamera is static, so each newly built scene's UI camera replaces the
			// earlier one.
			UICamera.currentCamera = uiCamera;

			gm.Vignette = Add<UISprite>(root, "Vignette");
			// The vignette starts fully transparent and has no fade, so GameHost.Visible treats it
			// and anything under it as hidden until its alpha rises.
			gm.Vignette.alpha = 0;
			gm.AlertsContainer = Add<UIWidget>(root, "AlertsContainer");

			// Start menu: the group 1 fade hides it while the shop is open.
			gm.StartMenu = Add<UIPanel>(root, "StartMenu");
			GameObject start = gm.StartMenu.gameObject;
			// Fades from 1 to 0 in group 1 but starts disabled, so the menu keeps its full alpha
			// until that group is played.
			Fade(start, 1, 0, 1);
			gm.StartCoinsText = Label(start, "StartCoinsText");
			gm.StartDistanceText = Label(start, "StartDistanceText");
			gm.StartTouchAnywhereToPlay = Add<UIWidget>(start, "StartTouchAnywhereToPlay");
			// The tap-anywhere area is a plain widget given a UIButton, so clicking
			// StartTouchAnywhereToPlay starts a round.
			EventDelegate.Add(gm.StartTouchAnywhereToPlay.gameObject.AddComponent<UIButton>().onClick, () => gm.StartRound());
			Label(gm.StartTouchAnywhereToPlay.gameObject, "TapToPlay", "TAP ANYWHERE TO PLAY");
			Button(start, "ShopBtn", gm.shopClicked, "SHOP");
			Button(start, "SettingsBtn", gm.ShowSettingsPopup, "SETTINGS");
			gm.HighscoresBtn = Button(start, "HighscoresBtn", gm.ShowLeaderboardUI, "SCORES").GetComponent<UISprite>();
			gm.HighscoresShadow = Add<UISprite>(start, "HighscoresShadow");
			gm.AchievementsBtn = Button(start, "AchievementsBtn", gm.ShowAchievementsUI, "ACHIEVEMENTS").GetComponent<UISprite>();
			gm.AchievementsShadow = Add<UISprite>(start, "AchievementsShadow");
			gm.QuitBtn = Button(start, "QuitBtn", gm.QuitGame, "QUIT").GetComponent<UISprite>();

			// In a round: the pause button (group 2) fades in at its start, the counters once it is under way.
			gm.InGameMenu = Add<UIPanel>(root, "InGameMenu");
			GameObject hud = Add<UIWidget>(gm.InGameMenu.gameObject, "Hud").gameObject;
			// Fades from 0 to 1 in group 0 but starts disabled, so the HUD keeps its widget's own
			// alpha until the fade is played.
			Fade(hud, 0, 1);
			gm.InGameCoinsText = Label(hud, "InGameCoinsText");
			gm.InGameDistanceText = Label(hud, "InGameDistanceText");
			Fade(Button(gm.InGameMenu.gameObject, "PauseBtn", gm.PauseGame, "PAUSE").gameObject, 0, 1, 2);
			// The head starts on offer fade in as the round starts and out once one is picked or the intro ends.
			gm.Headstarts = Add<UIPanel>(root, "Headstarts");
			gm.HeadstartsTweener = Add<UIWidget>(gm.Headstarts.gameObject, "HeadstartsTweener");
			// This fade is already playing, so the head start buttons count as showing whenever
			// their panel is active.
			Fade(gm.HeadstartsTweener.gameObject, 0, 1, 0, true);
			gm.Headstart1 = Button(gm.HeadstartsTweener.gameObject, "Headstart1", gm.HeadStart1, "250M HEAD START").GetComponent<UISprite>();
			gm.Headstart2 = Button(gm.HeadstartsTweener.gameObject, "Headstart2", gm.HeadStart2, "500M HEAD START").GetComponent<UISprite>();
			gm.Headstart3 = Button(gm.HeadstartsTweener.gameObject, "Headstart3", gm.HeadStart3, "1000M HEAD START").GetComponent<UISprite>();
			// Both panels are built and then made inactive. Click finds none of their children
			// until the game activates them.
			gm.Headstarts.gameObject.SetActive(false);
			gm.InGameMenu.gameObject.SetActive(false);

			gm.DeadMenu = Add<UIPanel>(root, "DeadMenu");
			gm.DeadMenuTweener = Add<UIWidget>(gm.DeadMenu.gameObject, "DeadMenuTweener");
			Fade(gm.DeadMenuTweener.gameObject, 0, 1, 0, true);
			gm.Revive = Button(gm.DeadMenuTweener.gameObject, "Revive", gm.ReviveStart, "REVIVE").GetComponent<UISprite>();
			gm.DeadMenu.gameObject.SetActive(false);

			gm.PauseMenu = Add<UIPanel>(root, "PauseMenu");
			GameObject pause = Add<UIWidget>(gm.PauseMenu.gameObject, "PauseMenuTweener").gameObject;
			Fade(pause, 0, 1);
			// The tweener's alpha is set to 0 and its fade starts disabled, so the pause buttons
			// count as hidden even once the panel is active, until the fade is played.
			pause.GetComponent<UIWidget>().alpha = 0;
			Label(pause, "PausedTitle", "PAUSED");
			Button(pause, "ResumeBtn", gm.ResumePauseGame, "RESUME");
			Button(pause, "RestartBtn", gm.PauseRestart, "RESTART");
			Button(pause, "QuitToMenuBtn", gm.PauseQuit, "MENU");
			gm.PauseMenu.gameObject.SetActive(false);

			gm.EndLevelMenu = Add<UIPanel>(root, "EndLevelMenu");
			GameObject end = gm.EndLevelMenu.gameObject;
			gm.EndLevelBanner = Label(end, "EndLevelBanner");
			gm.EndLevelDistance = Label(end, "EndLevelDistance");
			gm.EndLevelDistanceNewBest = Label(end, "EndLevelDistanceNewBest", "NEW BEST!");
			gm.EndLevelCoins = Label(end, "EndLevelCoins");
			gm.EndLevelCoinsNewBest = Label(end, "EndLevelCoinsNewBest", "NEW BEST!");
			gm.EndLevelTotalCoins = Label(end, "EndLevelTotalCoins");
			// PLAY AGAIN and MENU use the same restart and quit handlers as the pause menu.
			Button(end, "PlayAgainBtn", gm.PauseRestart, "PLAY AGAIN");
			Button(end, "EndLevelShopBtn", gm.shopClicked, "SHOP");
			Button(end, "EndLevelMenuBtn", gm.PauseQuit, "MENU");
			gm.EndLevelHighscoresBtn = Button(end, "EndLevelHighscoresBtn", gm.ShowLeaderboardUI, "SCORES").GetComponent<UISprite>();
			gm.EndLevelHighscoresShadow = Add<UISprite>(end, "EndLevelHighscoresShadow");
			gm.EndLevelAchievementsBtn = Button(end, "EndLevelAchievementsBtn", gm.ShowAchievementsUI, "ACHIEVEMENTS").GetComponent<UISprite>();
			gm.EndLevelAchievementsShadow = Add<UISprite>(end, "EndLevelAchievementsShadow");
			end.SetActive(false);

			// GameHost.Show lists the popups under this panel.
			gm.GUIMover = Add<UIPanel>(root, "GUIMover");
		}

		/// <summary>A popup prefab: it fades in when added and out when dismissed.</summary>
		static GameObject Popup(string name, out PopupDissmisser dismisser) {
			// Each popup is a root widget whose fade from 0 to 1 is already playing, plus a
			// PopupDissmisser. The dismisser is handed back so the popup's close button can call
			// its DismissWithAnimation.
			GameObject go = new GameObject(name);
			go.AddComponent<UIWidget>();
			Fade(go, 0, 1, 0, true);
			dismisser = go.AddComponent<PopupDissmisser>();
			return go;
		}

		static void BuildPopups(GameManager gm) {
			// Everything made until the flag is cleared at the end is an asset, including the
			// AlertSprite, which has no fade.
			Engine.makingAssets = true;
			// Reused for every popup, and each Popup call replaces it, so a popup's close button
			// must be wired before the next popup is made.
			PopupDissmisser dismisser;

			GameObject signIn = Popup("SignInPopup", out dismisser);
			SignInPopup signInPopup = signIn.AddComponent<SignInPopup>();
			Label(signIn, "SignInText", "Sign in to keep your progress in the cloud and compare scores.");
			signInPopup.signInButton = Button(signIn, "SignInButton", null, "SIGN IN").gameObject;
			// The skip button gets no text of its own. Its label is a separate child, empty here,
			// kept in skipButtonLabel.
			signInPopup.skipButton = Button(signIn, "SkipButton", null).gameObject;
			signInPopup.skipButtonLabel = Label(signInPopup.skipButton, "SkipButtonLabel");
			signInPopup.signOutButton = Button(signIn, "SignOutButton", null, "SIGN OUT").gameObject;
			gm.SignInPopupResource = signIn;

			GameObject settings = Popup("SettingsPopup", out dismisser);
			settings.AddComponent<SettingsPopup>().signedInLabel = Label(settings, "SignedInLabel");
			Button(settings, "MusicOffBtn", gm.MuteMusic, "MUSIC OFF");
			Button(settings, "MusicOnBtn", gm.UnMuteMusic, "MUSIC ON");
			Button(settings, "SoundOffBtn", gm.MuteSoundFX, "SOUND OFF");
			Button(settings, "SoundOnBtn", gm.UnMuteSoundFX, "SOUND ON");
			Button(settings, "SignInBtn", gm.ShowSignInPopup, "PLAY GAMES");
			Button(settings, "CreditsBtn", gm.ShowCreditsPopup, "CREDITS");
			Button(settings, "ResetTutorialBtn", gm.ResetTutorial, "RESET TUTORIAL");
			// Closes through the settings popup's own dismisser, which is the value of the shared
			// variable at this point.
			Button(settings, "CloseBtn", dismisser.DismissWithAnimation, "CLOSE");
			gm.SettingsPopupResource = settings;

			GameObject credits = Popup("CreditsPopup", out dismisser);
			Label(credits, "CreditsText", "Design, code, art and sound: the runner team. Thanks for playing!");
			Button(credits, "CloseBtn", dismisser.DismissWithAnimation, "CLOSE");
			gm.CreditsPopupResource = credits;

			GameObject modal = Popup("ModalPopup", out dismisser);
			ModalPopup modalPopup = modal.AddComponent<ModalPopup>();
			modalPopup.titleLabel = Label(modal, "Title");
			// The OK button's label is a child named OkButtonLabel, kept as the popup's
			// buttonLabel.
			modalPopup.buttonLabel = Label(Button(modal, "OkButton", dismisser.DismissWithAnimation).gameObject, "OkButtonLabel");
			gm.ModalPopupResource = modal;

			GameObject shop = Popup("ShopItems", out dismisser);
			ShopItems shopItems = shop.AddComponent<ShopItems>();
			// The suit tab sits at x 0 and the power-up tab at 2000, which GameHost.Visible counts
			// as off screen, so only suits show at first. Each tab's slide moves it from 2000 to 0
			// when played.
			shopItems.suitContainer = ShopList(shop, "Suit", 0, out shopItems.suitScrollView, out shopItems.suitGrid, out shopItems.suitBackgroundSprite);
			shopItems.powerupContainer = ShopList(shop, "Powerup", 2000, out shopItems.powerupScrollView, out shopItems.powerupGrid, out shopItems.powerupBackgroundSprite);
			shopItems.suitBtn = Button(shop, "SuitsTab", shopItems.ShopToggleSuitsOn, "SUITS").GetComponent<UISprite>();
			// The suits tab starts with the gold sprite and the power-ups tab with the red one
			// that every button gets.
			shopItems.suitBtn.spriteName = "button_gold";
			shopItems.powerupBtn = Button(shop, "PowerupsTab", shopItems.ShopTogglePowerupsOn, "POWER-UPS").GetComponent<UISprite>();
			// Closing the shop runs both handlers in the order they were added: the dismissal
			// first, then the start menu.
			UIButton close = Button(shop, "CloseShopBtn", dismisser.DismissWithAnimation, "CLOSE");
			EventDelegate.Add(close.onClick, gm.ShowStartMenu);
			gm.ShopItemsResource = shop;

			GameObject loading = Popup("LoadingOverlay", out dismisser);
			Label(loading, "LoadingText", "Loading...");
			gm.LoadingOverlayResource = loading;

			// The alert has no fade or dismisser. GameHost.Show reports the alerts under
			// AlertsContainer by their height.
			GameObject alert = new GameObject("AlertSprite");
			alert.AddComponent<UISprite>().spriteName = "alert";
			gm.AlertSpriteResource = alert;

			GameObject tutorial = Popup("TutorialText", out dismisser);
			tutorial.AddComponent<TutorialText>().label = Label(tutorial, "Text");
			gm.TutorialTextResource = tutorial;
			Engine.makingAssets = false;
		}

		/// <summary>One tab of the shop; it slides in from x when played forward.</summary>
		static UIWidget ShopList(GameObject shop, string kind, float x, out UIScrollView scrollView, out UIGrid grid, out UISprite background) {
			// Returns the container and hands back the scroll view, grid and background through
			// out parameters. The grid lies under the scroll view, so a row's buttons are reached
			// by paths like PowerupGrid/row/BuyBtn.
			UIWidget container = Add<UIWidget>(shop, kind + "Container", x);
			// Disabled, so the tab stays at its starting x until something plays the slide.
			TweenPosition slide = container.gameObject.AddComponent<TweenPosition>();
			slide.from = new Vector3(2000, 0, 0);
			slide.to = Vector3.zero;
			slide.enabled = false;
			scrollView = Add<UIScrollView>(container.gameObject, kind + "ScrollView");
			grid = Add<UIGrid>(scrollView.gameObject, kind + "Grid");
			background = Add<UISprite>(container.gameObject, kind + "Background");
			return container;
		}

		/// <summary>What Resources.Load finds: blank placeholders by path.</summary>
		static Object Asset(string path) {
			// The flag is restored in finally, so a load made during Build, or while another asset
			// is being made, keeps the caller's setting even if making the asset throws.
			bool wasMakingAssets = Engine.makingAssets;
			Engine.makingAssets = true;
			try {
				string[] parts = path.Split('/');
				string name = parts[parts.Length - 1];
				// Only three-part paths such as LevelElements/Floors/name give a level piece. Any
				// other depth gives null here, and LevelElement gives null for an unknown folder.
				if (parts.Length == 3 && parts[0] == "LevelElements") return LevelElement(parts[1], name);
				if (path == "GUI/ShopItems/SuitItemRow") return ShopRow();
				if (path == "GUI/ShopItems/SuitItemRowPromo") {
					GameObject promo = new GameObject("SuitItemRowPromo");
					Label(promo, "PromoText", "More suits are being tailored. Check back soon!");
					return promo;
				}
				// A skin texture is returned only for a name some suit lists as its skinTexture.
				// Every other path gives null, as Resources.Load does for an absent resource.
				if (parts.Length == 3 && path.StartsWith("Runner/Skins/") && Array.Exists(GameConsts.ShopItems.SuitItems, s => s.skinTexture == name)) {
					return new Texture { name = name };
				}
				return null;
			} finally {
				Engine.makingAssets = wasMakingAssets;
			}
		}

		/// <summary>
		/// One row template: three labels, buy and wear buttons with no handler, and a WEARING
		/// marker.
		/// </summary>
		static GameObject ShopRow() {
			GameObject go = new GameObject("SuitItemRow");
			ShopItemRow row = go.AddComponent<ShopItemRow>();
			row.titleLabel = Label(go, "Title");
			row.priceLabel = Label(go, "Price");
			row.numPurchasedLabel = Label(go, "Owned");
			row.buyButton = Button(go, "BuyBtn", null, "BUY");
			row.wearButton = Button(go, "WearBtn", null, "WEAR");
			row.wearingMarker = Label(go, "Wearing", "WEARING").gameObject;
			return go;
		}

		/// <summary>
		/// The only folders under LevelElements that make pieces.
		/// </summary>
		static readonly string[] Folders = { "Floors", "Obstacles", "Backgrounds", "Transitions", "Gaps", "Skies", "Collectables" };

		/// <summary>A level piece: a floor, or an ObstacleScript with Start and End markers and a field of coins.</summary>
		static GameObject LevelElement(string folder, string name) {
			// Every piece gets a MeshRenderer. A floor also gets a ten-wide child tagged Ground,
			// which Hit skips, and nothing else.
			if (Array.IndexOf(Folders, folder) < 0) return null;
			GameObject go = new GameObject(name);
			go.AddComponent<MeshRenderer>();
			if (folder == "Floors") {
				GameObject ground = Child(go, "Ground");
				ground.tag = "Ground";
				ground.transform.localScale = new Vector3(10, 1, 1);
				go.AddComponent<FloorScript>().ground = ground.transform;
				return go;
			}
			// The width sets the Start and End markers, half on each side of the centre: skies 60,
			// backgrounds and transitions 10, coin fields 6, gaps 4, everything else 2. A coin
			// field is checked before the Gaps folder, so a gap named o_coin_field gets 6; an
			// ordinary gap gets markers at -2 and 2.
			float width = folder == "Skies" ? 60 : folder == "Backgrounds" || folder == "Transitions" ? 10 : name.StartsWith("o_coin_field") ? 6 : folder == "Gaps" ? 4 : 2;
			ObstacleScript os = go.AddComponent<ObstacleScript>();
			go.AddComponent<Rigidbody>();
			os.startMarker = Child(go, "Start", -width / 2).transform;
			os.endMarker = Child(go, "End", width / 2).transform;
			os.alertSounds = Clips("Alert");
			os.deathSounds = Clips("ObstacleDeath");
			// Every non-floor piece, skies included, carries three trigger coins at local x -1, 0
			// and 1, two units up.
			GameObject coins = Child(go, "Coins", 0, 2);
			os.coinField = coins;
			for (int i = 0; i < 3; i++) {
				GameObject coin = Child(coins, "c_coin", i - 1);
				coin.AddComponent<MeshRenderer>();
				coin.AddComponent<Collider>().isTrigger = true;
				coin.AddComponent<CollectableScript>().collectableType = CollectableScript.CollectableType.Coin;
			}
			// Obstacles other than coin fields get a solid collider, so Hit treats them as a
			// collision. o_tutorial_complete gets a trigger instead, plus the TutorialTrigger tag.
			if (folder == "Obstacles" && !name.StartsWith("o_coin_field")) {
				Collider collider = go.AddComponent<Collider>();
				if (name == "o_tutorial_complete") {
					collider.isTrigger = true;
					go.tag = "TutorialTrigger";
				}
				// Any obstacle whose name contains pigeon or seagull gets a velocity of -4 on x.
				if (name.Contains("pigeon") || name.Contains("seagull")) os.velocity = new Vector3(-4, 0, 0);
			} else if (folder == "Collectables") {
				go.AddComponent<Collider>().isTrigger = true;
				// A name containing magnet gives a coin magnet, one containing invincib gives
				// invincible, and anything else gives slow-motion, checked in that order.
				go.AddComponent<CollectableScript>().collectableType = name.Contains("magnet") ? CollectableScript.CollectableType.CoinMagnet
					: name.Contains("invincib") ? CollectableScript.CollectableType.Invincible : CollectableScript.CollectableType.SlowMo;
			} else if (folder == "Transitions") {
				// A transition's trigger sits one unit inside its start edge; with the width of
				// 10, that is local x -4.
				Child(go, "Trigger", -width / 2 + 1).AddComponent<Collider>().isTrigger = true;
			} else if (folder == "Backgrounds" && name.StartsWith("b_street")) {
				// Street fronts belong to gap groups: a change of group puts an alley or garden between.
				os.GapGroup = Math.Abs(StableHash(name)) % 5;
			}
			return go;
		}

		/// <summary>
		/// Unlike string.GetHashCode, this gives the same number for a name in every run, so a
		/// street front always lands in the same group. For 'ab' it computes 17*31+97 = 624, then
		/// 624*31+98 = 19442, and 19442 % 5 = 2.
		/// </summary>
		static int StableHash(string s) {
			int h = 17;
			foreach (char c in s) h = h * 31 + c;
			return h;
		}
	}
}
