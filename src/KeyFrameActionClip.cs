/*
 * Drives a character through the keyframes in info, one fixed step at a time. StartClip sets the
 * index to -1, so the first FixedUpdate steps straight to keyframe 0. Later steps advance once the
 * current keyframe's timing and limb-reach requirements pass. StartKeyFrame sends a keyframe's
 * chest rotation, tensions and limb targets to the muscle chains. FixedUpdate then holds the chest
 * rotation, turns the pelvis, counts keyframe time and presses the feet down. Running past the
 * last keyframe finishes the clip and ends both fists' attacks.
 */
using UnityEngine;

public class KeyFrameActionClip : CharacterActionClip
{
    public KeyFrameActionClipInfo info;

    /// <summary>
    /// Index into info.KeyFrames. It is -1 between StartClip and the first FixedUpdate, so the
    /// requirement check tests for -1 before it reads CurrentKeyFrame.
    /// </summary>
    int currentKeyFrameIndex = 0;
    /// <summary>
    /// Seconds spent in the current keyframe, scaled by the character's speed modifier and compared
    /// with the keyframe's minTime and maxTime.
    /// </summary>
    float timeThisKeyFrame = 0.0f;

    /// <summary>
    /// Multiplier applied to each limb's relativePos before it becomes a muscle-chain target.
    /// </summary>
    public float scale = 10.0f;

    ActionClipKeyFrame CurrentKeyFrame
    {
        get { return info.KeyFrames[currentKeyFrameIndex]; }
    }

    protected override void FixedUpdate()
    {
        if (!IsBusy)
            return;

        // Progress is held at zero every step, so this clip moves on by keyframes rather than by
        // progress.
        progress = 0.0f;

        if (IsCurrentKeyFrameRequirementsMet())
        {
            currentKeyFrameIndex++;

            // Past the last keyframe the clip finishes and returns before CurrentKeyFrame can
            // index out of range.
            if (currentKeyFrameIndex >= info.KeyFrames.Count)
            {
                FinishClip();
                return;
            }
            else
            {
                StartKeyFrame();
            }
        }

        if (CurrentKeyFrame != null)
        {
            guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.Euler(CurrentKeyFrame.chestRotation);

            // The target direction is flattened to the horizontal plane, so the torque below only
            // yaws the pelvis.
            Vector3 dir = guy.AI.target.position - guy.pelvis.transform.position;
            dir.y = 0.0f;
            dir.Normalize();

            Matrix4x4 mat = new Matrix4x4();
            mat.SetTRS(guy.pelvis.transform.position, Quaternion.LookRotation(dir, Vector3.up), Vector3.one);

            mat.SetTRS(guy.pelvis.transform.position, Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(CurrentKeyFrame.chestRotation), Vector3.one);

            // MultiplyVector ignores the matrix translation. So dir becomes the flat target
            // direction, rotated further by the keyframe's chest Euler angles.
            dir = mat.MultiplyVector(Vector3.forward);

            // Equal and opposite impulses 20 units ahead of and behind the pelvis form a torque
            // with no net push, turning the pelvis toward dir.
            guy.pelvis.AddForceAtPosition(dir * 500.0f * SpeedMod, guy.pelvis.transform.position + guy.pelvis.transform.forward * 20.0f, ForceMode.Impulse);
            guy.pelvis.AddForceAtPosition(-dir * 500.0f * SpeedMod, guy.pelvis.transform.position - guy.pelvis.transform.forward * 20.0f, ForceMode.Impulse);


            // The speed modifier is clamped to 0.7–1.25. A speedMod of 2 therefore still advances
            // only 1.25 × deltaTime.
            timeThisKeyFrame += Time.deltaTime * Mathf.Clamp(guy.speedMod, 0.7f, 1.25f);

            if (CurrentKeyFrame.pushDownLeftFoot)
            {
                PushDownLeftFoot();
            }
            if (CurrentKeyFrame.pushDownRightFoot)
            {
                PushDownRightFoot();
            }
        }
    }

    void StartKeyFrame()
    {
        guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.Euler(CurrentKeyFrame.chestRotation);
        guy.spineMuscle.SetMuscleTension(CurrentKeyFrame.muscleTensions);

        // The timer restarts with each keyframe, so minTime and maxTime count from that keyframe's
        // start.
        timeThisKeyFrame = 0.0f;

        foreach (var limb in CurrentKeyFrame.limbs)
        {
            GetMuscleChain(limb.limb).SetTargetPos(limb.relativePos * scale, Space.Self, true);
            GetMuscleChain(limb.limb).SetMuscleTension(CurrentKeyFrame.muscleTensions);
        }
    }


    /// <summary>
    /// Maps a limb enum value to the matching IK chain; any other value gives null.
    /// </summary>
    IKMuscleChain GetMuscleChain(KeyFrameLimbPos.Limb limb)
    {
        switch (limb)
        {
            case KeyFrameLimbPos.Limb.LeftArm:
                return guy.leftArmMuscle;
            case KeyFrameLimbPos.Limb.RightArm:
                return guy.rightArmMuscle;
            case KeyFrameLimbPos.Limb.LeftLeg:
                return guy.leftLegMuscle;
            case KeyFrameLimbPos.Limb.RightLeg:
                return guy.rightLegMuscle;
        }

        return null;
    }


    /// <summary>
    /// True at index -1, false before minTime and true after maxTime. Between those, it is true
    /// only if every waitForThisLimb chain is within 2 units. Example with minTime 0.2 and maxTime
    /// 1: at 0.5 s a waited limb 3 units off gives false, and at 1.01 s the result is true.
    /// </summary>
    bool IsCurrentKeyFrameRequirementsMet()
    {
        if (currentKeyFrameIndex == -1) return true;

        if (timeThisKeyFrame < CurrentKeyFrame.minTime) return false;
        if (timeThisKeyFrame > CurrentKeyFrame.maxTime) return true;

        bool waiting = true;

        var frame = CurrentKeyFrame;

        foreach (var limbData in CurrentKeyFrame.limbs)
        {
            if (limbData.waitForThisLimb && GetMuscleChain(limbData.limb).ActuatorToHandDistance > 2.0f)
            {
                waiting = false;
            }
        }

        return waiting;
    }

    public override void StartClip()
    {
        base.StartClip();

        guy.leftFist.CommenceAttack();
        guy.rightFist.CommenceAttack();

        guy.leftFist.keepUpright = false;
        guy.rightFist.keepUpright = false;

        // -1 makes the first FixedUpdate pass the check and step to keyframe 0, which runs
        // StartKeyFrame.
        currentKeyFrameIndex = -1;
    }

    public override void FinishClip()
    {
        base.FinishClip();

        guy.leftFist.FinishAttack();
        guy.rightFist.FinishAttack();

        guy.leftFist.keepUpright = true;
        guy.rightFist.keepUpright = true;
    }
}
