/*
 * Asset grouping several EnemySetupInfoHolder assets into one list, each with its own entries.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "PartyModeESIs", menuName = "GORN/PartyModeESIs", order = 1)]
public class PartyModeEnemySetups : ScriptableObject {
	public List<EnemySetupInfoHolder> esiHolders;
}
