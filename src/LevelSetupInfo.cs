/*
 * Serializable data for a match: Result records its outcome, LevelSetupInfo describes the arena,
 * mode, enemies, waves, weapons and objectives, and EnemySetupInfo describes one enemy's type,
 * weapons, scale and armour flags. Armour is one bool per body piece, and SetArmor sets these
 * flags one piece at a time, reporting whether a piece was already present. CountDifficulty scores
 * a level from its enemy list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Result {

	public bool victory;
	public bool customRulesEnabled;
	public GameMode gameMode;
	public ChampionType champType;
	public PlayerInventoryItem trialType;
	public int kills;
	public List<StyleAction> styleActions = new List<StyleAction> ();

	/// <summary>
	/// True only for Champion mode.
	/// </summary>
	public bool WasChampion{
		get{
			return gameMode == GameMode.Champion;
		}
	}

	/// <summary>
	/// True only for Endless mode.
	/// </summary>
	public bool WasEndless{
		get{
			return gameMode == GameMode.Endless;
		}
	}
}

[System.Serializable]
public class LevelSetupInfo{

	public List<EnemySetupInfoHolder> enemiesScriptables;
	public List<EnemySetupInfoHolder> waveOneEnemyScriptables;

	public bool shittyOptionsEnabled;

	public GameMode gameMode;

	public Arena arena;
	public string trialName;

	public LevelTier startDifficulty;

	public List<EnemySetupInfo> enemies = new List<EnemySetupInfo>();
	public List<EnemyGroupInfo> waves = new List<EnemyGroupInfo>();
	public List<PlayerInventoryItem> playerWeapons = new List<PlayerInventoryItem> ();
	public List<ObjectiveInfo> objectives = new List<ObjectiveInfo>();

	/// <summary>
	/// Default is Nothing, assigned here and again in the constructor.
	/// </summary>
	public ChampionType championType = ChampionType.Nothing;

	public CaestusType leftCaestus;
	public CaestusType rightCaestus;

	public GroupFlavour scenarioType;
	public bool royalRumble;

	public LevelSetupInfo(){
		championType = ChampionType.Nothing;
	}

	public bool IsChampionBattle{
		get{
			return gameMode == GameMode.Champion;
		}
	}

	public bool IsEndless{
		get{
			return gameMode == GameMode.Endless;
		}
	}

	/// <summary>
	/// Each enemy counts 1 plus its difficulty: three enemies with difficulties 0, 2 and 1 give 3 +
	/// 3 = 6. An empty list gives 0.
	/// </summary>
	public int CountDifficulty(){
		int t = enemies.Count;
		foreach(var e in enemies){
			t += e.difficulty;
		}
		return t;
	}
}


[System.Serializable]
public class EnemySetupInfo{
	/// <summary>
	/// Added to the enemy's speed; 0 means no bonus.
	/// </summary>
	public float speedBonus = 0f;
	public SpecialEnemyType type;

	public ArmorType armorType;

	/// <summary>
	/// Nothing means the hand holds no weapon.
	/// </summary>
	public EnemyWeaponType leftHandWeapon = EnemyWeaponType.Nothing;
	public EnemyWeaponType rightHandWeapon = EnemyWeaponType.Nothing;

	public bool helmet;
	public bool breastPlate;
	public bool rightUpperBracer;
	public bool rightLowerBracer;
	public bool rightThighArmor;
	public bool rightShinArmor;
	public bool rightPauldron;
	public bool rightHandArmor;
	public bool rightKneepad;
	public bool rightFootArmor;

	public bool leftUpperBracer;
	public bool leftLowerBracer;
	public bool leftThighArmor;
	public bool leftShinArmor;
	public bool leftPauldron;
	public bool leftHandArmor;
	public bool leftKneepad;
	public bool leftFootArmor;

	public bool belt;

	/// <summary>
	/// Added to the per-enemy base of 1 in CountDifficulty.
	/// </summary>
	public int difficulty;

	/// <summary>
	/// Size multiplier; 1 is normal size.
	/// </summary>
	public float scale = 1f;

	public float combatDelay = 2f;

	/// <summary>
	/// Returns true if the piece was newly added and false if it was already worn. The flag ends up
	/// set either way, so a second request for the same piece changes nothing and returns false. A
	/// value matching no case changes nothing and returns true.
	/// </summary>
	internal bool SetArmor (EnemyArmorPieceType a)
	{
		bool fail = false;
		switch (a) {
		case EnemyArmorPieceType.leftFootArmor:
			fail = leftFootArmor;
			leftFootArmor = true;
			break;
		case EnemyArmorPieceType.leftShinArmor:
			fail = leftShinArmor;
			leftShinArmor = true;
			break;
		case EnemyArmorPieceType.leftKneePad:
			fail = leftKneepad;
			leftKneepad = true;
			break;
		case EnemyArmorPieceType.leftThighArmor:
			fail = leftThighArmor;
			leftThighArmor = true;
			break;
		case EnemyArmorPieceType.leftPauldron:
			fail = leftPauldron;
			leftPauldron = true;
			break;
		case EnemyArmorPieceType.leftUpperBracer:
			fail = leftUpperBracer;
			leftUpperBracer = true;
			break;
		case EnemyArmorPieceType.leftLowerBracer:
			fail = leftLowerBracer;
			leftLowerBracer = true;
			break;
		case EnemyArmorPieceType.leftHandArmor:
			fail = leftHandArmor;
			leftHandArmor = true;
			break;
		case EnemyArmorPieceType.rightFootArmor:
			fail = rightFootArmor;
			rightFootArmor = true;
			break;
		case EnemyArmorPieceType.rightShinArmor:
			fail = rightShinArmor;
			rightShinArmor = true;
			break;
		case EnemyArmorPieceType.rightKneePad:
			fail = rightKneepad;
			rightKneepad = true;
			break;
		case EnemyArmorPieceType.rightThighArmor:
			fail = rightThighArmor;
			rightThighArmor = true;
			break;
		case EnemyArmorPieceType.rightPauldron:
			fail = rightPauldron;
			rightPauldron = true;
			break;
		case EnemyArmorPieceType.rightUpperBracer:
			fail = rightUpperBracer;
			rightUpperBracer = true;
			break;
		case EnemyArmorPieceType.rightLowerBracer:
			fail = rightLowerBracer;
			rightLowerBracer = true;
			break;
		case EnemyArmorPieceType.rightHandArmor:
			fail = rightHandArmor;
			rightHandArmor = true;
			break;
		case EnemyArmorPieceType.belt:
			fail = belt;
			belt = true;
			break;
		case EnemyArmorPieceType.breastPlate:
			fail = breastPlate;
			breastPlate = true;
			break;
		case EnemyArmorPieceType.helmet:
			fail = helmet;
			helmet = true;
			break;
		}
		return !fail;
	}
}
