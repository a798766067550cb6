/*
 * Runs an enemy's knife throw as a physics clip, one FixedUpdate step at a time. StartClip needs a
 * KnifePouch held in the left hand. The right hand then waits through an aim delay, takes the
 * first knife in the pouch, and grabs it once the knife is in reach. While that holds, the base
 * clip's progress drives a wind-up before 0.5 and a forward swing after it. Near the end the knife
 * is released along the aim line. Every step the hands are pulled toward target points with capped
 * forces, and FinishClip restores hand uprightness and releases the grab.
 */
using System;
using UnityEngine;

public class ThrowKnifeClip : CharacterActionClip
{
    GrabHand rightGrabHand;
    TestGrabJoint rightGrabhandTest;

    public float fistForce;
    
    KnifePouch heldKnifePouch;
    ThrowingKnife throwingKnife;

    public float grabRange;

    /// <summary>
    /// Reset to 0.5 in StartClip.
    /// </summary>
    float maxGrabTime = 1f;
    /// <summary>
    /// Seconds to wait before going for a knife. StartClip sets it to 1.5 and the countdown only
    /// runs while nothing is grabbed.
    /// </summary>
    float aimDelay;

    bool haveWarned;
    Vector3 targetPoint;

    //grab knife
    //aim at player
    //throw knife
    bool haveSpoken = false;
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        
        PushDownLeftFoot();
        PushDownRightFoot();

        // Both hands default to a point 5 units in front of the chest. The left point never
        // changes, so the pouch hand stays in front while the right point is replaced by the phase
        // below.
        Vector3 rightPoint = guy.chest.transform.position + guy.chest.transform.forward * 5;
        Vector3 leftPoint = guy.chest.transform.position + guy.chest.transform.forward * 5;

        // The clip ends if either hand is severed or no pouch was held when it started.
        if (guy.leftFist.IsSevered || guy.rightFist.IsSevered || heldKnifePouch == null)
        {
            FinishClip();
            return;
        }

        if(rightGrabHand.GrabbedObject == null)
        {
            if (!haveWarned)
            {
                haveWarned = true;
                guy.Speak("RangedWarningKnife", true, Head.Expression.Angry);
            }

            // Progress is held at 0.1 until the grab succeeds, so the wind-up and swing below
            // cannot start early.
            progress = 0.1f;
            aimDelay -= Time.deltaTime;
            if(aimDelay < 0)
            {
                if(throwingKnife == null)
                {
                    //take the first knife from the pouch
                    for(int i = 0; i < heldKnifePouch.heldKnives.Length; i++)
                    {
                        if(throwingKnife == null)
                        {
                            throwingKnife = heldKnifePouch.heldKnives[i];
                        }
                    }

                    if(throwingKnife == null)
                    {
                        FinishClip();
                        return;
                    }
                }

                // The right hand takes the knife once within reach; until then it is steered onto
                // the knife.
                if((throwingKnife.transform.position - guy.rightFist.transform.position).magnitude < grabRange)
                {
                    rightGrabhandTest.rigidbodyToGrab = throwingKnife.grabbable;
                    rightGrabhandTest.grab = true;
                    progress = 0.1f;
                }
                else
                {
                    rightPoint = throwingKnife.transform.position;
                }
            }
            
        }
        else
        {
            // Wind-up: the right hand moves out to the side and behind the chest.
            if(progress < 0.5f) //twist backwards and up
            {
                rightPoint = guy.chest.transform.position + guy.chest.transform.right * 15 - guy.chest.transform.forward * 8 + guy.chest.transform.up * 5;

                Vector3 totargetyim = guy.AI.target.position - guy.chest.transform.position;
                totargetyim.y = 0;
                totargetyim.Normalize();

                // The flat direction to the target is turned 75 degrees around the vertical axis.
                // Equal and opposite forces 20 units ahead of and behind the chest then make a
                // pure turn, twisting the forward axis toward that direction with no net push.
                Quaternion twist = Quaternion.Euler(0, 75f, 0);

                Matrix4x4 mat = new Matrix4x4();
                mat.SetTRS(guy.chest.transform.position, Quaternion.LookRotation(totargetyim, Vector3.up)*twist, Vector3.one);
                totargetyim = mat.MultiplyVector(Vector3.forward);

                guy.chest.AddForceAtPosition(totargetyim * 1500 * SpeedMod, guy.chest.transform.position + guy.chest.transform.forward * 20, ForceMode.Acceleration);
                guy.chest.AddForceAtPosition(-totargetyim * 1500 * SpeedMod, guy.chest.transform.position - guy.chest.transform.forward * 20, ForceMode.Acceleration);
            }
            else
            {
                // The effort line plays only once per throw, because haveSpoken is reset in
                // StartClip.
                if (!haveSpoken)
                {
                    haveSpoken = true;
                    guy.Speak("Effort", true, Head.Expression.Neutral);
                }

                if (throwingKnife == null)
                {
                    FinishClip();
                    return;
                }
                else
                {
                    targetPoint = guy.AI.target.position;
                    Vector3 dir = targetPoint + Vector3.up * 5 - throwingKnife.knifeTip.transform.position;
                    guy.rightFist.IsAttacking = true;
                    dir.Normalize();
                    // The hand moves from a point behind and to the right of the chest toward 20
                    // units along the aim line. Because of the factor (progress - 0.5) * 3, it
                    // starts the sweep at 0.5 and reaches the end at about 0.83 (Lerp clamps above
                    // that).
                    rightPoint = Vector3.Lerp(guy.chest.transform.position + guy.chest.transform.right * 25 + guy.chest.transform.up * 2 - guy.chest.transform.forward * 5, guy.chest.transform.position + dir * 20, (progress - 0.5f) * 3f);

                    Rigidbody knifetip = throwingKnife.knifeTip.GetComponent<Rigidbody>();

                    Vector3 vel = knifetip.velocity;

                    float dot = Vector3.Dot(dir, vel.normalized);
                    // Release comes when the tip moves within about 22 degrees of the aim (cos
                    // 0.925), faster than 80, after progress 0.8, or unconditionally after 0.9.
                    if((dot > 0.925f && vel.magnitude > 80 && progress > 0.8f) || progress > 0.9f)
                    {
                        FinishClip();

                        // FinishClip has already let go of the knife. Both knife bodies then get
                        // the average of their current velocity and the same speed along the aim
                        // line. Example: speed 100 at some angle to dir gives half the old
                        // velocity plus 50 along dir.
                        throwingKnife.knifeTip.GetComponent<Rigidbody>().velocity = (vel + dir * vel.magnitude) * 0.5f;
                        throwingKnife.grabbable.GetComponent<Rigidbody>().velocity = (vel + dir * vel.magnitude) * 0.5f;
                    }

                    


                    Vector3 totargetyim = guy.AI.target.position - guy.chest.transform.position;
                    totargetyim.y = 0;
                    totargetyim.Normalize();

                    // Swing phase: the same couple as the wind-up, but turned -90 degrees, so the
                    // chest rotates back the other way through the throw.
                    Quaternion twist = Quaternion.Euler(0, -90f, 0);

                    Matrix4x4 mat = new Matrix4x4();
                    mat.SetTRS(guy.chest.transform.position, Quaternion.LookRotation(totargetyim, Vector3.up) * twist, Vector3.one);
                    totargetyim = mat.MultiplyVector(Vector3.forward);

                    guy.chest.AddForceAtPosition(totargetyim * 1500 * SpeedMod, guy.chest.transform.position + guy.chest.transform.forward * 20, ForceMode.Acceleration);
                    guy.chest.AddForceAtPosition(-totargetyim * 1500 * SpeedMod, guy.chest.transform.position - guy.chest.transform.forward * 20, ForceMode.Acceleration);
                }
            }
        }

