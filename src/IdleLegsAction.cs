/*
 * Keeps the feet pressed down while this clip is busy.
 */
using UnityEngine;

public class IdleLegsAction : CharacterActionClip
{
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
        {
            return;
        }

        PushDownFeet();
    }
}
