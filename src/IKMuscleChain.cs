using UnityEngine;

/// <summary>
/// A two-joint limb (arm or leg) driven by muscles: two ConfigurableJoints copy the rotations of a
/// follow rig. In IKFollow the rig's upper and lower bones are bent so ikHand reaches targetTransform;
/// in AnimFollow the muscles copy the animation rig's bones instead; Inactive leaves the joints alone.
/// The tension picks the joint drive, so a stunned limb goes limp and a tense one hits hard.
/// </summary>
public class IKMuscleChain : MonoBehaviour
{
	public enum State { AnimFollow, IKFollow, Inactive }

	public enum Tension { Idle, Tense, Backswing, Stunned }

	public Transform targetTransform;
	public Transform ikHand;
	public Transform upperFollowTransform;
	public Transform lowerFollowTransform;
	public Transform animUpperFollowTransform;
	public Transform animLowerFollowTransform;
	/// <summary>
	/// The physical end of the limb (fist or foot); ActuatorToHandDistance measures how far it lags
	/// behind the target.
	/// </summary>
	public Transform hand;
	public ConfigurableJoint upperMuscle;
	public ConfigurableJoint lowerMuscle;
	public Transform targetsAreRelativeTo;
	public bool debugDontLerpTarget;
	public float rotationSpeed = 360f;

	public JointDriveInfo idleJointDrive = new JointDriveInfo { spring = 10000f, damper = 100f, maxForce = 10000f };
	public JointDriveInfo backswingJointDrive = new JointDriveInfo { spring = 20000f, damper = 200f, maxForce = 20000f };
	public JointDriveInfo tenseJointDrive = new JointDriveInfo { spring = 60000f, damper = 300f, maxForce = 60000f };
	protected JointDriveInfo stunnedDriveInfo = new JointDriveInfo();

	private State state = State.IKFollow;
	private Tension tension = Tension.Idle;
	private float weakenM;

	private Quaternion upperRest = Quaternion.identity;
	private Quaternion lowerRest = Quaternion.identity;
	private Quaternion animUpperRest = Quaternion.identity;
	private Quaternion animLowerRest = Quaternion.identity;
	private Vector3 targetPosRelative;
	private Vector3 targetWorldPos;
	private bool lockTargetInWorld;
	private float currentUpperRotationDifference;
	private float currentLowerRotationDifference;

	/// <summary>
	/// How far the physical hand lags behind the target it is pulled toward.
	/// </summary>
	public float ActuatorToHandDistance
	{
		get
		{
			if (targetTransform == null || hand == null)
				return 0f;
			return Vector3.Distance(targetTransform.position, hand.position);
		}
	}

	public void SetState(State newState)
	{
		state = newState;
	}

	public virtual void SetMuscleTension(Tension newTension)
	{
		tension = newTension;
		ApplyDrive();
	}

	/// <summary>
	/// A world position, eased toward over the next FixedUpdates.
	/// </summary>
	public void SetTargetPos(Vector3 target)
	{
		SetTargetPos(target, Space.World, false);
	}

	/// <summary>
	/// The target is kept relative to targetsAreRelativeTo so it moves with the body; Self means the
	/// position is already in that space.
	/// </summary>
	public void SetTargetPos(Vector3 target, Space space, bool dontLerp)
	{
		if (targetTransform == null)
			return;
		targetPosRelative = space == Space.Self ? target : targetsAreRelativeTo.InverseTransformPoint(target);
		if (debugDontLerpTarget || dontLerp)
			targetTransform.position = targetsAreRelativeTo.TransformPoint(targetPosRelative);
	}

	/// <summary>
	/// Pins the target where it is now (a planted foot) until unlocked.
	/// </summary>
	public void LockTargetInWorldSpace(bool lockPos = true)
	{
		if (lockPos && targetTransform != null)
			targetWorldPos = targetTransform.position;
		lockTargetInWorld = lockPos && targetTransform != null;
	}

	/// <summary>
	/// Cuts the muscles' strength by amount (0..1), recovering at 1 per second; a stronger weakening
	/// replaces a weaker one.
	/// </summary>
	public void TemporarilyWeaken(float amount)
	{
		weakenM = Mathf.Max(weakenM, Mathf.Clamp01(amount));
		ApplyDrive();
	}

	/// <summary>
	/// Sum of both joints' remaining angles in degrees.
	/// </summary>
	public float GetRotationDifferenceBetweenTargetAndActual()
	{
		return currentUpperRotationDifference + currentLowerRotationDifference;
	}

	private void Awake()
	{
		if (targetsAreRelativeTo == null)
			targetsAreRelativeTo = transform;
		if (upperFollowTransform != null)
			upperRest = upperFollowTransform.localRotation;
		if (lowerFollowTransform != null)
			lowerRest = lowerFollowTransform.localRotation;
		if (animUpperFollowTransform != null)
			animUpperRest = animUpperFollowTransform.localRotation;
		if (animLowerFollowTransform != null)
			animLowerRest = animLowerFollowTransform.localRotation;
	}

