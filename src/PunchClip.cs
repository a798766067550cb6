/*
 * Throws a punch with one fist, in two phases split by progress at pullBackTime. StartClip caches
 * the EnemyAI's target and starts the fist's attack. Before pullBackTime, each step pulls the fist
 * away from the target and twists the chest to wind up. After it, the fist, upper arm and
 * same-side foot are pushed toward the target. The fist deals damage, and the chest twists the
 * other way. The foot opposite the fist is pressed down on every busy step, and
 * EvaluateSuitability scores the punch from what the fist holds.
 */
using UnityEngine;

public class PunchClip : CharacterActionClip
{
    public FisticuffFist fist;
    public SeverableLimb upperArm;
    public float pullBackTime;
    public float pullBackForce;
    public float punchForce;
    /// <summary>
    /// Cached in StartClip, so the whole punch aims at the target chosen then.
    /// </summary>
    AITargetable punchTargetTransform = null;

    public float torsoTurnForce;
    bool haveSpoken = false;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
            return;

        // The foot opposite the punching fist is planted as the stance foot.
        if (fist == guy.leftFist)
        {
            PushDownRightFoot();
        }
        else
        {
            PushDownLeftFoot();
        }

        Vector3 dirToTarget = punchTargetTransform.position - guy.chest.transform.position;
        dirToTarget.y = 0.0f;
        dirToTarget.Normalize();

        if (progress < pullBackTime)
        {
            // Flattened, so the pull-back is purely horizontal.
            Vector3 forceDir = punchTargetTransform.position - fist.transform.position;
            forceDir.y = 0.0f;
            forceDir.Normalize();

            fist.AddForce(-forceDir * pullBackForce * SpeedMod, ForceMode.Impulse);

            var add = Vector3.zero;

            if (fist == guy.leftFist)
            {
                // The wind-up turns the aim -45° about up for the left fist and +45° for the
                // right. The chest torque is applied at 0.4 strength.
                dirToTarget = Quaternion.AngleAxis(-45, Vector3.up) * dirToTarget;
            }
            else
            {
                dirToTarget = Quaternion.AngleAxis(45, Vector3.up) * dirToTarget;
            }

            dirToTarget += add;

            guy.chest.AddForceAtPosition(dirToTarget * torsoTurnForce * 0.4f * SpeedMod, guy.chest.transform.position + guy.chest.transform.forward * 20.0f, ForceMode.Impulse);
            guy.chest.AddForceAtPosition(-dirToTarget * torsoTurnForce * 0.4f * SpeedMod, guy.chest.transform.position - guy.chest.transform.forward * 20.0f, ForceMode.Impulse);
        }
        else
        {
            // Runs only on the first strike step: it marks the fist attacking and plays one line.
            if (!haveSpoken)
            {
                haveSpoken = true;
                fist.IsAttacking = true;

                guy.Speak("Effort", true, Head.Expression.Angry);
            }

            Vector3 force = punchTargetTransform.position - fist.transform.position;

            force.Normalize();

            // Adds two unit vectors, the target direction and the chest forward, then
            // renormalizes. The result aims between them.
            force += guy.chest.transform.forward;
            force.Normalize();

            // The force is applied at this component's transform position rather than at the
            // fist's own.
            fist.AddForceAtPosition(force * punchForce * SpeedMod, transform.position, ForceMode.Impulse);
           
            // Flattened before driving the upper arm and foot. The foot push is skipped while any
            // limb is grabbed.
            force.y = 0.0f;
            upperArm.AddForce(force * punchForce * 0.3f * SpeedMod, ForceMode.Impulse);

            if(fist == guy.leftFist)
            {
                if(!guy.AreAnyLimbsGrabbed())
                    guy.leftFoot.AddForce(force * punchForce * 0.3f * SpeedMod, ForceMode.Impulse);
            }
            else
            {
                if (!guy.AreAnyLimbsGrabbed())
                    guy.rightFoot.AddForce(force * punchForce * 0.3f * SpeedMod, ForceMode.Impulse);
            }

            fist.damager.isDamaging = true;
            fist.keepUpright = false;

            if (fist == guy.leftFist)
            {
                // The strike turns the aim 40° against the wind-up side.
                dirToTarget = Quaternion.AngleAxis(40, Vector3.up) * dirToTarget;

            }
            else
            {
                dirToTarget = Quaternion.AngleAxis(-40, Vector3.up) * dirToTarget;
            }

            guy.chest.AddForceAtPosition(dirToTarget * torsoTurnForce * SpeedMod, guy.chest.transform.position + guy.chest.transform.forward * 20.0f, ForceMode.Impulse);
            guy.chest.AddForceAtPosition(-dirToTarget * torsoTurnForce * SpeedMod, guy.chest.transform.position - guy.chest.transform.forward * 20.0f, ForceMode.Impulse);

            
        }
    }

    public override void FinishClip()
    {
        base.FinishClip();

        // For this enemy type, the fist's grab hand also lets go.
        if(guy.type == SpecialEnemyType.BadgerMancer)
        {
            fist.grabHand.LetGo();
        }

        fist.damager.isDamaging = false;
        fist.keepUpright = true;
        fist.IsAttacking = false;

        fist.FinishAttack();
    }

    public override void StartClip()
    {
        base.StartClip();
        punchTargetTransform = guy.GetComponent<EnemyAI>().target;
        guy.Speak("EffortAnticipation", true, Head.Expression.Angry);
        haveSpoken = false;
        fist.CommenceAttack();

        if(fist.WieldedWeaponType == WeaponType.Gladius)
        {
            // A gladius gives this punch speed 1.5.
            speed = 1.5f;
        }
    }

    public override string ToString()
    {
        return "Punch " + fist.name;
    }

    /// <summary>
    /// Returns 0 for a severed fist, 0.3 for a shield, 0.5 for a weapon and 1 for an empty fist.
    /// The shield check comes before the weapon check.
    /// </summary>
    public override float EvaluateSuitability()
    {
        if (fist.IsSevered)
            return 0.0f;

        if (fist.isWieldingShield)
            return 0.3f;

        if (fist.isWieldingWeapon)
            return 0.5f;

        return 1.0f;
    }
}
