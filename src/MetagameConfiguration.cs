/*
 * Serializable data classes describe the rank and style-action requirements for unlocking
 * champions and player weapons, counters for progress toward those unlocks, rank upgrade
 * objectives, and rank and difficulty gates for enemy weapons and armor. MetagameConfiguration
 * holds these tables along with some flags. It offers two lookups: an item's icon, which falls
 * back to the None item's icon, and a trial level found by a case-insensitive name match.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ChampionUnlock {
	public ChampionType champ;
	public int rank;		//this is the rank necessary to unlock this champ
	public StyleAction action;
	public int actionsRequired;
}

[System.Serializable]
public class PlayerWeaponUnlock {
	public PlayerInventoryItem item;
	public int rankRequirement;
	public StyleAction action;
	public int actionsRequired;
}

[System.Serializable]
public class PlayerWeaponUnlockProgress {
	public PlayerInventoryItem item;
	public int count;
}

[System.Serializable]
public class ChampionUnlockProgress {
	public ChampionType champ;
	public int count;
}

[System.Serializable]
public class RankObjective {
	public RankObjectiveType type;
	public int quantity;
	/// <summary>
	/// Maps the objective's type to a display label, and any type without a case falls back to the
	/// enum member's name. The static overload below holds an identical mapping, so a label changed
	/// in one must be changed in the other.
	/// </summary>
	public string GetDescription()
	{
		switch(type)
		{
		case RankObjectiveType.WinBattles:
			return "Win Battles";
		case RankObjectiveType.UnlockWeapons:
			return "Unlock Weapons";
		case RankObjectiveType.CompleteChallenge:
			return "Complete Challenges";
		case RankObjectiveType.WinMainEvent:
			return "Win Main Events";
		case RankObjectiveType.WinSpecial:
			return "Defeat Boss";
		}
		return type.ToString ();
	}
	public static string GetDescription(RankObjectiveType type)
	{
		switch(type)
		{
		case RankObjectiveType.WinBattles:
			return "Win Battles";
		case RankObjectiveType.UnlockWeapons:
			return "Unlock Weapons";
		case RankObjectiveType.CompleteChallenge:
			return "Complete Challenges";
		case RankObjectiveType.WinMainEvent:
			return "Win Main Events";
		case RankObjectiveType.WinSpecial:
			return "Defeat Boss";
		}
		return type.ToString ();
	}
}

[System.Serializable]
public class RankUpgradeRequirements {
	public PlayerRank rank;
	public List<RankObjective> objectives;
}

[System.Serializable]
public class EnemyWeaponMetaInfo {
	public EnemyWeaponType type;
	public int rankRequired;
	public int difficulty;
	public bool biasToLeftArm;
	public ChampionType championToDefeat;
}

[System.Serializable]
public class EnemyArmorMetaInfo {
	public EnemyArmorPieceType type;
	public int rankRequired;
	public int difficulty;
}

[System.Serializable]
public class MetagameConfiguration {
	
	public bool isDemo;

	//setting this to true will make the metagame use test playerprogress on load. For
	//testing unlocking of things.
	public bool useTestProgress;

	//set to true to unlock custom game mode
	public bool forceUnlockCustomGameMode;

	public ItemIcon[] icons;

	public EnemyWeaponMetaInfo[] enemyWeaponUnlocks;
	public EnemyArmorMetaInfo[] enemyArmorUnlocks;
	
	public TrialLevelScriptable[] trialLevels;

	public List<ObjectiveIcon> objectiveIcons;

	/// <summary>
	/// Scans icons in order and returns the first entry whose item matches, so a duplicate entry
	/// later in the array is never reached.
	/// </summary>
	internal Sprite GetIcon(PlayerInventoryItem item) {
		foreach (ItemIcon icon in icons) {
			if (icon.item == item) { 
				return icon.image;
			}
		}
		
		//no unrecognized icon? Fall back to item indicating missing icon, assuming its not the none type icon
		//because that could cause infinite loop
		if (item != PlayerInventoryItem.None ) {
			// Retries once with None, so an item without an entry shows the None icon; if None has
			// no entry either, the call returns null.
			return GetIcon(PlayerInventoryItem.None);
		}
		
		return null;
	}

	/// <summary>
	/// Returns null for a null or empty name.
	/// </summary>
	public TrialLevelScriptable GetTrialLevelByTrialName(string trialName)
	{
		if(string.IsNullOrEmpty(trialName))
			return null;

		for(int i=0; i<trialLevels.Length; i++)
		{
			// Both sides are lowercased, so "Trial1" matches an asset named "trial1", and the
			// first match in array order wins.
			if(trialLevels[i].name.ToLower().Equals(trialName.ToLower()))
				return trialLevels[i];
		}

		return null;
	}
}
