/*
 * Serializable records for saved player progress: inventory, completed trials, unlock progress and
 * defeated champions. Rank comes from the champion count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class EnemyGroupInfo
{
	public List<EnemySetupInfo> enemies = new List<EnemySetupInfo>();
	public LevelTier levelTier;
}

[System.Serializable]
public class TrialScore
{
	public PlayerInventoryItem trialType;
	public int trialScore;
	public int killScore;
}
[System.Serializable]
public class StyleActionCount
{
	public StyleAction styleAction;
	public int countBeforeRound;
	public int countThisRound;
	public PlayerInventoryItem forWeapon;
	public bool unlockedThisRound;
}
[System.Serializable]
public class PlayerProgress
{
	public int levelsBeaten;

	public List<PlayerInventoryItem> inventory = new List<PlayerInventoryItem>();
	public List<string> completedTrials = new List<string>();
	public List<PlayerWeaponUnlockProgress> weaponUnlockProgresses = new List<PlayerWeaponUnlockProgress>();
	public List<PlayerInventoryItem> unlockedButUnseenWeapons = new List<PlayerInventoryItem>();
	public List<int> campaignTutorialsSeen = new List<int>();
	public List<ChampionType> defeatedChampions = new List<ChampionType>();

	/// <summary>
	/// Rank is the number of defeated champions plus one: none gives 1, two give 3, and a null list
	/// counts as none.
	/// </summary>
	public int RankInt
	{
		get
		{
			if (defeatedChampions != null)
			{
				return defeatedChampions.Count + 1;
			}
			else
			{
				return 1;
			}
		}
	}

	public int slotNumber=-1;

	public int endlessTopScore;

	//obsolete
	[XmlIgnore][System.Obsolete] public PlayerRank rank;
	/// <summary>
	/// XmlIgnore keeps these obsolete fields out of XmlSerializer output, so they are neither saved
	/// nor loaded.
	/// </summary>
	[XmlIgnore][System.Obsolete] public List<RankObjective> objectivesCompletedThisRank = new List<RankObjective>();
	[XmlIgnore][System.Obsolete] public List<PlayerUnlock> unlocks = new List<PlayerUnlock>();
	[XmlIgnore][System.Obsolete] public List<TrialScore> trialScores = new List<TrialScore>();
	[XmlIgnore][System.Obsolete] public List<ChampionUnlockProgress> championUnlockProgresses = new List<ChampionUnlockProgress>();
	[XmlIgnore][System.Obsolete] public string lastRoundSummary;
	[XmlIgnore][System.Obsolete] public string lastRankSummary;
	[XmlIgnore][System.Obsolete] public List< ChampionUnlock> unlockedChampions = new List<ChampionUnlock>();


	//utility
	public bool HaveCompletedTrial(string trialName)
	{
		// The comparison ignores case, so "arena" matches a stored "Arena". trialName must not be
		// null.
		foreach (var trial in completedTrials)
		{
			if (trialName.ToUpper().Equals(trial.ToUpper()))
			{
				return true;
			}
		}
		return false;
	}
}
