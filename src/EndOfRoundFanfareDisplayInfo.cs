/*
 * Holds end-of-round results for display: whether the player won and one StyleActionCount per
 * AddStyleAction call, in call order, with counts before and during the round, its weapon and
 * whether it unlocked.
 */
using System.Collections.Generic;

[System.Serializable]
public class EndOfRoundFanfareDisplayInfo
{
		public bool playerVictory;

		public List<StyleActionCount> styleActionCounts = new List<StyleActionCount>();

		public void AddStyleAction(StyleAction action, int countBeforeThisRound, int countThisRound, PlayerInventoryItem weaponType, bool wasUnlocked)
		{
				StyleActionCount styleActionCount = new StyleActionCount();
				styleActionCount.styleAction = action;
				styleActionCount.countBeforeRound = countBeforeThisRound;
				styleActionCount.countThisRound = countThisRound;
				styleActionCount.forWeapon = weaponType;
				styleActionCount.unlockedThisRound = wasUnlocked;
				styleActionCounts.Add(styleActionCount);
		}
}
