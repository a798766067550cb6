/*
 * Serializable keyframe data: target positions for chosen limbs, with a wait flag for each, plus
 * chest rotation, muscle tension, foot push-down flags and a min/max time window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class KeyFrameLimbPos
{
	public enum Limb
	{
		LeftArm,
		RightArm,
		LeftLeg,
		RightLeg
	}

	public KeyFrameLimbPos.Limb limb;
	public Vector3 relativePos;
	public bool waitForThisLimb;
}

[Serializable]
public class ActionClipKeyFrame
{
	public List<KeyFrameLimbPos> limbs;
	public Vector3 chestRotation;
	public IKMuscleChain.Tension muscleTensions;
	public bool pushDownLeftFoot;
	public bool pushDownRightFoot;
	public float minTime;
	public float maxTime = 1.0f;
}
