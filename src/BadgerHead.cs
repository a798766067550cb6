/*
 * Runs a badger's head: jaw motion, growl audio, side-to-side joint targets and biting. On
 * touching a DamageRelay it welds on with a FixedJoint, deals an opening bite and has its
 * BadgerBouncer slacken the legs. While attached it shakes, sprays blood, and repeats damage every
 * damageDelay. It lets go after detachDelay or when the target is gone. Detach then starts a
 * three-second cooldown before the next bite.
 */
using UnityEngine;

public class BadgerHead : MonoBehaviour
{

    /// <summary>
    /// Flips between 1 and -1 on each joint step to swing the head left and right.
    /// </summary>
    float headSide = 1f;
    BadgerBouncer owner;
    public Transform jawTransform;
    public float speed;
    ConfigurableJoint joint;
    public float jointSpeed;
    float counter;

    public Transform biteTransform;
    public float biteRange;

    public FixedJoint attachJoint;
    public bool attached;
    public float damageDelay;
    float damageCounter;

    public float detachDelay;
    float detachCounter;

    public DamageRelay attachedTo;

    float bloodCounter;

    float attachCooldown;

    public AudioClip[] growlIdle;
    public AudioClip[] growlBiting;
    public AudioClip[] growlAnticipate;

    public float idleGrowlPitch;
    public float bitingGrowlPitch;

    GvrAudioSource audioSource;

    void Start()
    {
        joint = GetComponent<ConfigurableJoint>();
        owner = GetComponentInParent<BadgerBouncer>();
        audioSource = GetComponent<GvrAudioSource>();
    }

    void Update()
    {
        if (attached)
        {
            jawTransform.localRotation = Quaternion.Euler(30f, 0f, 0f);
        }
        else
        {
            // During the wind-up before the leap impulse the jaw stays shut. Otherwise it opens
            // and closes between 0° and 90°.
            if (owner.leaping && !owner.haveDoneLeapImpulse)
                jawTransform.localRotation = Quaternion.identity;
            else
            {
                jawTransform.localRotation = Quaternion.Euler(Mathf.PingPong(Time.time * speed, 90f), 0f, 0f);
            }
        }

        // A new clip is picked only when the last one has finished. Biting growls play while
        // attached, anticipation growls during a leap wind-up, and otherwise idle growls with ±10%
        // pitch.
        if (!audioSource.isPlaying)
        {
            if (!owner.leaping || owner.haveDoneLeapImpulse)
            {
                if (attached)
                {
                    audioSource.pitch = bitingGrowlPitch;
                    audioSource.volume = 0.1f;
                    AudioClip newClip = growlBiting[Random.Range(0, growlBiting.Length)];
                    audioSource.clip = newClip;
                }
                else
                {
                    audioSource.pitch = idleGrowlPitch * Random.Range(0.9f, 1.1f);
                    audioSource.volume = 0.1f;
                    AudioClip newClip = growlIdle[Random.Range(0, growlIdle.Length)];
                    // Rerolling avoids the same clip twice in a row when there is another to pick.
                    while (growlIdle.Length > 1 && newClip == audioSource.clip)
                        newClip = growlIdle[Random.Range(0, growlIdle.Length)];
                    audioSource.clip = newClip;
                }
            }
            else
            {
                AudioClip newClip = growlAnticipate[Random.Range(0, growlAnticipate.Length)];
                while (growlAnticipate.Length > 1 && newClip == audioSource.clip)
                    newClip = growlAnticipate[Random.Range(0, growlAnticipate.Length)];
                audioSource.clip = newClip;
                audioSource.pitch = idleGrowlPitch;
                audioSource.volume = 0.05f;
            }
            audioSource.Play();
        }

        attachCooldown -= Time.deltaTime;
        counter += Time.deltaTime;
        if (attached)
        {
            // While attached the counter runs twice as fast, so the head moves every jointSpeed/2
            // seconds instead of every jointSpeed.
            counter += Time.deltaTime;
        }
        if (counter > jointSpeed)
        {
            headSide *= -1f;
            counter -= jointSpeed;
            if (attached)
            {
                // While biting, the joint targets a random rotation up to 45° from rest, giving a
                // random shake.
                joint.targetRotation = Quaternion.RotateTowards(Quaternion.identity, Random.rotationUniform, 45f);
            }
            else
            {
                if (!owner.leaping || owner.haveDoneLeapImpulse)
                {
                    joint.targetRotation = Quaternion.Euler(0, headSide * 45f, 0);
                }
                else
                {
                    joint.targetRotation = Quaternion.identity;
                }
            }
        }

        if (attached)
        {
            // A target destroyed during the bite compares equal to null here, so the bite is
            // released.
            if (attachedTo == null)
            {
                Detach();
                return;
            }

            bloodCounter += Time.deltaTime;
            // Blood spurts every 0.1 seconds unless the bitten part is armor.
            if (bloodCounter > 0.1f && attachedTo.IsArmorPiece == false)
            {
                bloodCounter = 0f; 
                BloodController.SpawnBlood(biteTransform.position
                    , Random.onUnitSphere
                    , 30
                    , 1f
                    , 5, 0.75f,GetComponent<Rigidbody>().velocity);

            }
            damageCounter += Time.deltaTime;
            // Repeat bites push with a larger forward vector than the opening bite. Once the limb
            // is severed no more damage is dealt and the legs are reactivated.
            if (damageCounter > damageDelay)
            {
                if (attachedTo.GetComponent<SeverableLimb>() == null || attachedTo.GetComponent<SeverableLimb>().IsSevered == false)
                {
                    damageCounter -= damageDelay;
                    attachedTo.Damage(DamageType.Bite, GetComponent<Rigidbody>().velocity, Vector3.forward * 150, biteTransform.position, gameObject, Vector3.zero, null, null);
                }
                if (attachedTo.GetComponent<SeverableLimb>() != null && attachedTo.GetComponent<SeverableLimb>().IsSevered == true)
                {
                    foreach (var l in owner.legs)
                    {
                        l.Activate();
                    }
                }
            }

            detachCounter += Time.deltaTime;
            if (detachCounter > detachDelay)
            {
                Detach();
            }
        }
    }

