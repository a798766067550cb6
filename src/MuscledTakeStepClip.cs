/*
 * Takes one leg step by posing the thigh and shin joints from animation curves sampled at
 * progress. Each StartClip flips left, so steps alternate, and picks which side's joints lead and
 * which trail. On every busy fixed step, the chest may first be turned toward the AI target. Each
 * curve value then picks an angle between the min and max through Lerp, applied as an X-axis joint
 * target rotation.
 */
using UnityEngine;

public class MuscledTakeStepClip : CharacterActionClip
{
    /// <summary>
    /// Flipped before first use, so the first step after creation leads with the right leg.
    /// </summary>
    public bool left = true;

    public ConfigurableJoint leadUpperLeg;
    public ConfigurableJoint leadLowerLeg;

    public ConfigurableJoint backUpperLeg;
    public ConfigurableJoint backLowerLeg;

    public AnimationCurve leadUpperLegRotation;
    public AnimationCurve leadLowerLegRotation;
    public AnimationCurve backUpperLegRotation;
    public AnimationCurve backLowerLegRotation;

    /// <summary>
    /// Curve values 0 and 1 map to the min and max angles, and Lerp clamps values outside that
    /// range. For example, min -30, max 60 and a value of 0.5 give 15 degrees.
    /// </summary>
    public float minAngleUpper;
    public float maxAngleUpper;

    public float minAngleLower;
    public float maxAngleLower;

    public override void StartClip()
    {
        base.StartClip();

        left = !left;

        if (left)
        {
            leadUpperLeg = guy.leftThigh.GetComponent<ConfigurableJoint>();
            leadLowerLeg = guy.leftShin.GetComponent<ConfigurableJoint>();

            backUpperLeg = guy.rightThigh.GetComponent<ConfigurableJoint>();
            backLowerLeg = guy.rightShin.GetComponent<ConfigurableJoint>();
        }
        else
        {
            leadUpperLeg = guy.rightThigh.GetComponent<ConfigurableJoint>();
            leadLowerLeg = guy.rightShin.GetComponent<ConfigurableJoint>();

            backUpperLeg = guy.leftThigh.GetComponent<ConfigurableJoint>();
            backLowerLeg = guy.leftShin.GetComponent<ConfigurableJoint>();
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
            return;

        Vector3 dirToTarget = guy.AI.target.position - guy.chest.transform.position;
        dirToTarget.Normalize();

        // The chest torque is skipped only when the AI responds to input and its current clip is
        // the player-controlled clip.
        if (!guy.AI.respondToInput || guy.AI.currentClip != guy.AI.clipHolder.playerControlledClip)
        {
            guy.chest.AddForceAtPosition(dirToTarget * 50.0f, guy.chest.transform.position + guy.chest.transform.forward * 15.0f, ForceMode.Impulse);
            guy.chest.AddForceAtPosition(-dirToTarget * 50.0f, guy.chest.transform.position - guy.chest.transform.forward * 15.0f, ForceMode.Impulse);
        }

        leadUpperLeg.targetRotation = Quaternion.Euler(Mathf.Lerp(minAngleUpper, maxAngleUpper, leadUpperLegRotation.Evaluate(progress)), 0.0f, 0.0f);
        leadLowerLeg.targetRotation = Quaternion.Euler(Mathf.Lerp(minAngleLower, maxAngleLower, leadLowerLegRotation.Evaluate(progress)), 0.0f, 0.0f);

        backUpperLeg.targetRotation = Quaternion.Euler(Mathf.Lerp(minAngleUpper, maxAngleUpper, backUpperLegRotation.Evaluate(progress)), 0.0f, 0.0f);
        backLowerLeg.targetRotation = Quaternion.Euler(Mathf.Lerp(minAngleLower, maxAngleLower, backLowerLegRotation.Evaluate(progress)), 0.0f, 0.0f);

    }
}
