/*
 * While idle, presses the feet down and turns the pelvis to face the AI target.
 */
using UnityEngine;

public class IdleAction : CharacterActionClip
{
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
        {
            return;
        }

        PushDownFeet();

        Vector3 dirToEnemy = guy.AI.target.position - guy.chest.transform.position;
        // Flattening the direction limits the turn to yaw.
        dirToEnemy.y = 0;
        dirToEnemy.Normalize();

        if (!guy.AI.respondToInput || !(guy.AI.currentClip == guy.AI.clipHolder.playerControlledClip))
        {
            // Equal, opposite forces 25 units ahead of and behind the pelvis cancel linearly. They
            // leave only a torque that swings the pelvis forward toward the target, applied unless
            // the player-controlled clip is active and responding.
            guy.pelvis.AddForceAtPosition(dirToEnemy * 120, guy.pelvis.transform.position + guy.pelvis.transform.forward * 25, ForceMode.Acceleration);
            guy.pelvis.AddForceAtPosition(-dirToEnemy * 120, guy.pelvis.transform.position - guy.pelvis.transform.forward * 25, ForceMode.Acceleration);
        }
    }
}