    public void Detach()
    {
        // Calling this while not attached does nothing. Otherwise the three-second attachCooldown
        // stops OnCollisionEnter from biting again.
        if (attached)
        {
            attached = false;
            owner.Detach();
            Destroy(attachJoint);
            attachJoint = null;
            attachedTo = null;
            attachCooldown = 3f;
            audioSource.Stop();
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // attachCooldown starts at zero, so a bite becomes possible only after Update has run
        // once.
        if (attachCooldown < 0f && col.rigidbody != null && attached == false &&
            col.rigidbody.GetComponent<DamageRelay>() != null)
        {
            DamageRelay other = col.rigidbody.GetComponent<DamageRelay>();
            //can't bite allies
            if (owner.grabbable.IsGrabbed && owner.grabbable.grabbedBy.GetComponent<FisticuffFist>() != null &&
                owner.grabbable.grabbedBy.GetComponent<FisticuffFist>().owner.type == SpecialEnemyType.BadgerMancer)
            {
                // These checks apply only while a BadgerMancer's fist is holding the badger. Parts
                // of the holder, directly or as worn armor, are skipped.
                if (other.owner == owner.grabbable.grabbedBy.owner)
                    return;
                if (other.IsArmorPiece && other.GetComponent<ArmorPiece>().armoredTo != null && other.GetComponent<ArmorPiece>().armoredTo.owner == owner.grabbable.grabbedBy.owner)
                    return;
            }
            attached = true;
            attachJoint = gameObject.AddComponent<FixedJoint>();
            // The anchor is the contact point in the head's local space, so the head stays welded
            // where it struck.
            attachJoint.anchor = transform.InverseTransformPoint(col.contacts[0].point);
            attachJoint.connectedBody = col.rigidbody;

            attachedTo = col.rigidbody.GetComponent<DamageRelay>();
            attachedTo.Damage(DamageType.Bite, GetComponent<Rigidbody>().velocity, Vector3.forward * 100, biteTransform.position, gameObject, Vector3.zero, null, null);

            damageCounter = 0f;
            detachCounter = 0f;
            owner.Attach();
        }
    }
}
