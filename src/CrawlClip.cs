/*
 * Drives a one-arm crawl for a character action clip. StartClip picks the working and the other
 * arm from leftArm and sets a move target on the character's side of the AI target. It also turns
 * off keepUpright on both fists, which FinishClip turns back on. While busy, FixedUpdate applies
 * curve-shaped accelerations during the lift phase, using one force pattern when the arm is behind
 * the chest and another when it is in front. After the lift phase it presses both arms down.
 */
using System;
using UnityEngine;

public class CrawlClip : CharacterActionClip
{
    public AnimationCurve upwardCurve;
    public AnimationCurve forwardCurve;
    private SeverableLimb arm;
    private SeverableLimb upperArm;
    private SeverableLimb otherArm;
    private SeverableLimb otherUpperArm;
    public bool leftArm;
    public float liftTime;
    public float forwardForce;
    public float upwardForce;
    public float downwardForce;
    public float torsoForce;
    public float shoulderForce;
    /// <summary>
    /// Point on the horizontal line from the AI target toward the chest, at
    /// defaultDistanceFromOpponent from the target. In FixedUpdate Vector3.zero counts as no
    /// target.
    /// </summary>
    private Vector3 moveTarget;
    private Vector3 turnTarget;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (!this.IsBusy)
        {
            return;
        }
        if (this.progress < this.liftTime)
        {
            Vector3 moveDir = this.moveTarget - base.guy.chest.transform.position;
            // A zero target removes the pull toward it and leaves only the chest's up axis.
            if (this.moveTarget == Vector3.zero)
            {
                moveDir = Vector3.zero;
            }
            // Averages the direction to the target with the chest's up axis, then flattens it. If
            // the result is near zero, Normalize returns zero and the torso gets no push.
            moveDir = (moveDir + base.guy.chest.transform.up) * 0.5f;
            moveDir.y = 0f;
            moveDir.Normalize();
            // Normalised lift time used to sample both curves; for example, progress 0.3 with
            // liftTime 0.6 samples at 0.5.
            float t = this.progress / this.liftTime;
            float upwardCurveT = this.upwardCurve.Evaluate(t);
            float forwardCurveT = this.forwardCurve.Evaluate(t);
            if (this.ArmIsBehindChest())
            {
                // Arm behind the chest: the arm is pushed along the chest's up axis, and the chest
                // is lifted at the arm's position with 30% of the curved upward force.
                this.arm.AddForce(base.guy.chest.transform.up * this.upwardForce, ForceMode.Acceleration);
                this.arm.AddForce(base.guy.chest.transform.up * this.forwardForce * forwardCurveT, ForceMode.Acceleration);
                base.guy.chest.AddForceAtPosition(Vector3.up * this.upwardForce * upwardCurveT * 0.3f, this.arm.transform.position, ForceMode.Acceleration);
                base.guy.chest.AddForce(moveDir * this.torsoForce * upwardCurveT, ForceMode.Acceleration);
            }
            else
            {
                // Arm in front: it reaches along moveDir and upward while the other arm is pressed
                // down.
                this.arm.AddForce(moveDir * this.forwardForce * forwardCurveT, ForceMode.Acceleration);
                this.arm.AddForce(Vector3.up * this.upwardForce * upwardCurveT, ForceMode.Acceleration);
                this.otherArm.AddForce(Vector3.down * this.downwardForce, ForceMode.Acceleration);
                // Lift is applied 10 units out on the working arm's side. The long lever turns
                // this force into a strong roll of the chest.
                base.guy.chest.AddForceAtPosition(Vector3.up * this.shoulderForce * upwardCurveT, base.guy.chest.transform.position + ((!this.leftArm) ? (base.guy.chest.transform.right * 10f) : (base.guy.chest.transform.right * -10f)), ForceMode.Acceleration);
                base.guy.chest.AddForce(moveDir * this.torsoForce * upwardCurveT, ForceMode.Acceleration);
            }
        }
        else
        {
            // ForceMode.Force, unlike the Acceleration used in the lift phase, so the result
            // depends on each limb's mass.
            this.arm.AddForce(Vector3.down * this.downwardForce, ForceMode.Force);
            this.otherArm.AddForce(Vector3.down * this.downwardForce, ForceMode.Force);
        }
    }

    /// <summary>
    /// A dot product of exactly zero, with the arm level with the chest plane, counts as behind.
    /// </summary>
    private bool ArmIsBehindChest()
    {
        Vector3 chestToArm = this.arm.transform.position - base.guy.chest.transform.position;
        if (Vector3.Dot(chestToArm, base.guy.chest.transform.up) > 0f)
        {
            return false;
        }
        return true;
    }

    public override string ToString()
    {
        if (this.arm != null)
        {
            return "Crawl " + this.arm.name;
        }
        return "Crawl";
    }

    public override void FinishClip()
    {
        base.FinishClip();
        // Restores both fists, because StartClip cleared keepUpright on both no matter which arm
        // crawls.
        base.guy.leftFist.keepUpright = true;
        base.guy.rightFist.keepUpright = true;
    }

    public override void StartClip()
    {
        base.StartClip();
        this.turnTarget = base.guy.AI.target.position;
        Vector3 awayFromTarget = base.guy.chest.transform.position - base.guy.AI.target.position;
        awayFromTarget.y = 0f;
        awayFromTarget.Normalize();
        // For example, with the chest 4 units from the target and a default distance of 2, the
        // move target sits 2 units from the target on the chest's side, at the target's height.
        this.moveTarget = base.guy.AI.target.position + awayFromTarget * base.guy.AI.defaultDistanceFromOpponent;
        if (this.leftArm)
        {
            this.arm = base.guy.leftFist;
            this.upperArm = base.guy.leftUpperArm;
            this.otherArm = base.guy.rightFist;
            this.otherUpperArm = base.guy.rightUpperArm;
        }
        else
        {
            this.arm = base.guy.rightFist;
            this.upperArm = base.guy.rightUpperArm;
            this.otherArm = base.guy.leftFist;
            this.otherUpperArm = base.guy.leftUpperArm;
        }
        base.guy.leftFist.keepUpright = false;
        base.guy.rightFist.keepUpright = false;
    }
}
