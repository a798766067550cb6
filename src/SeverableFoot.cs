/*
 * Counts contacts with "Ground"-layer objects to know whether the foot is grounded. Clips press it
 * down with a force that weakens as the sever joint stretches and, in the air, as the foot rises.
 */
using UnityEngine;

/// <summary>
/// <para>SeverableFoot component</para> 
/// Severable foot limb
/// </summary>
public class SeverableFoot : SeverableLimb
{
    public int groundTouches = 0;

    public bool showDebug;

    public bool TouchingGround
    {
        get { return groundTouches > 0; }
    }

    public void PushDown(float force)
    {
        if(IsSevered)
        {
            return;
        }


        // No push while any of the owner's limbs is grabbed.
        if(owner.AreAnyLimbsGrabbed())
        {
            return;
        }

        float dist = Vector3.Magnitude(Extensions.CurrentLinearOffset(severJoint, Space.World));

        // The modifier falls from 1 to 0 as joint stretch nears snapDistance; half the distance
        // gives 0.5.
        float modifier = 1.0f - Mathf.Clamp01((dist / snapDistance));

        

        if (!TouchingGround)
        {

        // In the air the force scales with height below 6.99. At y 3.5 it is roughly halved, and
        // at 6.99 or higher it is zero.
        float height = Mathf.Clamp01((6.99f - transform.position.y) / 6.99f);

            modifier *= height;
        }

        rigidbody.AddForce(Vector3.down * force * modifier);
    }

    void OnCollisionEnter(Collision col)
    {
        if(col.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            groundTouches++;

        }
    }

    void OnCollisionExit(Collision col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            groundTouches--;
        }
    }
}
