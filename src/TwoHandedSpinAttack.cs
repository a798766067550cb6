/*
 * Spins an enemy's torso as an attack once the base clip has spoken. The spin speed ramps up
 * toward a cap and is applied as a turning force about the vertical axis through the torso's
 * mass-weighted center. Each step it plants the foot nearest the target as the pivot and loosens
 * the other leg. The torso is then pulled horizontally toward that pivot foot. FinishClip resets
 * the spin and stuns the arms.
 */
using System;
using UnityEngine;

public class TwoHandedSpinAttack : ComplexLimbFollowClip
{
    public float spinSpeed;
    public float spinAccel;

    float curSpinSpeed;

    public float speedDamping;

    /// <summary>
    /// The foot currently used as the pivot. It changes only after the switch delay below.
    /// </summary>
    SeverableFoot closestFoot;

    public float footSwitchDelay;
    float footSwitchDelayLeft;

    void RunFeet()
    {
        float ld = Vector3.Distance(guy.leftFoot.transform.position, guy.AI.target.position);
        float rd = Vector3.Distance(guy.rightFoot.transform.position, guy.AI.target.position);
        SeverableFoot cf = guy.leftFoot;
        SeverableFoot ff = guy.rightFoot;
        // On a distance tie the left foot counts as nearest.
        if (rd < ld)
        {
            cf = guy.rightFoot;
            ff = guy.leftFoot;
        }
        if (closestFoot == null)
        {
            closestFoot = cf;
        }

        // The timer counts down only on steps where the other foot is nearer, and it refills after
        // each switch. It is not reset when the feet swap back, so short swaps add up toward a
        // switch.
        if(cf != closestFoot)
        {
            footSwitchDelayLeft -= Time.deltaTime;
            if (footSwitchDelayLeft < 0)
            {
                footSwitchDelayLeft = footSwitchDelay;
                closestFoot = cf;
            }
        }

        // The pivot foot is pressed down at twice the normal force and given friction. The other
        // foot slides freely.
        closestFoot.PushDown(footPushDownForce * 2);
        guy.SetFootFriction(closestFoot, true);
        guy.SetFootFriction(ff, false);
        
        IKMuscleChain closestLeg;
        IKMuscleChain furthestLeg;
        if (closestFoot == guy.leftFoot)
        {
            closestLeg = guy.leftLegMuscle;
            furthestLeg = guy.rightLegMuscle;
        }
        else
        {
            closestLeg = guy.rightLegMuscle;
            furthestLeg = guy.leftLegMuscle;
        }

        closestLeg.SetMuscleTension(IKMuscleChain.Tension.Tense);
        // The pivot leg stays tense while the other leg goes limp, so it can swing with the spin.
        furthestLeg.SetMuscleTension(IKMuscleChain.Tension.Stunned);
        
    }

    void AddSpin(SeverableLimb limb, Vector3 around)
    {
        // Equal and opposite x-forces 20 units either side of the center along z give a pure turn
        // about the vertical axis, with strength proportional to curSpinSpeed.
        limb.rigidbody.AddForceAtPosition(-curSpinSpeed * Vector3.right, around + Vector3.forward * 20, ForceMode.Acceleration);
        limb.rigidbody.AddForceAtPosition(curSpinSpeed * Vector3.right, around - Vector3.forward * 20, ForceMode.Acceleration);
    }

    protected override void SpeakEffort()
    {
        guy.voice.Speak("GOLIATH_SPIN", true, Head.Expression.Smile);
    }

    protected override void RunTorso()
    {
        if (!haveSpoken)
        {
            base.RunTorso();
        }
        else
        {

            // The spin speed grows by spinAccel per second up to spinSpeed. Example: accel 50 and
            // cap 100 reach full speed after 2 seconds.
            curSpinSpeed = Mathf.Clamp(curSpinSpeed + spinAccel * Time.deltaTime, 0, spinSpeed);


            // The center of mass of pelvis, lower chest and chest, weighted by each body's mass,
            // is the spin axis.
            Vector3 com = (guy.pelvis.rigidbody.worldCenterOfMass * guy.pelvis.rigidbody.mass +
                guy.lowerChest.rigidbody.worldCenterOfMass * guy.lowerChest.rigidbody.mass +
                guy.chest.rigidbody.worldCenterOfMass * guy.chest.rigidbody.mass) / (guy.pelvis.rigidbody.mass + guy.lowerChest.rigidbody.mass + guy.chest.rigidbody.mass);

            AddSpin(guy.chest, com);
            RunFeet();
            
            if (closestFoot != null)
            {
                Vector3 dirr = closestFoot.transform.position - guy.chest.transform.position;
                dirr.y = 0;
                dirr.Normalize();
                // The torso is pulled horizontally toward the pivot foot, most strongly at the
                // chest, so the spin stays over the planted foot.
                guy.pelvis.AddForce(dirr * speedDamping * 0.25f, ForceMode.Acceleration);
                guy.lowerChest.AddForce(dirr * speedDamping * 0.5f, ForceMode.Acceleration);
                guy.chest.AddForce(dirr * speedDamping * 1, ForceMode.Acceleration);
                
            }
        }
    }
    public override void FinishClip()
    {
        base.FinishClip();
        curSpinSpeed = 0;
        guy.StunArms(2.5f);
    }
}