        Vector3 leftHandFollow = leftPoint - guy.leftFist.transform.position;
        // ClampMagnitude caps the offset at length 1. Beyond one unit each hand gets the full
        // fistForce, and closer in the force shrinks in proportion to the distance.
        guy.leftFist.AddForce(Vector3.ClampMagnitude(leftHandFollow, 1) * fistForce, ForceMode.Acceleration);
        Vector3 rightHandFollow = rightPoint - guy.rightFist.transform.position;
        guy.rightFist.AddForce(Vector3.ClampMagnitude(rightHandFollow, 1) * fistForce, ForceMode.Acceleration);
    }



    public override void StartClip()
    {
        base.StartClip();
        throwingKnife = null;
        haveSpoken = false;
        guy.rightFist.keepUpright = false;
        guy.leftFist.keepUpright = false;
        rightGrabHand = guy.rightFist.GetComponent<GrabHand>();
        rightGrabhandTest = guy.rightFist.GetComponent<TestGrabJoint>();
        // The pouch is read only here, from whatever the left hand holds at start. If it holds
        // something without a KnifePouch, the first FixedUpdate finishes the clip.
        heldKnifePouch = guy.leftFist.grabHand.GrabbedObject != null ? guy.leftFist.grabHand.GrabbedObject.GetComponent<KnifePouch>() : null;
        haveWarned = false;
        // The grab and release requests are cleared so nothing left from an earlier clip triggers
        // a grab before a knife is chosen.
        rightGrabhandTest.grab = false;
        rightGrabhandTest.letGo = false;
        aimDelay = 1.5f;
        maxGrabTime = 0.5f;
        
    }

    public override void FinishClip()
    {
        base.FinishClip();

        guy.rightFist.IsAttacking = false;
        // Whatever the right hand holds is dropped on every finish, both on release and on abort.
        guy.rightFist.GetComponent<GrabHand>().LetGo();
        guy.rightFist.keepUpright = true;
        guy.leftFist.keepUpright = true;
    }
}
