/*
 * Steers the right arm from the AI's inputBodyTarget while the clip is busy. Each fixed step turns
 * that input into a chest-relative offset, limits it to unit length and tops up its forward part.
 * The spine bends toward the offset, and the right fist's target rotates from its current position
 * toward it. The left hand is parked beside the pelvis, and opposed impulses keep the pelvis
 * facing the AI target. When controlled, progress rises only while the input rests; StartClip and
 * FinishClip switch attack flags, target lerping and voice cues.
 */
using UnityEngine;

public class ManualArmControlActionClip : CharacterActionClip
{
    bool haveSpoken = false;

    /// <summary>
    /// Seconds until another "Effort" line may play. StartClip sets it to 0.3 so the first line
    /// cannot come at once.
    /// </summary>
    float speakCooldown = 0.0f;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();


        Vector3 torsoChestTargetPos = guy.chest.transform.position;
        // Left hand world target: 2 units to the pelvis's left and 4 ahead of it.
        Vector3 torsoLeftHandTargetPos = guy.pelvis.transform.position - guy.pelvis.transform.right * 2.0f + guy.pelvis.transform.forward * 4.0f;

        if (!IsBusy)
            return;

        Vector3 dir = guy.AI.target.position - guy.chest.transform.position;
        dir.y = 0.0f;
        dir.Normalize();

        guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);

        Matrix4x4 mat = new Matrix4x4();
        Vector3 forward = guy.chest.transform.forward;
        forward.y = 0.0f;

        // The frame sits at the chest with its rotation taken from the chest's forward, flattened.
        // The offset below therefore follows chest yaw but ignores pitch.
        mat.SetTRS(guy.chest.transform.position, Quaternion.LookRotation(forward, Vector3.up), Vector3.one);

        Vector3 offset = Vector3.zero;
        offset.x = guy.AI.inputBodyTarget.x;

        // Positive z raises the fist, and x below -0.1 also moves it forward. Any x smaller than
        // 0.5 either way becomes 0.5, so input (0.2, 0, 0.8) gives offset (0.5, 0.8, 0).
        if (guy.AI.inputBodyTarget.z > 0.0f)
        {
            offset.y = guy.AI.inputBodyTarget.z;

            if (offset.x < -0.1f)
            {
                offset.z = 1.0f;
            }

            if (Mathf.Abs(offset.x) < 0.5f)
                offset.x = 0.5f;
        }
        else
        {
            // For zero or negative z, forward is half of z, flipped when x < 0.2, and height is z
            // times (1 - |x|). For example, input (0.6, 0, -0.4) gives z -0.2 and y -0.16.
            offset.z = guy.AI.inputBodyTarget.z * 0.5f;

            if (offset.x < 0.2)
            {
                offset.z *= -1.0f;
            }

            offset.y = guy.AI.inputBodyTarget.z * (1.0f - Mathf.Abs(offset.x));
        }

        if (guy.AI.controlledBy != null)
        {
            if (guy.AI.controlledBy.inputState.rightJoystickPress)
            {
                // A right-stick press adds 2 forward, which dominates the offset once it is
                // clamped.
                offset.z += 2.0f;
            }
        }

        offset = Vector3.ClampMagnitude(offset, 1.0f);
        // After clamping to length 1, z gains whatever length is missing. For example, (0.5, 0, 0)
        // becomes (0.5, 0, 0.5), and a full-length offset stays as it is.
        offset.z += 1.0f - offset.magnitude;

        var worldOffset = mat.MultiplyVector(offset);

        if (guy.AI.controlledBy != null)
        {
            // Progress fills at 2.5 per second only while input magnitude is under 0.5 and the
            // stick is not pressed. Any other input sets it back to zero.
            if (guy.AI.inputBodyTarget.magnitude < 0.5f && !guy.AI.controlledBy.inputState.rightJoystickPress)
            {
                progress += Time.deltaTime * 2.5f;
            }
            else
            {
                progress = 0.0f;
            }
        }


        torsoChestTargetPos += worldOffset * 15.0f;


        // Opposed impulses ahead of and behind the pelvis turn it toward the flat target direction
        // without pushing it.
        guy.pelvis.AddForceAtPosition(dir * 150.0f, guy.pelvis.transform.position + guy.pelvis.transform.forward * 15.0f, ForceMode.Impulse);
        guy.pelvis.AddForceAtPosition(-dir * 150.0f, guy.pelvis.transform.position - guy.pelvis.transform.forward * 15.0f, ForceMode.Impulse);


        guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.LookRotation(offset);

        var localRightFistPos = guy.chest.transform.InverseTransformPoint(guy.rightFist.transform.position);
        float dot = Vector3.Dot(offset.normalized, localRightFistPos.normalized);
        // Above 100 degrees between the fist and the wanted offset, an "Effort" line plays, at
        // most once every 0.75 s.
        float angle = Vector3.Angle(localRightFistPos, offset);

        speakCooldown -= Time.deltaTime;
        if (speakCooldown < 0.0f && angle > 100.0f)
        {
            guy.Speak("Effort", true, Head.Expression.Neutral);
            speakCooldown = 0.75f;
        }

        // The fist's chest-local direction turns toward the offset by at most 1 radian per step.
        // Its z is then made non-negative, keeping the target in front of the chest.
        offset = Vector3.RotateTowards(localRightFistPos.normalized, offset.normalized, 1.0f, 0.0f);
        offset.z = Mathf.Abs(offset.z);

        // The target sits 15 units along that direction, in chest space.
        guy.rightArmMuscle.SetTargetPos(offset * 15.0f, Space.Self, false);
        guy.leftArmMuscle.SetTargetPos(torsoLeftHandTargetPos, Space.World, false);
    }

    public override void FinishClip()
    {
        guy.rightFist.FinishAttack();
        guy.rightFist.keepUpright = true;
        guy.leftFist.keepUpright = true;

        guy.leftFist.recovering = true;

        guy.rightArmMuscle.debugDontLerpTarget = false;

        guy.rightFist.TemporarilyWeaken(1.0f);
        guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);

        base.FinishClip();
    }

    public override void StartClip()
    {
        base.StartClip();

        haveSpoken = false;

        guy.rightFist.keepUpright = false;
        guy.leftFist.keepUpright = false;

        guy.rightFist.CommenceAttack();

        guy.rightFist.IsAttacking = true;

        // Lerping is off while the arm is steered directly; FinishClip turns it back on.
        guy.rightArmMuscle.debugDontLerpTarget = true;

        speakCooldown = 0.3f;

        guy.Speak("EffortAnticipation", true, Head.Expression.Neutral);
    }

}
