/*
 * Steers a physics-driven badger toward a target, by default the player's head, and makes it leap.
 * Each fixed step pushes points ten units ahead of and behind the body in opposite directions.
 * This turns the badger toward the target, or toward its own motion while knocked. Knock pauses
 * homing for two seconds and is called on impacts, on grab release and at the end of a leap.
 * BadgerHead reports bites through Attach and Detach, and its attached flag also stops steering.
 */
using UnityEngine;
using System.Collections;

public class BadgerBouncer : MonoBehaviour
{
    /// <summary>
    /// Seconds left in endless mode before HitOutOfBoundsArea discards the badger.
    /// </summary>
    private float life = 40f;

    /// <summary>
    /// Removing every collider lets the badger fall through the level. The object itself is deleted
    /// ten seconds later.
    /// </summary>
    public void HitOutOfBoundsArea()
    {
        foreach (var c in GetComponentsInChildren<Collider>())
            Destroy(c);
        Destroy(gameObject, 10);
    }

    public Transform bounceTowardsTransform;
    public float straightenForce;
    public Rigidbody body;

    public BadgerLegWalker[] legs;

    public BadgerHead head;

    public Grabbable grabbable;

    bool wasGrabbed;

    public bool leaping;
    float leapProgress;
    public float leapForce;
    public float leapImpulseForce;
    public float leapDistance;
    public bool haveDoneLeapImpulse;

    float knockedTime;

    public SkinnedMeshRenderer skinnedMesh;
    public int blendShapeCount;

    /// <summary>
    /// One coroutine runs per blend shape index. After a pause of up to 0.1 seconds it picks a
    /// weight in 0–100 and moves toward it at 1000 units per second. MoveTowards lands exactly on
    /// the target, so the inner loop ends.
    /// </summary>
    IEnumerator RunBlendShape(int index)
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0f, 0.1f));
            var targetValue = Random.Range(0f, 100f);
            var currentValue = skinnedMesh.GetBlendShapeWeight(index);
            while (currentValue != targetValue)
            {
                currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime * 1000);
                skinnedMesh.SetBlendShapeWeight(index, currentValue);
                yield return null;
            }
        }
    }

    public void Attach()
    {
        foreach (var l in legs)
            l.Deactivate();
    }

    public void Knock()
    {
        knockedTime = 2f;
    }

    public void Detach()
    {
        foreach (var l in legs)
            l.Activate();
        head.Detach();
    }

    void Start()
    {
        if (bounceTowardsTransform == null)
            bounceTowardsTransform = GameController.PlayerHead;
        for (int i = 0; i < blendShapeCount; i++)
            StartCoroutine(RunBlendShape(i));
    }

    void FixedUpdate()
    {
        if (body.transform.position.y < -10f)
            Destroy(gameObject);
        if (GameController.IsEndlessMode)
        {
            life -= Time.deltaTime;
            if (life < 0f)
                HitOutOfBoundsArea();
        }

        // In FixedUpdate, Time.deltaTime is the fixed step, so the 2 set by Knock counts two
        // seconds of physics time.
        knockedTime -= Time.deltaTime;

        if (knockedTime > 0f)
        {
            Vector3 dir = body.velocity;
            // Pulling a point in front along the velocity and a point behind against it makes a
            // torque. That torque turns the forward axis toward the direction of travel.
            body.AddForceAtPosition(dir * straightenForce, body.transform.position + body.transform.forward * 10f);
            body.AddForceAtPosition(-dir * straightenForce, body.transform.position - body.transform.forward * 10f);
        }

        if (bounceTowardsTransform != null && head.attached == false &&  knockedTime < 0f)
        {
            Vector3 dir = bounceTowardsTransform.position - body.transform.position;
            body.AddForceAtPosition(dir.normalized * straightenForce, body.transform.position + body.transform.forward * 10f);
            body.AddForceAtPosition(-dir.normalized * straightenForce, body.transform.position - body.transform.forward * 10f);
            if (!leaping && dir.magnitude < leapDistance)
            {
                // Leaps start only below height 5. For the first 1.5 seconds the legs are held at
                // pose 0 as a wind-up.
                if (body.transform.position.y < 5f)
                {
                    leaping = true;
                    haveDoneLeapImpulse = false;
                    leapProgress = 0f;

                    foreach (var l in legs)
                    {
                        l.overRideCounter = true;
                        l.overrideValue = 0f;
                    }
                }
            }

            if (leaping)
            {
                leapProgress += Time.deltaTime;
                if (leapProgress > 1.5f)
                {
                    // Adding Vector3.up before normalizing aims the push halfway between the
                    // target direction and straight up. For a level target that is 45°.
                    body.AddForce((dir.normalized + Vector3.up).normalized * leapForce, ForceMode.Acceleration);
                    if (!haveDoneLeapImpulse)
                    {
                        haveDoneLeapImpulse = true;
                        body.AddForce((dir.normalized + Vector3.up).normalized * leapImpulseForce, ForceMode.VelocityChange);
                    }
                    foreach (var l in legs)
                    {
                        l.overRideCounter = true;
                        l.overrideValue = 0.5f;
                    }
                }
                // At 2.25 seconds the leap ends, and Knock gives two seconds without homing before
                // another leap can start.
                if (leapProgress > 2.25f)
                {
                    leaping = false;
                    Knock();
                    foreach (var l in legs)
                    {
                        l.overRideCounter = false;
                    }
                }
            }
        }

        if (head.attached)
            leaping = false;

        // Catches the step in which a grab is released and knocks the badger, so it tumbles before
        // homing again.
        if (wasGrabbed && !grabbable.IsGrabbed)
        {
            Knock();
        }
        wasGrabbed = grabbable.IsGrabbed;
    }
}