	protected virtual void Start()
	{
		stunnedDriveInfo.maxForce = 1000f;
		stunnedDriveInfo.damper = 100f;
		// Seeded from where the target is, so the limb does not reach for the origin at first.
		if (targetTransform != null)
			targetPosRelative = targetsAreRelativeTo.InverseTransformPoint(targetTransform.position);
		// Re-applied rather than reset: a tension set by another Start (Enemy sets Backswing) is kept.
		ApplyDrive();
	}

	private void FixedUpdate()
	{
		if (targetTransform != null)
		{
			// Slerp closes a fraction of the gap each step; MoveTowards adds 5 units a second so
			// the tail of the approach finishes. A locked target overrides both.
			if (!debugDontLerpTarget)
			{
				Vector3 position = targetsAreRelativeTo.InverseTransformPoint(targetTransform.position);
				position = Vector3.Slerp(position, targetPosRelative, Time.deltaTime * 3f);
				position = Vector3.MoveTowards(position, targetPosRelative, Time.deltaTime * 5f);
				targetTransform.position = targetsAreRelativeTo.TransformPoint(position);
			}
			if (lockTargetInWorld)
				targetTransform.position = targetWorldPos;
		}
		if (weakenM > 0f)
		{
			weakenM = Mathf.MoveTowards(weakenM, 0f, Time.deltaTime);
			ApplyDrive();
		}
		if (state == State.IKFollow)
		{
			RunIkMuscleFollow();
		}
		else if (state == State.AnimFollow)
		{
			FollowRig(animUpperFollowTransform, animLowerFollowTransform, animUpperRest, animLowerRest);
		}
	}

	protected virtual void RunIkMuscleFollow()
	{
		SolveIk();
		FollowRig(upperFollowTransform, lowerFollowTransform, upperRest, lowerRest);
	}

	/// <summary>
	/// Two-bone IK on the follow rig: the elbow (or knee) bends until shoulder-to-hand matches
	/// shoulder-to-target, then the whole chain turns onto the target.
	/// </summary>
	private void SolveIk()
	{
		if (targetTransform == null || ikHand == null || upperFollowTransform == null || lowerFollowTransform == null)
			return;
		Vector3 a = upperFollowTransform.position;
		Vector3 ab = lowerFollowTransform.position - a;
		Vector3 bc = ikHand.position - lowerFollowTransform.position;
		Vector3 at = targetTransform.position - a;
		float lab = ab.magnitude;
		float lbc = bc.magnitude;
		if (lab < 0.0001f || lbc < 0.0001f)
			return;
		float lat = Mathf.Clamp(at.magnitude, Mathf.Abs(lab - lbc) + 0.001f, lab + lbc - 0.001f);
		float cosB = Mathf.Clamp((lab * lab + lbc * lbc - lat * lat) / (2f * lab * lbc), -1f, 1f);
		float bend = Vector3.Angle(-ab, bc) - Mathf.Acos(cosB) * Mathf.Rad2Deg;
		Vector3 axis = Vector3.Cross(ab, bc);
		if (axis.sqrMagnitude < 0.0001f)
			axis = Vector3.Cross(ab, Vector3.up);
		Quaternion bendRot = Quaternion.AngleAxis(bend, axis);
		Quaternion aim = Quaternion.FromToRotation(ab + bendRot * bc, at);
		Quaternion lowerRotation = lowerFollowTransform.rotation;
		upperFollowTransform.rotation = aim * upperFollowTransform.rotation;
		lowerFollowTransform.rotation = aim * bendRot * lowerRotation;
	}

	/// <summary>
	/// The rig bones' change from their rest pose becomes the joints' target, turned at most
	/// rotationSpeed degrees per second; a joint's targetRotation is the inverse of the local
	/// rotation it should produce.
	/// </summary>
	private void FollowRig(Transform upper, Transform lower, Quaternion upperOffset, Quaternion lowerOffset)
	{
		if (upperMuscle != null && upper != null)
		{
			Quaternion target = Quaternion.Inverse(Quaternion.Inverse(upperOffset) * upper.localRotation);
			upperMuscle.targetRotation = Quaternion.RotateTowards(upperMuscle.targetRotation, target, rotationSpeed * Time.deltaTime);
			currentUpperRotationDifference = Quaternion.Angle(upperMuscle.targetRotation, target);
		}
		if (lowerMuscle != null && lower != null)
		{
			Quaternion target = Quaternion.Inverse(Quaternion.Inverse(lowerOffset) * lower.localRotation);
			lowerMuscle.targetRotation = Quaternion.RotateTowards(lowerMuscle.targetRotation, target, rotationSpeed * Time.deltaTime);
			currentLowerRotationDifference = Quaternion.Angle(lowerMuscle.targetRotation, target);
		}
	}

	private void ApplyDrive()
	{
		JointDriveInfo info = idleJointDrive;
		if (tension == Tension.Tense)
			info = tenseJointDrive;
		else if (tension == Tension.Backswing)
			info = backswingJointDrive;
		else if (tension == Tension.Stunned)
			info = stunnedDriveInfo;
		float strength = 1f - weakenM;
		JointDrive drive = new JointDrive();
		drive.positionSpring = info.spring * strength;
		drive.positionDamper = info.damper;
		drive.maximumForce = info.maxForce * strength;
		if (upperMuscle != null)
			upperMuscle.slerpDrive = drive;
		if (lowerMuscle != null)
			lowerMuscle.slerpDrive = drive;
	}
}
