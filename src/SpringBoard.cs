/*
 * Moves a spring board through Ready, Sprung and Resetting by driving a ConfigurableJoint's target
 * position. While the board is sprung, it stuns fighters whose attached limbs touch its trigger
 * collider.
 */
using UnityEngine;

public class SpringBoard : MonoBehaviour
{
    private enum State
    {
        Ready,
        Sprung,
        Resetting
    }

    public ConfigurableJoint joint;
    public Collider triggerCollider;
    
    float resetTimer;
    /// <summary>
    /// Starts as Ready, the enum's first value.
    /// </summary>
    State state;
    
    void Update()
    {
        if (state == State.Sprung)
        {
            // Holds the joint target at -10 on z for the 2 s of the Sprung state.
            joint.targetPosition = new Vector3(0, 0, -10);

            resetTimer -= Time.deltaTime;
            
            if (resetTimer <= 0)
            {
                state = State.Resetting;
            }
        }
        else if (state == State.Ready)
        {
            joint.targetPosition = Vector3.zero;
        }
        else
        {
            // Eases the target back at 10 units per second, so returning from -10 takes 1 s before
            // the board is Ready again.
            joint.targetPosition = Vector3.MoveTowards(joint.targetPosition, Vector3.zero, Time.deltaTime * 10);
            if (joint.targetPosition == Vector3.zero)
            {
                state = State.Ready;
            }
        }
    }
    
    void OnCollisionEnter(Collision col)
    {
        // Only the first contact point is checked, and it must lie on triggerCollider; kinematic
        // hits and hits without a rigidbody are ignored.
        if (col.rigidbody == null || col.rigidbody.isKinematic || col.contacts[0].thisCollider != triggerCollider)
        {
            return;
        }
        
        if (state == State.Ready)
        {
            state = State.Sprung;
            resetTimer = 2.0f;
        }
        
        // Any hit during the whole Sprung window stuns, including the one that sprang the board.
        if (state == State.Sprung && col.rigidbody != null)
        {
            var severableLimb = col.rigidbody.GetComponent<SeverableLimb>();
            if (severableLimb != null && !severableLimb.IsSevered)
            {
                if (severableLimb.owner != null)
                {
                    severableLimb.owner.Stun(2.0f, false);
                }
            }
        }
    }
}
