/*
 * Asset holding two cutscene references, one for the start and one for victory.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Cutscene", menuName = "GORN/Cutscene", order = -1)]
public class CutsceneScriptable : ScriptableObject
{
    public Cutscene startCutscene;
    public Cutscene victoryCutscene;
}
