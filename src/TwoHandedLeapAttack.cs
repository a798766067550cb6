/*
 * Runs a jumping attack in three phases using the base clip's progress and speakPoint. Before the
 * anticipation line the torso lowers in step with progress. After it, leap forces push up and
 * toward the target while a foot still touches the ground. Once airborne, progress is driven by
 * the pelvis height relative to the launch height and the apex. A landing ends the clip and stuns
 * the enemy.
 */
using UnityEngine;

public class TwoHandedLeapAttack : ComplexLimbFollowClip
{
    public float leapForce;
    public float targetLeapSpeed;
    public float dipDepth;

    public float straightenForce;

    /// <summary>
    /// Goes true on the first step with no foot on the ground. It separates the pushing phase from
    /// the flight phase.
    /// </summary>
    bool haveLeftGround;

    float launchHeight;
    /// <summary>
    /// Highest pelvis height seen in flight. StartClip resets it to 0.
    /// </summary>
    float apex;

    public override void StartClip()
    {
        base.StartClip();
        haveLeftGround = false;
        apex = 0;
    }

    protected override void RunTorso()
    {
        //dip before jump
        if (!haveSpoken)
        {
            base.RunTorso();
            float factor = progress / speakPoint;
            // The dip grows from 0 to dipDepth as progress rises toward speakPoint, which lowers
            // the body before the jump.
            guy.characterMaintainHeight.bonusHeight = Mathf.Lerp(0, dipDepth, factor);
        }
        else
        {
            if (!haveLeftGround)
            {
                if (guy.leftFoot.TouchingGround || guy.rightFoot.TouchingGround)
                {
                    base.RunTorso();

                    Vector3 dir = guy.AI.target.position - guy.pelvis.transform.position;
                    dir.y = 0;
                    dir.Normalize();

                    Vector3 forwardDir = dir;

                    // Adding twice the up vector to the flat target direction gives a launch about
                    // 63 degrees above horizontal. Example: flat (1,0,0) becomes (1,2,0)
                    // normalized, about (0.45,0.89,0).
                    dir = (dir + Vector3.up * 2).normalized;

                    guy.pelvis.AddForce(dir * leapForce * 0.5f, ForceMode.Acceleration);

                    // The chest gets the largest push plus an extra forward part, so the upper
                    // body leads the leap.
                    guy.chest.AddForce((dir + forwardDir * 0.3f) * leapForce * 1.5f, ForceMode.Acceleration);

                    guy.lowerChest.AddForce(dir * leapForce, ForceMode.Acceleration);
                }
                else
                {
                    Vector3 dir = guy.AI.target.position - guy.pelvis.transform.position;
                    dir.y = 0;
                    dir.Normalize();

                    dir = (dir + Vector3.up * 2).normalized;

                    Vector3 aimDir = dir * targetLeapSpeed;

                    haveLeftGround = true;
                    // The pelvis height at the moment of lift-off is the lower end of the descent
                    // mapping below.
                    launchHeight = guy.pelvis.transform.position.y;

                    foreach (CharacterUpright cu in guy.uprights)
                    {
                        // Hovering is turned off so the upright controllers do not fight the
                        // flight.
                        cu.hoverAboveFeet = false;
                    }
                }
            }
            else
            {
                if (guy.leftFoot.TouchingGround || guy.rightFoot.TouchingGround)
                {
                    FinishClip();
                }
                else
                {
                    //follow the progression of jump close to apex
                    
                    if(guy.pelvis.transform.position.y > apex)
                    {
                        apex = guy.pelvis.transform.position.y;
                        // While rising, progress stays pinned at speakPoint.
                        progress = speakPoint;
                    }
                    else
                    {
                        float factor = Mathf.InverseLerp(apex, launchHeight, guy.pelvis.transform.position.y);
                        // While falling, the factor is 0 at the apex and 1 back at launch height.
                        // Doubling it makes progress reach 0.9 halfway down. Example: apex 10,
                        // launch 4, pelvis at 7 gives factor 0.5, t = 1 and progress 0.9.
                        progress = Mathf.Lerp(speakPoint, 0.9f, factor * 2);
                    }
                    
                }

                //keep straight forwards
                Vector3 vel = (guy.pelvis.rigidbody.velocity + guy.chest.rigidbody.velocity + guy.lowerChest.rigidbody.velocity) / 3;
                // The average velocity of the three torso bodies is the flight direction. Each
                // body is turned toward it so the body flies head-first along its path.
                AddStraightenForce(guy.pelvis.rigidbody, vel.normalized * straightenForce);
                AddStraightenForce(guy.lowerChest.rigidbody, vel.normalized * straightenForce);
                AddStraightenForce(guy.chest.rigidbody, vel.normalized * straightenForce);

            }
        }
    }

    protected override void SpeakAnticipation()
    {
        guy.Speak("GOLIATH_LEAP", true, Head.Expression.Effort);
    }

    void AddStraightenForce(Rigidbody rb, Vector3 force)
    {
        Vector3 dirr = force.normalized;
        // Opposite forces 20 units above and below the center of mass make a couple that turns the
        // body's up axis toward the force with no net push.
        rb.AddForceAtPosition(force, rb.worldCenterOfMass + rb.transform.up * 20, ForceMode.Acceleration);
        rb.AddForceAtPosition(-force, rb.worldCenterOfMass - rb.transform.up * 20, ForceMode.Acceleration);
        Debug.DrawRay(rb.worldCenterOfMass, force * 1);
        Debug.DrawRay(rb.worldCenterOfMass, force * 1);
    }

    public override void FinishClip()
    {
        base.FinishClip();
        // The stun is applied only if the enemy is not already stunned, so it does not replace an
        // existing stun.
        if (!guy.IsStunned)
        {
            guy.Stun(2f);
        }
    }
}
