/*
 * Runs one arena combat scene from setup to scene exit. Awake makes this object the static
 * instance, and most static members read through it, so they need a combat scene to be loaded.
 * Start builds the level from the static currentLevelSetup, the test level, the levels list or a
 * random level, spawns the opening enemies, player weapons and rocks, and starts the intro
 * cutscene. Update then moves through Tutorial, Fighting and Finished: the fight starts when the
 * tutorial ends, queued enemies come in through offscreen doors, and the end either resets for the
 * next trial in this scene or records the result and loads another scene. LateUpdate eases
 * Time.timeScale for time bumps and drives an audio low-pass filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LansaTor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random=UnityEngine.Random;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Built at most once per round by SetupLevelResult. Being static, it is still readable after
	/// the next scene loads.
	/// </summary>
	public static Result lastRoundResult;
	public float arenaSize;
	public KillCam killCam;


	public UnlockProgressDisplayController unlockProgressDisplay;
	/// <summary>
	/// Static, so the second display is activated at most once per run rather than once per scene.
	/// </summary>
	static bool haveActivatedDisplay;
	/// <summary>
	/// Static, so the chosen level survives scene loads and SetupLevel reuses it as it is. The F7
	/// key sets it to null so the next setup picks from the levels list again.
	/// </summary>
	public static LevelSetupInfo currentLevelSetup;
	EnemySpawner enemySpawner;
	public LevelSetupInfo[] levels;
	public LevelSetupInfo[] specialLevels;
	/// <summary>
	/// Applied in SetupLevel and again in FinishRound, because custom options can change
	/// Physics.gravity and that setting is global.
	/// </summary>
	public const float default_Gravity = 130f;

	public LevelSetupInfo testLevel;
	public bool useTestLevel;

	/// <summary>
	/// When zero or more, Start copies it into the static roundNumber, which picks the entry in
	/// levels.
	/// </summary>
	[Range(-1,20)]
	public int skipToLevel = -1;
	/// <summary>
	/// Starts at -1 so the first RunWaves call moves it to wave 0.
	/// </summary>
	int currentWaveNumber;
	public bool useRandomLevel = false;
	/// <summary>
	/// Works as a lock: only one SpawnQueuedEnemy coroutine picks a door at a time, and while it is
	/// set GetLivingEnemiesCount counts one extra enemy.
	/// </summary>
	public bool spawningQueuedEnemy = false;

	/// <summary>
	/// Static index into levels. It goes up by one when a scripted level runs out of waves.
	/// </summary>
	public static int roundNumber;

	public Text text;

	public Camera objectiveDisplayCamera;
	public ObjectiveDisplay objectiveDisplayPrefab;

	/// <summary>
	/// Raised in RegisterEnemyDeath. Only ResetForNextTrial sets it back to zero.
	/// </summary>
	int deadEnemies;
	/// <summary>
	/// Enemies planned for the level so far. Waves add to it, and RunWaves needs it above zero
	/// before it declares a win.
	/// </summary>
	int totalEnemies;
	public Player player;
	int tutorialState;
	float saluteCounter;

	/// <summary>
	/// Set in Awake. Many static members below read through it without a null check.
	/// </summary>
	public static GameController instance {
		get;
		private set;
	}
	
	public static bool IsInCombatScene {
		get { return instance != null; }
	}

	/// <summary>
	/// Falls back to 60 when no combat scene is loaded.
	/// </summary>
	public static float ArenaSize {
		get {
			if (instance != null)
				return instance.arenaSize;
			return 60f;
		}
	}

	/// <summary>
	/// Easy mode is tested first, so the returned value is 0.225 only when
	/// IsEasyModeActiveAndAllowed is true. For example, Easy difficulty in endless mode without
	/// custom options gives 0.15, not 0.225. Hard and Nightmare give 0.125.
	/// </summary>
	public static float ForceToDamageMultiplier
	{
		get
		{
			if (IsEasyModeActiveAndAllowed)
			{
				return 0.225f;
			}
			else if (Options.Instance.difficulty == GameDifficulty.Hard || Options.Instance.difficulty == GameDifficulty.Nightmare)
			{
				return 0.125f;
			}
			else
			{
				return 0.15f;
			}
		}
	}

	/// <summary>
	/// False when there is no level or no live instance, even if the level data has the flag set.
	/// </summary>
	public static bool AreShittyOptionsActiveAndAllowed
	{
		get
		{
			if (currentLevelSetup == null || !IsInCombatScene)
				return false;
			return currentLevelSetup.shittyOptionsEnabled;
		}
	}

	/// <summary>
	/// Easy difficulty counts everywhere except endless mode. In endless mode it counts only when
	/// the level's custom options are also active.
	/// </summary>
	public static bool IsEasyModeActiveAndAllowed
	{
		get
		{
			if (Options.Instance.difficulty == GameDifficulty.Easy)
			{
				if (!IsEndlessMode || AreShittyOptionsActiveAndAllowed)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The lists are created here, before any Start runs, so RegisterEnemy and RegisterCrab calls
	/// from objects starting in the same scene find them. The time scale goes back to 1 because it
	/// is global and a time bump or slow motion from the last scene may have changed it.
	/// </summary>
	private void Awake()
	{
		instance = this;
		enemies = new List<Enemy>();
		crabs = new List<Crab>();
		state = State.Tutorial;

		enemySpawner = GetComponent<EnemySpawner>();
		if (enemySpawner == null)
			enemySpawner = gameObject.AddComponent<EnemySpawner>();
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Quits to the cell scene only when the pulled switch is the abandon switch and it is still
	/// being held.
	/// </summary>
	void SwitchPulled(UnityEngine.Object s)
	{
		FlippySwitch pulledSwitch = s as FlippySwitch;
		if (pulledSwitch == abandonGameFlippySwitch && abandonGameFlippySwitch.GetComponent<Grabbable>().IsGrabbed)
		{
			CellController.LoadCellScene();
		}
	}

    /// <summary>
    /// False outside a combat scene.
    /// </summary>
    public static bool IsRandomOrTest
    {
	    get
	    {
		    if (instance == null) return false;
		    return instance.useTestLevel || instance.useRandomLevel;
	    }
    }

    /// <summary>
    /// SetupLevel must run before the intro cutscene starts, because the cutscene reads the trial
    /// name of the level SetupLevel settles on.
    /// </summary>
    void Start()
    {
	    gongImp = FindObjectOfType<GongImp>();
	    
		// A negative skipToLevel leaves the static roundNumber as earlier rounds left it.
		if (skipToLevel >= 0) roundNumber = skipToLevel;

		if (Application.isEditor)
		{
			if (displayTestFanfare)
			{
				unlockProgressDisplay.Setup(testFanfare);
			}
		}

		styleActions = new List<StyleAction>();
        SetupLevel();

		state = State.Tutorial;
		TutorialController.StartIntroCutscene(currentLevelSetup.trialName);

		// The camera is switched on 0.15 s later through Invoke instead of at once.
		if (IsSpecialPaxDemoBuild || IsPartyMode || Options.Instance.autoEnableThirdPersonCamera)
        	Invoke("ActivateThirdPersonCameraNonStatic", 0.15f);
    }

	void ActivateThirdPersonCameraNonStatic()
	{
		ActivateThirdPersonCamera();
	}

	/// <summary>
	/// When the demo-build flag is set, a second display is turned on at most once. The
	/// third-person camera is then enabled, which needs a live instance.
	/// </summary>
	internal static void ActivateThirdPersonCamera()
	{
		if (IsSpecialPaxDemoBuild && !haveActivatedDisplay)
		{
			haveActivatedDisplay = true;
			if (Display.displays.Length > 1)
				Display.displays[1].Activate();
		}
		instance.thirdpersonCamera.gameObject.SetActive(true);
	}

	public static bool IsSpecialPaxDemoBuild
	{
		get
		{
			return false;
		}
	}

	public static void TakeKillShot(Vector3 killPos)
	{
	}

	/// <summary>
	/// Rings the gong, or the imp's gong when one exists. Unless the player cheated, enemies salute
	/// 1.5 s later and wait 2 s more. Enemies that are idle or saluting are then set to fight in
	/// list order, up to the group engagement cap; the rest wait. For example, if the cap were 2,
	/// the enemies at indexes 0 and 1 fight and index 2 waits. Each enemy is handed to the group AI
	/// after its own combat delay, and cheating removes every pause.
	/// </summary>
	IEnumerator MakeAllEnemiesStartFighting()
	{
        if (gongImp != null)
            gongImp.HitGong();
        else
            Gong.Ring();
        
        if (!playerCheated)
		{
			yield return new WaitForSeconds(1.5f);
			for (int i = 0; i < enemies.Count; i++)
			{
				enemies[i].Salute();
            }

			yield return new WaitForSeconds(2f);
		}
		{
			for (int i = 0; i < enemies.Count; i++)
			{
				if (enemies[i].AI.state == EnemyAI.State.Idle ||
				    enemies[i].AI.state == EnemyAI.State.Saluting
				   )
				{
					if (i < GroupAIController.MaxEngagements)
						enemies[i].AI.state = EnemyAI.State.Fighting;
					else
					{
						enemies[i].AI.state = EnemyAI.State.Waiting;
					}
				}

				GroupAIController.instance.AddAI(enemies[i].AI);
				if (!playerCheated)
				{
					yield return new WaitForSeconds(enemies[i].CombatDelay);
				}
			}
		}
		// A final pass forces any enemy still idle or saluting to fight, with no regard to the
		// engagement cap. This catches one that registered during the waits.
		for (int i = 0; i < enemies.Count; i++)
		{
			if (enemies[i] != null)
			{
				if (enemies[i].AI.state == EnemyAI.State.Idle ||
				    enemies[i].AI.state == EnemyAI.State.Saluting)
				{
					enemies[i].AI.state = EnemyAI.State.Fighting;
				}
			}
			GroupAIController.instance.AddAI(enemies[i].AI);

		}
		// Objectives start only after every enemy has been handed to the group AI.
		InitializeObjectives();
	}

	void InitializeObjectives()
	{
		foreach (Objective objective in objectives)
		{
			objective.Initialize();
		}
	}

	/// <summary>
	/// IsTrialMode is checked first, so currentLevelSetup is known to be non-null before its trial
	/// name is read.
	/// </summary>
	public static bool IsSpecialBowLevel
	{
		get
		{
			return IsTrialMode && currentLevelSetup.trialName.ToUpper().Equals("GENERAL_TRIAL4");
		}
	}

	public static int StyleActionCount { get { return instance.styleActions.Count; }}

	/// <summary>
	/// Builds a level of 1 to 5 enemies, because the integer Random.Range excludes its upper bound.
	/// The player's weapons are then filled in by MetagameController.
	/// </summary>
	LevelSetupInfo CreateRandomLevel()
	{
		LevelSetupInfo result = new LevelSetupInfo();
		result.enemies = new List<EnemySetupInfo>();
		int count = Random.Range(1, 6);
		for (int i = 0; i < count; i++)
		{
			// Each else-if in the weapon chain draws a fresh Random.value, so the chances
			// multiply. Mace is 0.66, sword 0.17, morningstar 0.085, axe about 0.043, warhammer
			// about 0.021 and bow about 0.011. A shield is about 0.0016, and about 0.009 leaves
			// the default. For the left hand, shield is 0.5, mace 0.125 and morningstar 0.025.
			EnemySetupInfo esi = new EnemySetupInfo();

			// pick a random weapon
			if (Random.value < 0.66f)
				esi.rightHandWeapon = EnemyWeaponType.Mace;
			else if (Random.value < 0.5f)
				esi.rightHandWeapon = EnemyWeaponType.Sword;
			else if (Random.value < 0.5f)
				esi.rightHandWeapon = EnemyWeaponType.Morningstar;
			else if (Random.value < 0.5f)
				esi.rightHandWeapon = EnemyWeaponType.Axe;
			else if (Random.value < 0.5f)
				esi.rightHandWeapon = EnemyWeaponType.Warhammer;
            else if (Random.value < 0.5f)
                esi.rightHandWeapon = EnemyWeaponType.Bow;
            else if (Random.value < 0.15f)
                esi.rightHandWeapon = EnemyWeaponType.Shield;
            

			// pick a random sheild
			if (Random.value < 2/4f)
				esi.leftHandWeapon = EnemyWeaponType.Shield;
			else if (Random.value < 0.25f)
				esi.leftHandWeapon = EnemyWeaponType.Mace;
			else if (Random.value < 0.2f)
				esi.leftHandWeapon = EnemyWeaponType.Morningstar;

			// pick a random amount of armor
			float armorRoll = Random.value;
			// more armor is less likely
			if (Random.value < armorRoll)
				esi.helmet = true;
			// armorRoll is drawn once per enemy and each of the 19 pieces then passes with that
			// chance. An enemy with armorRoll 0.3 expects about 5.7 pieces, and across all enemies
			// the average is 9.5.
			if (Random.value < armorRoll)
				esi.rightPauldron = true;
			if (Random.value < armorRoll)
				esi.rightUpperBracer = true;
			if (Random.value < armorRoll)
				esi.rightLowerBracer = true;
			if (Random.value < armorRoll)
				esi.rightThighArmor = true;
			if (Random.value < armorRoll)
				esi.rightShinArmor = true;
			if (Random.value < armorRoll)
				esi.leftPauldron = true;
			if (Random.value < armorRoll)
				esi.leftUpperBracer = true;
			if (Random.value < armorRoll)
				esi.leftLowerBracer = true;
			if (Random.value < armorRoll)
				esi.leftThighArmor = true;
			if (Random.value < armorRoll)
				esi.leftShinArmor = true;
			if (Random.value < armorRoll)
				esi.breastPlate = true;
			if (Random.value < armorRoll)
				esi.belt = true;
            if (Random.value < armorRoll)
                esi.leftFootArmor = true;
            if (Random.value < armorRoll)
                esi.rightFootArmor = true;
            if (Random.value < armorRoll)
                esi.leftHandArmor = true;
            if (Random.value < armorRoll)
                esi.rightHandArmor = true;



            if (Random.value < armorRoll)
                esi.leftKneepad = true;
            if (Random.value < armorRoll)
                esi.rightKneepad = true;

            result.enemies.Add(esi);
		}

        MetagameController.SetupPlayerWeapons(result);

		return result;

	}

	/// <summary>
	/// Keeps going until the level holds at least amount + 5 pieces. Each pass picks a random enemy
	/// and gives it each piece with chance 0.2. For example, amount 10 needs 15 pieces in total.
	/// </summary>
	void EnsureEnoughArmorPieces(LevelSetupInfo lsi, int amount)
	{
		while (CountArmorPieces(lsi) < amount + 5)
		{
			EnemySetupInfo esi = lsi.enemies[Random.Range(0, lsi.enemies.Count)];
			float armorRoll = 0.2f;
			// more armor is less likely
			if (Random.value < armorRoll)
				esi.helmet = true;
			if (Random.value < armorRoll)
				esi.rightPauldron = true;
			if (Random.value < armorRoll)
				esi.rightUpperBracer = true;
			if (Random.value < armorRoll)
				esi.rightLowerBracer = true;
			if (Random.value < armorRoll)
				esi.rightThighArmor = true;
			if (Random.value < armorRoll)
				esi.rightShinArmor = true;
			if (Random.value < armorRoll)
				esi.leftPauldron = true;
			if (Random.value < armorRoll)
				esi.leftUpperBracer = true;
			if (Random.value < armorRoll)
				esi.leftLowerBracer = true;
			if (Random.value < armorRoll)
				esi.leftThighArmor = true;
			if (Random.value < armorRoll)
				esi.leftShinArmor = true;
			if (Random.value < armorRoll)
				esi.breastPlate = true;
			if (Random.value < armorRoll)
				esi.belt = true;
            if (Random.value < armorRoll)
                esi.leftFootArmor = true;
            if (Random.value < armorRoll)
                esi.rightFootArmor = true;
            if (Random.value < armorRoll)
                esi.leftHandArmor = true;
            if (Random.value < armorRoll)
                esi.rightHandArmor = true;
            if (Random.value < armorRoll)
                esi.leftKneepad = true;
            if (Random.value < armorRoll)
                esi.rightKneepad = true;
        }
	}

	/// <summary>
	/// Adds one for each of the 19 armor flags that is set, summed over every enemy in the level.
	/// </summary>
	public static int CountArmorPieces(LevelSetupInfo lsi)
	{
		int value = 0;
		foreach (EnemySetupInfo esi in lsi.enemies)
		{

			if (esi.belt)
				value++;
			if (esi.breastPlate)
				value++;
			if (esi.helmet)
				value++;
			if (esi.leftFootArmor)
				value++;
			if (esi.leftShinArmor)
				value++;
			if (esi.leftThighArmor)
				value++;
			if (esi.leftPauldron)
				value++;
			if (esi.leftUpperBracer)
				value++;
			if (esi.leftLowerBracer)
				value++;
			if (esi.leftHandArmor)
				value++;
			if (esi.rightFootArmor)
				value++;
			if (esi.rightShinArmor)
				value++;
			if (esi.rightThighArmor)
				value++;
			if (esi.rightPauldron)
				value++;
			if (esi.rightUpperBracer)
				value++;
			if (esi.rightLowerBracer)
				value++;
			if (esi.leftKneepad)
				value++;
			if (esi.rightKneepad)
				value++;
            if (esi.rightHandArmor)
                value++;
		}
		return value;
	}

	/// <summary>
	/// A throwing knife spawns as the knife pouch prefab, not as the item's own prefab.
	/// </summary>
	GameObject FetchWeaponPrefab(PlayerInventoryItem item)
	{
		GameObject weaponPrefab = prefabHolder.GetPrefab(item);
		if (item == PlayerInventoryItem.ThrowingKnife)
		{
			weaponPrefab = prefabHolder.knifePouchPrefab;
		}
		return weaponPrefab;
	}

	/// <summary>
	/// Endless levels draw random setups until the pool holds one more than the living cap. That
	/// extra one keeps a queued enemy ready. Other modes copy every scriptable setup in order and
	/// then empty the holder lists, so a retry of the same level does not add them again.
	/// </summary>
	void AddScriptableEnemiesToPool(LevelSetupInfo lsi)
	{
		if (lsi.gameMode == GameMode.Endless)
		{
			if (lsi.enemiesScriptables != null && lsi.enemiesScriptables.Count > 0 && lsi.enemiesScriptables[0].esis.Count > 0)
			{
				// Pool size follows the tier. With a Normal start tier on Normal difficulty the
				// cap is 3, so the loop fills to 4; on Hard difficulty it fills to 5. The same
				// setup object can be drawn more than once.
				while (lsi.enemies.Count < GetMaxLivingEnemies(lsi.startDifficulty) + 1)
				{
					EnemySetupInfoHolder esiHolder = lsi.enemiesScriptables[Random.Range(0, lsi.enemiesScriptables.Count)];
					EnemySetupInfo newESI = esiHolder.esis[Random.Range(0, esiHolder.esis.Count)];
					lsi.enemies.Add(newESI);
				}
			}

			// Wave one is filled to the cap of its own tier, not to the level's start tier.
			if (lsi.waveOneEnemyScriptables != null && lsi.waves.Count > 0 && lsi.waveOneEnemyScriptables.Count > 0)
			{
				while (lsi.waves[0].enemies.Count < GetMaxLivingEnemies(lsi.waves[0].levelTier) + 1)
				{
					EnemySetupInfoHolder esiHolder = lsi.waveOneEnemyScriptables[Random.Range(0, lsi.waveOneEnemyScriptables.Count)];
					EnemySetupInfo newESI = esiHolder.esis[Random.Range(0, esiHolder.esis.Count)];
					lsi.waves[0].enemies.Add(newESI);
				}
			}
		}
		else
		{
			if (lsi.enemiesScriptables != null)
			{
				foreach (EnemySetupInfoHolder esiHolder in lsi.enemiesScriptables)
				{
					foreach (EnemySetupInfo esi in esiHolder.esis)
					{
						lsi.enemies.Add(esi);
					}
				}
				lsi.enemiesScriptables.Clear();
			}
			if (lsi.waveOneEnemyScriptables != null && lsi.waves.Count > 0)
			{
				foreach (EnemySetupInfoHolder esiHolder in lsi.waveOneEnemyScriptables)
				{
					foreach (EnemySetupInfo esi in esiHolder.esis)
					{
						lsi.waves[0].enemies.Add(esi);
					}
				}
				lsi.waveOneEnemyScriptables.Clear();
			}
		}
	}

	/// <summary>
	/// Picks the level, fills its enemy pool, resets gravity, applies custom options, spawns the
	/// opening enemies and player weapons, creates objectives and throws rocks, in that order.
	/// </summary>
	protected void SetupLevel()
	{
		queuedEnemies = new List<EnemySetupInfo>();
		LevelSetupInfo startingLSI;
		// A test level is used only when no level was carried over in the static field.
		if (useTestLevel && currentLevelSetup == null)
		{


			currentLevelSetup = startingLSI = testLevel;

		}
		else if (currentLevelSetup == null)
		{
			// The index is already below levels.Length, so the modulo leaves it unchanged. Past
			// the end of the list a random level is made.
			if (roundNumber < levels.Length)
				startingLSI = levels[roundNumber % levels.Length];
			else
			{
				startingLSI = CreateRandomLevel();
			}
			currentLevelSetup = startingLSI;
		}
		else startingLSI = currentLevelSetup;


		// A random level replaces both startingLSI and currentLevelSetup, so weapons, waves and mode
		// checks read the same level as the enemies.
		if (useRandomLevel)
		{
			currentLevelSetup = startingLSI = CreateRandomLevel();
		}

		if (IsSpecialPaxDemoBuild && roundNumber == 4)
			startingLSI.gameMode = GameMode.Endless;

		AddScriptableEnemiesToPool(startingLSI);

		Physics.gravity = Vector3.down * default_Gravity;


		// Custom options scale the player to 11 times PlayerSizeMult and set gravity to 120 times
		// GravityMult. Upside-down mode rolls the player 180 degrees and lifts them to y = 20. The
		// game speed is also stored as defaultTimeScale, so time bumps return to it instead of to
		// 1.
		if (Player != null && AreShittyOptionsActiveAndAllowed)
		{
			Player.transform.localScale = Vector3.one*11*Options.Instance.ShittyOptions.PlayerSizeMult;
			Physics.gravity = Vector3.down * 120f * Options.Instance.ShittyOptions.GravityMult;
			if (Options.Instance.ShittyOptions.upsideDown)
			{
				Player.transform.localRotation = Quaternion.Euler(0f,0f,180f);
				Vector3 pos = Player.transform.position;
				pos.y = 20;
				player.transform.position = pos;
			}

			defaultTimeScale = Time.timeScale = Options.Instance.ShittyOptions.GameSpeedMult;

			if (Options.Instance.ShittyOptions.badger)
			{
				// Needs at least five enemy spawn points; the badger appears 10 units above the
				// fifth one.
				Instantiate(prefabHolder.badgerPrefab, enemySpawnPoint[4].position + Vector3.up*10, Quaternion.identity);
			}
			if (Options.Instance.shittyOptions.royalRumble)
			{
				GroupAIController.instance.isRoyalRumble = true;
			}
		}

		// GetMaxLivingEnemies reads this, so it must be set before the spawn branches below.
		currentWaveDifficulty = startingLSI.startDifficulty;

		// The level's royal-rumble flag is added to the one the custom options set just above.
		// Party mode forces it on below.
		GroupAIController.instance.isRoyalRumble |= startingLSI.royalRumble;
		
		totalEnemies = startingLSI.enemies.Count;
		currentWaveNumber = -1;
        
        // Each active gamepad player gets one enemy at the next spawn point and takes control of
        // its AI. One spawn point is needed per player.
        if (IsPartyMode)
        {
	        GroupAIController.instance.isRoyalRumble = true;
	        int spawnIndex = 0;
            foreach (GamepadPlayer gamepadPlayer in GamepadPlayerController.ActiveGamepadPlayers)
            {
	            EnemySetupInfo esi = GetPartyModeESIFor(gamepadPlayer);
                Enemy e = enemySpawner.SpawnEnemy(esi, enemySpawnPoint[spawnIndex], null);
                spawnIndex++;
                e.AI.respondToInput = true;
                e.AI.controlledBy = gamepadPlayer;
                gamepadPlayer.controllingAI = e.AI;
            }
        }
        else if (currentLevelSetup.gameMode == GameMode.Trial)
		{
			// Trial levels open with as many random picks from the pool as the living cap allows,
			// limited by the number of spawn points. Repeats are allowed.
			int max = Mathf.Min(enemySpawnPoint.Length, GetMaxLivingEnemies());
			for (int i = 0; i < max; i++)
			{
				enemySpawner.SpawnEnemy(startingLSI.enemies[Random.Range(0, startingLSI.enemies.Count)],
					enemySpawnPoint[i], null);
			}
		}
		else
		{
            {
            	// Other modes spawn the first three setups at spawn points 0 to 2 and queue the
            	// rest in order. For example, five enemies means three spawn now and two are
            	// queued.
            	for (int i = 0; i < startingLSI.enemies.Count; i++)
            	{
            		if (i < 3)
            			enemySpawner.SpawnEnemy(startingLSI.enemies[i], enemySpawnPoint[i], null);
            		else
            		{
            			queuedEnemies.Add(startingLSI.enemies[i]);
            		}
            	}
            }
		}

		SpawnPlayerWeapons();

		if (startingLSI.objectives != null)
		{
			foreach (ObjectiveInfo info in startingLSI.objectives)
			{
				objectives.Add(new Objective(info));
			}
		}

		// Throws 0 to 3 rocks, each at a different spawn point. A rock gives up after 100 random
		// picks. With 2 points and 3 rocks, the third rock never finds a free point and is
		// skipped.
		int thrownRocks = Random.Range(0, 4);
		if (thrownRocks > 0 && rockSpawnPoint.Length > 0)
		{
            List<int> rockSpawns = new List<int>();
			while (thrownRocks > 0)
			{
                int spawner = -1;

                int rockSpawnTries = 0;
                while (rockSpawnTries < 100 && spawner == -1)
                {
                    rockSpawnTries++;
                    spawner = Random.Range(0, rockSpawnPoint.Length);

                    if (rockSpawns.Contains(spawner))
                        spawner = -1;
                    else
                        rockSpawns.Add(spawner);
                }
				thrownRocks--;
                if (spawner != -1)
                    Instantiate(prefabHolder.spikedRockPrefab, rockSpawnPoint[spawner].position,
                        Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)));
			}

		}
	}

	/// <summary>
	/// Power level is clamped to the holders that exist. For example, power 7 with 4 holders uses
	/// holder 3, and a random setup is drawn from that holder.
	/// </summary>
	private EnemySetupInfo GetPartyModeESIFor(GamepadPlayer player)
	{
		int clampPowerLevel = Mathf.Clamp(player.powerLevel, 0, partyModeESIs.esiHolders.Count - 1);
		return partyModeESIs.esiHolders[clampPowerLevel].esis[Random.Range(0, partyModeESIs.esiHolders[clampPowerLevel].esis.Count)];
	}

	/// <summary>
	/// Needs the head to have a Collider. When there is no player, the head is the main camera.
	/// </summary>
	public static void IgnorePlayerCollisions(Collider col)
	{
		if (PlayerHead != null && col != null)
			Physics.IgnoreCollision(col, PlayerHead.GetComponent<Collider>());
	}

    #region Register/clear enemies
	/// <summary>
	/// New enemies aim at the player unless a target is already set. They are left Idle so the
	/// start-fighting coroutine can move them to Fighting or Waiting. Nothing happens outside a
	/// combat scene.
	/// </summary>
	public static void RegisterEnemy(Enemy guy)
	{
		if (instance != null)
		{
			instance.enemies.Add(guy);
			if (guy.AI.target == null)
			{
				guy.AI.target = GameController.Player;
			}
			guy.AI.state = EnemyAI.State.Idle;
		}
	}
	
	public static void RegisterCrab(Crab crab)
	{
		if (instance != null)
		{
			instance.crabs.Add(crab);
			GroupAIController.instance.AddCrabAI(crab.GetComponent<CrabAI>());
		}
	}

	public static bool GamePausedByGong
	{
		get { return instance.gamePausedByPlayerGong; }
	}

	/// <summary>
	/// During Tutorial this ends the tutorial, so the next Update starts the fight.
	/// </summary>
	public static void GongWasRungByPlayer()
	{
		if (instance.state == State.Tutorial)
			TutorialController.isFinished = true;
	}

	/// <summary>
	/// Only counts while Fighting. It sets playerCheated, which makes the start-fighting coroutine
	/// skip the salute and all its delays. The crowd is punished twice and boos.
	/// </summary>
	public static void PlayerHitWhilePause()
	{
		if (instance.state == State.Fighting)
		{
			instance.gamePausedByPlayerGong = false;
			instance.playerCheated = true;
			CrowdController.Boo(1f);
			CrowdController.PunishPlayer();
			CrowdController.PunishPlayer();
			GroupAIController.EveryoneSay("InsultPlayerCheated", Head.Expression.Angry);
			GroupAIController.TemporarilyIncreaseEngagement();
		}

	}

	/// <summary>
	/// The tutorial is always marked finished here, but the cheat penalties apply only while still
	/// in Tutorial state.
	/// </summary>
	public static void PlayerHitDuringSalute()
	{
		TutorialController.isFinished = true;

		if (instance.state == State.Tutorial)
		{
			instance.gamePausedByPlayerGong = false;
			instance.playerCheated = true;
			CrowdController.Boo(1f);
			CrowdController.PunishPlayer();
			CrowdController.PunishPlayer();
			GroupAIController.EveryoneSay("InsultPlayerCheated", Head.Expression.Angry);
			GroupAIController.TemporarilyIncreaseEngagement();
		}
	}
#region Enemies killed counter
	/// <summary>
	/// Static, so the count carries across party rounds in the same run.
	/// </summary>
	public static int PartyModePlayerKills { get; set; }
	public static GamepadPlayer PlayerLastHitByGamepadPlayer { get; set; }

	/// <summary>
	/// A death with no known killer counts as the player's kill. Each death that comes within 4 s
	/// of the one before extends the streak; a gap of 4 s or more sets it back to 0. For deaths at
	/// 10 s, 12 s and 13 s the streak runs 0, 1, 2, giving a DoubleKill and then a TripleKill.
	/// </summary>
	public static void RegisterEnemyDeath(Enemy guy, AITargetable lastDamagedBy)
	{
		if (instance != null)
		{
			instance.deadEnemies++;
			GroupAIController.ThinkNextFrame();
			if (lastDamagedBy == null)
				lastDamagedBy = Player;
			if (lastDamagedBy == Player)
			{
				Player.damageRelay.EnemyWasKilled();
			}
			if (instance.killCam != null)
			{
				instance.killCam.TakeKillShot(guy.Renderer, lastDamagedBy.Renderer);
			}
            // Every player kill can raise every gamepad player's power to PartyModePlayerKills / 8
            // with integer division, so 16 kills sets a floor of 2. A gamepad-controlled killer
            // gains one power level and 10% speed, with speed kept between 1 and 1.75. Any other
            // killer is cast to Enemy.
            if (IsPartyMode)
            {
                if (lastDamagedBy.IsPlayer())
                {
                    PartyModePlayerKills++;
                    foreach (GamepadPlayer gamepadPlayer in GamepadPlayerController.ActiveGamepadPlayers)
                    {
                        if (gamepadPlayer.powerLevel < PartyModePlayerKills/8)
                        {
                            gamepadPlayer.powerLevel = PartyModePlayerKills/8;
                        }
                    }
                    Debug.Log("VR player kills++");
                }
                else
                {
                    Enemy killerEnemy = (Enemy) lastDamagedBy;
                    EnemyAI killerAI = killerEnemy.AI;
                    if (killerAI.controlledBy != null)
                    {
                        killerAI.controlledBy.powerLevel++;
                        killerAI.guy.speedMod = Mathf.Clamp(killerAI.guy.speedMod*1.1f, 1f, 1.75f);
						Debug.Log("Gamepad player kill");
					}
                    else
                    {
	                    Debug.Log("NPC kill");
					}
                }
            }
			if (Random.value < 0.2f)
			{
				GroupAIController.SomeoneSay("FriendDied", Head.Expression.Angry);
			}
			if (Time.time - instance.lastEnemyDeathTime < 4f)
			{
				instance.killStreak++;
				if (instance.killStreak == 1)
				{
                    if (guy != null)
					    NotifyStyleAction(StyleAction.DoubleKill, guy.head.transform.position);
                    else
					    NotifyStyleAction(StyleAction.DoubleKill, Vector3.zero);
				}
                else
                {
                    if (guy != null)
                        NotifyStyleAction(StyleAction.TripleKill, guy.head.transform.position);
                    else
                        NotifyStyleAction(StyleAction.TripleKill, Vector3.zero);
                }
			}
			else
				instance.killStreak = 0;
			instance.lastEnemyDeathTime = Time.time;

			// Shows "1 KILL" for one kill and the plural form for any other count.
			if (IsEndlessMode)
			{
				if (instance.deadEnemies == 1)
					instance.text.text = instance.deadEnemies.ToString() + " KILL";
				else
					instance.text.text = instance.deadEnemies.ToString() + " KILLS";
			}
		}
	}
	#endregion

	/// <summary>
	/// Returns the live list. Update removes dead or destroyed enemies from it each frame.
	/// </summary>
	public static List<Enemy> GetEnemies()
	{
		return instance.enemies;
	}

	#endregion
	// Update is called once per frame
	void Update()
	{
		// Walks backwards so RemoveAt does not skip the element after each one removed. The null
		// test catches objects Unity has destroyed.
		for (int i = enemies.Count - 1; i >= 0; i--)
		{
			if (enemies[i] == null || enemies[i].dead)
			{

				enemies.RemoveAt(i);
			}
		}
		for (int i = crabs.Count - 1; i >= 0; i--)
		{
			if (crabs[i] == null || crabs[i].dead)
			{

				crabs.RemoveAt(i);
			}
		}
		enemyCount = enemies.Count;
		switch (state)
		{
			// When the tutorial ends, untracked player weapons that were never grabbed vanish one
			// after another, i (their list index) × 0.2 s apart; the weapon at index 3 goes after
			// 0.6 s. The knife pouch is kept, and so is any weapon that was grabbed at least once.
			case State.Tutorial:
				// wait for the tutorial to be finished. lower gate to make way for enemies, enemies run at player
				if (TutorialController.isFinished)
				{
					unlockProgressDisplay.Hide();

					StartCoroutine(MakeAllEnemiesStartFighting());
					if (gate != null)
						gate.isLowering = true;
					state = State.Fighting;

					//hack-fix for timed weapons left in the scene for too long
					for (int i = 0; i < playerWeapons.Count; i++)
					{
						GameObject weapon = playerWeapons[i];
						if (weapon != null && (weapon.GetComponent<KnifePouch>() == null))
						{
							bool isGrabbing = false;
							Grabbable[] grabbables = weapon.GetComponentsInChildren<Grabbable>();
							foreach (Grabbable grabbable in grabbables)
							{
								if (grabbable.IsGrabbed || grabbable.lastGrabbedTime > 0)
								{
									isGrabbing = true;
								}
							}
							if (!isGrabbing)
							{
								float delay = i*0.2f;

								{
									BloodController.CreateWeaponDisappearPuff(weapon, delay);
									Destroy(weapon.gameObject, delay);
								}
							}
						}
					}
					UpdateObjectivesText();
				}
				break;

			case State.Fighting:
				// GateIsDown becomes true only once the gate object is gone, so the fight logic
				// waits until then.
				if (GateIsDown)
				{
					CheckRoundFinished();
					RunQueuedEnemies();
					RunObjectives();
					UpdateObjectivesText();
				}
				break;

			// After a loss the 1.5 s countdown starts at once. After a win it waits for the
			// victory cutscene to finish. A win with a next trial resets in this scene; otherwise
			// the round ends, with a coin shower if the player won.
			case State.Finished:
				if (!playerWon || TutorialController.isFinished)
					finishDelay -= Time.deltaTime;
				if (finishDelay < 0)
				{
					LevelSetupInfo nextTrial = MetagameController.GetNextTrial(currentLevelSetup.trialName);
					if (nextTrial != null && playerWon)
					{
						ResetForNextTrial(nextTrial);
					}
					else
					{
						if (playerWon)
						{
							CrowdController.SetupCoinShower();
						}
						FinishRound();
					}
				}
				break;
		}

		// The debug and menu keys below run in every state.
		if (Input.GetKeyDown(KeyCode.N) && Application.isEditor)
		{
			TimeBump(longDuration:true);
		}

        if (Input.GetKeyDown(KeyCode.F5))
        {
            LoadScene("TestVR");
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
	        CellController.LoadCellScene();
        }

        // The hold time uses scaled delta time, so during a 0.2 time bump the 2 s hold takes 10
        // real seconds.
        if (InputReader.LeftApplicationButtonPressed || InputReader.RightApplicationButtonPressed)
        {
            menuButtonHoldTime += Time.deltaTime;
            if (menuButtonHoldTime > 2f)
            {
                menuButtonHoldTime = 0f;
                CellController.LoadCellScene();
            }
        }
        else
        {
            menuButtonHoldTime = 0;
        }

		// Clears tutorial progress and the static level choice so the Title scene starts over from
		// round 0.
		if (Input.GetKeyDown(KeyCode.F7))
		{
			for (int i = 0; i < TutorialController.haveCompletedTutorial.Length; i++)
			{
				TutorialController.haveCompletedTutorial[i] = false;
			}
			roundNumber = 0;
			currentLevelSetup = null;

            LoadScene("Title");
		}
		// Forces a win in the editor and processes the result, then ends the round. The unlock
		// data it gets back is not shown.
		if (Application.isEditor && Input.GetKeyDown(KeyCode.F8))
		{
			playerWon = true;
			SetupLevelResult();
			EndOfRoundFanfareDisplayInfo newUnlocks = MetagameController.ProcessLevelResult(lastRoundResult);
			FinishRound();
		}
        if (MetagameController.IsDemo && Input.GetKeyDown(KeyCode.F6))
        {
            roundNumber = 999;
            LoadScene("TestVR");
        }
        if (MetagameController.IsDemo)
        {
            // The digit key codes are consecutive, so the subtraction gives the digit pressed.
            // Digit 2 loads specialLevels[2], if it exists, with every tutorial marked done.
            for (KeyCode i = KeyCode.Alpha0; i <= KeyCode.Alpha9; i++)
            {
                if (Input.GetKeyDown(i))
                {
                    int index = i - KeyCode.Alpha0;
                    if (index < specialLevels.Length)
                    {
                        currentLevelSetup = specialLevels[index];
                        for (int j = 0; j < TutorialController.haveCompletedTutorial.Length; j++)
                        {
                            TutorialController.haveCompletedTutorial[j] = true;
                        }
                        LoadScene(SceneManager.GetActiveScene().name);
                    }
                }
            }
        }
		// F12 and F11 share one flag. Pressing F12 for slow motion and then F11 turns the flag off
		// and sets the speed back to 1. While the flag is set, TimeBump does nothing.
		if (Input.GetKeyDown(KeyCode.F12) && (Application.isEditor || MetagameController.IsDirectorVersion))
		{
			forcedSlowmo = !forcedSlowmo;
			if (forcedSlowmo)
			{
				Time.timeScale = 0.1f;
			}
			else
			{
				Time.timeScale = 1;
			}
		}

		if (Input.GetKeyDown(KeyCode.F11) && Application.isEditor)
		{
			forcedSlowmo = !forcedSlowmo;
			if (forcedSlowmo)
			{
				Time.timeScale = 2f;
			}
			else
			{
				Time.timeScale = 1;
			}
		}

		// Any scale other than exactly 1 goes to 1. A press during a 0.2 time bump therefore sets
		// the speed to 1 instead of pausing.
		if (Input.GetKeyDown(KeyCode.Pause) && Application.isEditor)
		{
			if (Time.timeScale == 1)
				Time.timeScale = 0;
			else
				Time.timeScale = 1;
		}

		// This only turns the third-person camera on; nothing in this method turns it off.
		if (Input.GetKeyDown(KeyCode.Space) && !thirdpersonCamera.gameObject.activeSelf)
		{
			thirdpersonCamera.gameObject.SetActive(true);
			ThirdPersonCameraUI.SetText("Press Space To Toggle Camera Mode", true);
		}

	}
    #region Style actions and objectives
	private int CountStyleAction(StyleAction act)
	{
		int result = 0;
		for (int i = 0; i < styleActions.Count;i++)
		{
			if (styleActions[i] == act) result++;
		}
		return result;
	}

	void RunObjectives()
	{
		if (objectives != null)
		{
			foreach (Objective objective in objectives)
			{
				objective.Update();
			}
		}
	}

	/// <summary>
	/// Destroys and forgets every registered enemy. Crabs are left alone.
	/// </summary>
	public static void DespawnAllEnemies()
	{
		foreach (Enemy guy in instance.enemies)
		{
			if (guy != null)
				Destroy(guy.gameObject);
		}
		instance.enemies.Clear();
	}

	/// <summary>
	/// Returns true when there are no objectives.
	/// </summary>
	private bool CheckTrialFinished()
	{
		bool result = true;
		foreach (Objective objective in objectives)
		{
			if (!objective.IsComplete)
				result = false;
		}
		return result;
	}


	/// <summary>
	/// A new wave is created when forced, when no enemy is queued or alive, or in royal rumble when
	/// living plus queued falls below the cap.
	/// </summary>
	private void RunWaves(bool forceNextWave = false)
	{
		if (forceNextWave || ((queuedEnemies.Count == 0 && GetLivingEnemiesCount() == 0) ||
		                      (GroupAIController.instance.isRoyalRumble && GetLivingEnemiesCount() + queuedEnemies.Count < GetMaxLivingEnemies())
		                    ))
		{
			if (IsEndlessMode)
			{
				currentWaveNumber++;
				
				float waveDifficultyModifier = 0f;
				// Endless difficulty cycles Easy, Normal, Hard, Normal by wave number modulo 4,
				// with a modifier of 1, 2, 3, 2.
				switch (currentWaveNumber % 4)
				{
					case 0:
						currentWaveDifficulty = LevelTier.Easy;
						waveDifficultyModifier = 1f;
						break;
					case 1:
						currentWaveDifficulty = LevelTier.Normal;
						waveDifficultyModifier = 2f;
						break;
					case 2:
						currentWaveDifficulty = LevelTier.Hard;
						waveDifficultyModifier = 3f;
						break;
					case 3:
						currentWaveDifficulty = LevelTier.Normal;
						waveDifficultyModifier = 2f;
						break;
				}

				// Custom aggression rescales the modifier, and the 0.01 margins absorb float error
				// at the whole-number borders. For example, the Hard wave's 3 × 1.5 = 4.5 becomes
				// VeryHard, and 3 × 0.5 = 1.5 becomes Normal.
				if (AreShittyOptionsActiveAndAllowed)
				{
					waveDifficultyModifier *= Options.Instance.shittyOptions.EnemyAggressionMult;
					if (waveDifficultyModifier <= 1.01f)
						currentWaveDifficulty = LevelTier.Easy;
					else if (waveDifficultyModifier <= 2.01f)
						currentWaveDifficulty = LevelTier.Normal;
					else if (waveDifficultyModifier <= 3.01f)
						currentWaveDifficulty = LevelTier.Hard;
					else
						currentWaveDifficulty = LevelTier.VeryHard;
				}

				ChampionFrequency championFrequency = ChampionFrequency.Standard;
				if (AreShittyOptionsActiveAndAllowed)
				{
					championFrequency = Options.Instance.ShittyOptions.championFrequency;
				}

				// Boss-rush ultra replaces the generated wave with champions only.
				if (championFrequency == ChampionFrequency.BossRushUltra)
				{
					// The number of champions is rolled once, a uniform 1 to 4.
					for (int i = 0, count = Random.Range(1, 5); i < count; i++)
					{
						instance.queuedEnemies.Add(MetagameController.GetChampionEnemyForEndless());
						totalEnemies++;
					}
				}
				else
				{
					EnemyGroupInfo nextWave = MetagameController.GenerateEndlessWave(currentWaveNumber);
					foreach (EnemySetupInfo esi in nextWave.enemies)
					{
						instance.queuedEnemies.Add(esi);
					}
					totalEnemies += nextWave.enemies.Count;
				}
				
				// An extra champion comes on waves 7, 11, 15 and so on. Wave 3 also gives 3 modulo
				// 4 but is not above 5, so it gets none. Frequency Always adds one every wave. In
				// endless mode this method never finishes the round.
				if (championFrequency != ChampionFrequency.None)
				{
					if ((currentWaveNumber > 5 && currentWaveNumber % 4 == 3) || championFrequency == ChampionFrequency.Always)
					{
						EnemySetupInfo champ = MetagameController.GetChampionEnemyForEndless();
						if (champ != null)
						{
							instance.queuedEnemies.Add(champ);
							totalEnemies++;
						}
					}

				}
			}
			else
			{
				// Scripted levels queue the next wave and release a group of enemies at once, up
				// to the engagement cap. Each one then waits its turn on the spawn lock.
				currentWaveNumber++;
				if (currentWaveNumber < currentLevelSetup.waves.Count)
				{
					totalEnemies += currentLevelSetup.waves[currentWaveNumber].enemies.Count;
					currentWaveDifficulty = currentLevelSetup.waves[currentWaveNumber].levelTier;
					foreach (EnemySetupInfo esi in currentLevelSetup.waves[currentWaveNumber].enemies)
					{
						queuedEnemies.Add(esi);
					}

					SpawnQueuedEnemy(GroupAIController.MaxEngagements);
				}
				else if (totalEnemies > 0 && GetLivingEnemiesCount() + queuedEnemies.Count == 0)
				{
					Debug.Log("Finished current trial " + currentLevelSetup.trialName + ", force next wave " + forceNextWave);
					roundNumber++;
                    if (gongImp != null)
                        gongImp.HitGong();
                    else
                        Gong.Ring();
					state = State.Finished;
					playerWon = true;
					if (!MetagameController.Config.isDemo)
					{
						SetupLevelResult();
						EndOfRoundFanfareDisplayInfo data = MetagameController.ProcessLevelResult(lastRoundResult);
						unlockProgressDisplay.Setup(data);
						TutorialController.StartVictoryCutscene(currentLevelSetup.trialName);
					}
					else
					{
						TutorialController.StartVictoryCutscene();
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns to Tutorial in the same scene for the next trial. Leftover weapons get despawn
	/// trackers that fire after a random 1 to 5 s. Endless and champion levels queue their whole
	/// pool straight away.
	/// </summary>
	void ResetForNextTrial(LevelSetupInfo lsi)
	{
		playerWon = false;
		state = State.Tutorial;
		finishDelay = 1.5f;
		haveSetupResult = false;

		Player.ResetCaestus();

		foreach (GameObject weapon in playerWeapons)
		{
			if (weapon != null)
			{
				if (weapon.GetComponent<DespawnTracker>() == null)
					weapon.AddComponent<DespawnTracker>();
			}
		}

		WeaponBase[] aloneWeapons = FindObjectsOfType<WeaponBase>();
		foreach (WeaponBase weapon in aloneWeapons)
		{
			if (weapon.GetComponent<DespawnTracker>() == null)
				weapon.gameObject.AddComponent<DespawnTracker>().Invoke("DespawnNow", UnityEngine.Random.Range(1f, 5f));
		}

		playerWeapons.Clear();

		DespawnTracker[] trackers = FindObjectsOfType<DespawnTracker>();
		foreach (DespawnTracker tracker in trackers)
		{
			tracker.Invoke("DespawnNow", UnityEngine.Random.Range(1f, 5f));
		}

		currentLevelSetup = lsi;
		AddScriptableEnemiesToPool(lsi);


		if (lsi.gameMode == GameMode.Endless || lsi.gameMode == GameMode.Champion)
		{
			foreach (EnemySetupInfo esi in lsi.enemies)
			{
				queuedEnemies.Add(esi);
			}
		}
		Debug.Log("Reset trial. Queued enemies " + queuedEnemies.Count);
		currentWaveDifficulty = lsi.startDifficulty;

		// The royal-rumble flag is assigned here, not combined, so a rumble switched on by custom
		// options in SetupLevel does not carry into the next trial.
		GroupAIController.instance.isRoyalRumble = lsi.royalRumble;
		totalEnemies = lsi.enemies.Count;
		deadEnemies = 0;
		currentWaveNumber = -1;

		SpawnPlayerWeapons();

		objectives.Clear();
		if (lsi.objectives != null)
		{
			foreach (ObjectiveInfo info in lsi.objectives)
			{
				objectives.Add(new Objective(info));
			}
		}
		// The 3D display is made again for the new first objective once fighting starts.
		if (objectiveDisplay != null)
			Destroy(objectiveDisplay.gameObject);

		TutorialController.StartIntroCutscene(currentLevelSetup.trialName);
	}

	/// <summary>
	/// Lays the weapons out 7 units apart along world X, centred on the spawn point. With three
	/// weapons the start is 7 units left, giving -7, 0 and +7. A None entry is skipped but keeps
	/// its slot.
	/// </summary>
	void SpawnPlayerWeapons()
	{
		int weaponCount = currentLevelSetup.playerWeapons.Count;
		float weaponOffset = 7;
		Vector3 startPos = playerWeaponSpawn.position - (weaponCount - 1) * Vector3.right * (weaponOffset/2);
		for (int i = 0; i < currentLevelSetup.playerWeapons.Count; i++)
		{
			PlayerInventoryItem weaponEnum = currentLevelSetup.playerWeapons[i];
			if (weaponEnum == PlayerInventoryItem.None)
				continue;
			GameObject prefab = FetchWeaponPrefab(weaponEnum);
			Vector3 spawnPos = startPos + Vector3.right * i * weaponOffset;
			Quaternion spawnRotation = playerWeaponSpawn.rotation;
			GameObject weapon = Instantiate(prefab, spawnPos, spawnRotation);
			// Boulders are not tracked, so the tutorial-end cleanup and the trial reset leave them
			// alone. Tracked weapons are made kinematic so they stay on the rack until grabbed.
			if (weaponEnum != PlayerInventoryItem.Boulder)
			{
				playerWeapons.Add(weapon.gameObject);
				if (weapon.GetComponent<WeaponBase>() != null)
				{
					weapon.GetComponent<WeaponBase>().grabbable.grabRigidbody.isKinematic = true;
				}
			}
		}
	}

	private void CheckRoundFinished()
	{
		// In a trial, the first frame with every objective complete empties the queue, sets
		// totalEnemies to dead plus living so the win check can pass, and forces the next wave.
		// Later frames run waves normally.
		if (currentLevelSetup.gameMode == GameMode.Trial)
		{
			bool wasFinished = initialTrialObjectivesCompleted;
			initialTrialObjectivesCompleted = CheckTrialFinished();
			if (initialTrialObjectivesCompleted)
			{
				if (!wasFinished)
				{
					Debug.Log("objectives completed");
					queuedEnemies.Clear();
					totalEnemies = deadEnemies + GetLivingEnemiesCount();
					RunWaves(true);
				}
				else
				{
					RunWaves();
				}
			}
			// if they are not all done yet, keep spawning new people!
			else if (queuedEnemies.Count + GetLivingEnemiesCount() < GetMaxLivingEnemies())
			{
				Debug.Log("Add queued enemy?");
				queuedEnemies.Add(currentLevelSetup.enemies[Random.Range(0, currentLevelSetup.enemies.Count)]);
			}
		}
        else if (IsPartyMode)
        {
            // Dead or missing gamepad-controlled fighters respawn first. NPCs spawn only when no
            // one respawned and fewer than 4 are alive.
            if (!spawningQueuedEnemy)
            {
                bool respawnedSomeone = false;
                foreach (GamepadPlayer player in GamepadPlayerController.ActiveGamepadPlayers)
                {
                    if (player.controllingAI == null || player.controllingAI.guy.dead)
                    {
                        EnemySetupInfo esi = GetPartyModeESIFor(player);
                        StartCoroutine(SpawnQueuedEnemy(esi, null, player));
                        respawnedSomeone = true;
                    }
                }
                if (!respawnedSomeone && GetLivingEnemiesCount() < 4)
                {
                    float averagePowerLevel = 0;
                    foreach (GamepadPlayer player in GamepadPlayerController.ActiveGamepadPlayers)
                    {
                        averagePowerLevel += player.powerLevel;
                    }
					// For example, two players at power 1 and 3 with a factor of 10 give 5 + 4 ×
					// 10 / 2 = 25.
					averagePowerLevel = 5 + (averagePowerLevel*Random.Range(5f,15f))/GamepadPlayerController.ActivePlayerCount;
                    EnemySetupInfo esi = MetagameController.GetSingleEnemySetupForEndless(ref averagePowerLevel, PartyModePlayerKills/5, false);
                    StartCoroutine(SpawnQueuedEnemy(esi, null, null));
                }
                
            }
        }
		else
		{
			RunWaves();
		}
	}

	/// <summary>
	/// Releases one queued enemy per second while below the cap. The delay starts at 0, so the
	/// first one goes out on the first eligible frame.
	/// </summary>
	private void RunQueuedEnemies()
	{
		if (queuedEnemies.Count > 0 && GetLivingEnemiesCount() < GetMaxLivingEnemies())
		{
			canSpawnDelay -= Time.deltaTime;
			if (canSpawnDelay < 0)
			{
				canSpawnDelay = 1f;
				Debug.Log("Spawning Queued Enemy");
				SpawnQueuedEnemy(1);
			}
		}
	}

	/// <summary>
	/// A lackey request is dropped while another spawn holds the lock.
	/// </summary>
	public static void RequestLackey(EnemyAI forEnemy)
	{
		if (!instance.spawningQueuedEnemy)
			instance.StartCoroutine(instance.SpawnQueuedEnemy(MetagameController.GetDefenderLackeyESI(), forEnemy));
	}

	/// <summary>
	/// Takes entries from the front of the queue, so enemies arrive in the order they were queued.
	/// </summary>
	private void SpawnQueuedEnemy(int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (queuedEnemies.Count > 0)
			{
				EnemySetupInfo esiToSpawn = queuedEnemies[0];
				queuedEnemies.RemoveAt(0);
				StartCoroutine(SpawnQueuedEnemy(esiToSpawn));
			}
		}
	}

	#endregion

	/// <summary>
	/// Trials always report Normal, whatever the stored wave tier.
	/// </summary>
	public static LevelTier CurrentWaveDifficulty
	{
		get
		{
			if (currentLevelSetup != null && currentLevelSetup.gameMode == GameMode.Trial)
				return LevelTier.Normal;
			return instance.currentWaveDifficulty;
		}
	}

	/// <summary>
	/// Easy 2, Normal 3, Hard 4 and VeryHard 5, plus 1 on Hard or Nightmare difficulty. This
	/// overload sizes the endless pools and has no royal-rumble floor or custom scaling.
	/// </summary>
	private int GetMaxLivingEnemies(LevelTier difficulty)
	{
		int result = 3;
		switch (difficulty)
		{
			case LevelTier.Easy:
				result = 2;
				break;
			case LevelTier.Normal:
				result = 3;
				break;
			case LevelTier.Hard:
				result = 4;
				break;
			case LevelTier.VeryHard:
                result = 5;
				break;
		}
		if (Options.Instance.difficulty == GameDifficulty.Hard || Options.Instance.difficulty == GameDifficulty.Nightmare)
			result += 1;

		return result;
	}

	/// <summary>
	/// For example, an Easy wave in royal rumble is raised to 4, Hard difficulty makes it 5, and
	/// custom aggression 0.5 truncates that to 2. The result is never below 1.
	/// </summary>
	private int GetMaxLivingEnemies()
	{
		int result = 3;
		switch (currentWaveDifficulty)
		{
			case LevelTier.Easy:
				result = 2;
				break;
			case LevelTier.Normal:
				result = 3;
				break;
			case LevelTier.Hard:
				result = 4;
				break;
			case LevelTier.VeryHard:
				result = 5;
				break;
		}

		if (GroupAIController.instance.isRoyalRumble)
		{
			if (result < 4)
				result = 4;
		}
		if (Options.Instance.difficulty == GameDifficulty.Hard || Options.Instance.difficulty == GameDifficulty.Nightmare)
			result += 1;

		if (AreShittyOptionsActiveAndAllowed)
		{
			float scaledResult = result;
			scaledResult *= Options.Instance.shittyOptions.EnemyAggressionMult;
			result = (int) scaledResult;
			if (result < 1)
				result = 1;
		}

		return result;
	}


	/// <summary>
	/// Waits for the spawn lock, then checks every frame until a door is ready and free. It takes
	/// the one farthest from a reference point: the player's head, averaged with controlled
	/// fighters in party mode or with living enemies in royal rumble. A ready, free door replaces
	/// the current pick only if it is farther.
	/// </summary>
	IEnumerator SpawnQueuedEnemy(EnemySetupInfo esi, EnemyAI isLackeyFor = null, GamepadPlayer assignToPlayer = null)
	{
		int doorNumber = -1;
		while (spawningQueuedEnemy)
			yield return null;
		spawningQueuedEnemy = true;
		do
		{
			yield return null;
			Vector3 playerPos = PlayerHead.transform.position;
			if (IsPartyMode)
			{
				int n = 1;
				foreach (GamepadPlayer gamepadPlayer in GamepadPlayerController.ActiveGamepadPlayers)
				{
					if (gamepadPlayer.controllingAI != null)
					{
						// The head counts once. For example, the head and two controlled fighters
						// are summed and divided by 3.
						playerPos += gamepadPlayer.controllingAI.guy.position;
						n++;
					}
				}
				playerPos /= n;
			}
			else if (GroupAIController.instance.isRoyalRumble)
			{
				int n = 1;
				foreach (Enemy enemy in enemies)
				{
					if (!enemy.IsDead)
					{
						playerPos += enemy.position;
						n++;
					}
				}
				playerPos /= n;
			}
			for (int i = 0; i < offscreenSpawnDoor.Length; i++)
			{
				float dist = Vector3.Distance(playerPos,
					offscreenSpawnDoor[i].transform.position);
				if (doorNumber == -1 ||
				    dist > Vector3.Distance(playerPos, offscreenSpawnDoor[doorNumber].transform.position))
				{
					if (offscreenSpawnDoor[i].isReadyToSpawn && !offscreenSpawnDoor[i].isInUse)
					{
						doorNumber = i;
					}
				}
			}
		} while (doorNumber == -1);
		
		// Giant champion battles always use door 0, whatever the search chose.
		if (currentLevelSetup.IsChampionBattle && currentLevelSetup.championType == ChampionType.Giant)
			doorNumber = 0;
		
		ArenaDoor door = offscreenSpawnDoor[doorNumber];
		door.isInUse = true;

		Enemy guy = enemySpawner.SpawnEnemy(esi, door.spawnPoint, isLackeyFor);
	
		guy.GetComponent<EnemyAI>().state = EnemyAI.State.MoveToPoint;
		guy.GetComponent<EnemyAI>().moveTarget = door.walkToPoint;
		door.shouldBeOpen = true;
		
		// The Giant breaks its door and frees the lock at once. The door is not released here, and
		// the enemy is not handed to the group AI here.
		if (currentLevelSetup.IsChampionBattle && currentLevelSetup.championType == ChampionType.Giant && !IsEndlessMode)
		{
			door.BreakOpen();
			spawningQueuedEnemy = false;
		}
		else
		{
			if (isLackeyFor != null)
			{
				isLackeyFor.AddLackey(guy);
			}

			if (assignToPlayer != null)
			{
				guy.AI.respondToInput = true;
				guy.AI.controlledBy = assignToPlayer;
				assignToPlayer.controllingAI = guy.AI;
			}

			// The lock is held for 1 s after spawning so the next enemy does not pick a door in
			// the same moment. The door is freed 2.5 s after the enemy stops moving to its walk-to
			// point.
			yield return new WaitForSeconds(1.0f);
			spawningQueuedEnemy = false;

			while (guy.GetComponent<EnemyAI>().state == EnemyAI.State.MoveToPoint)
			{
				yield return null;
			}
			
			GroupAIController.instance.AddAI(guy.AI);
			yield return new WaitForSeconds(2.5f);

			door.shouldBeOpen = false;
			door.isInUse = false;
		}
	}

	/// <summary>
	/// Counts living enemies and crabs, plus one while a spawn holds the lock, so the caps cannot
	/// be passed during a spawn.
	/// </summary>
	private int GetLivingEnemiesCount()
	{
		int result = 0;
		if (enemies != null)
		{
			foreach (Enemy guy in enemies)
			{
				if (guy != null && !guy.dead)
				{
					result++;
				}
			}
		}
		if (crabs != null)
		{
			foreach (Crab crab in crabs)
			{
				if (crab != null && !crab.IsDead)
				{
					result++;
				}
			}
		}
		if (spawningQueuedEnemy)
			result++;
		return result;
	}

	/// <summary>
	/// Runs once per round. The flag is cleared only by ResetForNextTrial, so champion defeats and
	/// trial completions are recorded once. Champion style actions come first, then those gathered
	/// during the round.
	/// </summary>
	private Result SetupLevelResult()
	{
		if (haveSetupResult)
			return lastRoundResult;
		haveSetupResult = true;
		lastRoundResult = new Result();
		lastRoundResult.gameMode = currentLevelSetup.gameMode;
		lastRoundResult.customRulesEnabled = currentLevelSetup.shittyOptionsEnabled;
		lastRoundResult.victory = playerWon;
		lastRoundResult.kills = deadEnemies;
		if (currentLevelSetup != null)
		{
			if (lastRoundResult.victory)
			{
				if (currentLevelSetup.IsChampionBattle)
				{
					if (!MetagameController.HasDefeatedChampion(currentLevelSetup.championType))
					{
						MetagameController.PlayerProgress.defeatedChampions.Add(currentLevelSetup.championType);
					}
					lastRoundResult.styleActions.Add(StyleAction.DefeatChampion);
					switch (currentLevelSetup.championType)
					{
						case ChampionType.Berserker:
							lastRoundResult.styleActions.Add(StyleAction.DefeatBerserker);
							break;
						case ChampionType.Achilles:
							lastRoundResult.styleActions.Add(StyleAction.DefeatAchilles);
							break;
						case ChampionType.Nothing:
							break;
						case ChampionType.Mountain:
							lastRoundResult.styleActions.Add(StyleAction.DefeatMountain);
							break;
						case ChampionType.Fencer:
							lastRoundResult.styleActions.Add(StyleAction.DefeatFencer);
							break;
						case ChampionType.Defender:
							lastRoundResult.styleActions.Add(StyleAction.DefeatDefender);
							break;
						case ChampionType.BadgerMancer:
							lastRoundResult.styleActions.Add(StyleAction.DefeatBadgermander);
							break;
						case ChampionType.Giant:
							lastRoundResult.styleActions.Add(StyleAction.DefeatGiant);
							break;
						case ChampionType.Crab:
							lastRoundResult.styleActions.Add(StyleAction.DefeatCrab);
							break;
						default:
							break;
					}
				}
				
				if (!string.IsNullOrEmpty(currentLevelSetup.trialName))
				{
					MetagameController.RegisterTrialCompleted(currentLevelSetup.trialName);
				}
			}
		}
		foreach (StyleAction act in instance.styleActions)
		{
			lastRoundResult.styleActions.Add(act);
		}
		if (currentLevelSetup != null)
		{
			lastRoundResult.champType = currentLevelSetup.championType;
		}
		return lastRoundResult;
	}
	
	/// <summary>
	/// Runs at most once per scene. It restores time scale and gravity first, because both are
	/// global and would otherwise carry into the next scene.
	/// </summary>
	void FinishRound()
	{
		if (haveFinished)
		{
			return;
		}
		haveFinished = true;
		Time.timeScale = 1f;
		Physics.gravity = Vector3.down * default_Gravity;

        SetupLevelResult();

		if (IsTrialMode)
		{
			GornAnalytics.TrialPlayed(currentLevelSetup.trialName, playerWon, Time.timeSinceLevelLoad);
		}

        // In demo builds the next level is chosen here from roundNumber, because the scene load
        // that follows reuses the static field.
        if (MetagameController.IsDemo)
        {
            if (roundNumber < levels.Length)
                currentLevelSetup = levels[roundNumber];
            else
                currentLevelSetup = CreateRandomLevel();
        }
		// Party mode goes to its lobby, and a loss on a named trial reloads the same scene. A loss
		// in endless goes to the cell, and test, random or demo play goes to TestVR. Any other
		// case goes to the cell.
		if (IsPartyMode)
		{
			LoadScene("CellScene_PartyModeLobby");
		}
        else if (!playerWon && IsCampaignLevel)
        {
            LoadScene(SceneManager.GetActiveScene().name);
        }
		else if (!playerWon && IsEndlessMode)
        {
            CellController.LoadCellScene();
        }
        else if (((useTestLevel && Application.isEditor) || useRandomLevel) || MetagameController.IsDemo)
        {
            LoadScene("TestVR");
        }
        else 
        {
            CellController.LoadCellScene();
        }
    }

    /// <summary>
    /// Hands the scene change to SteamVR_LoadLevel.Begin instead of calling SceneManager directly.
    /// </summary>
    public static void LoadScene(string sceneName)
    {
        SteamVR_LoadLevel.Begin(sceneName, false, 0.5f, 0f, 0f, 0f, 1f);
    }

    public static void MakeAllEnemiesSalute()
    {
	    foreach (Enemy enemy in instance.enemies)
	    {
		    enemy.AI.state = EnemyAI.State.Saluting;
	    }
    }

    static bool IsCampaignLevel
    {
        get
        {
            if (currentLevelSetup == null) return false;
            return !string.IsNullOrEmpty(currentLevelSetup.trialName);
        }
    }
    

	/// <summary>
	/// Skips the finish countdown. playerWon stays as it was, normally false, so FinishRound takes
	/// the loss routes.
	/// </summary>
	public static void PlayerDied()
	{
		instance.state = State.Finished;
		instance.FinishRound();
	}

	/// <summary>
	/// Falls back to the main camera when there is no instance or no active player.
	/// </summary>
	public static Transform PlayerHead
	{
		get
		{
			if (instance == null || instance.player == null || !instance.player.gameObject.activeInHierarchy)
				return Camera.main.transform;
			return instance.player.head.transform;
		}
	}

	/// <summary>
	/// Half the time this is the player's head. Otherwise it makes up to 10 random picks for a
	/// living enemy, and then returns any enemy, even a dead one.
	/// </summary>
	public static Transform RandomHeadTransform
	{
		get
		{
			if (Random.value < 0.5f || instance == null || instance.enemies.Count == 0)
				return PlayerHead;
			else
			{
				for (int i = 0; i < 10; i++)
				{
					Enemy guy = instance.enemies[Random.Range(0, instance.enemies.Count)];
					if (!guy.dead)
						return guy.head.transform;
				}
				return instance.enemies[Random.Range(0, instance.enemies.Count)].head.transform;
			}
		}
	}

	/// <summary>
	/// True only once the gate reference is null, which includes the gate object being destroyed.
	/// Lowering alone is not enough.
	/// </summary>
	public static bool GateIsDown
	{
		get { return (instance.gate == null); }
	}


	public static State GameState
	{
		get { return instance.state; }

	}


	public static Player Player
	{
		get { return instance.player; }
	}

	public static bool IsFinished
	{
		get { return instance.state == State.Finished; }
	}

	public enum State
	{
		Tutorial,
		Fighting,
		Finished
	}
	/// <summary>
	/// The 3D display shows only the first objective, so it is used only when there is one. The
	/// text fallback lists all of them.
	/// </summary>
	public void UpdateObjectivesText()
	{
		if (state == State.Fighting)
		{
			// With a display camera, the 3D display is made once, bound to the first objective,
			// and the text label is hidden.
			if (objectiveDisplayCamera != null && objectives.Count > 0)
			{
				if (objectiveDisplay == null)
				{
					objectiveDisplay = Instantiate(objectiveDisplayPrefab);
					objectiveDisplay.Initialize(objectives[0], objectiveDisplayCamera);
					text.gameObject.SetActive(false);
				}

				objectiveDisplay.RefreshCounters();
			}
			else
			{
				// Each objective is followed by a blank line. With no objectives the builder stays
				// empty and the old text is left unchanged.
				StringBuilder sb = new StringBuilder();
				foreach (Objective objective in objectives)
				{
					sb.AppendLine(objective.ToString());
					sb.AppendLine();
				}
				if (!string.IsNullOrEmpty(sb.ToString()))
				{
					text.text = sb.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Damage reaches objectives only in trials.
	/// </summary>
	public static void NotifyPlayerDealtDamage()
	{
		if (IsTrialMode)
		{
			foreach (Objective objectiveCheck in instance.objectives)
			{
				objectiveCheck.RegisterStyleAction(StyleAction.PlayerDealtDamage);
			}
		}
	}
	/// <summary>
	/// Every style action is recorded. The crowd mood rises by 3 the first time an action appears
	/// and by 1 for each repeat, so a second Parry gives 1. Parries and headshots trigger a long
	/// time bump, and an arrow headshot also gives the player an arrow.
	/// </summary>
	public static void NotifyStyleAction(StyleAction action, Vector3 position)
	{
		if (instance == null)
			return;

		instance.styleActions.Add(action);
		if (!Options.Instance.hideStylePopups)
			BloodController.ShowStyleActionBubble(position, action.ToString());
		float moodNerf = 0;

		for (int i = 0; i < instance.styleActions.Count; i++)
		{
			if (instance.styleActions[i] == action)
				moodNerf++;
		}
		float mood = 3;
		if (moodNerf > 1)
			mood = 1;
		CrowdController.AdjustMood(mood);

	    if (action == StyleAction.Parry || action == StyleAction.ArrowHeadshot || action == StyleAction.KnifeHeadshot)
		    TimeBump(true);
		if (action == StyleAction.ArrowHeadshot)
			CrowdController.GivePlayerAnArrow();

		if (currentLevelSetup.gameMode == GameMode.Trial)
		{
			CheckObjective(action);

			instance.UpdateObjectivesText();
		}
	}

	private static void CheckObjective(StyleAction action)
	{
		foreach (Objective objectiveCheck in instance.objectives)
		{
			objectiveCheck.RegisterStyleAction(action);
		}
	}

	/// <summary>
	/// The time scale a time bump returns to. Custom options can change it.
	/// </summary>
	float defaultTimeScale = 1f;
	/// <summary>
	/// Seconds counted down in the Finished state. A reset sets it back to 1.5.
	/// </summary>
	float finishDelay = 1.5f;

	public Gate gate;
	public Transform[] enemySpawnPoint;
    public Transform[] rockSpawnPoint;
	/// <summary>
	/// The offscreen doors queued enemies are spawned through. Giant champions always use index 0.
	/// </summary>
	public ArenaDoor[] offscreenSpawnDoor;
	public Transform playerWeaponSpawn;
	public PrefabHolder prefabHolder;



	List<Objective> objectives = new List<Objective>();
	/// <summary>
	/// First in, first out, and filled by SetupLevel, RunWaves, CheckRoundFinished and
	/// ResetForNextTrial.
	/// </summary>
	public List<EnemySetupInfo> queuedEnemies;
	public PartyModeEnemySetups partyModeESIs;

	AudioLowPassFilter lowPassFilter;

	/// <summary>
	/// Found lazily and cached. When the player object is inactive, the filter is looked for under
	/// the head transform, which may be the main camera.
	/// </summary>
	AudioLowPassFilter LowPassFilter
	{
		get
		{
			if (lowPassFilter == null)
			{
				if (Player.gameObject.activeInHierarchy)
					lowPassFilter = Player.GetComponentInChildren<AudioLowPassFilter>();
				else
					lowPassFilter = PlayerHead.GetComponentInChildren<AudioLowPassFilter>();
			}
			return lowPassFilter;
		}
	}

	internal static bool IsEndlessMode
	{
		get
		{
			if (currentLevelSetup == null)
				return false;
			return currentLevelSetup.IsEndless;
		}
	}
	
	public static bool IsPartyMode
	{
		get
		{
			if (currentLevelSetup == null)
				return false;
			return currentLevelSetup.gameMode == GameMode.Party;
		}
	}

	public static bool IsTrialMode
	{
		get
		{
			if (currentLevelSetup == null)
				return false;
			return currentLevelSetup.gameMode == GameMode.Trial;
		}
	}

	public static bool IsChampionMode
	{
		get { return currentLevelSetup.gameMode == GameMode.Champion; }
	}

	public static bool TimeBumpActive
	{
		get { return instance.timeBumpActive; }
	}

	public Material skeletonMaterial;
	public Texture2D skeletonTexturePinata;

	bool multiplayerEnabled;

	GongImp gongImp;

	ObjectiveDisplay objectiveDisplay;

	bool playerWon;

	bool timeBumpActive;
	float slowmotime;
	float timebumpeScale;
	bool enteringTimeBump;

    /// <summary>
    /// Director builds and Nightmare difficulty never bump, and Hard difficulty always uses the
    /// short form. Long bumps hold 0.35 for 1.25 s and short ones hold 0.2 for 0.3 s. A new call
    /// overwrites a bump already running, and forced slow motion blocks all bumps.
    /// </summary>
    public static void TimeBump(bool longDuration = false, bool playerGotHit = false)
    {
        if (MetagameController.IsDirectorVersion)
            return;

		if (Options.Instance.difficulty == GameDifficulty.Hard)
			longDuration = false;
		else if (Options.Instance.difficulty == GameDifficulty.Nightmare)
			return;

        float dur = longDuration ? 1.25f : 0.3f;
		float scale = longDuration ? 0.35f : 0.2f;

		if (!instance.forcedSlowmo)
		{
			if (longDuration && !playerGotHit)
            	LansaTor.SoundController.PlaySoundEffect("BassDrop", 0.8f, PlayerHead.position); 
            
			instance.slowmotime = dur;
			instance.timebumpeScale = scale;
			instance.enteringTimeBump = true;
			instance.timeBumpActive = true;
		}
	}

	/// <summary>
	/// Moves the time scale toward the target at 4 per real second, so 1 to 0.35 takes about 0.16
	/// s. It holds for the set duration, then returns at 1 per second, so 0.35 back to 1 takes 0.65
	/// s. MoveTowards lands exactly on its target, so the equality checks do end each phase.
	/// </summary>
	void LateUpdate()
	{
		if (enteringTimeBump)
		{
			Time.timeScale = Mathf.MoveTowards(Time.timeScale, instance.timebumpeScale, Time.unscaledDeltaTime * 4f);
			if (Time.timeScale == instance.timebumpeScale)
			{
				enteringTimeBump = false;
			}
		}

		if (timeBumpActive && !enteringTimeBump)
		{
			{
				slowmotime -= Time.unscaledDeltaTime;
				if (slowmotime <= 0)
				{
					Time.timeScale = Mathf.MoveTowards(Time.timeScale, defaultTimeScale, Time.unscaledDeltaTime);
				}
			}

			if (Time.timeScale == defaultTimeScale)
			{
				timeBumpActive = false;
			}
		}

		// In damage recovery the cutoff runs from 700 to 3000 Hz. In a bump it runs from 1000 Hz
		// at the target speed up to 5000 Hz as the speed climbs. Either way it moves at most 10000
		// Hz per real second.
		if (timeBumpActive || Player.damageRelay.inDamageRecovery)
		{ 
			instance.LowPassFilter.enabled = true;
			if (Player.damageRelay.inDamageRecovery)
			{
				float filter = Mathf.Lerp(700f, 3000f, Player.damageRelay.DamageRecoveryM);
				LowPassFilter.cutoffFrequency = Mathf.MoveTowards(LowPassFilter.cutoffFrequency, filter, Time.unscaledDeltaTime * 10000f);
			}
			else
			{
				float filter = Mathf.Lerp(1000, 5000, Time.timeScale - timebumpeScale);
				LowPassFilter.cutoffFrequency = Mathf.MoveTowards(LowPassFilter.cutoffFrequency, filter, Time.unscaledDeltaTime * 10000f);
			}
		}
		else
		{
			instance.LowPassFilter.enabled = false;
		}
	}


    #region Objectives
	/// <summary>
	/// Filled by RegisterEnemy and purged of dead or destroyed entries each Update.
	/// </summary>
	List<Enemy> enemies;
	List<Crab> crabs;
	List<UnityEngine.GameObject> playerWeapons = new List<UnityEngine.GameObject>();

	State state;

	/// <summary>
	/// Every style action this round, in order. It also sets how much each repeat moves the crowd's
	/// mood.
	/// </summary>
	List<StyleAction> styleActions;
    public FlippySwitch abandonGameFlippySwitch;

	public EndOfRoundFanfareDisplayInfo testFanfare;

	public bool displayTestFanfare;

	/// <summary>
	/// Real time is not used; see the scaled-time note in Update.
	/// </summary>
	float menuButtonHoldTime;

	bool forcedSlowmo;
	/// <summary>
	/// Time of the last enemy death, compared against the 4 s streak window.
	/// </summary>
	float lastEnemyDeathTime;
	int killStreak;
	/// <summary>
	/// Only ever set to false in this class. GamePausedByGong reports it.
	/// </summary>
	bool gamePausedByPlayerGong = false;
	/// <summary>
	/// Makes the start-fighting coroutine skip the salute and all delays.
	/// </summary>
	bool playerCheated = false;

	#endregion

	/// <summary>
	/// Public copy of the enemy list size after each Update purge.
	/// </summary>
	public int enemyCount;
	/// <summary>
	/// Trials
	/// </summary>
	bool initialTrialObjectivesCompleted;


	/// <summary>
	/// Real seconds until the next queued enemy can be released.
	/// </summary>
	float canSpawnDelay;

	LevelTier currentWaveDifficulty;

    public Camera thirdpersonCamera;

    /// <summary>
    /// Cleared by ResetForNextTrial so each trial in the same scene records its own result.
    /// </summary>
    bool haveSetupResult;
    /// <summary>
    /// Not cleared on a trial reset; FinishRound always loads a new scene.
    /// </summary>
    bool haveFinished;
}
