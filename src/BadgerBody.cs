/*
 * Launches a badger through its parent BadgerBouncer when one of its body parts is struck. A hit
 * counts only if the other rigidbody has a DamagerRigidbody that is not a floor damager and has no
 * DamageRelay.
 */
using UnityEngine;

public class BadgerBody : MonoBehaviour
{
    public BadgerBouncer owner { get; private set; }
    private Rigidbody rigidbody;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        owner = GetComponentInParent<BadgerBouncer>();
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.rigidbody != null && col.rigidbody.GetComponent<DamagerRigidbody>() != null && col.rigidbody.GetComponent<DamageRelay>() == null && !col.rigidbody.GetComponent<DamagerRigidbody>().isFloorDamager)
        {
            // If the contact reports no relative velocity, the damager's AverageVelocity is used
            // instead, so the hit still sends the badger somewhere.
            Vector3 dir = col.relativeVelocity;
            if (dir == Vector3.zero)
                dir = col.rigidbody.GetComponent<DamagerRigidbody>().AverageVelocity;
            // bonusVelocity is clamped to 1.25..2, so even a weak hit at least multiplies the
            // velocity by 1.25 as an instant velocity change.
            owner.body.AddForce(dir * Mathf.Clamp(col.rigidbody.GetComponent<DamagerRigidbody>().bonusVelocity, 1.25f, 2), ForceMode.VelocityChange);
            // Detach releases any bite and re-arms the legs. Knock then stops homing for two
            // seconds.
            owner.Detach();
            owner.Knock();
            BloodController.CreateStartImpact(col.contacts[0].point);
            LansaTor.SoundController.PlaySoundEffect("PunchHard", 0.3f, this.transform.position, 128);
        }
    }
}
