/*
 * Makes a held shield that can be thrown like a disc. Each physics step it checks whether any
 * child WeaponHandle is grabbed, and a held shield uses the held damage scale. A thrown shield
 * moving faster than 5 m/s adds up travel distance, raises its damage with distance and with how
 * sideways it flies, spins itself, and gets a push along its forward axis scaled by gravity. Its
 * first collision after leaving the hand sends it back along its pre-impact velocity, and a catch
 * after a throw that killed something and covered over 5 units reports a style action.
 */
using System.Collections.Generic;
using UnityEngine;

public class FrisbeeShield : WeaponBase
{
    List<WeaponHandle> handles = new List<WeaponHandle>();
    DamagerRigidbody damager;

    public float damageScaleHeld;
    public float damageScaleThrown;
    public float forceMultiplier;
    /// <summary>
    /// Seconds of current velocity ahead of the centre at which the push is applied, so the push
    /// also tilts the disc.
    /// </summary>
    public float forceOffset;

    new Rigidbody rigidbody;

    protected override void Start()
    {
        base.Start();
        damager = GetComponent<DamagerRigidbody>();
        rigidbody = GetComponent<Rigidbody>();
        // Putting the centre of mass at the local origin makes the spin and the offset push act
        // about the object's pivot.
        rigidbody.centerOfMass = Vector3.zero;
        WeaponHandle[] handles = GetComponentsInChildren<WeaponHandle>();
        foreach (WeaponHandle handle in handles)
        {
            this.handles.Add(handle);
        }
    }


    Vector3 lastVelocity;
    Quaternion lastRotation;
    Vector3 lastAngular;
    bool canBounce;

    /// <summary>
    /// Taken every rendered frame so OnCollisionEnter can restore the velocity, rotation and spin
    /// the shield had before impact; the physics step has already changed them by the time that
    /// callback runs.
    /// </summary>
    void Update()
    {
        lastVelocity = rigidbody.velocity;
        lastRotation = rigidbody.rotation;
        lastAngular = rigidbody.angularVelocity;
    }

    bool isGrabbed;

    public override void NotifyEnemyKilled()
    {
        base.NotifyEnemyKilled();

        // A kill counts toward the catch reward only while the shield is in flight.
        if (!isGrabbed)
        {
            killedSomeoneThisThrow = true;
        }
    }

    bool wasGrabbed;
    bool killedSomeoneThisThrow;
    float travelDistance;
    float lastBounceTime;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // The shield counts as held when any of its handles is grabbed.
        isGrabbed = false;
        for (int i = 0; i < handles.Count; i++)
        {
            isGrabbed = isGrabbed || handles[i].IsGrabbed;
        }
        if (isGrabbed)
        {
            damager.scaleDamage = damageScaleHeld;
            damager.armorBonusDamage = 0;
            // canBounce re-arms only while held, which allows one bounce per throw.
            canBounce = true;
            if (!wasGrabbed)
            {
                // On the step the shield returns to a hand, it is rewarded only if a kill happened
                // in flight and the throw covered more than 5 units; both are then reset.
                if (killedSomeoneThisThrow)
                {
                    if (travelDistance > 5f)
                    {
                        GameController.NotifyStyleAction(StyleAction.FrisbeeThrowKillCatch, transform.position);
                    }
                }
            }
            travelDistance = 0;
            killedSomeoneThisThrow = false;
        }
        else
        {
            
            if (rigidbody.velocity.magnitude > 5f)
            {
                travelDistance += (rigidbody.velocity.magnitude * Time.deltaTime);
                // The armour bonus grows with distance: 1.5 after 15 units of flight and 2 after
                // 30.
                damager.armorBonusDamage = 1 + (travelDistance / 30f);
                float forwardDot = Vector3.Dot(rigidbody.velocity.normalized, transform.forward);
                // The lerp weight is 1 - forwardDot, so flight along transform.forward keeps the
                // held scale and flight at right angles (dot 0) uses the thrown scale plus
                // distance/30. Mathf.Lerp clamps the weight, so any negative dot behaves like 0.
                damager.scaleDamage = Mathf.Lerp(damageScaleHeld, damageScaleThrown + (travelDistance / 30f), 1 - forwardDot);

                Vector3 forcePosition = transform.position + (rigidbody.velocity * forceOffset);
                // This factor is not clamped: with gravity at 9.81, flight at right angles gives
                // 9.81 times forceMultiplier, and flight straight backwards (dot -1) doubles that.
                Vector3 forceVector = transform.forward * -Physics.gravity.y * (1 - forwardDot) * forceMultiplier;

                // Spin about local Z is added as an acceleration equal to the current speed.
                rigidbody.AddRelativeTorque(new Vector3(0, 0, rigidbody.velocity.magnitude), ForceMode.Acceleration);
                Debug.DrawRay(forcePosition, forceVector);
                rigidbody.AddForceAtPosition(forceVector, forcePosition, ForceMode.Acceleration);
            }
            else
            {
                damager.scaleDamage = damageScaleHeld;
            }
        }

        wasGrabbed = isGrabbed;
    }

    void SetAllCollidersEnabled(bool enabled)
    {
        Collider[] cols = GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            col.enabled = enabled;
        }
    }

    void EnableColliders()
    {
        SetAllCollidersEnabled(true);
    }

    void OnCollisionEnter(Collision col)
    {
        if (!isGrabbed)
        {
            // On the first hit after release, the pre-impact velocity is reversed and scaled by
            // 1.2 minus how closely the hit impulse lines up with forward. An aligned hit returns
            // 20% of the speed and a side-on hit returns 120%; rotation and spin are also
            // restored.
            if (canBounce && lastVelocity != Vector3.zero)
            {
                canBounce = false;
                lastBounceTime = Time.time;
                float collisionAlignment = Mathf.Abs(Vector3.Dot(col.impulse.normalized, transform.forward));
                rigidbody.velocity = -lastVelocity * (1.2f - collisionAlignment);
                rigidbody.rotation = lastRotation;
                rigidbody.angularVelocity = lastAngular;
            }
            else if (!canBounce && lastVelocity != Vector3.zero)
            {
                // Any later contact during the same flight cancels the catch reward.
                killedSomeoneThisThrow = false;
            }
        }
    }
}
