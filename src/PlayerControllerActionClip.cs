/*
 * Plays a charged right-arm swing in two phases, driven by the AI's inputBodyTarget. While
 * charging, each step turns the input into an offset and keeps the longest one. A charged offset
 * eases toward that offset, the spine points along it, and the right hand targets a world point
 * ahead of the chest. Letting the input rest after minChargeTime ends charging and stores a
 * release vector and power. The swing phase then speaks once and plants both feet. It drives the
 * hand to a halfway direction and then to the end vector, setting progress to 0.5 and 1 as the
 * fist arrives.
 */
using UnityEngine;

public class PlayerControllerActionClip : CharacterActionClip
{
    public float fistForceCharge;
    public float fistForceAttack;



    bool charging = false;
    bool haveSpoken = false;
    public float minChargeTime;
    /// <summary>
    /// chargePower is 0 at minChargeTime and 1 at maxChargeTime. For example, min 0.5, max 1.5 and
    /// a charge of 1.0 give 0.5.
    /// </summary>
    public float maxChargeTime;

    float chargeTime;
    float chargePower;

    Vector3 chargeVector;
    Vector3 chargeEndVector;

    Vector3 chargeTargetDirection;
    Vector3 chargeEndTargetDirection;

    /// <summary>
    /// chargedOffset moves toward the current offset at 2 units per second. strongestOffset is the
    /// longest clamped offset seen in this charge.
    /// </summary>
    Vector3 chargedOffset;
    Vector3 strongestOffset;
    Vector3 lastOffset;

    Vector3 offsetDifference;

    float lastAngle;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();


        Vector3 torsoChestTargetPos = guy.chest.transform.position;
        Vector3 torsoLeftHandTargetPos = guy.pelvis.transform.position - guy.pelvis.transform.right * 2.0f + guy.pelvis.transform.forward * 4.0f;
              
        if (!IsBusy)
            return;

        if (charging)
        {
            // Fist position relative to the chest; its height selects the overhead case below.
            var dist = guy.rightFist.transform.position - guy.chest.transform.position;

            Vector3 dir = guy.AI.target.position - guy.chest.transform.position;
            dir.y = 0.0f;
            dir.Normalize();

            Matrix4x4 mat = new Matrix4x4();
            Vector3 forward = guy.chest.transform.forward;
            forward.y = 0.0f;

            mat.SetTRS(guy.chest.transform.position, Quaternion.LookRotation(forward, Vector3.up), Vector3.one);

            Vector3 offset = Vector3.zero;
            offset.x = guy.AI.inputBodyTarget.x;

            if (guy.AI.inputBodyTarget.z > 0.0f)
            {
                offset.y = guy.AI.inputBodyTarget.z;

                // Here x below 0.3 pushes forward, so small rightward input also moves the fist
                // ahead.
                if(offset.x < 0.3f)
                {
                    offset.z = 1.0f;
                }

                if (Mathf.Abs(offset.x) < 0.5f)
                    offset.x = 0.5f;

                // With the fist more than 5 units above the chest and x positive, z turns slightly
                // backward, to -0.1 × input z.
                if(dist.y > 5.0f && offset.x > 0.0f)
                {
                    offset.z = -guy.AI.inputBodyTarget.z * 0.1f;
                }
            }
            else
            {
                offset.z = guy.AI.inputBodyTarget.z * 0.5f;

                if (offset.x < 0.2)
                {
                    offset.z *= -1.0f;
                }

                offset.y = guy.AI.inputBodyTarget.z * (1.0f - Mathf.Abs(offset.x));
            }

            offset = Vector3.ClampMagnitude(offset, 1.0f);

            if(offset.magnitude > strongestOffset.magnitude)
            {
                strongestOffset = offset;
            }


            // When the input drops below half magnitude, the strongest offset stands in. Releasing
            // the stick therefore keeps the wind-up pose.
            if (guy.AI.inputBodyTarget.magnitude < 0.5f)
            {
                offset = strongestOffset;
            }

            // Missing length goes into z; for example, (0.6, 0, 0) gets z 0.4.
            offset.z += 1.0f - offset.magnitude;


            // Charge grows at 1.35 × speedMod per second and is clamped to 0..maxChargeTime.
            chargeTime = Mathf.Clamp(chargeTime + Time.deltaTime * 1.35f * guy.speedMod, 0.0f, maxChargeTime);

            chargedOffset = Vector3.MoveTowards(chargedOffset, offset, Time.deltaTime * 2.0f);
            Vector3 worldOffset = mat.MultiplyVector(chargedOffset);

            // Release needs a controller, at least minChargeTime of charge and the input back near
            // rest. chargeEndVector mirrors the charged offset, then moves 0.3 forward.
            if (guy.AI.controlledBy != null && chargeTime >= minChargeTime && guy.AI.inputBodyTarget.magnitude < 0.5f )
            {
                charging = false;

                chargeVector = chargedOffset - Vector3.forward * 0.1f;

                chargeEndVector = -chargedOffset + Vector3.forward * 0.3f;

                chargePower = (chargeTime - minChargeTime) / (maxChargeTime - minChargeTime);
            }


            torsoChestTargetPos += worldOffset * 15.0f;

            Debug.DrawLine(guy.chest.transform.position, torsoChestTargetPos, Color.yellow);

            // Progress is pinned at zero throughout charging.
            progress = 0.0f;

            guy.pelvis.AddForceAtPosition(dir * 50.0f, guy.pelvis.transform.position + guy.pelvis.transform.forward * 15.0f, ForceMode.Impulse);
            guy.pelvis.AddForceAtPosition(-dir * 50.0f, guy.pelvis.transform.position - guy.pelvis.transform.forward * 15.0f, ForceMode.Impulse);




            guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.LookRotation(offset);


            if(!charging)
            {
                // These are set only on the step where charging ends, from the input at that
                // moment.
                chargeTargetDirection = new Vector3(guy.AI.inputBodyTarget.x, -guy.AI.inputBodyTarget.z * 0.6f, 0.5f);
                chargeEndTargetDirection = new Vector3(-guy.AI.inputBodyTarget.x, guy.AI.inputBodyTarget.z * 0.6f, 0.5f);
            }
        }
        else
        {
            Vector3 dir = guy.AI.target.position - guy.chest.transform.position;
            dir.y = 0.0f;
            dir.Normalize();

            Matrix4x4 mat = new Matrix4x4();
            Vector3 forward = guy.chest.transform.forward;
            forward.y = 0.0f;

            mat.SetTRS(guy.chest.transform.position, guy.chest.transform.rotation, Vector3.one);


            // These run only on the first swing step: the attack starts, progress resets, the line
            // plays, the spine tenses and lastOffset is seeded.
            if (!haveSpoken)
            {
                haveSpoken = true;
                guy.rightFist.IsAttacking = true;
                guy.rightFist.CommenceAttack();
                progress = 0.0f;

                guy.Speak("Effort", true, Head.Expression.Neutral);

                guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);

                lastOffset = chargeVector;
            }

            guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.LookRotation(chargeEndVector);
            Debug.DrawRay(guy.chest.transform.position, Quaternion.LookRotation(chargeEndVector) * guy.chest.transform.forward * 15.0f, Color.cyan);
        }



        // charging may have just turned false above, so the release step already drives the arms
        // as a swing.
        if (charging)
        {
            guy.rightArmMuscle.SetTargetPos(torsoChestTargetPos, Space.World, false);
            guy.leftArmMuscle.SetTargetPos(torsoLeftHandTargetPos, Space.World, false);
        }
        else
        {
            guy.leftArmMuscle.SetTargetPos(torsoLeftHandTargetPos, Space.World, false);

            var localRightFistPos = guy.chest.transform.InverseTransformPoint(guy.rightFist.transform.position);


            var localTargetMovePos = guy.chest.transform.InverseTransformPoint(torsoChestTargetPos);
            var dir = Vector3.RotateTowards(localRightFistPos, localTargetMovePos, Mathf.Deg2Rad * 25.0f, 1.0f);

            // Each foot that exists and is still attached is pushed down hard during the swing.
            if (guy.leftFoot != null && !guy.leftFoot.IsSevered)
            {
                guy.leftFoot.AddForce(Vector3.down * 3000.0f, ForceMode.Impulse);
            }

            if (guy.rightFoot != null && !guy.rightFoot.IsSevered)
            {
                guy.rightFoot.AddForce(Vector3.down * 3000.0f, ForceMode.Impulse);
            }

            Debug.DrawLine(guy.rightFist.transform.position, guy.chest.transform.TransformPoint(chargeEndVector * 10.0f), Color.blue);
            

            // In the first half the hand aims halfway, by slerp, between straight ahead and the
            // end vector. Within 25° of that, progress jumps to 0.5 and the target switches to the
            // end vector. Within 25° of the end vector, progress becomes 1.
            if (progress < 0.5f)
            {

                var slerpVector = Vector3.Slerp(Vector3.forward, chargeEndVector, 0.5f);



                if (Vector3.Angle(localRightFistPos, slerpVector) < 25.0f)
                {
                    progress = 0.5f;  
                }

                guy.rightArmMuscle.SetTargetPos(slerpVector * 15.0f, Space.Self, false);
            }
            else
            {
                if (Vector3.Angle(localRightFistPos, chargeEndVector) < 25.0f)
                {
                    progress = 1.0f;                 
                }

                guy.rightArmMuscle.SetTargetPos(chargeEndVector * 15.0f, Space.Self, false);
            }
        }

    }

    /// <summary>
    /// Puts both fists back upright, marks the left fist recovering and weakens the right fist by
    /// 1.0. It also re-enables target lerping and idles the spine before the base finish.
    /// </summary>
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

        // Per-swing state is cleared so each charge starts from a neutral offset.
        chargedOffset = Vector3.zero;
        strongestOffset = Vector3.zero;
        charging = true;
        haveSpoken = false;
        chargeTime = 0.0f;
        guy.rightFist.keepUpright = false;
        guy.leftFist.keepUpright = false;

        guy.rightFist.CommenceAttack();

        guy.rightArmMuscle.debugDontLerpTarget = true;

        guy.Speak("EffortAnticipation", true, Head.Expression.Neutral);
    }

}
