/*
 * Asset that wraps a list of EnemySetupInfo entries so they can be shared.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "ESIHolder", menuName = "GORN/ESIHolder", order = 1)]
public class EnemySetupInfoHolder : ScriptableObject
{
	public List<EnemySetupInfo> esis;
}
