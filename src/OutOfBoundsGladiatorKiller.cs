/*
 * Tells a fighter it has left the arena when one of its attached limbs, or a badger body, touches
 * this collider; severed limbs are ignored.
 */
using UnityEngine;

public class OutOfBoundsGladiatorKiller : MonoBehaviour
{
    void OnCollisionEnter(Collision col)
    {
        // Components are looked up only on the rigidbody's own GameObject, not on its parents.
        if (col.rigidbody != null && col.rigidbody.GetComponent<SeverableLimb>() != null)
        {
            SeverableLimb limb = col.rigidbody.GetComponent<SeverableLimb>();
            if (!limb.IsSevered)
            {
                limb.owner.HitOutOfBoundsArea();
            }
        }
        else if (col.rigidbody != null && col.rigidbody.GetComponent<BadgerBody>() != null)
        {
            col.rigidbody.GetComponent<BadgerBody>().owner.HitOutOfBoundsArea();
        }
    }
}
