/*
 * Generates an endless side-scrolling course ahead of the runner and recycles what falls behind
 * it. Start builds the level table, InitLevelGenerator fills a shared GameObjectPool through
 * InstantiateAllLevelElements, and each Update then runs LevelGenerator and LevelCleanup.
 * LevelGenerator advances separate x cursors for obstacles, props, foregrounds, backgrounds and
 * skies. Every spawn goes through getInstanceFromPool and SpawnObstacle, which returns the next
 * cursor position. NextLevel picks the following level from the current level's transitions and
 * sets the transition window the cursors use to switch level; pooled objects are matched by name,
 * so instances keep their prefab's name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Update reads runner every frame, so runner has to be assigned, in the inspector or through
/// setNewRunnerInstance, before the first frame.
/// </summary>
public class ObstacleManager : MonoBehaviour {
	/// <summary>
	/// When true, Update draws the x positions collected in debugLines; this is separate from
	/// DEBUGMODE, which swaps the level set.
	/// </summary>
	private bool debugMode = false;
	/// <summary>
	/// When true, LevelGenerator skips the obstacle cursor entirely, while props, foregrounds,
	/// backgrounds and skies still spawn.
	/// </summary>
	public bool OBSTACLES_OFF = false;

	// obstacle gap
	private float chanceOfRepeatLevelElement = 0.05f;
	/// <summary>
	/// Chance per obstacle slot of placing a powerup instead; PickAndSpawnObstacle adds further
	/// conditions before this roll counts.
	/// </summary>
	private float chanceOfPowerup = 0.2f;
	private float nextSlotGapMinStart = 7; // this represents the start gap between each group of obstacles
	private float nextSlotGapMinLimit = 4; // this represents the limit to which the minimum gap will approach as the player continues up the levels
	/// <summary>
	/// Between these two travelled distances, Update lowers nextSlotGapMin linearly from
	/// nextSlotGapMinStart to nextSlotGapMinLimit.
	/// </summary>
	private float nextSlotGapLimitDistanceStart = 1000;
	private float nextSlotGapLimitDistanceEnd = 3000;
	private float nextSlotGapDifference = 3; // this represents the distance between the minimum gap and maxmum gap
	/// <summary>
	/// Recomputed every Update; SpawnObstacle draws the random spacing after each obstacle from the
	/// range nextSlotGapMin to nextSlotGapMax.
	/// </summary>
	private float nextSlotGapMin;
	private float nextSlotGapMax;

	// number of objects in pool
	private int numberOfObjects = 10;
	private int numberOfProps = 20;

	// how far in advance to render the objects
	private float initialfutureSpawnDistance = 40; // this stops it loading more than the whole level
	/// <summary>
	/// How far ahead of the runner's x LevelGenerator fills; it is 10 during the tutorial and goes
	/// back to initialfutureSpawnDistance afterwards.
	/// </summary>
	private float futureSpawnDistance = 40;
	private List<LevelElement> defaultFloors = new List<LevelElement>();
	private float objectCoinProb = 0.4f; // 0 is never, 1 is always
	/// <summary>
	/// Grows by objectCoinProb after each spawn without coins and falls back to objectCoinProb
	/// after one with coins; see SpawnObstacle.
	/// </summary>
	private float currentCoinProbability;

	// how far away the Object is spawned.
	private float levelElementSpawnX = -30;

	public Runner runner;

	/// <summary>
	/// Index 0 is the tutorial and index 1 the first main level; InitLevelGenerator and the powerup
	/// check in PickAndSpawnObstacle rely on that order.
	/// </summary>
	private List<Level> levelArray = new List<Level>();
	/// <summary>
	/// currentLevelNum is the level spawned from the transition onward, and lastLevelNum is the
	/// level before it; cursors left of nextTransitionStartPosition keep using lastLevelNum.
	/// </summary>
	private int currentLevelNum;
	/// <summary>
	/// Background x at which NextLevel is next called; each level change adds the new level's
	/// length to it.
	/// </summary>
	private float nextLevelPosition;
	private int lastLevelNum;
	/// <summary>
	/// Start and end x of the latest transition piece; obstacle, prop and foreground cursors that
	/// fall inside this window jump to its end.
	/// </summary>
	private float nextTransitionStartPosition;
	private float nextTransitionEndPosition;
	/// <summary>
	/// Set when a new level starts with startGapGroup -1; it suppresses the gap element before the
	/// next background once.
	/// </summary>
	private bool levelChangeGroupOverride = false;

	private List<LevelElement> skies = new List<LevelElement>();
	/// <summary>
	/// Every sky instance; Update moves the active ones each frame for parallax.
	/// </summary>
	private List<GameObject> pooledSkies = new List<GameObject>();
	private float skyAnimSpeed = 0.8f;

	/// <summary>
	/// Gap elements grouped by index; a background's ObstacleScript.GapGroup selects a group by its
	/// position in this list.
	/// </summary>
	private List<List<LevelElement>> gapGroupArray = new List<List<LevelElement>>();

	/// <summary>
	/// Texture offset carried from one stretched floor to the next; NextLevel resets it when the
	/// floor set changes.
	/// </summary>
	private float nextFloorTextureOffset = 0;

	private List<LevelElement> powerupArray = new List<LevelElement>();

	/// <summary>
	/// Next spawn point per layer. Each is replaced by the value SpawnObstacle returns, so it
	/// points at where the next element of that layer starts.
	/// </summary>
	private Vector3 nextFloorPosition = Vector3.zero;
	private Vector3 nextBackgroundPosition = Vector3.zero;
	private Vector3 nextSkyPosition = Vector3.zero;

	private Vector3 nextObstaclePosition = Vector3.zero;
	private Vector3 nextPropPosition = new Vector3(0, 1.0f, 0);
	private Vector3 nextForegroundPosition = new Vector3(0, 1.0f, -2.8348505f);
	/// <summary>
	/// Lookup is by name and activeInHierarchy: inactive entries are free for reuse and active ones
	/// are in use.
	/// </summary>
	private List<GameObject> GameObjectPool = new List<GameObject>(); // pool for all kinds of Objects

	public float minY = 0;
	public float maxY = 0;

	/// <summary>
	/// Parent of every pooled instance. It is static and kept with DontDestroyOnLoad, so a later
	/// load finds earlier instances under it.
	/// </summary>
	private static GameObject SpawnWrapper;
	/// <summary>
	/// GapGroup of the last background placed; a different group on the next background makes
	/// SpawnObstacle insert a gap element.
	/// </summary>
	private int lastBackgroundGroup = -1;

	/// <summary>
	/// Camera x scaled by skyAnimSpeed at the previous frame; the difference from the current value
	/// is the sky's movement this frame.
	/// </summary>
	private float lastSkyXPos = 0f;

	public bool DEBUGMODE = false;
	public Transform[] DebugFloors;
	public Transform[] DebugBackgrounds;
	public Transform[] DebugObstacles;
	public Transform[] DebugProps;
	public Transform[] DebugForegrounds;

	public GameObject StartSceneGameObject;

	public bool inPlay = false;

	/// <summary>
	/// Static, so it stays false after the first InitLevelGenerator, and later loads relink the
	/// kept instances instead of starting with an empty pool.
	/// </summary>
	public static bool firstTimeLoad = true;

	/// <summary>
	/// Set while a placed powerup is in play, and cleared by cleanup or destroyAllPowerups; while
	/// set, no further powerup is picked.
	/// </summary>
	public LevelElement currentPowerup = null;

	/// <summary>
	/// x positions of moving obstacles, drawn as vertical lines when debugMode is on.
	/// </summary>
	private List<float> debugLines = new List<float>();

	private GameManager gm;

	/// <summary>
	/// Instance placed by the latest SpawnPooledObstacle; LevelGenerator checks its hasFloor after
	/// spawning a background.
	/// </summary>
	private GameObject lastSpawnedInstance;

	// Use this for initialization
	void Start() {

		// GameObject.Find returns null when no object has this name, and the GetComponent call
		// then throws, so Start needs a _GameManager object in the scene.
		gm = GameObject.Find("_GameManager").GetComponent<GameManager>();

		currentCoinProbability = objectCoinProb;

		nextSlotGapMin = nextSlotGapMinStart;
		nextSlotGapMax = nextSlotGapMin + nextSlotGapDifference;

		// Keeps one SpawnWrapper: the last tagged wrapper that has children, or the first one if
		// none do. A wrapper with children holds instances from an earlier load, since it is kept
		// with DontDestroyOnLoad, and all other wrappers are destroyed. At least one tagged object
		// must exist, or indexing spawnWrappers throws.
		GameObject[] spawnWrappers = GameObject.FindGameObjectsWithTag("SpawnWrapper");
		int numWithChildren = 0;
		int i = 0;
		foreach (GameObject wrapper in spawnWrappers) {
			if (wrapper.transform.childCount > 0) {
				numWithChildren = i;
			}
			i++;
		}
		SpawnWrapper = spawnWrappers[numWithChildren];
		DontDestroyOnLoad(SpawnWrapper);
		i = 0;
		foreach (GameObject wrapper in spawnWrappers) {
			if(i != numWithChildren){
				Destroy(wrapper);
			}
			i++;
		}

		// Floor, background, prop and foreground cursors start from this object's position; sky
		// and obstacle cursors use fixed offsets.
		nextFloorPosition = transform.position;
		nextBackgroundPosition = transform.position;
		nextSkyPosition = new Vector3(-10, -0.43f, 56.63391f);
		nextObstaclePosition = new Vector3(transform.position.x - 6.20221f, transform.position.y, 0);
		nextPropPosition += transform.position;
		nextForegroundPosition += transform.position;

		defaultFloors.Add(new LevelElement("LevelElements/Floors/f_road_1", 0, 0));

		Level newLevel;
		// DEBUGMODE swaps the whole table for a single test level with no transitions, skies,
		// powerups or gap groups.
		if(!DEBUGMODE){

			// sky layer
			skies.Add(new LevelElement("LevelElements/Skies/s_london"));

			// define tutorial level
			newLevel = new Level("Tutorial", 20, -1, 1);
			newLevel.AddFloor("f_ministry");
			newLevel.AddBackground("b_ministry_1", 0f);
			newLevel.AddBackground("b_ministry_2", 0f);
			// SpawnTutorialChallenge uses these by index: 0 for jump, 1 for slide, 2 for glide,
			// and 3 after each challenge, so this add order matters.
			newLevel.AddObstacle("o_ministry_trolly", 1);
			newLevel.AddObstacle("o_ministry_light", 1);
			newLevel.AddObstacle("o_ministry_wet_floor", 1);
			newLevel.AddObstacle("o_tutorial_complete", 1);
			newLevel.hasObstacles = false; // obstacles handled manually for tutorial
			// A null transition element makes NextLevel switch level without placing a transition
			// piece.
			newLevel.AddTransition("Ministry", null);
			levelArray.Add(newLevel);

			// define level 1 (main level data)
			newLevel = new Level("Ministry", 20, -1, 1);
			newLevel.AddFloor("f_ministry");
			newLevel.AddBackground("b_ministry_1", 0f);
			newLevel.AddBackground("b_ministry_2", 0f);
			newLevel.AddTransition("Street", "t_ministry_street");
			// Obstacle weights are relative within a level; pickLevelElement divides a roll over
			// their sum, so they need not add up to 1.
			newLevel.AddObstacle("o_ministry_trolly", 0.1f);
			newLevel.AddObstacle("o_ministry_wet_floor", 0.1f);
			newLevel.AddObstacle("o_ministry_light", 0.1f);
			levelArray.Add(newLevel);

			// define street
			newLevel = new Level("Street", 200, 0);
			newLevel.AddFloor("f_street");
			newLevel.AddBackground("b_street_all_abroad");
			newLevel.AddBackground("b_street_barber");
			newLevel.AddBackground("b_street_bloomin_eck");
			newLevel.AddBackground("b_street_bonkers_bakers");
			newLevel.AddBackground("b_street_book_shop");
			newLevel.AddBackground("b_street_coffee_shop");
			newLevel.AddBackground("b_street_diamonds_shop");
			newLevel.AddBackground("b_street_fish_shop");
			newLevel.AddBackground("b_street_garage");
			newLevel.AddBackground("b_street_laundry_shop");
			newLevel.AddBackground("b_street_nottinghill_row");
			newLevel.AddBackground("b_street_past_it_shop");
			newLevel.AddBackground("b_street_pharmacy_shop");
			newLevel.AddBackground("b_street_plonk");
			newLevel.AddBackground("b_street_posh_row_park");
			newLevel.AddBackground("b_street_pub");
			newLevel.AddBackground("b_street_shutters_brick");
			newLevel.AddBackground("b_street_shutters_white");
			newLevel.AddBackground("b_street_silly_tunes");
			newLevel.AddBackground("b_street_silly_wok");
			newLevel.AddBackground("b_street_standard_building");
			newLevel.AddBackground("b_street_stitched_up_shop");
			newLevel.AddBackground("b_street_sweet_shop");
			newLevel.AddBackground("b_street_toyphoon");
			newLevel.AddBackground("b_street_whipped");
			newLevel.AddBackground("b_street_white_house");

			newLevel.AddObstacle("o_street_postbox", 0.65f);
			newLevel.AddObstacle("o_street_bin", 0.65f);
			newLevel.AddObstacle("o_street_boxes_1", 0.65f);
			newLevel.AddObstacle("o_street_boxes_2", 0.65f);
			newLevel.AddObstacle("o_street_girder_grey", 0.25f);
			newLevel.AddObstacle("o_coin_field_1", 0.05f, 0.5f);
			newLevel.AddObstacle("o_coin_field_2", 0.205f);
			newLevel.AddObstacle("o_street_pigeon", 0.2f);
			newLevel.AddObstacle("o_street_pigeon_low", 0.2f);

			// With two transitions, NextLevel picks one of the target levels at random, provided
			// that level is still under its use limit.
			newLevel.AddTransition("Park", "t_street_park");
			newLevel.AddTransition("Bridge", "t_street_bridge");
			levelArray.Add(newLevel);

			// define park
			newLevel = new Level("Park", 120);
			newLevel.AddFloor("f_park");
			newLevel.AddBackground("b_park_1");
			newLevel.AddBackground("b_park_2");
			newLevel.AddBackground("b_park_3");
			newLevel.AddBackground("b_park_4");

			newLevel.AddObstacle("o_street_bin", 0.65f);
			newLevel.AddObstacle("o_park_bench", 0.65f);
			newLevel.AddObstacle("o_park_bench_angled", 0.65f);
			newLevel.AddObstacle("o_park_picnic", 0.65f);
			newLevel.AddObstacle("o_street_pigeon", 0.65f);
			newLevel.AddObstacle("o_coin_field_1", 0.05f, 0.5f);
			newLevel.AddObstacle("o_coin_field_2", 0.205f);

			newLevel.AddTransition("Street", "t_park_street");
			levelArray.Add(newLevel);

			// define bridge
			newLevel = new Level("Bridge", 120);
			newLevel.AddFloor("f_street");
			newLevel.AddBackground("b_bridge_repeatable_1");

			newLevel.AddObstacle("o_street_postbox", 0.65f);
			newLevel.AddObstacle("o_street_bin", 0.65f);
			newLevel.AddObstacle("o_street_boxes_1", 0.65f);
			newLevel.AddObstacle("o_street_boxes_2", 0.65f);
			newLevel.AddObstacle("o_street_girder_grey", 0.25f);
			newLevel.AddObstacle("o_coin_field_1", 0.05f, 0.5f);
			newLevel.AddObstacle("o_coin_field_2", 0.205f);
			newLevel.AddObstacle("o_bridge_seagull", 0.2f);
			newLevel.AddObstacle("o_bridge_seagull_low", 0.2f);
			newLevel.AddObstacle("o_coin_field_1", 0.05f, 0.5f);
			newLevel.AddObstacle("o_coin_field_2", 0.205f);

			newLevel.AddTransition("Street", "t_bridge_street");
			levelArray.Add(newLevel);

			// define collectibles
			powerupArray = new List<LevelElement>();
			powerupArray.Add(new LevelElement("LevelElements/Collectables/c_powerup_coin_magnet"));
			powerupArray.Add(new LevelElement("LevelElements/Collectables/c_powerup_invincibility"));
			powerupArray.Add(new LevelElement("LevelElements/Collectables/c_powerup_slowmo"));

			// define gap groups
			List<LevelElement> gapGroup = new List<LevelElement>();
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_fence_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large_with_tree"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large_with_tree_fence"));
			gapGroupArray.Add(gapGroup);

			gapGroup = new List<LevelElement>();
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_plantsml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_tress_large"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_posh_garden_1"));
			gapGroupArray.Add(gapGroup);

			gapGroup = new List<LevelElement>();
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_plantsml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_tress_large"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_posh_garden_1"));
			gapGroupArray.Add(gapGroup);

			gapGroup = new List<LevelElement>();
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_plantsml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_fence_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_whitewall_tress_large"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_posh_garden_1"));
			gapGroupArray.Add(gapGroup);

			gapGroup = new List<LevelElement>();
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_fence_sml"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large_with_tree"));
			gapGroup.Add(new LevelElement("LevelElements/Gaps/g_street_allyway_brickwall_large_with_tree_fence"));
			gapGroupArray.Add(gapGroup);
		}
		else {
			newLevel = new Level("TESTING", 200, 0);
			newLevel.AddFloor("f_street");
			newLevel.AddBackground("b_street_standard_building");
			newLevel.AddObstacle("o_street_postbox", 0.65f);
			levelArray.Add(newLevel);
		}

	}

	/// <summary>
	/// Hands the new runner to this manager and to every active pooled object that has an
	/// ObstacleScript. Inactive objects are skipped here, but SpawnObstacle calls this again on
	/// each obstacle spawn.
	/// </summary>
	public void setNewRunnerInstance(Runner newRunner) {
		this.runner = newRunner;
		foreach (GameObject Object in GameObjectPool) {
			if (Object.activeInHierarchy) {
				ObstacleScript os = Object.GetComponent<ObstacleScript>();
				if (os != null) {
					os.setNewRunnerInstance(newRunner);
				}
			}
		}
	}

	/// <summary>
	/// Prepares the pool and spawns the opening stretch. On later loads it first re-adds the
	/// wrapper's kept children to the pool and clears them with LevelCleanup(true), then tops the
	/// pool up. Start must have run so that levelArray is filled.
	/// </summary>
	public void InitLevelGenerator() {

		if(!firstTimeLoad){
			RelinkLevelElementReferences();
			LevelCleanup(true);
		}
		
		// pool the start scene game object so it isn't destroyed
		GameObjectPool.Add(StartSceneGameObject.gameObject);

		InstantiateAllLevelElements();

		// set initial spawn distance
		if(gm.tutorialCompleted){
			// With the tutorial done, spawning starts in level 1 with the normal lookahead;
			// otherwise it starts in level 0 with a short lookahead of 10.
			currentLevelNum = 1;
			futureSpawnDistance = initialfutureSpawnDistance;
		}
		else{
			futureSpawnDistance = 10;
			currentLevelNum = 0;
		}

		// The first level change happens once the background cursor reaches this x.
		nextLevelPosition += levelArray[currentLevelNum].length;
		levelArray[currentLevelNum].uses++;
		LevelGenerator(true);
		firstTimeLoad = false;
	}

	/// <summary>
	/// Places one tutorial challenge 10 units ahead of the runner, then obstacle 3 of the tutorial
	/// level, and leaves the obstacle cursor after both. A string other than the three listed does
	/// nothing.
	/// </summary>
	public void SpawnTutorialChallenge(string challenge){
			
		if(challenge == "jump"){
			nextObstaclePosition.x = runner.transform.position.x + 10;
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[0], nextObstaclePosition, true);
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[3], nextObstaclePosition, true);
		}
		else if(challenge == "slide"){
			nextObstaclePosition.x = runner.transform.position.x + 10;
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[1], nextObstaclePosition, true);
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[3], nextObstaclePosition, true);
		}
		else if(challenge == "glide"){
			nextObstaclePosition.x = runner.transform.position.x + 10;
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[2], nextObstaclePosition, true);
			nextObstaclePosition = SpawnPooledObstacle(levelArray[0].obstacles[3], nextObstaclePosition, true);
		}
	}

	/// <summary>
	/// Ends the tutorial: the next level's length is counted from the current background cursor,
	/// the lookahead returns to its normal value, and NextLevel leaves level 0 through the
	/// tutorial's transition.
	/// </summary>
	public void TutorialComplete(){
		
		nextLevelPosition = nextBackgroundPosition.x;
		futureSpawnDistance = initialfutureSpawnDistance;
		NextLevel();
	}

	/// <summary>
	/// Re-adds instances kept from an earlier load under the static SpawnWrapper, so name lookups
	/// and cleanup see them again.
	/// </summary>
	private void RelinkLevelElementReferences() {	
		for (int i = 0; i < SpawnWrapper.transform.childCount; i++) {
			GameObjectPool.Add(SpawnWrapper.transform.GetChild(i).gameObject);
		}	
	}
	
	/// <summary>
	/// Creates the inactive pool. For every level it walks element types from 6 +
	/// gapGroupArray.Count down to 1: 6 is powerups, 5 floors, 4 backgrounds, 3 props, 2 obstacles,
	/// 1 foregrounds, and higher numbers are gap groups. Instances already present with the same
	/// name are subtracted, so shared elements and reloads do not duplicate. Transitions get one
	/// instance each and skies two.
	/// </summary>
	private void InstantiateAllLevelElements() {
		foreach (Level level in levelArray) {
			for (int levelElementType = (6 + gapGroupArray.Count); levelElementType > 0; levelElementType--) { // can add other element types here
				
				// select element type
				List<LevelElement> levelElements = new List<LevelElement>();
				switch (levelElementType) {
					case 6:
						levelElements = powerupArray;
					break;
					case 5:
						levelElements = level.floors;
						break;
					case 4:
						levelElements = level.backgrounds;
						break;
					case 3:
						// level props are the decorative elements that appear in the background above the skyscape
						levelElements = level.props;
						break;
					case 2:
						levelElements = level.obstacles;
						break;
					 case 1:
						// level foreground are the decorative elements that appear floating in front of the best
						levelElements = level.foregrounds;
						break;
					default:
						// level gap groups are instantiated here
						levelElements = gapGroupArray[levelElementType - 6 - 1];
						break;
				}

				foreach (LevelElement levelElement in levelElements) {

					// get the number already loaded (assume previous scene was reloaded)
					int numAlreadyLoaded = 0;
					// Counts instances from an earlier load, or from an earlier list with the same
					// name, such as the same obstacle in two levels.
					foreach (GameObject Object in GameObjectPool) {
						if (Object.name == levelElement.name) {
							numAlreadyLoaded++;
						}
					}

					// select the number of this object that should be instantiated in the pool
					if (levelElement.poolTotal == 0) {
						switch (levelElementType) {
							case 6:
								levelElement.poolTotal = 1;
							break;
							case 5:
								// 9 / Count is integer division before the ceiling. For example, 4
								// floors gives 2, and 10 floors gives 0. The line after the switch
								// raises any result below 2 to 2.
								levelElement.poolTotal = Mathf.CeilToInt(9 / levelElements.Count);
								break;
							case 4:
								// Backgrounds aim for about 10 per list: 2 backgrounds give 5
								// each, while 26 give 10 / 26 = 0, which is raised to 2.
								levelElement.poolTotal = Mathf.CeilToInt(10 / levelElements.Count);
								break;
							case 3:
								levelElement.poolTotal = Mathf.CeilToInt(9 / levelElements.Count);
								break;
							case 2:
								levelElement.poolTotal = Mathf.CeilToInt(9 / levelElements.Count);
								break;
							case 1:
								levelElement.poolTotal = Mathf.CeilToInt(9 / levelElements.Count);
								break;
							default:
								levelElement.poolTotal = 2;
								break;
						}
						// No element is set below 2 here; the subtraction below then removes what
						// already exists.
						levelElement.poolTotal = levelElement.poolTotal > 2 ? levelElement.poolTotal : 2;
					}
					// Powerups and gap groups are visited once per level, and some gap groups
					// share elements, so a second visit finds the earlier instances and creates
					// fewer or none.
					levelElement.poolTotal -= numAlreadyLoaded;
					
					for (int levelElementPoolNum = 0; levelElementPoolNum < levelElement.poolTotal; levelElementPoolNum++) {
						if (levelElement.loadedResourceObject != null) {
							GameObject instance = getNewInstanceForPool(levelElement.loadedResourceObject, false, false);
							ObstacleScript os = instance.GetComponent<ObstacleScript>();
							// When exactly one more instance is needed and the prefab's
							// ObstacleScript allows pooling, its own poolTotal replaces the count,
							// and the loop runs up to that value instead.
							if (os != null && levelElement.poolTotal == 1 && !os.DontPool) {
								levelElement.poolTotal = os.poolTotal;
							}
						}
						else {
							// Debug.Break pauses the editor here so the missing resource is
							// noticed.
							Debug.LogError("loadedResourceObject is null for levelElement.name = " + levelElement.name);
							Debug.Break();
						}
					}
					levelElement.pooled = true;
				}
			}
			// Transition pieces get a single instance, and only if none exists yet under that
			// name; getInstanceFromPool creates more on demand.
			foreach (LevelTransition levelTransition in level.transitions) {
				if (levelTransition.levelElement != null && !levelTransition.levelElement.pooled) {
					int numAlreadyLoaded = 0;
					foreach (GameObject Object in GameObjectPool) {
						if (Object.name == levelTransition.levelElement.name) {
							numAlreadyLoaded++;
						}
					}
					if (numAlreadyLoaded == 0) {
						getNewInstanceForPool(levelTransition.levelElement.loadedResourceObject, false, false);
					}
					levelTransition.levelElement.pooled = true;
				}
			}
		}
		// Skies keep two instances. Existing ones found by name are registered in pooledSkies so
		// Update moves them too, and new ones start at nextSkyPosition.
		foreach (LevelElement skyLayer in skies) {
			if (!skyLayer.pooled) {
				int numAlreadyLoaded = 0;
				foreach (GameObject Object in GameObjectPool) {
					if (Object.name == skyLayer.name) {
						pooledSkies.Add(Object);
						numAlreadyLoaded++;
					}
				}
				for(int i = numAlreadyLoaded; i < 2; i++){
					GameObject instance = getNewInstanceForPool(skyLayer.loadedResourceObject, true, false);
					instance.transform.position = nextSkyPosition;
				}
				skyLayer.pooled = true;
			}
		}
	}

	// Update is called once per frame
	void Update() {
		// The minimum spacing narrows with distance. At 1000 or less it is 7; at 2000 it is 7 -
		// (1000 / 2000) * 3 = 5.5; from 3000 on it is clamped to 4. The maximum stays 3 above,
		// giving 10, 8.5 and 7.
		if(runner.distanceTraveled > 0 && runner.distanceTraveled > nextSlotGapLimitDistanceStart){
			nextSlotGapMin = nextSlotGapMinStart - (runner.distanceTraveled - nextSlotGapLimitDistanceStart) / (nextSlotGapLimitDistanceEnd - nextSlotGapLimitDistanceStart) * (nextSlotGapMinStart - nextSlotGapMinLimit);
			if(nextSlotGapMin < nextSlotGapMinLimit){
				nextSlotGapMin = nextSlotGapMinLimit;
			}
		}
		else{
			nextSlotGapMin = nextSlotGapMinStart;
		}
		nextSlotGapMax = nextSlotGapMin + nextSlotGapDifference;

		// Spawning runs before cleanup each frame; cleanup only touches objects that are behind
		// the runner and off camera.
		LevelGenerator();
		LevelCleanup();

		if(inPlay){
			// Parallax: the sky follows the camera at skyAnimSpeed of its movement, so a camera
			// step of 10 moves the sky by 8. The sky cursor shifts by the same amount so new sky
			// pieces line up with the moved ones.
			float skyXPos = gm.mainCamera.transform.position.x * skyAnimSpeed;
			float skyMoveAmount = skyXPos - lastSkyXPos;
			foreach (GameObject Object in pooledSkies) {
				if (Object.activeInHierarchy) {
					Object.transform.position += new Vector3(skyMoveAmount, 0, 0);
				}
			}
			nextSkyPosition += new Vector3(skyMoveAmount, 0, 0);
			lastSkyXPos = skyXPos;
		}
		
		if(debugMode){
			int i = 0;
			foreach (float debugLine in debugLines){
				// Lines alternate green and magenta by index.
				Color thisColour = (i % 2 == 0) ? new Color(0,1,0) : new Color(1,0,1);
				Debug.DrawLine(new Vector3(debugLine, 10, 0), new Vector3(debugLine, -10, 0), thisColour);
				i++;
			}
		}
	}

	/// <summary>
	/// Fills each layer up to resetPoint, which is the runner's x plus the lookahead. Obstacles,
	/// props and foregrounds each loop until their cursor passes resetPoint. Backgrounds then fill
	/// up to the furthest of those cursors, so backgrounds and their floors reach at least as far
	/// as anything placed in front. Each layer uses lastLevelNum until its cursor reaches
	/// nextTransitionStartPosition and currentLevelNum from there on.
	/// </summary>
	void LevelGenerator(bool first = false) {

		// advance spawn point based on the player's current position
		float resetPoint = DEBUGMODE ? 100 : runner.transform.position.x + futureSpawnDistance;

		// Raised to the furthest cursor reached below; backgrounds fill up to this value.
		float resetPointCheck = resetPoint;

		int thisLevelNum;
		bool levelChanged;

		// obstacles
		thisLevelNum = lastLevelNum;
		levelChanged = false;
		if(!OBSTACLES_OFF){
			// A cursor inside the transition window jumps to its end, so no obstacle is placed
			// over the transition piece.
			while (nextObstaclePosition.x < resetPoint) {
				if (nextObstaclePosition.x >= nextTransitionStartPosition) {
					levelChanged = true;
					thisLevelNum = currentLevelNum;
					if (nextObstaclePosition.x < nextTransitionEndPosition) {
						nextObstaclePosition.x = nextTransitionEndPosition;
					}
				}
				if (levelArray[thisLevelNum].hasObstacles) {
					nextObstaclePosition = PickAndSpawnObstacle(levelArray[thisLevelNum].obstacles, nextObstaclePosition, true, false, false);
				}
				else {
					// For a level without obstacles: while still in the old level, the cursor
					// skips to the transition end; once the new level applies, it jumps to
					// resetPoint to leave the loop. Example: with the runner at 100 and a
					// lookahead of 40, the cursor becomes 140.
					if (thisLevelNum == lastLevelNum && !levelChanged) {
						nextObstaclePosition.x = nextTransitionEndPosition;
					}
					else {
						nextObstaclePosition.x = resetPoint;
					}
				}
			}
		}
		if (resetPointCheck < nextObstaclePosition.x) {
			resetPointCheck = nextObstaclePosition.x;
		}

		// props
		thisLevelNum = lastLevelNum;
		levelChanged = false;
		// Same scheme as for obstacles, but elements are picked by least shown rather than by
		// frequency weights, and no powerups are placed.
		while (nextPropPosition.x < resetPoint) {
			if (nextPropPosition.x >= nextTransitionStartPosition) {
				levelChanged = true;
				thisLevelNum = currentLevelNum;
				if (nextPropPosition.x < nextTransitionEndPosition) {
					nextPropPosition.x = nextTransitionEndPosition;
				}
			}
			if (levelArray[thisLevelNum].hasProps) {
				nextPropPosition = PickAndSpawnObstacle(levelArray[thisLevelNum].props, nextPropPosition, false, false, false);
			}
			else {
				if (thisLevelNum == lastLevelNum && !levelChanged) {
					nextPropPosition.x = nextTransitionEndPosition;
				}
				else {
					nextPropPosition.x = resetPoint;
				}
			}
		}
		if(resetPointCheck < nextPropPosition.x){
			resetPointCheck = nextPropPosition.x;
		}

		// foregrounds
		thisLevelNum = lastLevelNum;
		levelChanged = false;
		// Same scheme again for foregrounds.
		while (nextForegroundPosition.x < resetPoint) {
			if (nextForegroundPosition.x >= nextTransitionStartPosition) {
				levelChanged = true;
				thisLevelNum = currentLevelNum;
				if (nextForegroundPosition.x < nextTransitionEndPosition) {
					nextForegroundPosition.x = nextTransitionEndPosition;
				}
			}
			if (levelArray[thisLevelNum].hasForegrounds) {
				nextForegroundPosition = PickAndSpawnObstacle(levelArray[thisLevelNum].foregrounds, nextForegroundPosition, false, false, false);
			}
			else {
				if (thisLevelNum == lastLevelNum && !levelChanged) {
					nextForegroundPosition.x = nextTransitionEndPosition;
				}
				else {
					nextForegroundPosition.x = resetPoint;
				}
			}
		}
		if(resetPointCheck < nextForegroundPosition.x){
			resetPointCheck = nextForegroundPosition.x;
		}
		

		// backgrounds
		thisLevelNum = lastLevelNum;
		levelChanged = false;
		// Backgrounds switch level at the transition start without jumping ahead, because
		// NextLevel places the transition piece on this cursor itself and leaves it at the
		// window's end.
		while (nextBackgroundPosition.x < resetPointCheck) {
			if (nextBackgroundPosition.x >= nextTransitionStartPosition) {
				levelChanged = true;
				thisLevelNum = currentLevelNum;
			}
			if (levelArray[thisLevelNum].hasBackgrounds) {
				Vector3 lastBackgroundPosition = nextBackgroundPosition;
				// Passing isBackground lets SpawnObstacle insert a gap element first;
				// lastSpawnedInstance still ends up as this background.
				nextBackgroundPosition = PickAndSpawnObstacle(levelArray[thisLevelNum].backgrounds, nextBackgroundPosition, false, true, false);
				// A background without its own floor gets a floor stretched from the old cursor to
				// the new one.
				if (!lastSpawnedInstance.GetComponent<ObstacleScript>().hasFloor) {					
					SpawnFloor(levelArray[thisLevelNum].floors, lastBackgroundPosition, nextBackgroundPosition);
				}
			}
			else {
				if (thisLevelNum == lastLevelNum && !levelChanged) {
					continue;
				}
				else {
					nextBackgroundPosition.x = resetPoint;
				}
			}
		}

		// change level
		if (nextLevelPosition <= nextBackgroundPosition.x && gm.tutorialCompleted) {
			NextLevel();
		}

		// skies
		while (nextSkyPosition.x < resetPoint) {
			Vector3 newNext = PickAndSpawnObstacle(skies, nextSkyPosition, false, false, true);
			nextSkyPosition.x = newNext.x;
		}
	}

	/// <summary>
	/// Removes every active object whose name starts with "o_" from both the scene and the pool;
	/// i-- keeps the index on the element that moved into the removed slot.
	/// </summary>
	public void destroyAllObstacles(){
		for (int i = 0; i < GameObjectPool.Count; i++) {
			Transform colTransform = GameObjectPool[i].transform;
			if (colTransform.gameObject.activeInHierarchy && GameObjectPool[i].name[0] == 'o' && GameObjectPool[i].name[1] == '_') {
				Destroy(colTransform.gameObject);
				GameObjectPool.RemoveAt(i);
				i--;
			}
		}	
	}

	/// <summary>
	/// Deactivates the active powerups and clears currentPowerup, so PickAndSpawnObstacle may place
	/// another.
	/// </summary>
	public void destroyAllPowerups(){
		for (int i = 0; i < GameObjectPool.Count; i++) {
			Transform colTransform = GameObjectPool[i].transform;
			// Powerups use the "c_p" prefix. They are only deactivated, so they stay in the pool
			// for reuse, and a new one may spawn.
			if (colTransform.gameObject.activeInHierarchy && GameObjectPool[i].name[0] == 'c' && GameObjectPool[i].name[1] == '_' && GameObjectPool[i].name[2] == 'p') {
				colTransform.gameObject.SetActive(false);
				currentPowerup = null;
			}
		}	
	}

	/// <summary>
	/// Recycles objects behind the runner. An active object qualifies when its x is below
	/// runner.distanceTraveled and none of its renderers is visible, or unconditionally when
	/// initialCleanup is true. Objects whose ObstacleScript or FloorScript allows pooling are
	/// deactivated for reuse; all others, including those with neither script, are destroyed and
	/// dropped from the pool.
	/// </summary>
	void LevelCleanup(bool initialCleanup = false) {
		for (int i = 0; i < GameObjectPool.Count; i++) {
			Transform colTransform = GameObjectPool[i].transform;
			if (colTransform.gameObject.activeInHierarchy) {
				if ((initialCleanup) || (!initialCleanup && colTransform.position.x < runner.distanceTraveled && IsOffCamera(colTransform.gameObject))) {
					// delete the object if level is transitioning as it will be replaced
					// pool the object if it not a powerup or a transition level element

					bool pool = false;
					ObstacleScript os = colTransform.GetComponent<ObstacleScript>();
					CollectableScript cs = colTransform.GetComponent<CollectableScript>();
					FloorScript fs = colTransform.GetComponent<FloorScript>();
					if(os != null){
						pool = !os.DontPool;
					}
					else if(fs != null){
						pool = !fs.DontPool;
					}
					// A non-coin collectable leaving play frees the single powerup slot.
					if(cs != null){
						if(cs.collectableType != CollectableScript.CollectableType.collectible){
							currentPowerup = null;
						}
					}
					if(pool){
						colTransform.gameObject.SetActive(false);
					}
					else{
						Destroy(colTransform.gameObject);
						// i-- makes up for the removal so the next object is not skipped.
						GameObjectPool.RemoveAt(i);
						i--;
					}

					// delete the start scene object at initial cleanup, as it's not needed
					if (initialCleanup && colTransform.name == StartSceneGameObject.name) {
						GameObjectPool.RemoveAt(i);
						i--;
					}
				}
			}
		}
	}

	/// <summary>
	/// True when no renderer on the object or its children is visible to any camera; an object
	/// without renderers counts as off camera.
	/// </summary>
	bool IsOffCamera(GameObject item) {
		Renderer[] renderers = item.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers) {
			if (renderer.isVisible) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Picks the next level at random among levels that are under their use limit (0 means
	/// unlimited) and are named as a transition target of the level just left. The chosen
	/// transition piece, if any, goes on the background cursor, and its start and end become the
	/// window where the other layers switch level. With no candidate, currentLevelNum stays the
	/// same and the current level continues for another length.
	/// </summary>
	public void NextLevel() {

		lastLevelNum = currentLevelNum;
		string previousLevel = levelArray[currentLevelNum].title;

		List<int> possibleNextLevels = new List<int>();
		List<LevelTransition> possibleTransitions = new List<LevelTransition>();
		int levelNum = 0;
		foreach (Level level in levelArray) {
			if (level.useLimit == 0 || level.uses < level.useLimit) {
				int transitionNum = 0;
				bool thisLevelIsPossible = false;
				// Stops at the first matching transition, so a level enters the candidate lists at
				// most once even if the old level lists it twice.
				while (!thisLevelIsPossible && transitionNum < levelArray[lastLevelNum].transitions.Count) {
					if (levelArray[lastLevelNum].transitions[transitionNum].toLevel == level.title) {
						thisLevelIsPossible = true;
						possibleNextLevels.Add(levelNum);
						possibleTransitions.Add(levelArray[lastLevelNum].transitions[transitionNum]);
					}
					transitionNum++;
				}
			}
			levelNum++;
		}

		if (possibleNextLevels.Count > 0) {
			// Random.Range with int arguments excludes the maximum, so the index runs from 0 to
			// Count - 1.
			int randomPickNum = UnityEngine.Random.Range(0, possibleNextLevels.Count);
			currentLevelNum = possibleNextLevels[randomPickNum];
			levelArray[currentLevelNum].uses++;

			LevelTransition transition = possibleTransitions[randomPickNum];
			if(transition.levelElement != null){
				Vector3 lastBackgroundPosition = nextBackgroundPosition;

				GameObject instance = getInstanceFromPool(transition.levelElement, true, false);
				float lastBackgroundStartPosition = nextBackgroundPosition.x;
				nextTransitionStartPosition = nextBackgroundPosition.x;
				nextBackgroundPosition = SpawnObstacle(instance, nextBackgroundPosition, false, false, 0, 0);
				nextTransitionEndPosition = nextBackgroundPosition.x;
				if (!instance.GetComponent<ObstacleScript>().hasFloor){					
					// The floor under the transition piece comes from the old level's floors.
					SpawnFloor(levelArray[lastLevelNum].floors, lastBackgroundPosition, nextBackgroundPosition);
				}
			}
		}
		nextLevelPosition += levelArray[currentLevelNum].length;
		// The new level's starting gap group. A value of -1 sets the override, so no gap element
		// comes before its first background.
		lastBackgroundGroup = levelArray[currentLevelNum].startGapGroup;

		if(lastBackgroundGroup == -1){
			levelChangeGroupOverride = true;
		}
		
		// The floor texture offset restarts only when the two levels' floor names differ in
		// content or order.
		if (!levelArray[lastLevelNum].floors.Select(f => f.name).SequenceEqual(levelArray[currentLevelNum].floors.Select(f => f.name))) {
			nextFloorTextureOffset = 0;
		}
	}

	/// <summary>
	/// Compares by reference and position: true only for equal lengths with the same objects in the
	/// same order.
	/// </summary>
	private bool GameObjectListsEqual(List<GameObject> list1, List<GameObject> list2) {
		if (list1.Count == list2.Count) {
			for (int i = 0; i < list1.Count; i++) {
				if (list1[i] != list2[i]) {
					return false;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Chooses one element and adds one to its shows count. With useFrequency it makes a weighted
	/// draw: weights 0.65, 0.25 and 0.1 sum to 1.0, and a roll of 0.8 passes 0.65, falls under 0.9,
	/// and picks the 0.25 element. Without it, the least-shown element is picked, or a uniform
	/// random one on a repeat roll or when useShows is false. sortedArray is the same list as
	/// pickArray, so sorting reorders the caller's list in place.
	/// </summary>
	LevelElement pickLevelElement(List<LevelElement> pickArray, bool useFrequency, bool useShows = true) {
		int randomPickNum = 0;
		LevelElement levelElementToSpawn = null;
		List<LevelElement> sortedArray = pickArray;
		if (useFrequency) {
			float totalFrequency = pickArray.Sum(e => e.frequency);
			sortedArray.Sort(delegate (LevelElement c1, LevelElement c2) { return c2.frequency.CompareTo(c1.frequency); });
			float randPick = totalFrequency * UnityEngine.Random.value;
			float minFreqCount = 0;
			foreach (LevelElement loopLevelElement in sortedArray) {
				minFreqCount += loopLevelElement.frequency;
				if (randPick < minFreqCount) {
					levelElementToSpawn = loopLevelElement;
					break;
				}
			}
			// Random.value can return 1, which makes randPick equal the total; the last,
			// lowest-weight element is then the fallback.
			if (levelElementToSpawn == null) {
				levelElementToSpawn = sortedArray[sortedArray.Count - 1];
			}
		}
		else {
			if (useShows) {
				// This branch fires with probability chanceOfRepeatLevelElement; otherwise
				// randomPickNum stays 0 and the sort puts a least-shown element there.
				if (UnityEngine.Random.value > 1.0f - chanceOfRepeatLevelElement) {
					randomPickNum = UnityEngine.Random.Range(0, pickArray.Count);
				}
				else {
					sortedArray.Sort(delegate (LevelElement c1, LevelElement c2) { return c1.shows.CompareTo(c2.shows); });
				}
			}
			else {
				randomPickNum = UnityEngine.Random.Range(0, pickArray.Count);
			}
			levelElementToSpawn = sortedArray[randomPickNum];
		}
		levelElementToSpawn.shows++;
		return levelElementToSpawn;
	}

	/// <summary>
	/// Spawns one element from pickArray at nextPosition, or a powerup instead when all conditions
	/// hold: an obstacle slot, a level past index 1, no powerup placed or active in GameManager,
	/// and a roll under chanceOfPowerup. Returns the cursor position after the element.
	/// </summary>
	Vector3 PickAndSpawnObstacle(List<LevelElement> pickArray, Vector3 nextPosition, bool isObstacle, bool isBackground, bool isSky) {
		bool isPowerup = isObstacle && currentLevelNum > 1 && currentPowerup == null && UnityEngine.Random.value < chanceOfPowerup && GameManager.CurrentPowerup == GameManager.PowerupTypes.none;
		LevelElement thisLevelElement;
		if(isPowerup){
			thisLevelElement = pickLevelElement(powerupArray, false, false);
		}
		else{
			thisLevelElement = pickLevelElement(pickArray, isObstacle);
		}
		if(isPowerup){
			currentPowerup = thisLevelElement;
		}
		return SpawnPooledObstacle(thisLevelElement, nextPosition, isObstacle, isSky, isBackground);
	}

	/// <summary>
	/// Takes a pooled or new instance, records it in lastSpawnedInstance and places it, using the
	/// element's shadow as the base gap.
	/// </summary>
	Vector3 SpawnPooledObstacle(LevelElement newLevelElement, Vector3 nextPosition, bool isObstacle = true, bool isSky = false, bool isBackground = false) {
		GameObject instance = getInstanceFromPool(newLevelElement, true, isSky);
		lastSpawnedInstance = instance;
		return SpawnObstacle(instance, nextPosition, isObstacle, isBackground, newLevelElement.shadow, newLevelElement.randGapX);
	}

	/// <summary>
	/// Returns the first inactive pool entry with the element's name, after activating it;
	/// otherwise it creates a new active instance, which also joins the pool.
	/// </summary>
	GameObject getInstanceFromPool(LevelElement levelElement, bool usePool, bool isSky) {
		if (usePool) {
			foreach (GameObject gameObject in GameObjectPool) {
				if (gameObject.name == levelElement.name && !gameObject.activeInHierarchy) {
					gameObject.SetActive(true);
					return gameObject;
				}
			}
		}
		if(levelElement.loadedResourceObject == null){
			Debug.LogError("loadedResourceObject is null for levelElement.name = " + levelElement.name);
		}
		return getNewInstanceForPool(levelElement.loadedResourceObject, isSky);
	}

	GameObject getNewInstanceForPool(UnityEngine.Object obj, bool isSky) {
		return getNewInstanceForPool(obj, isSky, true);
	}

	/// <summary>
	/// Instantiates the object, registers it in the pool (and in pooledSkies for sky pieces) and
	/// parents it under SpawnWrapper.
	/// </summary>
	GameObject getNewInstanceForPool(UnityEngine.Object obj, bool isSky, bool active) {
		GameObject instance = (GameObject)UnityEngine.Object.Instantiate(obj);
		GameObjectPool.Add(instance);
		if (isSky) {
			pooledSkies.Add(instance);
		}
		// Unity's Instantiate adds a "(Clone)" suffix to names; resetting to the prefab name lets
		// the name lookups in the pool match.
		instance.name = obj.name;
		// Parenting under the kept wrapper keeps the instance across scene loads.
		instance.transform.parent = ObstacleManager.SpawnWrapper.transform;
		if (!active) {
			instance.SetActive(false);
		}
		return instance;
	}

	/// <summary>
	/// Places the instance so its StartPositionOffset point lands on nextPosition, and returns the
	/// position for the next element. The gap is gapX plus the element's length plus spacing.
	/// Obstacles add Width when HasStartEnd, plus a random value between nextSlotGapMin and
	/// nextSlotGapMax. Other elements add Width, or else the x scale of a child tagged Bounds or
	/// Ground (falling back to the root), plus up to randGapX at random. Example: an obstacle with
	/// HasStartEnd, Width 3, no shadow and a range of 7 to 10 moves the cursor 10 to 13 forward.
	/// </summary>
	Vector3 SpawnObstacle(GameObject instance, Vector3 nextPosition, bool isObstacle, bool isBackground, float gapX, float randGapX) {
		ObstacleScript os = instance.GetComponent<ObstacleScript>();

		// When the background's gap group differs from the previous one, a gap element from that
		// group is placed first. The background then starts after it, and stays the last spawned
		// instance for LevelGenerator's floor check. levelChangeGroupOverride suppresses this once,
		// right after a level change.
		if(isBackground && gapGroupArray.Count > 0){
			if(!levelChangeGroupOverride && os.GapGroup != lastBackgroundGroup && os.GapGroup > -1 && gapGroupArray[os.GapGroup].Count > 0){
				nextPosition = PickAndSpawnObstacle(gapGroupArray[os.GapGroup], nextPosition, false, false, false);
				lastSpawnedInstance = instance;
			}
			levelChangeGroupOverride = false;
			lastBackgroundGroup = os.GapGroup;
		}
		
		Vector3 oldSP = os.StartPositionOffset;
	
		// Example: a nextPosition x of 50 and an offset x of 2 put the instance at 48, so its
		// start point sits at 50.
		Vector3 nextPos = new Vector3(nextPosition.x - oldSP.x, nextPosition.y - oldSP.y, nextPosition.z - oldSP.z);
		instance.transform.position = nextPos;

		float thisGap = gapX; // gap for next object
		// One coin counter is shared by every layer that spawns through here. After misses the
		// chance climbs 0.4, 0.8, 1.2, so coins come at the latest on the third spawn in a row,
		// and any hit resets the chance to 0.4.
		bool addCoins = UnityEngine.Random.value < currentCoinProbability;

		if(addCoins){
			currentCoinProbability = objectCoinProb;
		}
		else{
			currentCoinProbability += objectCoinProb;
		}

		// Coin fields stay off during the tutorial even when the roll hits.
		os.SetCoinField(addCoins && gm.tutorialCompleted);

		if (isObstacle) {			
			// Moving obstacles are logged for the debug lines drawn in Update.
			if(os.velocity != Vector3.zero){
				debugLines.Add(instance.transform.position.x);
			}
			if (os.HasStartEnd) {
				thisGap += os.Width;
			}
			thisGap += UnityEngine.Random.Range(nextSlotGapMin, nextSlotGapMax);
			// Refreshes the runner reference on all active obstacles, including this newly
			// activated one.
			setNewRunnerInstance(runner);
			os.Reset();
		}
		else {
			if (os.HasStartEnd) {
				thisGap += os.Width;
			}
			else {
				// The first child tagged Bounds or Ground measures the element, and its local x
				// scale is used as the length.
				Transform collider = null;
				Transform[] childTransforms = instance.GetComponentsInChildren<Transform>();
				foreach (Transform childTransform in childTransforms) {
					if (childTransform.tag == "Bounds" || childTransform.tag == "Ground") {
						collider = childTransform;
						break;
					}
				}
				if (collider == null) {
					collider = instance.transform;
				}
				thisGap += collider.localScale.x;
			}
			if (randGapX != 0.0f) {
				thisGap += randGapX * UnityEngine.Random.value;
			}
		}

		nextPosition += new Vector3(thisGap, 0, 0);
		return nextPosition;
	}

	// OWN FUNCTIONS
	void SpawnFloor(List<LevelElement> pickArray, Vector3 startPosition, Vector3 endPosition) {
		// Stretches one random floor from the list across startPosition to endPosition. A span of
		// 12 with a floor Width of 4 gives a scalePercent of 3, and the start offset is scaled by
		// the same factor so the floor's start sits on startPosition.
		LevelElement newLevelElement = pickArray[UnityEngine.Random.Range(0, pickArray.Count)];
		GameObject newFloor = getInstanceFromPool(newLevelElement, true, false);

		ChangeLayersRecursively(newFloor.transform, 13);

		FloorScript fs = newFloor.GetComponent<FloorScript>();
		float scalePercent = (endPosition.x - startPosition.x) / fs.Width;

		newFloor.transform.localScale = new Vector3(scalePercent, newFloor.transform.localScale.y, newFloor.transform.localScale.z);
		newFloor.transform.position = new Vector3(startPosition.x - (fs.StartPositionOffset.x * scalePercent), startPosition.y - fs.StartPositionOffset.y, startPosition.z - fs.StartPositionOffset.z);

		// The returned value is stored as the texture offset for the next floor, so consecutive
		// floors continue the texture.
		nextFloorTextureOffset = fs.RescaleTexture(scalePercent, nextFloorTextureOffset);
	}

	/// <summary>
	/// Depth-first: sets the layer on trans, then on each child's subtree; iterating a Transform
	/// yields its direct children.
	/// </summary>
	void ChangeLayersRecursively(Transform trans, int layerIndex) {
		trans.gameObject.layer = layerIndex;
		foreach (Transform child in trans) {
			ChangeLayersRecursively(child, layerIndex);
		}
	}
}
