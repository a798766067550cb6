/*
 * Drives one bird through four states: resting at its spawn pose, flocking, returning to a goal,
 * and feasting on a chopped gib. It also breaks the bird into gibs when something hits it hard.
 * Update dispatches to a per-state method, and EnterState sets each state's targets and flags. A
 * Flock component steers Flocking and ReturningToPosition birds by writing flockingVelocity and
 * reading the goal override fields, and UpdateMovement turns that direction into motion each
 * frame. Resting birds now and then pick an unguarded gib, fly about for a few seconds, then
 * return to land on it, while fast rigidbodies entering the trigger startle them back into
 * flocking.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class Bird : MonoBehaviour
{
    public bool canBeKilled = true;
    public float killVelocityThreshold = 5.0f;
    public float gibFeastCheckInterval = 10.0f;

    public BirdState currentstate;
    public Animator animator;
    public GibHolder gibs;
    public GibHolder gibsPinata;
    /// <summary>
    /// Probability from 0 to 1 tested against Random.value at each feast check; 0.25 passes roughly
    /// one check in four.
    /// </summary>
    public float gibFeastChance;

    /// <summary>
    /// Last frame's displacement divided by deltaTime, written by UpdateMovement and used to drive
    /// the flap animation.
    /// </summary>
    public Vector3 currentVelocity;
    /// <summary>
    /// Steering direction, kept at unit length by Flock and zeroed on death; UpdateMovement moves
    /// the target only while its length is above zero.
    /// </summary>
    public Vector3 flockingVelocity;
    
    /// <summary>
    /// When set, Flock steers this bird toward goalPositionOverride with goalFollowStrengthOverride
    /// instead of the shared flock goal; only ReturningToPosition sets it.
    /// </summary>
    public bool overrideFlockGoal;
    public Vector3 goalPositionOverride;
    public float goalFollowStrengthOverride;

    /// <summary>
    /// Scales flockingVelocity into target travel per second: with the default 100 and a unit
    /// velocity, the target advances 100 units per second before clamping.
    /// </summary>
    [Header("Flocking Properties")] public float flockingVelocityInfluence = 100;
    public float minMovementSpeed = 60;
    public float maxMovementSpeed = 120;
    public float turningSpeed = 300;
    /// <summary>
    /// Lerp rate toward the target point: at 1 and a 0.02 s frame the bird covers 2% of the
    /// remaining gap per frame.
    /// </summary>
    public float positionSmoothing = 1;
    public float settlingDistance = 3.0f;
    public float velocityToStartle = 5.0f;
    public float minDisturbanceTime = 5.0f;
    public float maxDisturbanceTime = 8.0f;

    /// <summary>
    /// Seconds until the next call while flocking, reset to 1–5 s after each call.
    /// </summary>
    float speakDelay;

    /// <summary>
    /// Counts down to the next feast check; the random 1–15 s start spreads the checks of different
    /// birds apart.
    /// </summary>
    float gibFeastCheckTimer;
    /// <summary>
    /// Chopped piece chosen as a landing spot; Unity reports the Transform of a destroyed object as
    /// equal to null, which UpdateReturningToPosition relies on.
    /// </summary>
    Transform gibToFeastOn;
    /// <summary>
    /// Whether gibToFeastOn was set on the previous return frame, so a gib that vanished can be
    /// told from one never chosen.
    /// </summary>
    bool wasLookingForGib;
    /// <summary>
    /// Seconds spent returning toward a gib; at 8 the bird gives up.
    /// </summary>
    float feastCancelTimer;

    /// <summary>
    /// Seconds left in Flocking before returning; if it is zero or below when Flocking begins, the
    /// bird flocks until something else changes its state.
    /// </summary>
    float stopFlockingTimer;

    /// <summary>
    /// Pose captured in Start; Resting eases back to it, and ReturningToPosition flies to it when
    /// no gib is chosen.
    /// </summary>
    Vector3 restingPosition;
    Quaternion restingRotation;

    Rigidbody rigidbody;
    /// <summary>
    /// Guards Die so that a second hit does not spawn another set of gibs.
    /// </summary>
    bool isAlive = true;

    /// <summary>
    /// Per-bird cruise speed picked in Start between minMovementSpeed and maxMovementSpeed; it also
    /// caps how far ahead the target point may be.
    /// </summary>
    float movementSpeed;

    /// <summary>
    /// Point the bird eases toward; flocking pushes it along flockingVelocity, while Resting and
    /// Feasting fix it.
    /// </summary>
    Vector3 targetPosition;
    Quaternion targetRotation;

    /// <summary>
    /// Hashed once, so animator parameters are set by integer id rather than by string every frame.
    /// </summary>
    static int flapSpeedAnimationKey = Animator.StringToHash("FlapSpeed");
    static int idleOffsetAnimationKey = Animator.StringToHash("IdleOffset");

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            // Kinematic, so the bird moves by transform until Die hands it to physics.
            rigidbody.isKinematic = true;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // cache resting position and rotation
        restingPosition = transform.position;
        restingRotation = transform.rotation;
        movementSpeed = Random.Range(minMovementSpeed, maxMovementSpeed);
        animator.SetFloat(idleOffsetAnimationKey, Random.value);

        gibFeastCheckTimer = Random.Range(1f, 15f);
        
        // Applies the inspector-chosen starting state so its targets are set before the first
        // Update.
        EnterState(currentstate);
    }

    /// <summary>
    /// Records the new state and sets up what its per-frame method needs; nothing from the old
    /// state is undone beyond the fields set here.
    /// </summary>
    void EnterState(BirdState state)
    {
        currentstate = state;

        switch (currentstate)
        {
            case BirdState.Resting:
                overrideFlockGoal = false;
                targetPosition = restingPosition;
                targetRotation = restingRotation;
                animator.SetFloat(flapSpeedAnimationKey, 0);
                break;
            case BirdState.Flocking:
                overrideFlockGoal = false;
                // A random unit direction gives a fresh take-off heading, which Flock refines on
                // later fixed steps.
                flockingVelocity = Random.onUnitSphere;
                LansaTor.SoundController.PlaySoundEffect("SeagullSpeak", 0.5f, transform.position);
                speakDelay = Random.Range(1f, 5f);
                break;
            case BirdState.ReturningToPosition:
                overrideFlockGoal = true;
                // Flock multiplies the goal offset by this strength, while the neighbours'
                // averaged heading there is at most unit length, so even a goal 1 unit away
                // outweighs alignment.
                goalFollowStrengthOverride = 10f;
                // Cleared so that the first return frame is not mistaken for a lost gib.
                wasLookingForGib = false;
                if (gibToFeastOn != null)
                {
                    // The gib's position is read once here; a gib that moves afterwards is not
                    // followed.
                    goalPositionOverride = gibToFeastOn.position;
                    feastCancelTimer = 0.0f;
                }
                else
                {
                    goalPositionOverride = restingPosition;
                }
                break;
            case BirdState.Feasting:
                overrideFlockGoal = false;
                // Callers enter Feasting only with a gib set; nothing in this class leaves
                // Feasting except a startle in OnTriggerEnter, and Die stops the component
                // instead.
                targetPosition = gibToFeastOn.position;
                targetRotation = restingRotation;
                animator.SetFloat(flapSpeedAnimationKey, 0);
                break;
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        switch (currentstate)
        {
            case BirdState.Resting:
                UpdateResting();
                break;
            case BirdState.Flocking:
                UpdateFlocking();
                break;
            case BirdState.ReturningToPosition:
                UpdateReturningToPosition();
                break;
            case BirdState.Feasting:
                UpdateFeasting();
                break;
            default:
                break;
        }
    }

    void UpdateResting()
    {
        // Eases back to the resting pose at turningSpeed degrees and 10 units per second, so a
        // bird that settled off its spot slides back.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, turningSpeed * Time.deltaTime);
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, 10.0f * Time.deltaTime);
        gibFeastCheckTimer -= Time.deltaTime;
        if (gibFeastCheckTimer <= 0)
        {
            // Adding the interval rather than assigning it keeps the period steady when a frame
            // overshoots zero.
            gibFeastCheckTimer += gibFeastCheckInterval;
            // Only one gib is tracked at a time; a bird that still holds one skips the roll.
            if (gibToFeastOn == null)
            {
                if (Random.value <= gibFeastChance)
                {
                    gibToFeastOn = FindGibToFeastOn();
                    if (gibToFeastOn != null)
                    {
                        // The bird flies about for 3–6 s before UpdateFlocking switches it to
                        // returning toward the gib.
                        stopFlockingTimer = Random.Range(3.0f, 6.0f);
                        EnterState(BirdState.Flocking);
                    }
                }
            }
        }
    }
    
    void UpdateFlocking()
    {
        UpdateMovement(movementSpeed);

        speakDelay -= Time.deltaTime;
        if (speakDelay <= 0)
        {
            LansaTor.SoundController.PlaySoundEffect("SeagullSpeak", 0.5f, transform.position);
            speakDelay = Random.Range(1f, 5f);
        }
        
        // A non-positive timer means no return is scheduled, so the bird keeps flocking.
        if (stopFlockingTimer > 0)
        {
            stopFlockingTimer -= Time.deltaTime;
            if (stopFlockingTimer <= 0)
            {
                EnterState(BirdState.ReturningToPosition);
            }
        }
    }

    void UpdateReturningToPosition()
    {
        var distanceToGoal = Vector3.Distance(transform.position, goalPositionOverride);

        // Shrinks the clamp near the goal so the bird slows as it arrives: 10 units away with
        // cruise speed 80 gives 15, while far away it stays 80.
        var neededSpeed = Mathf.Min(movementSpeed, distanceToGoal + 5.0f);

        UpdateMovement(neededSpeed);

        // A gib set last frame but null now has been destroyed, so the bird takes off for 1 s and
        // then returns to its resting spot.
        if (wasLookingForGib && gibToFeastOn == null)
        {
            // Don't land, someone else took it
            stopFlockingTimer = 1.0f;
            EnterState(BirdState.Flocking);
            return;
        }

        if (gibToFeastOn != null)
        {
            feastCancelTimer += Time.deltaTime;
            if (feastCancelTimer >= 8.0f)
            {
                // Give up
                gibToFeastOn = null;
                stopFlockingTimer = 1.0f;
                EnterState(BirdState.Flocking);
                return;
            }
        }

        // Recorded after the checks above so the next frame can detect a gib that disappears.
        wasLookingForGib = gibToFeastOn != null;

        if (distanceToGoal <= settlingDistance)
        {
            // Close enough!
            if (gibToFeastOn != null)
            {
                EnterState(BirdState.Feasting);
            }
            else
            {
                EnterState(BirdState.Resting);
            }
        }
    }
    
    void UpdateFeasting()
    {
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, turningSpeed * Time.deltaTime);
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, 10.0f * Time.deltaTime);
    }

    void UpdateMovement(float maxSpeed)
    {
        var previousPosition = transform.position;

        if (flockingVelocity.magnitude > 0)
        {
            // Advances the target along the steering direction: at influence 100, a unit velocity
            // and a 0.02 s frame, the target moves 2 units.
            targetPosition += flockingVelocity * flockingVelocityInfluence * Time.deltaTime;
            // Faces the bird toward the target point rather than along its velocity.
            targetRotation = Quaternion.LookRotation((targetPosition - transform.position).normalized);
        
            var desiredMove = targetPosition - transform.position;
            // Keeps the target no farther than maxSpeed from the bird; with maxSpeed 60, a target
            // 90 away is pulled back to 60.
            if (desiredMove.magnitude >= maxSpeed)
            {
                targetPosition = transform.position + desiredMove.normalized * maxSpeed;
            }
            
            Debug.DrawLine(transform.position, targetPosition, Color.green);
            Debug.DrawRay(transform.position, flockingVelocity * 10, Color.blue);
        }
        
        // Moves a positionSmoothing × deltaTime fraction of the gap, so the bird's speed grows
        // with its distance to the target.
        transform.position = Vector3.Lerp(transform.position, targetPosition, positionSmoothing * Time.deltaTime);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, turningSpeed * Time.deltaTime);
        currentVelocity = (transform.position - previousPosition) / Time.deltaTime;
        // Flap speed is the frame speed divided by 50: moving at 100 units per second sets
        // FlapSpeed to 2.
        animator.SetFloat(flapSpeedAnimationKey, currentVelocity.magnitude / 50f);
    }

    void OnTriggerEnter(Collider other)
    {
        // Birds already flocking are not startled again, so their stop timer is not reset.
        if (currentstate != BirdState.Flocking)
        {
            // Make sure this is the complete object that hit us
            var r = other.GetComponentInParent<Rigidbody>();
            if (r != null)
            {
                if (r.velocity.magnitude >= velocityToStartle)
                {
                    // Weeee!
                    // Stop flocking after a bit
                    stopFlockingTimer = Random.Range(minDisturbanceTime, maxDisturbanceTime);
                    // Scared and don't want to land
                    gibToFeastOn = null;
                    EnterState(BirdState.Flocking);
                }
            }
        }
    }
    
    void OnCollisionEnter(Collision collision)
    {
        // Needs a rigidbody on the hitting collider; static geometry never kills the bird.
        if (canBeKilled && collision.rigidbody != null)
        {
            // Requires both a speed of at least killVelocityThreshold and a DamagerRigidbody on
            // the body or one of its parents.
            if (collision.rigidbody.velocity.magnitude >= killVelocityThreshold && collision.rigidbody.GetComponentInParent<DamagerRigidbody>() != null)
            {
                // Now die
                Die(collision.rigidbody.velocity);
            }
        }
    }

    Transform FindGibToFeastOn()
    {
        // Scans every Choppable in the scene and keeps the chopped ones at or above y 0 and within
        // 60 units of the world origin.
        var gibList = new List<Choppable>(FindObjectsOfType<Choppable>());
        gibList.RemoveAll(c => (c.hasBeenChopped == false) || (c.transform.position.y < 0) || (c.transform.position.magnitude >= 60));

        // Walks backwards so that RemoveAt does not skip the next entry.
        for (int i = gibList.Count - 1; i >= 0; i--)
        {
            var gib = gibList[i];
            // A gib is dropped if any collider within 30 units belongs to a living Enemy or to any
            // Bird, this one included.
            var colliders = Physics.OverlapSphere(gib.transform.position, 30);
            for (int j = 0; j < colliders.Length; j++)
            {
                var col = colliders[j];
                var enemy = col.GetComponentInParent<Enemy>();
                if ((enemy != null && !enemy.dead) || col.GetComponentInParent<Bird>())
                {
                    gibList.RemoveAt(i);
                    break;
                }
            }
        }

        if (gibList.Count > 0)
        {
            // Uniform pick; the int overload of Random.Range excludes its upper bound, so every
            // index is valid.
            return gibList[Random.Range(0, gibList.Count)].transform;
        }

        // Null when nothing qualifies, and UpdateResting then stays resting.
        return null;
    }

    void Die(Vector3 hitVelocity)
    {
        if (isAlive)
        {
            isAlive = false;
            flockingVelocity = Vector3.zero;
            // Disabling the component stops Update, so no state method runs again.
            enabled = false;
            rigidbody.isKinematic = false;
            rigidbody.AddForce(hitVelocity, ForceMode.Impulse);
            animator.SetFloat(flapSpeedAnimationKey, 0);
            Hide();
            LansaTor.SoundController.PlaySoundEffect("SeagullSplat", 1.0f, transform.position);
            
            // Pinata mode picks the alternate gib prefab; a missing prefab means no gibs are
            // spawned.
            GibHolder gibs = Options.Instance.pinataMode ? this.gibsPinata : this.gibs;
            if (gibs != null)
            {
               var g = Instantiate(gibs, transform.position, transform.rotation);
               g.hitPoint = transform.position;
               g.hitForce = hitVelocity;
            }
        }
    }

    /// <summary>
    /// Disables every renderer and collider under the bird and removes its rigidbody, while the
    /// GameObject itself stays.
    /// </summary>
    void Hide()
    {
        var renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }

        var colliders = GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        Destroy(rigidbody);
    }
}
