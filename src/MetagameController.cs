/*
 * A persistent singleton component that acts as the metagame hub. It answers unlock and trial
 * questions from lazily loaded, saved player progress and builds trial level setups and the
 * player's starting weapon list. It also generates enemy loadouts for endless waves, champions and
 * several fixed formations by spending difficulty budgets on weapons and armor pieces. Nearly
 * every static member reaches state through the private instance that the first Awake assigns, so
 * an instance must have awoken before any member touching Config or PlayerProgress is called.
 * Progress is written back through FileIO after a level result, and when trials are reset from the
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MetagameController : MonoBehaviour
{
	/// <summary>
	/// Scene names returned by GetSceneName; any Arena value without its own case there gets
	/// STANDARD_ARENA.
	/// </summary>
	public const string		STANDARD_ARENA_NIGHT	= "TestVR_Night";
	public const string		DEATH_PIT				= "Test DeathPit";
	public const string		STANDARD_ARENA			= "TestVR";
	public const string		GREAT_ARENA				= "TestVR Enviro 02";

	static public string LastPlayedTrial = null;
	/// <summary>
	/// Set only by RegisterTrialCompleted, and only the first time a given trial is completed, so
	/// replaying a completed trial leaves it unchanged.
	/// </summary>
	static public string LastCompletedTrial;
	public bool				infiniteCashInEditor;
	/// <summary>
	/// Backing value for the PlayerProgress property; in the editor with useTestProgress on,
	/// whatever is assigned here in the inspector is used as is and never loaded from disk.
	/// </summary>
	public PlayerProgress	playerProgress = null;

	/// <summary>
	/// Source for the static Config property, which supplies trial assets, enemy weapon and armor
	/// unlock tables and the demo and test-progress flags.
	/// </summary>
	public MetagameConfiguration configuration;

	/// <summary>
	/// Maps an arena to its scene name; Great, StandardNight and DeathPit have cases, and every
	/// other value, including the plain standard arena, falls through to the default return.
	/// </summary>
	public static string GetSceneName(Arena arena)
	{
		switch (arena)
		{
		case Arena.Great:
			return GREAT_ARENA;
		case Arena.StandardNight:
			return STANDARD_ARENA_NIGHT;
		case Arena.DeathPit:
			return DEATH_PIT;
		}

		return STANDARD_ARENA;
	}


	public static bool IsDirectorVersion
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Custom mode opens once the saved endless top score reaches 15; a score of 14 keeps it
	/// locked.
	/// </summary>
	public static bool IsCustomModeUnlocked
	{
		get
		{
			return PlayerProgress.endlessTopScore >= 15;
		}
	}

	/// <summary>
	/// Linear scan of the saved inventory; reading PlayerProgress here triggers the one-time load
	/// if nothing has read it yet.
	/// </summary>
	public static bool HasItem(PlayerInventoryItem item)
	{
		for (int i = 0; i < PlayerProgress.inventory.Count; i++)
		{
			if (PlayerProgress.inventory[i] == item)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Fresh setup with a right-hand bow, helmet, belt and both kneepads; armor type and every
	/// other field keep the EnemySetupInfo defaults.
	/// </summary>
	public static EnemySetupInfo GetDefenderLackeyESI ()
	{
		EnemySetupInfo esi = new EnemySetupInfo();
		esi.rightHandWeapon = EnemyWeaponType.Bow;
		esi.helmet = true;
		esi.belt = true;
		esi.leftKneepad = esi.rightKneepad = true;
		return esi;
	}

	/// <summary>
	/// Linear scan of the defeated-champion list; true on the first matching entry.
	/// </summary>
	public static bool HasDefeatedChampion(ChampionType champ)
	{
		for (int i = 0; i < PlayerProgress.defeatedChampions.Count; i++)
		{
			if (PlayerProgress.defeatedChampions[i] == champ)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Keeps each item at most once in the inventory through this path: a repeat unlock is logged
	/// as an error and not added.
	/// </summary>
	public static void AddItemUnlock(PlayerInventoryItem item)
	{
		if (!HasItem(item))
		{
			PlayerProgress.inventory.Add(item);
		}
		else
		{
			Debug.LogError("Tried to unlock " + item + " twice!");
		}
	}

	/// <summary>
	/// Same duplicate rule as AddItemUnlock; unlike RegisterTrialCompleted, a repeat is logged as
	/// an error and LastCompletedTrial is not touched.
	/// </summary>
	public static void AddCompletedTrial(string trial)
	{
		
		if (!PlayerProgress.completedTrials.Contains(trial))
		{
			PlayerProgress.completedTrials.Add(trial);
		}
		else
		{
			Debug.LogError("Tried to complete trial " + trial + " twice!");
		}
		
	}

	/// <summary>
	/// Clones the trial asset with Instantiate, takes its levelSetupInfo and stamps the requested
	/// name on it so later code knows which trial it came from; returns null when Config has no
	/// trial by that name.
	/// </summary>
	public static LevelSetupInfo GetTrial(string trialName)
	{
		TrialLevelScriptable script = Config.GetTrialLevelByTrialName(trialName);
		if (script != null)
		{
			LevelSetupInfo r = Instantiate(script).levelSetupInfo;
			r.trialName = trialName;
			return r;
		}

		return null;
	}

	
	/// <summary>
	/// Two lookups: the current trial's asset gives nextTrialName, and GetTrial builds that one; an
	/// unknown current name returns null without a second lookup.
	/// </summary>
	public static LevelSetupInfo GetNextTrial(string trialName)
	{
		TrialLevelScriptable script = Config.GetTrialLevelByTrialName(trialName);

		if (script != null)
		{
			return GetTrial(script.nextTrialName);
		}

		return null;
	}
	

	/// <summary>
	/// Maps each caestus type to its inventory item; None and any type without a case report false.
	/// </summary>
	public static bool HasUnlockedCaestus(CaestusType type)
	{
		switch (type)
		{
		case CaestusType.Punch:
			return MetagameController.HasItem(PlayerInventoryItem.PunchCaestus);
		case CaestusType.Wolverine:
			return MetagameController.HasItem(PlayerInventoryItem.ClawCaestus);
		case CaestusType.Grapple:
			return MetagameController.HasItem(PlayerInventoryItem.GrappleCaestus);
		case CaestusType.Mobility:
			return MetagameController.HasItem(PlayerInventoryItem.MobilityCaestus);
		case CaestusType.ThrowingKnife:
			return MetagameController.HasItem(PlayerInventoryItem.ThrowingKnifeCaestus);
		case CaestusType.Crossbow:
			return MetagameController.HasItem(PlayerInventoryItem.CrossbowCaestus);
		case CaestusType.CrabClaw:
			return MetagameController.HasItem(PlayerInventoryItem.CrabCaestus);
		}

		return false;
	}

	/// <summary>
	/// Walks every PlayerInventoryItem value in enum order and appends each one that is owned and
	/// counts as a weapon; the list is not cleared first, so earlier entries stay.
	/// </summary>
	public static void GiveAllUnlockedWeapons(LevelSetupInfo lsi)
	{
		foreach (PlayerInventoryItem item in System.Enum.GetValues(typeof(PlayerInventoryItem)))
			if (MetagameController.HasItem(item) && CellController.IsWeapon(item))
				lsi.playerWeapons.Add(item);
	}

	/// <summary>
	/// Builds the player's loadout: unseen new weapons first, then one random pick from each of
	/// three pools, then random fill up to five. Example with Sword, Axe, Bow, Spear, Shield and
	/// Gladius owned and none unseen: pools become {Sword, Axe}, {Bow, Spear}, {Shield, Gladius};
	/// picks such as Axe, Bow, Gladius give three, and two of the remaining Sword, Spear, Shield
	/// are drawn to reach five. The cap of five applies only to the last fill step, so unseen
	/// weapons plus three pool picks can exceed it.
	/// </summary>
	public static void SetupPlayerWeapons(LevelSetupInfo lsi)
	{
		List<PlayerInventoryItem> primary = new List<PlayerInventoryItem>();
		List<PlayerInventoryItem> secondary = new List<PlayerInventoryItem>();
		List<PlayerInventoryItem> alternate = new List<PlayerInventoryItem>();
		List<PlayerInventoryItem> allWeapons = new List<PlayerInventoryItem>();
		foreach (PlayerInventoryItem item in System.Enum.GetValues(typeof(PlayerInventoryItem)))
		{
			if (MetagameController.HasItem(item) && CellController.IsWeapon(item))
			{
				allWeapons.Add(item);
				// Items without a case here, such as Sword or Axe, land in the primary pool
				// through the default branch.
				switch (item)
				{
				case PlayerInventoryItem.Bow:
				case PlayerInventoryItem.Spear:
				case PlayerInventoryItem.Warhammer:
				case PlayerInventoryItem.GiantFlail:
					secondary.Add(item);
					break;
				case PlayerInventoryItem.Shield:
				case PlayerInventoryItem.Gladius:
				case PlayerInventoryItem.ThrowingKnife:
				case PlayerInventoryItem.ArmorBreaker:
					alternate.Add(item);
					break;
				default:
					primary.Add(item);
					break;

				}
			}
		}

		// Every weapon still marked unlocked-but-unseen is shown this time, and it is removed from
		// that saved list so it gets this treatment only once.
		foreach (PlayerInventoryItem item in System.Enum.GetValues(typeof(PlayerInventoryItem)))
		{
			if (MetagameController.PlayerProgress.unlockedButUnseenWeapons.Contains(item))
			{
				// Insert at index 0 in enum order, so the last unseen value in the enum ends up
				// first in the list; these go in whether or not they passed the owned-weapon
				// filter above.
				lsi.playerWeapons.Insert(0, item);
				MetagameController.PlayerProgress.unlockedButUnseenWeapons.Remove(item);
				// Dropping the unseen weapon from its pool stops the random picks below from
				// adding it a second time.
				if (primary.Contains(item))
					primary.Remove(item);

				if (secondary.Contains(item))
					secondary.Remove(item);

				if (alternate.Contains(item))
					alternate.Remove(item);

			}
		}

		if (primary.Count > 0)
			lsi.playerWeapons.Add(primary[Random.Range(0, primary.Count)]);

		if (secondary.Count > 0)
			lsi.playerWeapons.Add(secondary[Random.Range(0, secondary.Count)]);

		if (alternate.Count > 0)
			lsi.playerWeapons.Add(alternate[Random.Range(0, alternate.Count)]);

		if (allWeapons.Count > 0)
		{
			// Walking backwards keeps the indices of unvisited entries valid while RemoveAt shifts
			// later ones down; this leaves only weapons not yet in the loadout.
			for (int i = allWeapons.Count - 1; i >= 0; i--)
			{
				if (lsi.playerWeapons.Contains(allWeapons[i]))
				{
					allWeapons.RemoveAt(i);
				}
			}
		}

		// Draws without replacement; stops at five entries or when the leftover pool is empty,
		// whichever comes first.
		while (allWeapons.Count > 0 && lsi.playerWeapons.Count < 5)
		{
			int i = Random.Range(0, allWeapons.Count);
			lsi.playerWeapons.Add(allWeapons[i]);
			allWeapons.RemoveAt(i);
		}
	}

	/// <summary>
	/// The first instance becomes the singleton and survives scene loads; any later one removes
	/// this component from itself so static calls keep using the original.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			Destroy(this);
		}
		else
		{
			DontDestroyOnLoad(this);
			instance = this;

		}
	}

	/// <summary>
	/// Reads through the singleton, so calling it before any Awake has set instance dereferences
	/// null.
	/// </summary>
	public static MetagameConfiguration Config
	{
		get
		{
			return instance.configuration;
		}
	}

	/// <summary>
	/// The setter writes into the shared configuration object, so every later reader of
	/// Config.isDemo sees the new value.
	/// </summary>
	public static bool IsDemo
	{
		get
		{
			return Config.isDemo;
		}

		set
		{
			Config.isDemo = value;
		}
	}

	/// <summary>
	/// Assigned once by the first Awake and never cleared here.
	/// </summary>
	private static MetagameController instance = null;

	/// <summary>
	/// Endless opens after defeating any champion other than Nothing.
	/// </summary>
	public static bool IsEndlessUnlocked()
	{
		return HasDefeatedAnyChampion();
	}

	/// <summary>
	/// Public so other code can set it back to false and force the next PlayerProgress read to load
	/// again.
	/// </summary>
	public static bool haveLoadedProgress = false;

	/// <summary>
	/// Loads progress lazily on first read. The flag is set before loading, so a failed load falls
	/// back to a fresh PlayerProgress and is not retried. Outside the editor the short-circuit
	/// means Config is not read and disk is always used; in the editor with useTestProgress on, the
	/// inspector value is returned untouched. The setter leaves the flag alone, so a value assigned
	/// before the first read is replaced by the load on that read.
	/// </summary>
	public static PlayerProgress PlayerProgress
	{
		get
		{
			if (haveLoadedProgress == false)
			{
				haveLoadedProgress = true;

				if (!Application.isEditor || !Config.useTestProgress)
				{
					instance.playerProgress = FileIO.LoadProgress();
					if (instance.playerProgress == null)
					{
						instance.playerProgress = new PlayerProgress();
					}
				}
			}

			return instance.playerProgress;
		}
		set
		{
			instance.playerProgress = value;
		}
	}

    /// <summary>
    /// Counts a win in levelsBeaten and flags playerVictory for the end-of-round display; progress
    /// is saved on losses too, under the same editor test-progress condition the PlayerProgress
    /// getter uses for loading.
    /// </summary>
    public static EndOfRoundFanfareDisplayInfo ProcessLevelResult(Result result)
    {
		
        EndOfRoundFanfareDisplayInfo info = new EndOfRoundFanfareDisplayInfo();

		

        if (result.victory)
        {
			
			PlayerProgress.levelsBeaten++;

			info.playerVictory = true;
		}

        if (!Config.useTestProgress || !Application.isEditor)
        {
            FileIO.SaveProgress(PlayerProgress);
        }

        return info;
		
    }

	/// <summary>
	/// Eight enemy weapon types count as two-handed; every other value, None included, returns
	/// false.
	/// </summary>
	public static bool IsTwoHandedWeapon(EnemyWeaponType weap)
	{
		switch (weap)
		{
		case EnemyWeaponType.QuarterStaff:
		case EnemyWeaponType.Halberd:
		case EnemyWeaponType.GreatAxe:
		case EnemyWeaponType.ChainBlade:
		case EnemyWeaponType.GreatSword:
		case EnemyWeaponType.Warhammer:
		case EnemyWeaponType.Spear:
		case EnemyWeaponType.GiantFlail:
			return true;
		}

		return false;
	}

	/// <summary>
	/// Style action a trial scores for each player item; Gladius and Spear share HeartRemoval,
	/// GiantFlail and Warhammer share GuyKnockedOutOfArena, and any item without a case gets
	/// KillEnemy.
	/// </summary>
	public static StyleAction GetTrialScoreStyleAction(PlayerInventoryItem item)
	{
		switch (item)
		{
		//Gladius
		case PlayerInventoryItem.Gladius:
			return StyleAction.HeartRemoval;

		//Armor Breaker
		case PlayerInventoryItem.ArmorBreaker:
			return StyleAction.UndressOpponent;

		//Bow
		case PlayerInventoryItem.Bow:
			return StyleAction.ArrowHeadshot;

		//ThrowingKnife
		case PlayerInventoryItem.ThrowingKnife:
			return StyleAction.KnifeHeadshot;

		//Spear
		case PlayerInventoryItem.Spear:
			return StyleAction.HeartRemoval;

		//Axe
		case PlayerInventoryItem.Axe:
			return StyleAction.LimbSevered;

		//Shield
		case PlayerInventoryItem.Shield:
			return StyleAction.BlockAttacks;

		//GiantFlail
		case PlayerInventoryItem.GiantFlail:
			return StyleAction.GuyKnockedOutOfArena;

		//Warhammer
		case PlayerInventoryItem.Warhammer:
			return StyleAction.GuyKnockedOutOfArena;

        //Mace
        case PlayerInventoryItem.Mace:
            return StyleAction.ParryKill;

        //Sword
        case PlayerInventoryItem.Sword:
            return StyleAction.CleanDecapitation;

        //QuarterStaff
        case PlayerInventoryItem.QuarterStaff:
            return StyleAction.Disarm;
		}

		//Default
		return StyleAction.KillEnemy;
	}

	/// <summary>
	/// Unlike AddCompletedTrial, a repeat is ignored silently; a new trial is both recorded and
	/// remembered in LastCompletedTrial.
	/// </summary>
	static public void RegisterTrialCompleted(string trialName)
	{
		if (!PlayerProgress.HaveCompletedTrial(trialName))
		{
			PlayerProgress.completedTrials.Add(trialName);
			LastCompletedTrial = trialName;
		}
	}

	/// <summary>
	/// Spends the caller's difficulty budget on weapons and armor and leaves the unspent remainder
	/// in the ref argument, which GenerateEndlessWave uses to carry leftovers to later enemies.
	/// Pools hold config entries whose rankRequired the player's rank meets, or all entries when
	/// ignoreMetaUnlocks is set.
	/// </summary>
	static public EnemySetupInfo GetSingleEnemySetupForEndless (ref float difficulty, int rank, bool ignoreMetaUnlocks = false)
	{
		EnemySetupInfo setup = new EnemySetupInfo();

		List<EnemyWeaponMetaInfo> weapons = new List<EnemyWeaponMetaInfo>();
		foreach (EnemyWeaponMetaInfo w in Config.enemyWeaponUnlocks)
		{
			if (ignoreMetaUnlocks || PlayerProgress.RankInt >= w.rankRequired)
				weapons.Add(w);
		}

		List<EnemyArmorMetaInfo> armor = new List<EnemyArmorMetaInfo>();
		foreach (EnemyArmorMetaInfo a in Config.enemyArmorUnlocks)
		{
			if (ignoreMetaUnlocks || PlayerProgress.RankInt >= a.rankRequired)
				armor.Add(a);
		}

		// Armor cost multiplier: 0.65 for Leather. Only rank 6 and up can upgrade; for rank 6 to 8
		// the heavy test is skipped and Steel comes at rank × 0.05, so 30% at rank 6. At rank 10
		// Heavy has a 30% chance, and the Steel roll then runs 50% of the time on the rest; both
		// chances are capped at 75%.
		float armorDifficulty = 0.65f;
		setup.armorType = ArmorType.Leather;
		if (rank > 5)
		{
			if (rank > 8 && Random.value < Mathf.Clamp(rank * 0.03f /*15%*/, 0, 0.75f))
			{
				setup.armorType = ArmorType.Heavy;
				armorDifficulty = 1.75f;
			}
			else if (Random.value < Mathf.Clamp(rank * 0.05f /*25%*/, 0, 0.75f))
			{
				setup.armorType = ArmorType.Steel;
				armorDifficulty = 1.5f;
			}
		}

		bool canWearArmor = true;
		// With the options active, a positive armor multiplier replaces the rank-based cost with
		// its inverse, for example 2 gives a cost multiplier of 0.5 and forces Heavy since it
		// exceeds 1.5; zero or less turns armor off for this enemy.
		if (GameController.AreShittyOptionsActiveAndAllowed)
		{
			if (Options.Instance.ShittyOptions.EnemyArmorMult > 0)
			{
				armorDifficulty = 1 / Options.Instance.ShittyOptions.EnemyArmorMult;
				if (Options.Instance.shittyOptions.EnemyArmorMult > 1.5f)
					setup.armorType = ArmorType.Heavy;
			}
			else
				canWearArmor = false;
		}

		// Above rank 4 with a budget over 10, a random speed bonus up to 0.035 × rank is added,
		// capped at 2; rank 10 gives up to 0.35, and twice the bonus is added to the armor
		// multiplier, so faster enemies buy less armor.
		if (rank > 4 && difficulty > 10)
		{
			setup.speedBonus = Mathf.Clamp(Random.Range(0,0.035f * rank), 0, 2);
			armorDifficulty += setup.speedBonus * 2;
		}

		
		// The loop ends when the budget is spent or after 1003 tries, which stops it when a
		// positive remainder is smaller than every affordable item or every slot is already
		// filled.
		int loopTest = 0;
		while (difficulty > 0 && loopTest < 1003)
		{
			loopTest++;
			//Add a weapon
			if (Random.value < 0.35f && weapons.Count > 0 && (!GameController.AreShittyOptionsActiveAndAllowed || Options.Instance.ShittyOptions.enemyWeapons))
			{
				EnemyWeaponMetaInfo weap = weapons[Random.Range(0, weapons.Count)];
				// A true shouldSpawnOnLeft fills rightHandWeapon and false fills leftHandWeapon;
				// entries with biasToLeftArm get true 10% of the time, others 90%. A pick whose
				// hand is already taken spends nothing.
				bool shouldSpawnOnLeft = (weap.biasToLeftArm ? (Random.value < 0.1f) : (Random.value < 0.9f));
				if (weap.difficulty <= difficulty)
				{
					if (shouldSpawnOnLeft)
					{
						if (setup.rightHandWeapon == EnemyWeaponType.None)
						{
							setup.rightHandWeapon = weap.type;
							difficulty -= weap.difficulty;
							setup.difficulty += weap.difficulty;
						}
					}
					else if (setup.leftHandWeapon == EnemyWeaponType.None)
					{
						setup.leftHandWeapon = weap.type;
						difficulty -= weap.difficulty;
						setup.difficulty += weap.difficulty;
					}
				}
			}
			else if (armor.Count > 0 && canWearArmor) //Add an armor piece
			{
				EnemyArmorMetaInfo a = armor[Random.Range(0, armor.Count)];
				// Armor price is the entry's difficulty times the multiplier, and it is spent only
				// when it fits the budget and SetArmor returns true; the tally truncates, so 10 ×
				// 0.65 takes 6.5 from the budget but adds 6 to setup.difficulty.
				if (a.difficulty * armorDifficulty <= difficulty && setup.SetArmor(a.type))
				{
					difficulty -= a.difficulty * armorDifficulty;
					setup.difficulty += (int)(a.difficulty * armorDifficulty);
				}
			}
		}

		return setup;
	}

	/// <summary>
	/// Count from the first progress entry for this champion, or 0 when none exists;
	/// GetItemUnlockProgress below works the same way over weapon entries.
	/// </summary>
	public static int GetChampionUnlockProgress(ChampionType champ)
	{
		foreach (ChampionUnlockProgress cup in PlayerProgress.championUnlockProgresses)
		{
			if (cup.champ == champ)
			{
				return cup.count;
			}
		}

		return 0;
	}

	public static int GetItemUnlockProgress(PlayerInventoryItem item)
	{
		foreach (PlayerWeaponUnlockProgress cup in PlayerProgress.weaponUnlockProgresses)
		{
			if (cup.item == item)
			{
				return cup.count;
			}
		}

		return 0;
	}

	/// <summary>
	/// Picks a random defeated champion and builds its endless variant; returns null when none are
	/// defeated, and a Nothing entry in the list yields a blank setup.
	/// </summary>
	static public EnemySetupInfo GetChampionEnemyForEndless ()
	{
		if (PlayerProgress.defeatedChampions.Count > 0)
		{
			ChampionType champ = PlayerProgress.defeatedChampions[ Random.Range(0, PlayerProgress.defeatedChampions.Count) ];

			EnemySetupInfo esi = MetagameController.GetChampionESI(champ, true);

			return esi;
		}

		return null;
	}

	/// <summary>
	/// Builds a fixed loadout per champion; with isForEndless some parts are randomised. Champion
	/// types without a case, and Nothing, return a blank setup.
	/// </summary>
	static public EnemySetupInfo GetChampionESI(ChampionType type, bool isForEndless = false)
	{
		EnemySetupInfo esi = new EnemySetupInfo();

		// Endless never produces the Crab: it is swapped for the Berserker before the switch.
		if (isForEndless && type == ChampionType.Crab)
			type = ChampionType.Berserker;

		switch (type)
		{
		case ChampionType.BadgerMancer:
			esi.type = SpecialEnemyType.BadgerMancer;
			// The chained assignment sets eight armor flags to true, belt appearing twice; both
			// hands get a Badger, and endless removes the left one.
			esi.helmet = esi.belt = esi.leftHandArmor = esi.rightHandArmor = esi.leftLowerBracer =
				esi.rightLowerBracer = esi.leftKneepad = esi.rightKneepad = esi.belt = true;
			esi.rightHandWeapon = esi.leftHandWeapon = EnemyWeaponType.Badger;
			if (isForEndless)
				esi.leftHandWeapon = EnemyWeaponType.None;
			break;

		case ChampionType.Berserker:
			esi.type = SpecialEnemyType.Berserker;
			esi.speedBonus = 0.1f;
			esi.belt = true;
			esi.helmet = true;
			esi.leftHandWeapon = esi.rightHandWeapon = EnemyWeaponType.Nunchucks;
			break;

		case ChampionType.Achilles:
			esi.type = SpecialEnemyType.Achilles;
			esi.speedBonus = 0.3f;
			esi.combatDelay = 0;
			esi.rightHandWeapon = EnemyWeaponType.Sword;
			// Outside endless the shield is always given; in endless the short-circuit makes it a
			// 50% chance.
			if (!isForEndless || Random.value < 0.5)
				esi.leftHandWeapon = EnemyWeaponType.Shield;
			esi.helmet = true;
			esi.leftPauldron = true;
			esi.rightPauldron = true;
			esi.breastPlate = true;
			esi.belt = true;


			esi.leftHandArmor = true;
			esi.leftLowerBracer = true;
			esi.leftUpperBracer = true;
			esi.leftShinArmor = true;
			esi.leftThighArmor = true;
			esi.leftFootArmor = true;

			esi.rightHandArmor = true;
			esi.rightLowerBracer = true;
			esi.rightUpperBracer = true;
			esi.rightThighArmor = true;
			esi.rightShinArmor = true;
			esi.rightFootArmor = true;

			esi.rightKneepad = esi.leftKneepad = true;

			esi.leftShinArmor = esi.leftFootArmor = true;
			// Exactly one group is stripped. Outside endless the first branch always runs and
			// bares the left leg; in endless the left leg goes 50% of the time, the right leg 25%,
			// the right arm 12.5% and the left arm 12.5%.
			if (!isForEndless || Random.value < 0.5)
			{
				esi.leftKneepad = esi.leftShinArmor = esi.leftFootArmor = false;
			}
			else if (Random.value < 0.5f)
			{
				esi.rightShinArmor = esi.rightFootArmor = esi.rightKneepad = false;
			}
			else if (Random.value < 0.5f)
			{
				esi.rightHandArmor = esi.rightLowerBracer = esi.rightUpperBracer = false;
			}
			else
			{
				esi.leftHandArmor = esi.leftUpperBracer = esi.leftLowerBracer = false;
			}
			break;
		
		case ChampionType.Nothing:
			{
				break;
			}

		case ChampionType.Mountain:
			esi.type = SpecialEnemyType.Mountain;
			esi.armorType = ArmorType.Heavy;
			esi.combatDelay = 0f;
			esi.speedBonus = 0.4f;

			// Offers every configured armor piece regardless of rank; 1000 points is more than the
			// 480 that all priced pieces in GetArmourPieceDifficulty add up to, so only
			// SuitUpEnemy's 300 random draws limit coverage.
			List<EnemyArmorPieceType> mountainArmor = new List<EnemyArmorPieceType>();
			foreach (EnemyArmorMetaInfo armorUnlock in Config.enemyArmorUnlocks)
			{
				mountainArmor.Add(armorUnlock.type);
			}
			
			
			esi = MetagameController.SuitUpEnemy(1000, esi, mountainArmor, ArmorType.Steel);

			// Endless: Warhammer 30%, GreatSword 21% (30% of the remaining 70%), otherwise
			// GiantFlail; outside endless always GiantFlail.
			if (isForEndless && Random.value < 0.3f)
			{
				esi.rightHandWeapon = EnemyWeaponType.Warhammer;
			}
			else if (isForEndless && Random.value < 0.3f)
			{
				esi.rightHandWeapon = EnemyWeaponType.GreatSword;
			}
			else
			{
				esi.rightHandWeapon = EnemyWeaponType.GiantFlail;
			}

			esi.leftHandWeapon = EnemyWeaponType.None;

			break;
		
		case ChampionType.Fencer:
			esi.type = SpecialEnemyType.Fencer;
			esi.combatDelay = 0f;

			List<EnemyArmorPieceType> fencerArmor = new List<EnemyArmorPieceType>();
			foreach (EnemyArmorMetaInfo armorUnlock in Config.enemyArmorUnlocks)
			{
				fencerArmor.Add(armorUnlock.type);
			}
			
			
			// Full suit as for the Mountain, then the breastplate is taken off so the Fencer is
			// left with an unprotected chest.
			esi = MetagameController.SuitUpEnemy(1000, esi, fencerArmor, ArmorType.Steel);

			esi.breastPlate = false;

			esi.speedBonus = 0.45f;
			esi.rightHandWeapon = esi.leftHandWeapon = EnemyWeaponType.Gladius;
			break;

		case ChampionType.Defender:
			esi.type = SpecialEnemyType.Defender;
			esi.combatDelay = 0f;

			List<EnemyArmorPieceType> defenderArmor = new List<EnemyArmorPieceType>();
			foreach (EnemyArmorMetaInfo armorUnlock in Config.enemyArmorUnlocks)
			{
				defenderArmor.Add(armorUnlock.type);
			}
			
			
			esi = MetagameController.SuitUpEnemy(1000, esi, defenderArmor, ArmorType.Steel);

			esi.speedBonus = 0.1f;
			esi.rightHandWeapon = EnemyWeaponType.ArmorBreaker;
			if (isForEndless)
			{
				// Random.Range with int bounds excludes the upper bound, giving 0 to 3 at 25%
				// each; the default label only shares case 3's body.
				switch (Random.Range(0,4))
				{
				case 0:
					esi.rightHandWeapon = EnemyWeaponType.Sword;
					break;
				case 1:
					esi.rightHandWeapon = EnemyWeaponType.Mace;
					break;
				case 2:
					esi.rightHandWeapon = EnemyWeaponType.Axe;
					break;
				case 3:
				default:
					esi.rightHandWeapon = EnemyWeaponType.ArmorBreaker;
					break;
				}
			}
			esi.leftHandWeapon = EnemyWeaponType.TowerShield;
			break;
		
		case ChampionType.Giant:
			esi.armorType = ArmorType.Wood;
			esi.type = SpecialEnemyType.Giant;
			esi.scale = 1.5f;
			esi.rightPauldron = esi.leftShinArmor =
				esi.helmet = esi.rightShinArmor =
				esi.rightThighArmor = esi.leftThighArmor =
				esi.rightKneepad = esi.leftKneepad =
				esi.rightShinArmor = esi.leftShinArmor =
				esi.rightFootArmor = esi.leftFootArmor =
				esi.rightLowerBracer = esi.leftLowerBracer =
				esi.rightHandArmor = esi.leftHandArmor = true;
			esi.rightHandWeapon = EnemyWeaponType.GreatAxe;
			esi.leftHandWeapon = EnemyWeaponType.TowerShield;

			// Endless right hand: Warhammer 50%, Halberd 25%, GiantFlail 7.5%, otherwise the
			// GreatAxe stays at 17.5%; the tower shield is dropped 30% of the time.
			if (isForEndless)
			{
				if (Random.value < 0.5f)
				{
					esi.rightHandWeapon = EnemyWeaponType.Warhammer;
				}
				else if (Random.value < 0.5f)
				{
					esi.rightHandWeapon = EnemyWeaponType.Halberd;
				}
				else if (Random.value < 0.3f)
				{
					esi.rightHandWeapon = EnemyWeaponType.GiantFlail;
				}

				if (Random.value < 0.3f)
				{
					esi.leftHandWeapon = EnemyWeaponType.None;
				}
			}

			break;
		
		case ChampionType.Crab:
			esi.type = SpecialEnemyType.Crab;
			break;
		}

		return esi;
	}

	/// <summary>
	/// Sizes a wave from the player's rank, then splits one difficulty budget across the enemies.
	/// Rank 1 gets budget 2 and one enemy; other ranks get rank × U(3,10) + 15, so rank 5 with a
	/// roll of 6 gives 45.
	/// </summary>
	public static EnemyGroupInfo GenerateEndlessWave(int playerRank)
	{
		EnemyGroupInfo info = new EnemyGroupInfo();
		
		info.enemies = new List<EnemySetupInfo>();
		int enemyAmt = 1;
		float difficulty = 2;
		if (playerRank != 1)
			difficulty = ( playerRank * Random.Range(3f, 10.0f) ) + 15;
		// Integer Random.Range excludes its upper bound, so rank 2 yields 1 or 2 enemies, rank 3
		// one to three, rank 4 one to four, and rank 5 and up two to five.
		if (playerRank <= 1)
		{
			enemyAmt = 1;
		}
		else if (playerRank == 2)
		{
			enemyAmt = Random.Range(1,(playerRank - 0) + 1);
		}
		else if (playerRank == 3)
		{
			enemyAmt = Random.Range(1,(playerRank - 0) + 1);
		}
		else if (playerRank == 4)
		{
			enemyAmt = Random.Range(1,(playerRank - 0) + 1);
		}
		else if (playerRank >= 5)
		{
			enemyAmt = Random.Range(2, 6);
		}

		// The options multiplier scales the count and truncates it, with a floor of one enemy.
		if (GameController.AreShittyOptionsActiveAndAllowed)
		{
			float scaledAmt = enemyAmt;
			scaledAmt *= Options.Instance.shittyOptions.EnemyAggressionMult;
			enemyAmt = (int)scaledAmt;
			if (enemyAmt < 1)
				enemyAmt = 1;
		}
		
		// Each active gamepad player gets at least one enemy; this runs after the options scaling,
		// so it can raise that result again.
		if (GamepadPlayerController.ActiveGamepadPlayers != null && GamepadPlayerController.ActivePlayerCount > 0 && enemyAmt < GamepadPlayerController.ActivePlayerCount)
			enemyAmt = GamepadPlayerController.ActivePlayerCount;

		// Each extra enemy takes 4 off the budget: three enemies from 45 leave 37.
		if (enemyAmt > 1)
			difficulty -= (enemyAmt - 1) * 4;


		// Each enemy gets an even share of what is left and the last gets all of it; unspent
		// budget returns to the pool. Example with 37 for three: the first gets 12.33, and if it
		// spends 10 the second gets 27 / 2 = 13.5.
		for (int i = 0; i < enemyAmt; i++)
		{
			float diff = 0;
			if (i == enemyAmt - 1)
				diff = difficulty;
			else
				diff = difficulty / (enemyAmt - i);

			float budgetLeft = diff;
			EnemySetupInfo esi = GetSingleEnemySetupForEndless(ref budgetLeft, playerRank);

			info.enemies.Add(esi);
			difficulty -= diff - budgetLeft;
		}
		return info;
	}

	/// <summary>
	/// Random.value can return 1, so a chance of 1 always passes the roll and the result rests only
	/// on the unlock check.
	/// </summary>
	static bool CanEquipEnemyWeapon(float percentChance, EnemyWeaponType weapType)
	{
		if (Random.value <= percentChance)
			return IsEnemyWeaponUnlocked(weapType);
		return false;
	}

	/// <summary>
	/// Formation builder: difficulty is scaled by 1.35 and rounded up (100 becomes 135), the enemy
	/// count comes from the rank table, and points are split evenly by integer division. Rank 7
	/// gives three enemies of 45 points and, on a normal tier, two armed with one random right-hand
	/// weapon each. The captain at index 4 exists only with five enemies; it gets double points in
	/// Heavy armor and a Warhammer when armed.
	/// </summary>
	static void SetupEnemiesMaxArmor(List<EnemySetupInfo> enemies, int difficulty, LevelTier levelTier, List<EnemyArmorPieceType> eneArmor, List<EnemyWeaponType> eneWeapons)
	{
		int captainLoc =  4;
		int enemyNum = 1;

		//Get Enemy Numbers
		int rank = PlayerProgress.RankInt;

		difficulty = Mathf.CeilToInt(difficulty * 1.35f);

		switch (rank)
		{
		// The default covers ranks 1, 0 and 12 and up, each giving five enemies.
		default: // 5 enemies
			enemyNum = 5;
			break;
		case 2: // 1 enemy
			enemyNum = 1;
			break;
		case 3: // 1 enemy
			enemyNum = 1;
			break;
		case 4: // 2 enemies
			enemyNum = 2;
			break;
		case 5: // 2 enemies
			enemyNum = 2;
			break;
		case 6: // 2 enemies
			enemyNum = 2;
			break;
		case 7: // 3 enemies
			enemyNum = 3;
			break;
		case 8: // 3 enemies
			enemyNum = 3;
			break;
		case 9: // 4 enemies
			enemyNum = 4;
			break;
		case 10: // 4 enemies
			enemyNum = 4;
			break;
		case 11: // 4 enemies
			enemyNum = 4;
			break;
		}
		
		int weaponNum = enemyNum - 1;
		if (levelTier == LevelTier.Easy)
			weaponNum--;
		if (levelTier == LevelTier.Hard)
			weaponNum ++;
		
		int weaponNumOff = 0;
		
		// No enemy gets two weapons here; the captain slot is listed as a priority, and
		// DistributeWeapons ignores it when fewer than five enemies exist.
		int[] weaponArray = DistributeWeapons(weaponNum, weaponNumOff, enemyNum, new List<int>() { captainLoc });

		int ptsPer = difficulty / enemyNum;
		for (int i = 0; i < enemyNum; i++)
		{
			//Make the setup info
			EnemySetupInfo esi = new EnemySetupInfo();
			if (i == captainLoc)
				esi = MetagameController.SuitUpEnemy(ptsPer * 2, esi, eneArmor, ArmorType.Heavy);
			else
				esi = MetagameController.SuitUpEnemy(ptsPer, esi, eneArmor);

			esi.combatDelay = 3;

			//Add in Weapons
			if (weaponArray[i] > 0)
			{
				int one = Random.Range(0, eneWeapons.Count);
				int two = Random.Range(0, eneWeapons.Count);

				esi.rightHandWeapon = eneWeapons[one];
				if (i == captainLoc)
					esi.rightHandWeapon = EnemyWeaponType.Warhammer;
			}
			
			enemies.Add(esi);
		}	
	}
	
	
	/// <summary>
	/// Builds three waves and hands the first to lsi.enemies and the other two to lsi.waves. The
	/// first wave has a dual-sword enemy in a full steel suit minus breastplate, a leather-clad Axe
	/// and ArmorBreaker enemy with its right leg bare, and Morningstar fighters at indices 2 up to
	/// min(rank, 5) − 1. Random.Range(100, 1000) gives those 100 to 999 points.
	/// </summary>
	static void SetupEnemiesSpecialLegion(LevelSetupInfo lsi, List<EnemyArmorPieceType> eneArmor)
	{
		List<EnemySetupInfo> enemies = new List<EnemySetupInfo>();
		int rank = PlayerProgress.RankInt;

		List<EnemyGroupInfo> waves = new List<EnemyGroupInfo>();

		//Sword
		enemies.Add(new EnemySetupInfo());
		enemies[0].combatDelay = 0;
		enemies[0].rightHandWeapon = EnemyWeaponType.Sword;
		enemies[0].leftHandWeapon = EnemyWeaponType.Sword;
		enemies[0] = MetagameController.SuitUpEnemy(1000, enemies[0], eneArmor, ArmorType.Steel);
		enemies[0].breastPlate = false;
		
		//Breakers
		enemies.Add(new EnemySetupInfo());
		enemies[1].combatDelay = 8;
		enemies[1].speedBonus = 0.35f;
		enemies[1].rightHandWeapon = EnemyWeaponType.Axe;
		enemies[1].leftHandWeapon = EnemyWeaponType.ArmorBreaker;
		enemies[1] = MetagameController.SuitUpEnemy(1000, enemies[1], eneArmor, ArmorType.Leather);
		enemies[1].rightFootArmor = false;
		enemies[1].rightKneepad = false;
		enemies[1].rightShinArmor = false;

		// 5 Squadron Mancers
		
		for (int i = 2; i < Mathf.Min(rank, 5); i++)
		{
			enemies.Add(new EnemySetupInfo());
			enemies[i].combatDelay = 4;
			enemies[i].speedBonus = 0;
			enemies[i].rightHandWeapon = EnemyWeaponType.Morningstar;
			enemies[i].leftHandWeapon = EnemyWeaponType.Shield;
			enemies[i] = MetagameController.SuitUpEnemy(Random.Range(100, 1000), enemies[i], eneArmor);
		}
		

		EnemyGroupInfo soldierInfo = new EnemyGroupInfo();
		soldierInfo.enemies = enemies;
		waves.Add(soldierInfo);

		enemies = new List<EnemySetupInfo>();
		
		// 6 Squadron Mancers
		for (int i = 0; i < Mathf.Min(rank, 6); i++)
		{
			enemies.Add(new EnemySetupInfo());
			enemies[i].combatDelay = 2;
			enemies[i].speedBonus = 0.5f;
			enemies[i].rightHandWeapon = EnemyWeaponType.Nunchucks;
			enemies[i].leftHandWeapon = EnemyWeaponType.Nunchucks;
		}
		

		soldierInfo = new EnemyGroupInfo();
		soldierInfo.enemies = enemies;
		waves.Add(soldierInfo);

		enemies = new List<EnemySetupInfo>();
		
		// 5 Squadron Mancers
		for (int i = 0; i < Mathf.Min(5, rank); i++)
		{
			enemies.Add(new EnemySetupInfo());
			enemies[i].combatDelay = 2;
			enemies[i].speedBonus = 0.2f;
			enemies[i].rightHandWeapon = EnemyWeaponType.Nunchucks;
			switch (i)
			{
			case 0:
				enemies[i].rightHandWeapon = EnemyWeaponType.ArmorBreaker;
				break;
			case 1:
				enemies[i].rightHandWeapon = EnemyWeaponType.Sword;
				break;
			case 2:
				enemies[i].rightHandWeapon = EnemyWeaponType.Mace;
				break;
			case 3:
				enemies[i].rightHandWeapon = EnemyWeaponType.Axe;
				break;
			case 4:
				enemies[i].rightHandWeapon = EnemyWeaponType.Morningstar;
				break;
			}
			if (Random.value < 0.75f)
			{
				enemies[i].leftHandWeapon = EnemyWeaponType.Shield;
			}
			enemies[i] = MetagameController.SuitUpEnemy(Random.Range(200, 1000), enemies[i], eneArmor);
		}
		

		soldierInfo = new EnemyGroupInfo();
		soldierInfo.enemies = enemies;
		waves.Add(soldierInfo);

		lsi.waves = waves;

		// Three waves are always added above, so this branch always runs, moving the first wave
		// into lsi.enemies and leaving two follow-up waves.
		if (waves.Count > 0)
		{
			lsi.enemies = waves[0].enemies;
			waves.RemoveAt(0);
			lsi.waves = waves;
		}
		else
		{
			lsi.enemies = enemies;
		}
	}
	
	/// <summary>
	/// Every enemy is armed here: DistributeWeapons gets the full enemy count, and its first
	/// weaponNum placements get two weapons. Rank 5 gives three enemies, and a normal tier makes
	/// two of them dual-wielding. Difficulty is scaled by 0.75 and rounded up before the even
	/// integer split.
	/// </summary>
	static void SetupEnemiesMaxWeapons(List<EnemySetupInfo> enemies, int difficulty, LevelTier levelTier, List<EnemyArmorPieceType> eneArmor, List<EnemyWeaponType> eneWeapons)
	{
		//Get Enemy Numbers
		int rank = PlayerProgress.RankInt;
		int enemyNum = 1;
		
		int heavyNum = 4;

		difficulty = Mathf.CeilToInt(difficulty * 0.75f);

		switch (rank)
		{
		default: // 5 enemies
			enemyNum = 5;
			break;
		case 2: // 1 enemy
			enemyNum = 1;
			break;
		case 3: // 2 enemy
			enemyNum = 2;
			break;
		case 4: // 2 enemies
			enemyNum = 2;
			break;
		case 5: // 3 enemies
			enemyNum = 3;
			break;
		case 6: // 3 enemies
			enemyNum = 3;
			break;
		case 7: // 4 enemies
			enemyNum = 4;
			break;
		case 8: // 4 enemies
			enemyNum = 4;
			break;
		}
		
		int weaponNum = enemyNum - 1;
		if (levelTier == LevelTier.Easy)
			weaponNum--;
		if (levelTier == LevelTier.Hard)
			weaponNum ++;

		// Clamped to between one and the enemy count, so even the Easy tier with a single enemy
		// makes that enemy dual-wield.
		weaponNum = Mathf.Max(1,Mathf.Min(weaponNum, enemyNum));

		int weaponNumOff = weaponNum;
		
		int[] weaponArray = DistributeWeapons(enemyNum, weaponNum, enemyNum);
		
		int ptsPer = difficulty / enemyNum;
		for (int i = 0; i < enemyNum; i++)
		{
			//Make the setup info
			EnemySetupInfo esi = new EnemySetupInfo();
			esi.combatDelay = 2.0f;
			esi.speedBonus = 0;
			// Only with five enemies does index 4 exist; it starts with a helmet, right pauldron
			// and both right bracers and speed 0.25 before SuitUpEnemy adds pieces to it.
			if (i >= heavyNum)
			{
				esi.helmet = true;
				esi.rightPauldron = true;
				esi.rightUpperBracer = true;
				esi.rightLowerBracer = true;
				esi.speedBonus = 0.25f;
			}
			esi = MetagameController.SuitUpEnemy(ptsPer, esi, eneArmor);

			//Add in Weapons
			if (weaponArray[i] > 0)
			{
				int one = Random.Range(0, eneWeapons.Count);
				int two = Random.Range(0, eneWeapons.Count);

				esi.rightHandWeapon = eneWeapons[one];
				if (weaponArray[i] == 2)
				{
					esi.leftHandWeapon = eneWeapons[two];
				}
			}
			
			enemies.Add(esi);
		}	
	}
	
	
	/// <summary>
	/// One champion at index 0 plus minions, with a second armored leader at superArmor = enemyNum
	/// / 2 + 1 when that index exists: 4 enemies give 3, 6 give 4, and with 2 enemies index 2 is
	/// out of range. The count is never below 2, so the minion division never divides by zero.
	/// </summary>
	static void SetupEnemiesChampionAndMinions(List<EnemySetupInfo> enemies, int difficulty, LevelTier levelTier, List<EnemyArmorPieceType> eneArmor, List<EnemyWeaponType> eneWeapons)
	{
		int superArmor = 5;
		
		//Get Enemy Numbers
		int rank = PlayerProgress.RankInt;
		int enemyNum = 1;
		
		difficulty = Mathf.CeilToInt(difficulty * 0.85f);

		switch (rank)
		{
		default: // 6 enemies
			enemyNum = 6;
			break;
		case 2: // 2 enemies
			enemyNum = 2;
			break;
		case 3: // 2 enemies
			enemyNum = 2;
			break;
		case 4: // 3 enemies
			enemyNum = 3;
			break;
		case 5: // 3 enemies
			enemyNum = 3;
			break;
		case 6: // 4 enemies
			enemyNum = 4;
			break;
		case 7: // 4 enemies
			enemyNum = 4;
			break;
		case 8: // 5 enemies
			enemyNum = 5;
			break;
		case 9: // 5 enemies
			enemyNum = 5;
			break;
		}

		superArmor = (enemyNum / 2) + 1;
		
		int weaponNum = Mathf.Max(1, enemyNum - 1);
		if (levelTier == LevelTier.Easy)
		{
			weaponNum = Mathf.Max(1,weaponNum - 1);
		}
		if (levelTier == LevelTier.Hard)
		{
			weaponNum = Mathf.Min(enemyNum, weaponNum + 1);
		}
		
		// Two-weapon slots: one (none on Easy), plus one more when the second leader exists,
		// capped at weaponNum; passing indices 0 and superArmor as priorities gives those leaders
		// the first, two-weapon placements.
		int weaponNumOff = 1;
		if (levelTier == LevelTier.Easy)
			weaponNumOff = 0;
		if (enemyNum > superArmor)
			weaponNumOff++;

		if (weaponNumOff > weaponNum)
			weaponNumOff = weaponNum;

		int[] weaponArray = DistributeWeapons(weaponNum, weaponNumOff, enemyNum, new List<int>() { 0, superArmor });
		
		
		// The champion takes three quarters, the second leader half of that, and the minions split
		// a quarter. Difficulty 100 scaled to 85 with four enemies gives 63, 31 and 85 / 4 / 3 = 7
		// each.
		int ptsPer = difficulty * 3 / 4;
		int ptsPerMini = difficulty / 4 / (enemyNum - 1);
		for (int i = 0; i < enemyNum; i++)
		{
			//Make the setup info
			EnemySetupInfo esi = new EnemySetupInfo();
			if (i == 0)
			{
				esi.helmet = true;
				esi = MetagameController.SuitUpEnemy(ptsPer, esi, eneArmor, ArmorType.Steel);
				esi.combatDelay = 0.5f;
				esi.speedBonus = 0.25f;
			}
			else if (i == superArmor)
			{
				esi.helmet = true;
				esi = MetagameController.SuitUpEnemy(ptsPer / 2, esi, eneArmor, ArmorType.Steel);
				esi.combatDelay = 0.5f;
				esi.speedBonus = 0.25f;
			}
			else
			{
				esi = MetagameController.SuitUpEnemy(ptsPerMini, esi, eneArmor);
				esi.combatDelay = 0.5f;
				if (i == 1)
				{
					esi.combatDelay = 6;
				}
			}

			//Add in Weapons
			if (weaponArray[i] > 0)
			{
				int one = Random.Range(0, eneWeapons.Count);
				int two = Random.Range(0, eneWeapons.Count);

				esi.rightHandWeapon = eneWeapons[one];
				if (i == superArmor)
					esi.rightHandWeapon = EnemyWeaponType.Spear;

				if (weaponArray[i] == 2)
				{
					esi.leftHandWeapon = eneWeapons[two];
					if (i == 0 || i == superArmor)
					{
						// With a chance of 1 this swaps in a shield only when shields are unlocked
						// for the player.
						if (CanEquipEnemyWeapon(1, EnemyWeaponType.Shield))
							esi.leftHandWeapon = EnemyWeaponType.Shield;
					}
				}
			}
			
			enemies.Add(esi);
		}	
	}
	
	/// <summary>
	/// Every enemy gets a shield, and the first weaponNum also get a random right-hand weapon, so
	/// eneWeapons must be non-empty. Index 4 exists only with five enemies; it gets triple points,
	/// speed 0 and an Axe, which the final assignment makes win over the None set above. Difficulty
	/// is scaled by 0.45 and rounded up before the split.
	/// </summary>
	static void SetupEnemiesPhalanx(List<EnemySetupInfo> enemies, int difficulty, LevelTier levelTier, List<EnemyArmorPieceType> eneArmor, List<EnemyWeaponType> eneWeapons)
	{
		int superArmor = 4;
		
		//Get Enemy Numbers
		int rank = PlayerProgress.RankInt;
		int enemyNum = 1;
		
		difficulty = Mathf.CeilToInt(difficulty * 0.45f);

		switch (rank)
		{
		default: // 5 enemies
			enemyNum = 5;
			break;
		case 2: // 2 enemies
			enemyNum = 2;
			break;
		case 3: // 3 enemies
			enemyNum = 3;
			break;
		case 4: // 3 enemies
			enemyNum = 3;
			break;
		case 5: // 3 enemies
			enemyNum = 3;
			break;
		case 6: // 3 enemies
			enemyNum = 3;
			break;
		case 7: // 3 enemies
			enemyNum = 3;
			break;
		case 8: // 3 enemies
			enemyNum = 3;
			break;
		case 9: // 4 enemies
			enemyNum = 4;
			break;
		case 10: // 4 enemies
			enemyNum = 4;
			break;
		case 11: // 5 enemies
			enemyNum = 5;
			break;
		}
		
		int weaponNum = enemyNum - 1;
		if (levelTier == LevelTier.Easy)
			weaponNum--;
		if (levelTier == LevelTier.Hard)
			weaponNum ++;
		
		int weaponNumOff = enemyNum;
		
		int[] weaponArray = DistributeWeapons(weaponNum, weaponNumOff, enemyNum);

		int ptsPer = difficulty / enemyNum;
		for (int i = 0; i < enemyNum; i++)
		{
			//Make the setup info
			EnemySetupInfo esi = new EnemySetupInfo();
			if (i < superArmor)
			{
				esi = MetagameController.SuitUpEnemy(ptsPer, esi, eneArmor);
				esi.speedBonus = 0.2f;
			}
			else
			{
				esi = MetagameController.SuitUpEnemy(ptsPer * 3, esi, eneArmor);
				esi.speedBonus = 0;
			}
			esi.combatDelay = 1.5f;

			//Add in Weapons
			int one = Random.Range(0, eneWeapons.Count);
			int two = Random.Range(0, eneWeapons.Count);

			esi.rightHandWeapon = eneWeapons[one];

			if (i >= weaponNum)
				esi.rightHandWeapon = EnemyWeaponType.None;
			
			if (i >= superArmor)
				esi.rightHandWeapon = EnemyWeaponType.Axe;
			
			esi.leftHandWeapon = EnemyWeaponType.Shield;
			
			enemies.Add(esi);
		}	
	}
	
	/// <summary>
	/// A large, lightly armored group with random speed up to min(0.35, rank × 0.03), 0.15 at rank
	/// 5. Difficulty is halved and split evenly, so 100 with five enemies gives 10 points each,
	/// enough for only a belt or one foot piece.
	/// </summary>
	static void SetupEnemiesLightSwarm(List<EnemySetupInfo> enemies, int difficulty, LevelTier levelTier, List<EnemyArmorPieceType> eneArmor, List<EnemyWeaponType> eneWeapons)
	{
		int superArmor = 5;
		int superArmor2 = 8;
		
		//Get Enemy Numbers
		int rank = PlayerProgress.RankInt;
		int enemyNum = 1;
		
		difficulty = Mathf.CeilToInt(difficulty * 0.5f);

		switch (rank)
		{
		default: // 7 enemies
			enemyNum = 7;
			break;
		case 2: // 3 enemies
			enemyNum = 3;
			break;
		case 3: // 4 enemies
			enemyNum = 4;
			break;
		case 4: // 4 enemies
			enemyNum = 4;
			break;
		case 5: // 5 enemies
			enemyNum = 5;
			break;
		// Integer Random.Range excludes its upper bound: rank 6 always gives 5, rank 7 gives 5 or
		// 6, and rank 8 always gives 6.
		case 6:
			enemyNum = Random.Range(5,6);
			break;
		case 7:
			enemyNum = Random.Range(5,7);
			break;
		case 8:
			enemyNum = Random.Range(6,7);
			break;
		}

		superArmor = (enemyNum / 2) + 1;
		
		int weaponNum = Mathf.Max(1,enemyNum - 1);
		if (levelTier == LevelTier.Easy)
			weaponNum--;
		if (levelTier == LevelTier.Hard)
			weaponNum ++;
		
		weaponNum = Mathf.Min(enemyNum, Mathf.Max(1, weaponNum));

		// Zero up to weaponNum − 2 two-weapon slots, at least a range of one, so weaponNum 4 draws
		// 0, 1 or 2.
		int weaponNumOff = Random.Range(0,Mathf.Max(1,weaponNum - 1));
		
		int[] weaponArray = DistributeWeapons(weaponNum, weaponNumOff, enemyNum, new List<int>() { superArmor, superArmor2});

		int ptsPer = difficulty / enemyNum;
		for (int i = 0; i < enemyNum; i++)
		{
			//Make the setup info
			EnemySetupInfo esi = new EnemySetupInfo();
			esi.speedBonus = (Random.value * Mathf.Min(0.35f, rank * 0.03f));
			// The superArmor enemy gets 0 points, so it keeps only Leather and pieces that cost
			// nothing, but it has speed 0.4 and always carries an axe in each hand, whatever
			// weaponArray says.
			if (i == superArmor || i == superArmor2)
			{
				esi = MetagameController.SuitUpEnemy(0, esi, eneArmor);
				esi.speedBonus = 0.4f;
			}
			else
			{
				esi = MetagameController.SuitUpEnemy(ptsPer, esi, eneArmor);
			}
			esi.combatDelay = 0.5f;

			//Add in Weapons
			if (weaponArray[i] > 0 || i == superArmor || i == superArmor2)
			{
				int one = Random.Range(0, eneWeapons.Count);
				int two = Random.Range(0, eneWeapons.Count);

				esi.rightHandWeapon = eneWeapons[one];
				if (weaponArray[i] == 2)
				{
					esi.leftHandWeapon = eneWeapons[two];
					if (CanEquipEnemyWeapon(0.5f, EnemyWeaponType.Shield))
						esi.leftHandWeapon = EnemyWeaponType.Shield;
				}

				if (i == superArmor || i == superArmor2)
				{
					esi.rightHandWeapon = EnemyWeaponType.Axe;
					esi.leftHandWeapon = EnemyWeaponType.Axe;
				}
			}
			
			enemies.Add(esi);
		}	
	}
	
	/// <summary>
	/// True when any config entry for this weapon has a rank requirement the player meets and
	/// either no champion requirement (Nothing) or a defeated one; other entries for the same type
	/// are not checked once one passes.
	/// </summary>
	public static bool IsEnemyWeaponUnlocked(EnemyWeaponType weaponType)
	{
		foreach (EnemyWeaponMetaInfo info in Config.enemyWeaponUnlocks)
		{
			if (info.type == weaponType && 
			    info.rankRequired <= PlayerProgress.RankInt &&
			    (info.championToDefeat == ChampionType.Nothing || HasDefeatedChampion(info.championToDefeat))
			    )
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returns one slot per enemy: 0 unarmed, 1 one weapon, 2 two. Counts are clamped to eneNum,
	/// which keeps the empty-slot search below able to finish. Each listed priority is consumed in
	/// order and replaces the random slot when it lies below eneNum. Example: (3, 2, 4, {0, 3})
	/// gives slots 0 and 3 the value 2, then one random free slot of 1 or 2 gets 1.
	/// </summary>
	static int[] DistributeWeapons(int wepNum, int wepNumOff, int eneNum, List<int> priorities = null)
	{
		if (priorities == null)
			priorities = new List<int>();

		int[] weaponArray = new int[eneNum];
		
		if (wepNum > eneNum)
			wepNum = eneNum;

		if (wepNumOff > eneNum)
			wepNumOff = eneNum;
		
		for (int x = 0; x < wepNum; x++)
		{
			int loc = Random.Range(0, weaponArray.Length);
			while (weaponArray[loc] > 0)
			{
				loc = Random.Range(0, weaponArray.Length);
			}
			if (priorities.Count > 0)
			{
				if (priorities[0] < eneNum)
					loc = priorities[0];

				priorities.RemoveAt(0);
			}

			weaponArray[loc] = 1;
			// The first wepNumOff placements get two weapons and the rest get one.
			if (wepNumOff > 0)
			{
				wepNumOff--;
				weaponArray[loc] = 2;
			}
		}
		
		return weaponArray;
	}
	
	
	/// <summary>
	/// Sets the armor type first, replacing any earlier value, then makes 300 random draws from
	/// eneArmor, buying a piece only when its cost fits the points left and SetArmor returns true.
	/// Pieces set beforehand stay on. With 45 points the helmet (65) never fits, but a breastplate
	/// (35) then a belt (10) would spend it all.
	/// </summary>
	public static EnemySetupInfo SuitUpEnemy(int pts, EnemySetupInfo nu, List<EnemyArmorPieceType> eneArmor, ArmorType armorTpe = ArmorType.Leather)
	{
		int loopBreakCheck = 300;
		nu.armorType = armorTpe;
		while (loopBreakCheck > 0 && eneArmor.Count > 0)
		{
			loopBreakCheck--;
			int i = Random.Range(0, eneArmor.Count);
			int diff = GetArmourPieceDifficulty(eneArmor[i]);
			if (pts >= diff && nu.SetArmor(eneArmor[i]))
				pts -= diff;
		}
		return nu;
	}
	
	/// <summary>
	/// Point cost per armor piece for SuitUpEnemy; all priced pieces together cost 480, and any
	/// type without a case costs 0, so it is always affordable.
	/// </summary>
	static int GetArmourPieceDifficulty(EnemyArmorPieceType arm)
	{
		int r = 0;
		switch (arm)
		{
		case EnemyArmorPieceType.belt:
			r = 10;
			break;
		case EnemyArmorPieceType.breastPlate:
			r = 35;
			break;
		case EnemyArmorPieceType.helmet:
			r = 65;
			break;
		case EnemyArmorPieceType.leftFootArmor:
			r = 10;
			break;
		case EnemyArmorPieceType.leftHandArmor:
			r = 20;
			break;
		case EnemyArmorPieceType.leftKneePad:
			r = 15;
			break;
		case EnemyArmorPieceType.leftLowerBracer:
			r = 25;
			break;
		case EnemyArmorPieceType.leftPauldron:
			r = 35;
			break;
		case EnemyArmorPieceType.leftShinArmor:
			r = 20;
			break;
		case EnemyArmorPieceType.leftThighArmor:
			r = 25;
			break;
		case EnemyArmorPieceType.leftUpperBracer:
			r = 35;
			break;
		case EnemyArmorPieceType.rightFootArmor:
			r = 10;
			break;
		case EnemyArmorPieceType.rightHandArmor:
			r = 20;
			break;
		case EnemyArmorPieceType.rightKneePad:
			r = 15;
			break;
		case EnemyArmorPieceType.rightLowerBracer:
			r = 25;
			break;
		case EnemyArmorPieceType.rightPauldron:
			r = 35;
			break;
		case EnemyArmorPieceType.rightShinArmor:
			r = 20;
			break;
		case EnemyArmorPieceType.rightThighArmor:
			r = 25;
			break;
		case EnemyArmorPieceType.rightUpperBracer:
			r = 35;
			break;
		}
		return r;
	}
	
	
	/// <summary>
	/// Counts hand slots, so an enemy holding the same weapon in both hands adds 2.
	/// </summary>
	static int GetLevelWeaponCount(EnemyWeaponType wep, LevelSetupInfo lev)
	{
		int i = 0;
		foreach (EnemySetupInfo info in lev.enemies)
		{
			if (info.leftHandWeapon == wep)
				i++;
			if (info.rightHandWeapon == wep)
				i++;
		}
		return i;
	}
	
	/// <summary>
	/// Per-hand weapon rating: Sword and Mace rate 4 in the right hand and 3 in the left, while a
	/// Shield rates 2 in the right and 4 in the left; any other weapon rates 0.
	/// </summary>
	static int GetDifficulty(EnemyWeaponType weapon, bool rightHand)
	{
		if (rightHand)
		{
			switch (weapon)
			{
			case EnemyWeaponType.Sword:
				return 4;
			case EnemyWeaponType.Mace:
				return 4;
			case EnemyWeaponType.Morningstar:
				return 3;
			case EnemyWeaponType.Shield:
				return 2;
			}
		}
		else
		{
			switch (weapon)
			{
			case EnemyWeaponType.Sword:
				return 3;
			case EnemyWeaponType.Mace:
				return 3;
			case EnemyWeaponType.Morningstar:
				return 2;
			case EnemyWeaponType.Shield:
				return 4;
			}
		}
		return 0;
	}
	
	
	/// <summary>
	/// A smaller point scale than GetArmourPieceDifficulty: pauldrons 3, belt 2, breastplate 5,
	/// helmet 6, other pieces 1; types without a case rate 0.
	/// </summary>
	static int GetDifficulty(EnemyArmorPieceType armorPiece)
	{
		switch (armorPiece)
		{
		//Left Leg:
		case EnemyArmorPieceType.leftFootArmor: //1 points
			return 1;
		case EnemyArmorPieceType.leftShinArmor: //1 points
			return 1;
		case EnemyArmorPieceType.leftKneePad: //1 points
			return 1;
		case EnemyArmorPieceType.leftThighArmor: //1 points
			return 1;
		//Left Body:
		case EnemyArmorPieceType.leftPauldron: //3 points
			return 3;
		case EnemyArmorPieceType.leftUpperBracer: //1 points
			return 1;
		case EnemyArmorPieceType.leftLowerBracer: //1 points
			return 1;
		case EnemyArmorPieceType.leftHandArmor: //1 points
			return 1;
			//Right Leg:
		case EnemyArmorPieceType.rightFootArmor: //1 points
			return 1;
		case EnemyArmorPieceType.rightShinArmor: //1 points
			return 1;
		case EnemyArmorPieceType.rightKneePad: //1 points
			return 1;
		case EnemyArmorPieceType.rightThighArmor: //1 points
			return 1;
		//Right Body:
		case EnemyArmorPieceType.rightPauldron: //3 points
			return 3;
		case EnemyArmorPieceType.rightUpperBracer: //1 points
			return 1;
		case EnemyArmorPieceType.rightLowerBracer: //1 points
			return 1;
		case EnemyArmorPieceType.rightHandArmor: //1 points
			return 1;
			//Body
		case EnemyArmorPieceType.belt: //2 points
			return 2;
		case EnemyArmorPieceType.breastPlate: //5 points
			return 5;
		case EnemyArmorPieceType.helmet: //6 points
			return 6;
		}
		return 0;
	}
	
	
	void Update()
	{
	}

	/// <summary>
	/// Forwards each caestus to its inventory item's overload; None, CrabClaw and any other value
	/// without a case return string.Empty.
	/// </summary>
	public static string GetFormattedUnlockProgressString(CaestusType item)
	{
		switch (item)
		{
		case CaestusType.None:
			return string.Empty;
		case CaestusType.Punch:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.PunchCaestus);
		case CaestusType.Wolverine:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.ClawCaestus);
		case CaestusType.Grapple:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.GrappleCaestus);
		case CaestusType.Mobility:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.MobilityCaestus);
		case CaestusType.ThrowingKnife:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.ThrowingKnifeCaestus);
		case CaestusType.Crossbow:
			return GetFormattedUnlockProgressString(PlayerInventoryItem.CrossbowCaestus);
		}

		return string.Empty;
	}
	
	/// <summary>
	/// Returns the same fixed text for every item, so each caestus mapped above shows it too.
	/// </summary>
	public static string GetFormattedUnlockProgressString(PlayerInventoryItem item)
	{
		return " ??? ";
	}

	/// <summary>
	/// Counts how many entries in the list equal actionType; an empty list gives 0.
	/// </summary>
	private static int CountStyleActions(List<StyleAction> styleActions, StyleAction actionType)
	{
		int count = 0;
		for (int i = 0; i < styleActions.Count; i++)
		{
			if (styleActions[i] == actionType)
				count++;
		}

		return count;
	}

	/// <summary>
	/// Every entry read from the list passes HasDefeatedChampion, so this is true exactly when the
	/// list holds any champion other than Nothing.
	/// </summary>
	public static bool HasDefeatedAnyChampion()
	{
		foreach (ChampionType item in PlayerProgress.defeatedChampions)
		{
			if (HasDefeatedChampion(item) && item != ChampionType.Nothing)
				return true;
		}
		return false;
	}

	public static void UnlockEverything()
	{
		Debug.LogError("This cheat currently broken soz");
	}

	/// <summary>
	/// Inspector-only reset: clears the completed trials and saves at once, whatever the
	/// test-progress setting, then has every active ChampionDoor refresh its lock state against the
	/// emptied list.
	/// </summary>
	[ContextMenu("Reset completed trials")]
	void ResetCompletedTrials()
	{
		PlayerProgress.completedTrials = new List<string>();
		FileIO.SaveProgress(PlayerProgress);
		ChampionDoor[] championDoors = GameObject.FindObjectsOfType<ChampionDoor>();
		for (int i = 0; i < championDoors.Length; i++)
		{
			championDoors[i].UpdateLockState();
		}
	}
}
