/*
 * Asset storing a list of ActionClipKeyFrame entries as a reusable, editable file.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "KFActionClipInfo", menuName = "GORN/KeyFrameAction", order = 1)]
public class KeyFrameActionClipInfo : ScriptableObject
{
	public List<ActionClipKeyFrame> KeyFrames;
}
