/*
 * Rolls the character by pressing one arm down hard and pushing the chest forward on every busy
 * step. StartClip picks the remaining arm when the other is severed, or a random arm when both
 * remain, and records a matching side direction.
 */
using UnityEngine;

public class RollOverClip : CharacterActionClip
{
    SeverableLimb arm;
    public float chestForce;

    Vector3 sideDirection;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
            return;

        arm.AddForce(Vector3.down * 1000.0f, ForceMode.Impulse);

        Vector3 dir = Vector3.Lerp(Vector3.up, sideDirection, progress);

        guy.chest.AddForce(guy.chest.transform.forward * chestForce, ForceMode.Impulse);
    }

    public override void StartClip()
    {
        base.StartClip();

        if(guy.rightFist.IsSevered)
        {
            arm = guy.leftFist;
            sideDirection = Vector3.left;
        }
        else if(guy.leftFist.IsSevered)
        {
            arm = guy.rightFist;
            sideDirection = Vector3.right;
        }
        else
        {
            // Random.value < 0.5 gives each arm even odds.
            arm = Random.value < 0.5f ? guy.leftFist : guy.rightFist;
            sideDirection = Vector3.forward;
        }
    }
}
