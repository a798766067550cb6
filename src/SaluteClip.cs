/*
 * Marks the right fist as saluting for the clip's duration. While busy, each step presses the feet
 * down and applies opposed impulses that turn the chest toward the AI target. FinishClip clears
 * the flag.
 */
using UnityEngine;

public class SaluteClip : CharacterActionClip
{
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
            return;

        PushDownFeet();

        Vector3 dirToTarget = guy.AI.target.position - guy.chest.transform.position;
        dirToTarget.Normalize();

        guy.chest.AddForceAtPosition(dirToTarget * 200.0f, guy.chest.transform.position + guy.chest.transform.forward * 15.0f, ForceMode.Impulse);
        guy.chest.AddForceAtPosition(-dirToTarget * 200.0f, guy.chest.transform.position - guy.chest.transform.forward * 15.0f, ForceMode.Impulse);
    }

    public override void StartClip()
    {
        base.StartClip();

        guy.rightFist.isSaluting = true;
    }

    public override void FinishClip()
    {
        base.FinishClip();

        guy.rightFist.isSaluting = false;
    }
}
