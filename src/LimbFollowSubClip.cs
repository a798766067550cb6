/*
 * Serializable settings for one limb target within a follow clip: the limb or muscle chain, its
 * reference transform, per-axis curves and scales, and force settings. It holds data only; the
 * enum selects how the target position relates to relativeTo.
 */
using UnityEngine;

[System.Serializable]
public class LimbFollowSubClip
{
	public enum SubClipType
	{
		RelativePointToTransform,
		RelativeToTransformFacingTarget,
		RelativeToTransformWorldSpace,
		RelativeToTargetDirectional,
		RelativeToTransformFacingTargetNoY,
	}

	public bool debugIgnoreClip = false;

	public SubClipType type;

	public SeverableLimb limb;
	public IKMuscleChain muscleChain;

	public Transform relativeTo;
	public float xScale;
	public float yScale;
	public float zScale;

	public AnimationCurve xCurve;
	public AnimationCurve yCurve;
	public AnimationCurve zCurve;
	public AnimationCurve forceCurve;

	public float force;
	public bool smartFollow = false;

	public bool addForceAtPosition = false;
	public bool debugDrawTargetPosLine = false;
	public Vector3 addForceAtPositionOffset;
}
