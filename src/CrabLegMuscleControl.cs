/*
 * Drives two ConfigurableJoint muscles so a physics leg follows an IK rig. Each fixed step moves a
 * target transform toward a point stored relative to targetsAreRelativeTo, or pins it in world
 * space while locked. It then turns each joint's target rotation, at a capped speed, toward its
 * follow transform's local rotation measured from the rest pose captured in Awake. The angle still
 * left on both joints is summed so callers can tell how far the leg lags the rig.
 */
using UnityEngine;

public class CrabLegMuscleControl : MonoBehaviour
{
    public CrabClaw claw;
    public Transform targetTransform;
    public Transform ikHand;
    public Transform upperFollowTransform;
    public Transform lowerFollowTransform;
    public ConfigurableJoint upperMuscle;
    public ConfigurableJoint lowerMuscle;
    /// <summary>
    /// Rest local rotations of the follow transforms, taken in Awake; a follow transform at its
    /// rest pose yields an identity joint target.
    /// </summary>
    private Quaternion upperArmRotationOffset;
    private Quaternion lowerArmRotationOffset;
    public Transform targetsAreRelativeTo;
    public Vector3 neutralPos;
    public FloorSticky floorSticky;
    /// <summary>
    /// Target in targetsAreRelativeTo's local space, so the goal moves with that transform instead
    /// of staying fixed in the world.
    /// </summary>
    private Vector3 targetPosRelative;
    private Vector3 targetWorldPos;
    private bool lockTargetInWorld;
    private float currentUpperRotationDifference;
    private float currentLowerRotationDifference;
    public bool debugDontLerpTarget;
    public float rotationSpeed = 180f;
    protected JointDriveInfo stunnedDriveInfo = new JointDriveInfo();

    /// <summary>
    /// World-space input is converted to local space once and then follows targetsAreRelativeTo.
    /// The target transform jumps at once only when lerping is off; otherwise FixedUpdate eases it
    /// toward the stored point.
    /// </summary>
    public void SetTargetPos(Vector3 target, Space space = Space.Self, bool dontLerp = false)
    {
        if (space == Space.Self)
        {
            this.targetPosRelative = target;
        }
        else
        {
            this.targetPosRelative = this.targetsAreRelativeTo.InverseTransformPoint(target);
        }
        if (this.debugDontLerpTarget || dontLerp)
        {
            this.targetTransform.position = this.targetsAreRelativeTo.TransformPoint(this.targetPosRelative);
        }
    }

    protected float GetRotationSpeed()
    {
        return this.rotationSpeed;
    }

    /// <summary>
    /// Snapshots the target's current world position. While locked, FixedUpdate still runs the
    /// easing but then overwrites the result with this snapshot, so SetTargetPos has no visible
    /// effect until this is called with false.
    /// </summary>
    public void LockTargetInWorldSpace(bool lockPos = true)
    {
        if (lockPos)
        {
            this.targetWorldPos = this.targetTransform.position;
            this.lockTargetInWorld = true;
        }
        else
        {
            this.lockTargetInWorld = false;
        }
    }

    /// <summary>
    /// Runs before Start and before any FixedUpdate, so the rest offsets exist before the first
    /// step.
    /// </summary>
    private void Awake()
    {
        this.upperArmRotationOffset = this.upperFollowTransform.localRotation;
        this.lowerArmRotationOffset = this.lowerFollowTransform.localRotation;
    }

    protected virtual void Start()
    {
        this.stunnedDriveInfo.maxForce = 1000f;
        this.stunnedDriveInfo.damper = 100f;
        if (this.targetsAreRelativeTo == null)
        {
            this.targetsAreRelativeTo = base.transform;
        }
        // Seeds the stored target from where the target transform already is, so the first steps
        // do not pull it anywhere.
        this.targetPosRelative = this.targetsAreRelativeTo.InverseTransformPoint(this.targetTransform.position);
    }

    /// <summary>
    /// Sum in degrees of two angles of 0 to 180 each, so 0 to 360. A joint that is null keeps its
    /// last value, which is 0 by default.
    /// </summary>
    public float GetRotationDifferenceBetweenTargetAndActual()
    {
        return this.currentUpperRotationDifference + this.currentLowerRotationDifference;
    }

    protected virtual void FixedUpdate()
    {
        if (!this.debugDontLerpTarget)
        {
            Vector3 position = this.targetsAreRelativeTo.InverseTransformPoint(this.targetTransform.position);
            // Slerp closes part of the gap in proportion to the step time. MoveTowards then adds
            // at least 5 units per second of progress, for example 0.1 in a 0.02 s step, so small
            // gaps still close.
            position = Vector3.Slerp(position, this.targetPosRelative, Time.deltaTime * 3f);
            position = Vector3.MoveTowards(position, this.targetPosRelative, Time.deltaTime * 5f);
            this.targetTransform.position = this.targetsAreRelativeTo.transform.TransformPoint(position);
        }
        if (this.lockTargetInWorld)
        {
            this.targetTransform.position = targetWorldPos;
        }
        if (this.upperMuscle != null)
        {
            // Follow rotation relative to its rest pose; the joint is then driven toward the
            // inverse of this.
            Quaternion upperRotation = Quaternion.Inverse(this.upperArmRotationOffset) * this.upperFollowTransform.localRotation;
            // RotateTowards caps the change at GetRotationSpeed degrees per second. At the default
            // 180 with a 0.02 s step that is 3.6 degrees, so a large IK jump takes several steps.
            this.upperMuscle.targetRotation = Quaternion.RotateTowards(this.upperMuscle.targetRotation, Quaternion.Inverse(upperRotation), this.GetRotationSpeed() * Time.deltaTime);
            // Angle still left after this step's capped turn; it stays above zero while the cap is
            // limiting.
            this.currentUpperRotationDifference = Quaternion.Angle(this.upperMuscle.targetRotation, Quaternion.Inverse(upperRotation));
        }
        if (this.lowerMuscle != null)
        {
            Quaternion lowerRotation = Quaternion.Inverse(this.lowerArmRotationOffset) * this.lowerFollowTransform.localRotation;
            this.lowerMuscle.targetRotation = Quaternion.RotateTowards(this.lowerMuscle.targetRotation, Quaternion.Inverse(lowerRotation), this.GetRotationSpeed() * Time.deltaTime);
            this.currentLowerRotationDifference = Quaternion.Angle(this.lowerMuscle.targetRotation, Quaternion.Inverse(lowerRotation));
        }
    }
}
