/*
 * Asset for one trial: its description text, its level setup and the next trial's name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TrialLevel", menuName = "GORN/TrialLevel", order = -1)]
public class TrialLevelScriptable : ScriptableObject
{
    [TextArea]
    public string trialDescription;
    public LevelSetupInfo levelSetupInfo;
    public string nextTrialName;
}
