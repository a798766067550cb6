/*
 * Runs one VR hand each frame: it reads that hand's trigger with press/release hysteresis and an
 * optional toggled inversion, then dispatches on caestusType to the standard open/grab/punch state
 * machine or to crab claw, grapple or crossbow handling. Start enables the meshes and sub-objects
 * for the chosen caestus once, so caestusType has to be set before Start runs. The standard fist
 * shares state, highlightedObject and the animator's pose between the gesture, pointing, grab and
 * punch steps. FixedUpdate separately sums queued rumble pulses and per-frame continuous rumble
 * into one clamped motor value for this hand.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaTor;

public class Fist : PlayerWeapon
{
    /// <summary>
    /// Animator whose pose is overwritten by the gesture, pointing, grab and punch code, so the
    /// last SetPose in a frame wins.
    /// </summary>
    public HandAnimator handModelGameobject;
    private Player player;

    public GrabHand grabHand;

    public GameObject gloveMesh;
    public GameObject punchCaestusMesh;
    public GameObject wolverineMesh;
    public GameObject grappleMesh;
    public GameObject crossbowMesh;
    public GameObject crabMesh;
    public MobilityCaestusAnim mobilityMesh;

    public CaestusType caestusType;

    public Transform grabPointTransform;

    public Transform knifePouchAttach;
    public Transform leftFistModelHolder;

    public Material mobilityCaestusGloveMaterial;

    public SkinnedMeshRenderer glovedHandRenderer;

    public GameObject punchFist;
    public GameObject punchCaestusFist;
    public GameObject wolverineFist;
    public GameObject grappleFist;
    public GameObject knifePouch;

    public CrabCaestus crabFist;
    public CrossbowCaestus crossbow;

    public Collider wolverineColliderLeft;
    public Collider wolverineColliderRight;


    public Transform pointTransform;
    public Transform gestureOrientTransform;

    public Grabbable highlightedObject;

    /// <summary>
    /// Active rumble pulses; each one adds its full strength every FixedUpdate until its timeLeft
    /// drops below zero.
    /// </summary>
    private List<VibrationInfo> vibrations = new List<VibrationInfo>();
    private HandAnimator.HandPose currentGesture = HandAnimator.HandPose.Zap;

    public float vibrateStrengthTest;

    public bool left;

    public float grabRange;

    public GameObject playerTransform;

    public Fist otherFist;

    public bool testZap;
    /// <summary>
    /// Flipped on each press of this hand's toggle-hold button; while true the debounced trigger is
    /// inverted, so releasing the trigger holds a grab or punch.
    /// </summary>
    private bool invertingTrigger;

    public ClawVisual clawVisual;

    public bool isWorldGrabbing;
    public Vector3 worldGrabBasePos;

    public bool IsZapping
    {
        get
        {
            return handModelGameobject.currentPose == HandAnimator.HandPose.Zap;
        }
    }

    /// <summary>
    /// Set on the first punch so the knuckle-crack sound plays only once for this component;
    /// nothing in this class clears it.
    /// </summary>
    private bool hasMadeFistThisRoundAlready;
    public bool testInput;
    public float testInputFloat;

    public Transform crabAnchorRight;

    public State state;

    /// <summary>
    /// Accumulates continuous rumble between physics steps; FixedUpdate adds it once and then
    /// zeroes it.
    /// </summary>
    float vibrationBonusThisFrame;

    /// <summary>
    /// Has to be called every frame for the rumble to continue, because FixedUpdate zeroes the
    /// bonus after using it. Calls add up, so two calls of 0.1 before a physics step give 0.2.
    /// </summary>
    public void VibrateControllerContinuous(float magnitude)
    {
        vibrationBonusThisFrame += magnitude;
    }

    void Start()
    {
        // Cached here, but Update's editor test check looks the Player up again rather than using
        // this field.
        player = GetComponentInParent<Player>();
        
        // CheckHighlightGrabObject reads grabPointTransform directly, so this fallback keeps it
        // from being null.
        if (grabPointTransform == null)
            grabPointTransform = transform;

        // Only the left hand copies the holder's local pose, scale included, which is how the
        // shared hand model is placed for the left side.
        if (left && leftFistModelHolder != null)
        {
            handModelGameobject.transform.localPosition = leftFistModelHolder.localPosition;
            handModelGameobject.transform.localRotation = leftFistModelHolder.localRotation;
            handModelGameobject.transform.localScale = leftFistModelHolder.localScale;
        }

        SetupCaestus();
    }

    /// <summary>
    /// Called once from Start. Each case only switches objects on or off or reassigns them; a
    /// caestus type without a case, None included, keeps the prefab's default setup.
    /// </summary>
    protected virtual void SetupCaestus()
    {
        switch (caestusType)
        {
            case CaestusType.Punch:
                punchFist.gameObject.SetActive(false);

                grabHand.gameObject.SetActive(false);

                gloveMesh.gameObject.SetActive(false);
                punchCaestusMesh.gameObject.SetActive(true);

                punchCaestusFist.gameObject.SetActive(true);

                break;
            // The claw fist object stays off here and is switched on by EnterPunchMode; only the
            // collider for this hand's side is enabled, and grabHand shows the claw mesh instead
            // of the glove.
            case CaestusType.Wolverine:
                punchFist.gameObject.SetActive(false);
                grabHand.gameObject.SetActive(false);
                gloveMesh.gameObject.SetActive(true);
                wolverineMesh.gameObject.SetActive(true);
                wolverineFist.gameObject.SetActive(false);
                wolverineColliderLeft.gameObject.SetActive(left);
                wolverineColliderRight.gameObject.SetActive(!left);

                grabHand.visualModel = wolverineMesh;
                gloveMesh.gameObject.SetActive(false);
                break;
            case CaestusType.Grapple:
                punchFist.gameObject.SetActive(false);

                grappleFist.gameObject.SetActive(true);
                grappleMesh.gameObject.SetActive(true);

                gloveMesh.gameObject.SetActive(false);

                break;
            case CaestusType.ThrowingKnife:
                knifePouch.gameObject.SetActive(true);
                // On the left hand the pouch attach point is moved to local x = 0, and its other
                // coordinates are kept.
                if (left)
                {
                    Vector3 newPos = knifePouchAttach.transform.localPosition;
                    newPos.x = 0;
                    knifePouchAttach.transform.localPosition = newPos;
                }
                break;
            case CaestusType.Mobility:
                mobilityMesh.gameObject.SetActive(true);
                glovedHandRenderer.sharedMaterial = mobilityCaestusGloveMaterial;
                break;
            case CaestusType.Crossbow:
                crossbow.gameObject.SetActive(true);
                crossbowMesh.gameObject.SetActive(true);
                // Reparenting the crossbow mesh to this transform makes it follow the fist
                // directly.
                crossbowMesh.transform.parent = transform;
                break;
            case CaestusType.CrabClaw:
                punchFist.gameObject.SetActive(false);
                crabMesh.gameObject.SetActive(true);
                crabFist.gameObject.SetActive(true);
                gloveMesh.gameObject.SetActive(false);
                // The right hand moves the claw to the right-side anchor; the left hand keeps the
                // prefab placement.
                if (!left)
                {
                    crabFist.transform.localPosition = crabAnchorRight.localPosition;
                    crabFist.transform.localRotation = crabAnchorRight.localRotation;
                }
                break;
        }
    }

    /// <summary>
    /// Queues a pulse that FixedUpdate adds at full strength for about time seconds.
    /// </summary>
    public void VibrateControllerPulse(float magnitude, float time)
    {
        VibrationInfo vibrationInfo = new VibrationInfo();
        vibrationInfo.strength = magnitude;
        vibrationInfo.timeLeft = time;
        vibrations.Add(vibrationInfo);
    }

    /// <summary>
    /// Runs per physics step, where Time.deltaTime is the fixed timestep. A pulse is counted before
    /// its time is checked, so a 0.05 s pulse at a 0.02 s step counts three times (0.03, 0.01, then
    /// -0.01 before removal).
    /// </summary>
    void FixedUpdate()
    {
        float vibrationStrength = 0;

        // Iterating backwards lets RemoveAt drop expired pulses without skipping the next entry.
        for (var i = vibrations.Count - 1; i >= 0; i--)
        {
            vibrationStrength += vibrations[i].strength;
            vibrations[i].timeLeft -= Time.deltaTime;
            if (vibrations[i].timeLeft < 0)
                vibrations.RemoveAt(i);
        }
        vibrationStrength += vibrationBonusThisFrame;
        vibrationBonusThisFrame = 0;

        vibrationStrength += vibrateStrengthTest;

        // Maps the summed strength onto the motor range: 0.25 becomes 1000, and 1.2 becomes 4800,
        // clamped to 3999. When the total is zero no call is made.
        vibrationStrength = Mathf.Clamp(vibrationStrength * 4000, 0, 3999);

        if (vibrationStrength > 0)
            InputReader.VibrateController((ushort)vibrationStrength, left);
    }

    protected override void Update()
    {
        base.Update();

        // A press-down, not a held button, toggles inversion, so it flips once per press.
        if ((left && InputReader.LeftToggleHoldButtonPressDown) || (!left && InputReader.RightToggleHoldButtonPressDown))
        {
            invertingTrigger = !invertingTrigger;
        }

        float triggerAmt = left ? InputReader.LeftTrigger : InputReader.RightTrigger;
        bool trigger;

        // Hysteresis: a released trigger needs more than 0.8 to count as pressed, and a pressed
        // one stays pressed until it falls to 0.2 or less. A trigger resting at 0.5 therefore
        // keeps whichever state it was in.
        if (wasTrigger)
        {
            trigger = left ? InputReader.LeftTrigger > 0.2f : InputReader.RightTrigger > 0.2f;
        }
        else
        {
            trigger = left ? InputReader.LeftTrigger > 0.8f : InputReader.RightTrigger > 0.8f;
        }
        // Stored before inversion so the hysteresis follows the physical trigger rather than the
        // inverted result.
        wasTrigger = trigger;

        if (invertingTrigger)
            trigger = !trigger;

        // In the editor, a fist with no Player parent takes its input from the inspector test
        // fields.
        if (Application.isEditor && GetComponentInParent<Player>() == null)
        {
            triggerAmt = Mathf.Clamp01(testInputFloat);
            trigger = testInput;
        }

        // Punch does nothing per frame. Types without their own case, such as Wolverine,
        // ThrowingKnife and Mobility, use the standard fist.
        switch (caestusType)
        {
            case CaestusType.None:
                RunStandardFist(trigger, triggerAmt);
                break;
            case CaestusType.CrabClaw:
                // On Oculus the claw's analog amount comes from the grip instead of the trigger.
                if (InputReader.IsUsingOculus)
                    triggerAmt = InputReader.GetOculusGripAmount(left);
                RunCrabClaw(trigger, triggerAmt);
                break;
            case CaestusType.Punch:
                break;
            case CaestusType.Grapple:
                RunGrapple(trigger);
                break;
            case CaestusType.Crossbow:
                RunStandardFist(trigger, triggerAmt);
                RunCrossbow();
                break;
            default:
                RunStandardFist(trigger, triggerAmt);
                break;
        }
    }

    /// <summary>
    /// The frame the gesture button goes down only fires; later held frames call HoldFire, because
    /// of the else-if.
    /// </summary>
    private void RunCrossbow()
    {
        if ((left && InputReader.LeftGestureButtonPressDown) || (!left && InputReader.RightGestureButtonPressDown))
        {
            crossbow.Fire();
        }
        else if ((left && InputReader.LeftGestureButtonPress) || (!left && InputReader.RightGestureButtonPress))
        {
            crossbow.HoldFire();
        }
    }

    private void RunCrabClaw(bool trigger, float triggerAmt)
    {
        crabFist.triggerAmt = triggerAmt;
    }

    private void RunGrapple(bool trigger)
    {
        // Passes the debounced, possibly inverted trigger to the Grapple every frame as its button
        // state.
        grappleFist.GetComponent<Grapple>().inputButton = trigger;
    }

    /// <summary>
    /// Set from outside this class; while true an open, empty hand points and raycasts instead of
    /// gesturing.
    /// </summary>
    internal bool inPointZone;

    /// <summary>
    /// Classifies the hand's orientation. A dot product with up above 0.5 means forward is within
    /// 60 degrees of straight up, and below -0.5 within 60 degrees of straight down. The right axis
    /// is negated for the left hand, so both hands test the same side against the head's forward
    /// direction. Up gives Peace or Zap, down gives Vygie or ThumbsUp, and anything in between
    /// gives ThumbsUp.
    /// </summary>
    private HandAnimator.HandPose FindGesture()
    {
        Transform playerTransform = GameController.PlayerHead;
        Transform fistTransform = gestureOrientTransform != null ? gestureOrientTransform : transform;

        float dirMult = left ? -1 : 1;

        if (Vector3.Dot(fistTransform.forward, Vector3.up) > 0.5f)
        {
            if (Vector3.Dot(fistTransform.right * dirMult, playerTransform.forward) < 0)
                return HandAnimator.HandPose.Peace;
            else
                return HandAnimator.HandPose.Zap;
        }
        else if (Vector3.Dot(fistTransform.forward, Vector3.up) < -0.5f)
        {
            if (Vector3.Dot(fistTransform.right * dirMult, playerTransform.forward) < 0)
                return HandAnimator.HandPose.Vygie;
            else
                return HandAnimator.HandPose.ThumbsUp;
        }

        return HandAnimator.HandPose.ThumbsUp;
    }

    /// <summary>
    /// The gesture is chosen only on the frame the button goes down and kept while it is held, so
    /// turning the hand mid-gesture doesn't change it.
    /// </summary>
    bool wasGesturing;

    private void RunGesture()
    {

        if (testZap || (left && InputReader.LeftGestureButtonPress) || (!left && InputReader.RightGestureButtonPress))
        {

            if (!wasGesturing)
            {
                currentGesture = FindGesture();
            }

            wasGesturing = true;

            handModelGameobject.SetPose(currentGesture);
        }
        else
        {
            wasGesturing = false;
            handModelGameobject.SetPose(HandAnimator.HandPose.Open);
        }
    }

    bool wasTrigger;

    /// <summary>
    /// State machine for the plain hand. Open highlights the nearest grabbable and, on trigger,
    /// grabs it or makes a fist. Punching reopens on release. Grabbing feeds the analog amount to
    /// the grip strength and lets go on release. A transition overwrites the pose set earlier in
    /// the same frame.
    /// </summary>
    protected void RunStandardFist(bool trigger, float triggerAmt)
    {
        if (state == State.Open)
        {
            CheckHighlightGrabObject();

            if (highlightedObject != null)
            {
                handModelGameobject.SetPose(HandAnimator.HandPose.GrabAnticipate);
            }
            else
            {
                if (inPointZone)
                {
                    handModelGameobject.SetPose(HandAnimator.HandPose.Point);
                    RunPointing();
                }
                else
                {
                    RunGesture();
                }
            }

            if (trigger)
            {
                if (highlightedObject == null)
                {
                    EnterPunchMode();
                }
                else
                {
                    GrabObject();
                }
            }
        }
        else if (state == State.Punching)
        {
            if (!trigger)
            {
                OpenFist();
            }
        }
        else if (state == State.Grabbing)
        {
            grabHand.GripStrength = triggerAmt;
            if (!trigger)
            {
                grabHand.LetGo();
                OpenFist();
            }
        }
    }

    
    /// <summary>
    /// Casts up to 1000 units against the LookTrigger layer only; a PointNotifier on the hit
    /// collider is notified on every frame the ray hits it.
    /// </summary>
    private void RunPointing()
    {
        Debug.DrawRay(pointTransform.position, pointTransform.forward);
        RaycastHit hit;
        if (Physics.Raycast(pointTransform.position, pointTransform.forward, out hit, 1000, (1 << LayerMask.NameToLayer("LookTrigger")) ))
        {
            if (hit.collider.gameObject.GetComponent<PointNotifier>() != null)
            {
                hit.collider.gameObject.GetComponent<PointNotifier>().YouAreBeingPointedAt();
            }
        }
    }

    void GrabObject()
    {
        if (highlightedObject != null)
        {
            state = State.Grabbing;
            handModelGameobject.SetPose(HandAnimator.HandPose.Grab);
            // The grab hand is activated before GrabObject is called on it, so it is active when
            // it takes the object.
            grabHand.gameObject.SetActive(true);
            grabHand.GrabObject(highlightedObject);
        }
    }

    /// <summary>
    /// Searches a sphere of radius grabRange around grabPointTransform for a Grabbable on each
    /// collider or its direct parent. A candidate must be currently grabbable, not excluded for
    /// this fist and not already grabbed.
    /// </summary>
    private void CheckHighlightGrabObject()
    {
        Transform grabCheckLocation = grabPointTransform != null ? grabPointTransform : transform;
        Collider[] potentialGrabs = Physics.OverlapSphere(grabPointTransform.position, grabRange);
        // Cleared every call, so the highlight is lost as soon as nothing qualifies.
        highlightedObject = null;

        if (potentialGrabs.Length > 0)
        {
            Collider bestGrab = null;
            Grabbable bestGrabbale = null;
            float bestSqrDistance = Mathf.Infinity;
            for (int i = 0; i < potentialGrabs.Length; i++)
            {
                Grabbable grabbable = potentialGrabs[i].gameObject.GetComponent<Grabbable>();
                if (grabbable == null && potentialGrabs[i].gameObject.transform.parent != null)
                    grabbable = potentialGrabs[i].gameObject.transform.parent.GetComponent<Grabbable>();

                if (grabbable != null && grabbable.isCurrentlyGrabbale && grabbable.cantBeGrabbedBy != this)
                {
                    // Distance is measured from the collider's own transform, not from the
                    // Grabbable's.
                    float sqrDist = (potentialGrabs[i].transform.position - grabPointTransform.transform.position).sqrMagnitude;
                    // Because && binds tighter than ||, a candidate wins if it is the first one,
                    // or if it is closer and doesn't trade a WeaponHandle for a plain object, or
                    // if it has a WeaponHandle and the current best doesn't. A handle at squared
                    // distance 0.3 therefore beats a plain object at 0.1.
                    if (!grabbable.IsGrabbed
                            && ( bestGrabbale == null || sqrDist < bestSqrDistance && (grabbable.GetComponent<WeaponHandle>() != null || bestGrabbale.GetComponent<WeaponHandle>() == null) || grabbable.GetComponent<WeaponHandle>() != null && bestGrabbale.GetComponent<WeaponHandle>() == null))
                    {
                        {
                            bestGrab = potentialGrabs[i];
                            bestGrabbale = grabbable;
                            bestSqrDistance = sqrDist;
                        }
                    }
                }
            }
            if (bestGrab != null && bestGrab.gameObject != highlightedObject)
            {
                if (highlightedObject != null)
                    highlightedObject.StopHighlighting();
                highlightedObject = bestGrabbale;
            }
        }
        else
        {
            highlightedObject = null;
        }
    }

    /// <summary>
    /// The hand model is re-shown on every call, but the sounds and teardown run only when leaving
    /// another state.
    /// </summary>
    private void OpenFist()
    {
        handModelGameobject.gameObject.SetActive(true);
        if (state != State.Open)
        {
            state = State.Open;

            if (caestusType == CaestusType.Wolverine)
            {
                // The retract sound plays only when the claws were fully out. ForceUnimpale runs
                // before the claw object is disabled, so anything stuck on it is released first.
                if (clawVisual.IsFullyExtended())
                    SoundController.PlaySoundEffect("ClawRetract", 0.4f, transform.position, SoundController.LayerAudioSettings.Weapons);
                wolverineFist.GetComponent<DamagerRigidbody>().ForceUnimpale();
                wolverineFist.SetActive(false);
                clawVisual.extended = false;
            }
            punchFist.SetActive(false);
            handModelGameobject.SetPose(HandAnimator.HandPose.Open);
            grabHand.gameObject.SetActive(false);

            SoundController.PlaySoundEffect("HandOpenRelease", 0.8f, transform.position, SoundController.LayerAudioSettings.Weapons);
        }
    }

    private void EnterPunchMode()
    {
        if (state != State.Punching)
        {
            state = State.Punching;

            if (caestusType == CaestusType.Wolverine)
            {
                wolverineFist.gameObject.SetActive(true);
                clawVisual.extended = true;
                // Damage starts off and is enabled 0.15 s later through Invoke by name, so a
                // method named EnableDamage must exist on the DamagerRigidbody.
                wolverineFist.GetComponent<DamagerRigidbody>().isDamaging = false;
                wolverineFist.GetComponent<DamagerRigidbody>().Invoke("EnableDamage", 0.15f);

                SoundController.PlaySoundEffect("ClawExtend", 0.75f, transform.position, SoundController.LayerAudioSettings.Weapons);
            }
            else
            {
                punchFist.SetActive(true);
                punchFist.GetComponent<DamagerRigidbody>().isDamaging = false;
                punchFist.GetComponent<DamagerRigidbody>().Invoke("EnableDamage", 0.15f);
                if (!hasMadeFistThisRoundAlready)
                {
                    SoundController.PlaySoundEffect("HandKnucklesCrack", 0.8f, transform.position, SoundController.LayerAudioSettings.Weapons);
                    hasMadeFistThisRoundAlready = true;
                }
                SoundController.PlaySoundEffect("HandCloseSqueeze", 0.8f, transform.position, SoundController.LayerAudioSettings.Weapons);
            }

            handModelGameobject.gameObject.SetActive(true);
            handModelGameobject.SetPose(HandAnimator.HandPose.Fist);
        }
    }

    /// <summary>
    /// Open is the default value, so a fist starts open.
    /// </summary>
    public enum State
    {
        Open,
        Grabbing,
        Punching
    }
}
