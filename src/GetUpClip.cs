/*
 * Lifts a ragdoll back to standing while the clip runs. Each physics step presses the feet down
 * and pulls the chest toward its target height, scaled by a progress curve. StartClip raises chest
 * drag fivefold and FinishClip restores it, so the two calls must bracket each get-up.
 */
using UnityEngine;

public class GetUpClip : CharacterActionClip
{
    public float chestLiftForce;
    public AnimationCurve forceCurve;

    public bool boostNextGetup = false;

    private float defaultDrag;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!IsBusy)
        {
            return;
        }

        PushDownFeet();

        float magAmt = forceCurve.Evaluate(progress);

        // The lift needs at least one intact foot; with both feet severed only the feet are pushed
        // down.
        if (!guy.leftFoot.IsSevered || !guy.rightFoot.IsSevered)
        {
            if (!guy.AreAnyLimbsGrabbed())
            {
                float heightDelta = (guy.characterMaintainHeight.desiredHeight + guy.characterMaintainHeight.bonusHeight) - guy.lowerChest.transform.position.y;

                // The height error is clamped to -0.5..1, so a chest 3 units low lifts at full
                // strength, while one above target is pushed down at most half as hard.
                Vector3 liftForce = Vector3.up * chestLiftForce * magAmt * SpeedMod * Mathf.Clamp(heightDelta, -0.5f, 1f);
                guy.chest.AddForceAtPosition(liftForce, guy.chest.transform.position + Vector3.up * 20, ForceMode.Acceleration);

                // The fists stop self-righting during the lift; FinishClip turns it back on.
                guy.leftFist.keepUpright = guy.rightFist.keepUpright = false;

                PushDownFeet();
            }
        }
    }

    public override float SpeedMod
    {
        get
        {
            return base.SpeedMod * (boostNextGetup ? 1.5f : 1f);
        }
    }

    public override string ToString()
    {
        return "Get Up";
    }

    public override void StartClip()
    {
        base.StartClip();
        defaultDrag = guy.chest.drag;
        guy.chest.drag = defaultDrag * 5;
    }

    public override void FinishClip()
    {
        base.FinishClip();
        guy.chest.drag = defaultDrag;
        guy.leftFist.keepUpright = guy.rightFist.keepUpright = true;

        // The 1.5x boost in SpeedMod lasts for one get-up only.
        boostNextGetup = false;
    }
}
