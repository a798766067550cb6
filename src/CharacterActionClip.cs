/*
 * Base for timed Enemy actions: StartClip zeroes progress, sets IsBusy and enables the component,
 * then each FixedUpdate advances progress from 0 to 1 at SpeedMod per duration seconds. When
 * CheckFinishClip reports done, FinishClip clears IsBusy and disables the component, which halts
 * further FixedUpdate calls. Subclasses override these hooks and use the foot helpers.
 */
using UnityEngine;

public class CharacterActionClip : MonoBehaviour {

    public bool IsBusy;
    public float duration = 1f;
    public float speed = 1f;
    public float footPushDownForce = 50000f;
    protected Enemy guy;
    protected float progress;
    public float clampSpeedTo;
    public bool checkBalanceDuring;

    public virtual float SpeedMod
    {
        get
        {
            // Zero means no cap; otherwise speed 2 with speedMod 1.5 gives 3, which is clamped to
            // a cap of 2.
            if (clampSpeedTo == 0)
            {
                return speed * guy.speedMod;
            }
            else
            {
                return Mathf.Clamp(speed * guy.speedMod, 0, clampSpeedTo);
            }
        }
    }

    public override string ToString()
    {
        return "Action CLip";
    }

    protected virtual void Awake()
    {
        guy = GetComponentInParent<Enemy>();
    }

    protected virtual bool CheckFinishClip()
    {
        return progress >= 1f;
    }

    protected virtual void FixedUpdate()
    {
        // A zero duration skips all stepping, so the clip never finishes on its own; duration 0.5
        // with a 0.02 step and SpeedMod 1 adds 0.04 per step and finishes in 25 steps.
        if (duration != 0f)
        {
            progress = Mathf.Clamp01(progress + Time.deltaTime / duration * SpeedMod);

            if (CheckFinishClip())
            {
                FinishClip();
            }

            if (checkBalanceDuring)
            {
                guy.CheckBalance();
            }
        }

    }

    public virtual void FinishClip()
    {
        IsBusy = false;
        enabled = false;
    }

    public virtual void StartClip()
    {
        progress = 0;
        enabled = true;
        IsBusy = true;
    }

    protected void PushDownFeet()
    {
        if (!guy.AreAnyLimbsGrabbed())
        {
            guy.leftFoot.PushDown(footPushDownForce * 0.6f);
            guy.rightFoot.PushDown(footPushDownForce * 0.6f);
        }
    }

    protected void PushDownLeftFoot()
    {
        if (!guy.AreAnyLimbsGrabbed())
        {
            guy.leftFoot.PushDown(footPushDownForce);
        }
    }

    protected void PushDownRightFoot()
    {
        if (!guy.AreAnyLimbsGrabbed())
        {
            guy.rightFoot.PushDown(footPushDownForce);
        }
    }

    public virtual float EvaluateSuitability()
    {
        return 1f;
    }
}
