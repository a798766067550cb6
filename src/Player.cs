/*
 * Drives a VR player rig: it builds a fist for each hand, moves the rig by hand-grab, touchpad or
 * momentum movement, turns it by snap or smooth rotation, and pauses play when a hand leaves the
 * play area. Update is the hub: each frame it runs the chaperone check, the comfort vignette,
 * rotation and then movement. Movement is skipped while the chaperone holds time scale at zero.
 * Every move goes through TryMovePlayer, which subtracts a displacement from the rig position, so
 * displacements follow the hands and the body goes the other way. Momentum, grab state and the
 * movement boost are shared by the grab, momentum and chaperone code.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour , AITargetable {

	/// <summary>
	/// Exposes the third-person renderer as the renderer that AI targeting sees.
	/// </summary>
	public Renderer Renderer {
		get {
			return thirdPersonRenderer;
		}
	}

    public Controller handLeft;
    public Controller handRight;
    public Transform head;

    public SphereCollider keepawayCollider;
    public VRLog vrLog;
    public Fist playerFistPrefab;

    /// <summary>
    /// Set while a pain sway coroutine runs, so FeelPainInRealLife starts no second one.
    /// </summary>
    public bool feelingPainInRealLife = false;
    public Renderer thirdPersonRenderer;
    public Vector3 testPainDirection;
    /// <summary>
    /// Inspector trigger: the next Update clears it and plays one sway toward testPainDirection.
    /// </summary>
    public bool testPainIRL = false;

    /// <summary>
    /// Built from the movement boost: right after StunMovement(2) it is 1 + (-2) = -1, and
    /// FixedUpdate raises it toward 1.2.
    /// </summary>
    public float MovementM {
        get {
            return 1f + movementBoostM;
        }
    }

    /// <summary>
    /// The stun is stored as a negative boost. FixedUpdate raises the boost by one per second, so a
    /// stun of 2 scales movement by zero after one second and reaches the full 1.2 after 2.2
    /// seconds.
    /// </summary>
    public void StunMovement(float stunTime) {
        movementBoostM = -stunTime;
    }

    /// <summary>
    /// AI code gets the head position, not the rig origin, because the player walks around inside
    /// the play area.
    /// </summary>
    public Vector3 position {
        get {
            return head.position;
        }
    }
    public Vector3 leftArmPos {
        get {
            return handLeft.transform.position;
        }
    }
    public Vector3 rightArmPos {
        get {
            return handRight.transform.position;
        }
    }

    /// <summary>
    /// A fist is built only for a hand that has none, and only if a prefab is set. After parenting,
    /// the local scale is reset to one so the fist takes on the hand's scale instead of keeping its
    /// world scale. Caestus types come from the level setup only in a combat scene that has one;
    /// otherwise they are None.
    /// </summary>
    private void SetupCaestus() {
        if (handLeft.fist == null && playerFistPrefab != null) {
            Fist newFist = Instantiate(playerFistPrefab, handLeft.transform.position, handLeft.transform.rotation);
            newFist.transform.parent = handLeft.transform;
            handLeft.fist = newFist;
            newFist.left = true;
            if(GameController.IsInCombatScene && GameController.currentLevelSetup != null) {
                newFist.caestusType = GameController.currentLevelSetup.leftCaestus;
            }
            else {
                newFist.caestusType = CaestusType.None;
            }

            newFist.playerTransform = gameObject;

            newFist.transform.localScale = Vector3.one;
        }

        if (handRight.fist == null && playerFistPrefab != null) {
            Fist newFist = Instantiate(playerFistPrefab, handRight.transform.position, handRight.transform.rotation);
            newFist.transform.parent = handRight.transform;
            handRight.fist = newFist;
            newFist.left = false;
            if(GameController.IsInCombatScene && GameController.currentLevelSetup != null) {
                newFist.caestusType = GameController.currentLevelSetup.rightCaestus;
            }
            else {
                newFist.caestusType = CaestusType.None;
            }

            newFist.playerTransform = gameObject;

            newFist.transform.localScale = Vector3.one;
        }

        // Linking after both branches pairs the fists the same way whether they existed already or
        // were just made.
        handRight.fist.otherFist = handLeft.fist;
        handLeft.fist.otherFist = handRight.fist;
    }

    /// <summary>
    /// The references are nulled by hand because Unity's Destroy takes effect only at the end of
    /// the frame. Without that, SetupCaestus would still see the old fists and build nothing.
    /// </summary>
    public void ResetCaestus() {
        Destroy(handLeft.fist.gameObject);
        Destroy(handRight.fist.gameObject);
        handLeft.fist = null;
        handRight.fist = null;

        SetupCaestus();
    }

    bool inStrictChaperoneMode = false;
    float strictChaperoneDelay = 0f;

    public TextMesh chaperoneText;

    /// <summary>
    /// The log starts hidden. The play area is read only here, so later changes to it need another
    /// ReadPlayArea call. startPos anchors DistanceFromStart, and lastPos seeds the vignette speed
    /// measure.
    /// </summary>
    void Start() {
        vrLog.gameObject.SetActive(false);
        SetupCaestus();
        ReadPlayArea();
        lastPos = startPos = transform.position;
    }

    /// <summary>
    /// Reduces the play area corners to an axis-aligned box in rig-local x and z, taking the min
    /// and max of the four corners. Corners at (±1.5, 0, ±1) give left -1.5, right 1.5, bot -1, fwd
    /// 1. Nothing is read unless strict chaperone is on. OVR input uses the OVR boundary, and all
    /// other input uses the SteamVR play area.
    /// </summary>
    public void ReadPlayArea() {
        if (Options.Instance.strictChaperone && InputReader.IsUsingOvr) {
            Vector3[] b = OVRManager.boundary.GetGeometry(OVRBoundary.BoundaryType.PlayArea);
            // The OVR geometry is used only with exactly four points; otherwise the old bounds
            // stay and an error is logged.
            if (b.Length == 4) {
                //Calcs the boundaries
                left = Mathf.Min(b[0].x, b[1].x, b[2].x, b[3].x);
                bot = Mathf.Min(b[0].z, b[1].z, b[2].z, b[3].z);
                right = Mathf.Max(b[0].x, b[1].x, b[2].x, b[3].x);
                fwd = Mathf.Max(b[0].z, b[1].z, b[2].z, b[3].z);
            }
            else {
                Debug.LogError("Play space not calibrated");
            }
        }
        if (Options.Instance.strictChaperone && !InputReader.IsUsingOvr) {
            Valve.VR.HmdQuad_t b = new Valve.VR.HmdQuad_t();
            if (SteamVR_PlayArea.GetBounds(SteamVR_PlayArea.Size.Calibrated, ref b)) {
                // Only this path keeps the corner array, so the editor gizmos appear only with
                // SteamVR.
                bounds = new Vector3[] { new Vector3(b.vCorners0.v0, b.vCorners0.v1, b.vCorners0.v2),
                            new Vector3(b.vCorners1.v0, b.vCorners1.v1, b.vCorners1.v2),
                            new Vector3(b.vCorners2.v0, b.vCorners2.v1, b.vCorners2.v2),
                            new Vector3(b.vCorners3.v0, b.vCorners3.v1, b.vCorners3.v2)};
                //Calcs the boundaries
                left = Mathf.Min(bounds[0].x, bounds[1].x, bounds[2].x, bounds[3].x);
                bot = Mathf.Min(bounds[0].z, bounds[1].z, bounds[2].z, bounds[3].z);
                right = Mathf.Max(bounds[0].x, bounds[1].x, bounds[2].x, bounds[3].x);
                fwd = Mathf.Max(bounds[0].z, bounds[1].z, bounds[2].z, bounds[3].z);
            }
            else {
                Debug.LogError("Play space not calibrated");
            }
        }
    }

    /// <summary>
    /// Measures the rig, not the head, from where it stood at Start.
    /// </summary>
    public float DistanceFromStart() {
        return Vector3.Distance(startPos, transform.position);
    }

    void Update() {
        if (InputReader.LeftApplicationButtonPressDown && Application.isEditor) {
            vrLog.gameObject.SetActive(!vrLog.gameObject.activeSelf);
        }
        if (testPainIRL) {
            testPainIRL = false;
            FeelPainInRealLife(testPainDirection);
        }

        // The chaperone runs only when a text mesh is assigned. It runs before movement, so a
        // pause set here stops movement in the same frame.
        if (chaperoneText != null) {
            RunStrictChaperone();
        }
        // The vignette is left alone during damage recovery. Speed is rig displacement over
        // unscaled time, so walking within the play area does not count.
        if (Options.Instance.comfortVignette && !damageRelay.inDamageRecovery) {
            float speed = (lastPos - transform.position).magnitude / Time.unscaledDeltaTime;
            lastPos = transform.position;
            var vig = eyeCamera.GetComponent<GornVignette>();
            vig.enabled = true;
            // Above 1 unit per second, or during a snap turn, intensity jumps to at least 0.75 and
            // a 0.2 second hold restarts. Once the hold runs out it fades at 2 per second, so 0.75
            // clears in 0.375 seconds.
            if (speed > 1f || rotationInProgress) {
                comfortVignetteRemoveDelay = 0.2f;
                vig.intensity = Mathf.Max(vig.intensity, 0.75f);
            }
            else {
                comfortVignetteRemoveDelay -= Time.deltaTime;
                if (comfortVignetteRemoveDelay < 0f) {
                    vig.intensity = Mathf.MoveTowards(vig.intensity, 0f, Time.deltaTime * 2f);
                }
            }
        }
        if (Options.Instance.rotationHand != RotationHand.None) {
            RunRotation();
        }
        // No movement while time is stopped, as during a chaperone pause.
        if (Time.timeScale > 0f) {
            RunMovement();
        }
    }

    public Camera eyeCamera;
    public UnityStandardAssets.ImageEffects.Grayscale chaperoneGrayScale;
    Vector3 lastPos;
    float comfortVignetteRemoveDelay = 0;

    public PlayerDamageRelay damageRelay;

    Vector3 startPos;
    float movementBoostM = 0;

    private void FixedUpdate() {
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so the boost drifts toward 0.2 at
        // one unit per second of game time from either side.
        movementBoostM = Mathf.MoveTowards(movementBoostM, 0.2f, Time.deltaTime);
    }

    /// <summary>
    /// Any mode not listed falls to default, and the rig does not move.
    /// </summary>
    private void RunMovement() {
        switch (Options.Instance.movementMode) {
            case MovementMode.Gorn:
            case MovementMode.GornTouchpadPress:
                RunPlayerMovementGorn();
                break;
            case MovementMode.InferiorTouchpad:
            case MovementMode.InferiorTouchpadControllerOriented:
                RunPlayerMovementTouchpad();
                break;
            default:

                break;
        }
    }

    /// <summary>
    /// Only the rig position is removed, not its rotation, so the offset stays in world axes.
    /// </summary>
    private Vector3 GetPosRelativeToPlayerBaseTransform(Vector3 worldPosition) {
        return worldPosition - transform.position;
    }

    /// <summary>
    /// These hold the fist gripping the world and its rig-relative position last frame. momentum is
    /// the velocity carried after release, and wasOnGround picks between direct moves and momentum
    /// moves.
    /// </summary>
    private Fist worldGrabbingFist;
    private Vector3 worldGrabBasePos;
    private Vector3 momentum;
    private bool wasOnGround = false;

    /// <summary>
    /// While a move button is held, the rig moves opposite to the hand's motion relative to it. In
    /// a combat scene a new grab starts only at or below floor height. The left hand wins when both
    /// buttons are pressed.
    /// </summary>
    private void RunPlayerMovementGorn() {
        if (worldGrabbingFist == null) {
            if(transform.position.y <= 0f || !GameController.IsInCombatScene){
                if(InputReader.LeftMoveButtonPress) {
                    worldGrabbingFist = handLeft.fist;
                }
                else if(InputReader.RightMoveButtonPress) {
                    worldGrabbingFist = handRight.fist;
                }
                if(worldGrabbingFist != null) {
                    worldGrabBasePos = GetPosRelativeToPlayerBaseTransform(worldGrabbingFist.transform.position);
                    if(worldGrabbingFist.caestusType == CaestusType.Mobility) {
                        // A mobility caestus stops spinning when a grab begins.
                        worldGrabbingFist.mobilityMesh.SetSpeed(0f);
                    }
                }
            }
        }
        if(worldGrabbingFist != null) {
            bool triggerPress = worldGrabbingFist.left ? InputReader.LeftMoveButtonPress : InputReader.RightMoveButtonPress;
            if (triggerPress) {
                // This is how far the hand moved relative to the rig this frame, scaled by the
                // movement multiplier.
                Vector3 diff = GetPosRelativeToPlayerBaseTransform(worldGrabbingFist.transform.position) - worldGrabBasePos;
                diff *= (1f + movementBoostM);

                // Without a mobility caestus or the flight option, vertical motion is dropped.
                // Momentum is then a running average of hand velocity, 0.75 old and 0.25 new, so a
                // release carries the recent swing. With the flight option or a mobility caestus,
                // a grounded grab uses the same average, but an airborne grab adds ten times the
                // displacement as an impulse.
                if(worldGrabbingFist.caestusType != CaestusType.Mobility) {
                    if (!GameController.AreShittyOptionsActiveAndAllowed || !Options.Instance.ShittyOptions.sortofFlightMode) {
                        diff.y = 0f;
                        momentum = momentum * 0.75f + (diff / Time.unscaledDeltaTime) * 0.25f;
                    }
                    else {
                        if (wasOnGround) {
                            momentum = momentum * 0.75f + (diff / Time.unscaledDeltaTime) * 0.25f;
                        }
                        else {
                            momentum += diff * 10;
                        }
                    }
                }
                else {
                    if (wasOnGround) {
                        momentum = momentum * 0.75f + (diff / Time.unscaledDeltaTime) * 0.25f;
                    }
                    else {
                        momentum += diff * 10;
                    }
                }

                // On the ground the hand displacement moves the rig directly. In the air the grab
                // only feeds momentum, and RunMomentum does the moving. Either way the result
                // records whether the rig ended on the floor.
                if (wasOnGround) {
                    wasOnGround = TryMovePlayer(ref diff);
                }
                else {
                    wasOnGround = RunMomentum();
                }

                // Rebasing after the move makes the next frame measure only new hand motion.
                worldGrabBasePos = GetPosRelativeToPlayerBaseTransform(worldGrabbingFist.transform.position);
            }
            else {
                // Letting go ends the grab, and the grab's momentum carries on below in the same
                // frame.
                worldGrabbingFist = null;
            }
        }

        if(worldGrabbingFist == null) {
            RunMomentum();
        }
    }

    /// <summary>
    /// Gravity is subtracted at 0.75 strength because TryMovePlayer subtracts displacements. On
    /// landing, or at any time outside a combat scene, momentum eases toward zero by unscaled delta
    /// times 7.666 per frame, about 0.085 at 90 frames per second. Vertical momentum is then
    /// cleared and mobility spins stop. In flight, mobility meshes spin at a tenth of the momentum
    /// size, 1 for a momentum of 10.
    /// </summary>
    private bool RunMomentum() {
        momentum -= Physics.gravity * Time.unscaledDeltaTime * 0.75f;

        // Cell scenes have no vertical movement at all.
        if (CellController.IsCellScene) {
            momentum.y = 0f;
        }

        Vector3 diff = momentum * Time.unscaledDeltaTime;
        if(TryMovePlayer(ref diff) || !GameController.IsInCombatScene) {
            momentum = Vector3.Lerp(momentum, Vector3.zero, Time.unscaledDeltaTime * 7.666f);
            momentum.y = 0f;
            if (handLeft.fist.caestusType == CaestusType.Mobility) {
                handLeft.fist.mobilityMesh.SetSpeed(0f);
            }
            if (handRight.fist.caestusType == CaestusType.Mobility) {
                handRight.fist.mobilityMesh.SetSpeed(0f);
            }
            return true;
        }
        if (handLeft.fist.caestusType == CaestusType.Mobility) {
            handLeft.fist.mobilityMesh.SetSpeed(momentum.magnitude * 0.1f);
        }
        if (handRight.fist.caestusType == CaestusType.Mobility) {
            handRight.fist.mobilityMesh.SetSpeed(momentum.magnitude * 0.1f);
        }
        return false;
    }

    /// <summary>
    /// Units per second at full stick, before the boost multiplier.
    /// </summary>
    private float trackpadMoveSpeed = 20f;
    /// <summary>
    /// With no rotation hand, both pads add together and the larger one picks the facing hand.
    /// Otherwise the pad of the hand not used for rotation moves the rig; true means left. The
    /// input is clamped to length 1, rotated by the head's or the controller's yaw, and negated
    /// because TryMovePlayer subtracts. Full push at boost 0.2 gives 24 units per second, before
    /// the clamped player size option.
    /// </summary>
    private void RunPlayerMovementTouchpad() {
        Vector2 pos = Vector2.zero;
        bool facingLeft = false;
        switch (Options.Instance.rotationHand) {
            case RotationHand.None:
                pos = InputReader.GetTrackpadPos(true) + InputReader.GetTrackpadPos(false);
                facingLeft = InputReader.GetTrackpadPos(true).magnitude > InputReader.GetTrackpadPos(false).magnitude;
                break;
            case RotationHand.LeftHand:
            case RotationHand.LeftHandSmooth:
                pos = InputReader.GetTrackpadPos(false);
                facingLeft = false;
                break;
            case RotationHand.RightHand:
            case RotationHand.RightHandSmooth:
                pos = InputReader.GetTrackpadPos(true);
                facingLeft = true;
                break;
        }
        pos = Vector2.ClampMagnitude(pos, 1f);
        Vector3 dir = new Vector3(pos.x, 0, pos.y);
        Vector3 diff = Vector3.zero;
        if (Options.Instance.movementMode == MovementMode.InferiorTouchpad) {
            Vector3 fwd = head.transform.forward;
            fwd.y = 0f;
            Matrix4x4 matrix = new Matrix4x4();
            // MultiplyVector ignores translation, so only the flattened head yaw matters.
            matrix.SetTRS(head.transform.position, Quaternion.LookRotation(fwd, Vector3.up), Vector3.one);
            diff = -matrix.MultiplyVector(dir) * trackpadMoveSpeed * Time.unscaledDeltaTime;

        }
        else if (Options.Instance.movementMode == MovementMode.InferiorTouchpadControllerOriented) {
            Vector3 fwd = facingLeft ? handLeft.transform.forward : handRight.transform.forward;
            fwd.y = 0f;
            Matrix4x4 matrix = new Matrix4x4();
            matrix.SetTRS(transform.position, Quaternion.LookRotation(fwd, Vector3.up), Vector3.one);
            diff = -matrix.MultiplyVector(dir) * trackpadMoveSpeed * Time.unscaledDeltaTime;
        }
        // Vertical motion is kept only with the flight option.
        if (!GameController.AreShittyOptionsActiveAndAllowed || !Options.Instance.ShittyOptions.sortofFlightMode) {
            diff.y = 0f;
        }

        if (GameController.AreShittyOptionsActiveAndAllowed) {
            diff *= Mathf.Clamp(Options.Instance.ShittyOptions.PlayerSizeMult, 0.2f, 3f);
        }
        diff *= (1f + movementBoostM);
        TryMovePlayer(ref diff);
    }

    /// <summary>
    /// Pushes the keepaway sphere out of PlayerTerrain colliders at its would-be position, then
    /// moves the rig by minus diff. It returns whether the rig was clamped to the floor. The sphere
    /// radius is scaled by the length of the lossy scale vector. diff is changed in place, so
    /// callers see the corrected step.
    /// </summary>
    private bool TryMovePlayer(ref Vector3 diff) {
        Vector3 pos = transform.position;
        bool onGround = false;
        int mask = 1 << LayerMask.NameToLayer("PlayerTerrain");
        Collider[] overlaps = Physics.OverlapSphere(keepawayCollider.transform.position - diff, keepawayCollider.radius * keepawayCollider.transform.lossyScale.magnitude, mask);
        if (overlaps.Length > 0) {
            foreach (Collider other in overlaps) {
                // The penetration vector points out of the other collider, and subtracting it from
                // diff adds it to the move. Without the flight option only its horizontal part is
                // used, so terrain pushes sideways but not vertically.
                if (Physics.ComputePenetration(keepawayCollider, keepawayCollider.transform.position - diff, keepawayCollider.transform.rotation, other, other.transform.position, other.transform.rotation, out Vector3 vec, out float dist)) {
                    //Check flightMode to stop clipping
                    if (!GameController.AreShittyOptionsActiveAndAllowed || !Options.Instance.ShittyOptions.sortofFlightMode) {
                        vec.y = 0f;
                    }
                    diff -= vec.normalized * dist;
                }
            }
        }
        // A downward or level step that would end below zero stops at zero and counts as ground.
        // For example, y 0.05 with diff.y 0.1 ends at 0 with onGround true. Cell scenes skip this
        // clamp.
        if (diff.y >= 0f && pos.y - diff.y < 0f && !CellController.IsCellScene) {
            pos.y = 0f;
            diff.y = 0f;
            onGround = true;
        }
        pos -= diff;
        transform.position = pos;
        return onGround;
    }

    /// <summary>
    /// Degrees per second for a full smooth turn input.
    /// </summary>
    private float smoothRotationSpeed = 180f;
    /// <summary>
    /// Set while a snap turn runs. It blocks new snap turns and keeps the comfort vignette on.
    /// </summary>
    private bool rotationInProgress = false;
    /// <summary>
    /// When IsUsingOculus is set, snap mode turns 90 degrees once the stick passes ±0.8, then waits
    /// for x to return to exactly zero before the next turn. Smooth mode there removes a 0.1 dead
    /// zone, so x 0.6 turns at 0.5 times 180, or 90 degrees per second. Otherwise a touchpad swipe
    /// is tracked from touch to release, a swipe beyond 0.25 snaps, and pressing the pad cancels
    /// it.
    /// </summary>
    private void RunRotation() {
        bool usingLeft = (Options.Instance.rotationHand == RotationHand.LeftHand || Options.Instance.rotationHand == RotationHand.LeftHandSmooth);
        Vector2 trackPos = InputReader.GetTrackpadPos(usingLeft);
        if(InputReader.IsUsingOculus){
            if(Options.Instance.rotationHand == RotationHand.LeftHand || Options.Instance.rotationHand == RotationHand.RightHand) {
				if (trackPos.x == 0) {
					trackingRotation = false;
					rotationReset = true;

				}
				else if (rotationReset && !rotationInProgress) {
					if (trackPos.x > 0.8f) {
						rotationReset = false;
						rotationInProgress = true;
						StartCoroutine(DoPlayspaceRotation(false));
					}
					if (trackPos.x < -0.8f) {
						rotationReset = false;
						rotationInProgress = true;
						StartCoroutine(DoPlayspaceRotation(true));
					}
				}
            }
            else {
                if(Mathf.Abs(trackPos.x) > 0.1f) {
                    float value = trackPos.x - Mathf.Sign(trackPos.x) * 0.1f;
                    RotatePlayer(value);
                }
            }
        }
        else {
            bool isTouching = usingLeft ? InputReader.LeftTouchpadTouched : InputReader.RightTouchpadTouched;
            bool isPressing = usingLeft ? InputReader.LeftMoveButtonPress : InputReader.RightMoveButtonPress;
            if (isPressing) {
                trackingRotation = false;
            }
            if (isTouching && !wasTouched) {
                trackingRotationFrom = trackPos;
                trackingRotation = true;
            }
            else if(!isTouching && wasTouched) {
                //stop tracking rotation
                if(trackingRotation && !rotationInProgress) {
                    // Uses the position from the last touched frame, not the release frame. A
                    // positive difference turns clockwise seen from above.
                    float diff = lastTrackpadPos.x - trackingRotationFrom.x;
                    print("Touchpad pos: " + (lastTrackpadPos.x) + " Tracking from " + (trackingRotationFrom.x));
                    if (Options.Instance.rotationHand == RotationHand.LeftHand || Options.Instance.rotationHand == RotationHand.RightHand) {
                        if (diff > 0.25f) {
                            rotationInProgress = true;
                            StartCoroutine(DoPlayspaceRotation(false));
                        }
                        else if (diff < -0.25f) {
                            rotationInProgress = true;
                            StartCoroutine(DoPlayspaceRotation(true));
                        }
                    }
                }
            }
            else if (isTouching && wasTouched) {
                if (trackingRotation) {
                    // Smooth mode turns continuously by the offset from the touch point beyond a
                    // 0.25 dead zone.
                    if (Options.Instance.rotationHand == RotationHand.LeftHandSmooth || Options.Instance.rotationHand == RotationHand.RightHandSmooth) {
                        float diff = trackPos.x - trackingRotationFrom.x;
                        if (Mathf.Abs(diff) > 0.25f) {
                            diff -= Mathf.Sign(diff) * 0.25f;
                            RotatePlayer(diff);
                        }
                    }
                }
            }
            wasTouched = isTouching;
            lastTrackpadPos = trackPos;
        }
    }

    /// <summary>
    /// Turns around the head, so the viewer stays in place while the rig swings.
    /// </summary>
    private void RotatePlayer(float amount) {
        transform.RotateAround(head.transform.position, Vector3.up, amount * smoothRotationSpeed * Time.unscaledDeltaTime);
    }

    bool trackingRotation = false;
    Vector2 trackingRotationFrom;
    Vector2 lastTrackpadPos;
    bool wasTouched = false;
    bool rotationReset = false;
    /// <summary>
    /// Turns 90 degrees at 720 degrees per second, about 0.125 seconds. The last step is clamped so
    /// the total is exactly 90, and left gives the negative direction.
    /// </summary>
    private IEnumerator DoPlayspaceRotation(bool left) {
        rotationInProgress = true;
        float rotationLeft = 90;
        while (rotationLeft > 0) {
            float amt = Time.unscaledDeltaTime * 720f;
            transform.RotateAround(head.transform.position, Vector3.up, Mathf.Clamp(amt, 0f, rotationLeft) * (left ? -1 : 1));
            rotationLeft -= amt;
            yield return null;
        }
        rotationInProgress = false;
    }

    /// <summary>
    /// True when a zapping fist's hand model points along a ray that hits the LookTrigger layer
    /// within 100000 units. The left hand is checked first.
    /// </summary>
    internal bool IsZappingEmperor() {
        if (handLeft.fist.IsZapping && Physics.Raycast(handLeft.fist.handModelGameobject.transform.position, handLeft.fist.handModelGameobject.transform.forward, 100000f, 1 << LayerMask.NameToLayer("LookTrigger"))) {
            return true;
        }
        if (handRight.fist.IsZapping && Physics.Raycast(handRight.fist.handModelGameobject.transform.position, handRight.fist.handModelGameobject.transform.forward, 100000f, 1 << LayerMask.NameToLayer("LookTrigger"))) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each frame a hand is outside the box, time pauses, the view turns gray and a three second
    /// countdown restarts. The countdown runs on unscaled time only once both hands are back. On
    /// resume, grab and momentum are cleared so stale input does not move the rig.
    /// </summary>
    private void RunStrictChaperone() {
        bool justStarted = false;
        if (Options.Instance.strictChaperone && (!IsWithinChaperoneBounds(handLeft.transform.position) || !IsWithinChaperoneBounds(handRight.transform.position))) {
            justStarted = inStrictChaperoneMode = true;
            strictChaperoneDelay = 3f;
            Time.timeScale = 0f;
            chaperoneGrayScale.enabled = true;
        }
        if (inStrictChaperoneMode) {
            if (justStarted) {
                chaperoneText.text = "RETURN TO CHAPERONE BOUNDS!\n(Disable Strict Chaperone In Gameplay Options)";
            }
            else {
                strictChaperoneDelay -= Time.unscaledDeltaTime;
                chaperoneText.text = "RESUMING IN " + strictChaperoneDelay.ToString("0.0");
                if (strictChaperoneDelay <= 0f) {
                    inStrictChaperoneMode = false;
                    Time.timeScale = 1f;
                    chaperoneGrayScale.enabled = false;
                    worldGrabbingFist = null;
                    momentum = Vector3.zero;
                }
            }
        }
        else {
            chaperoneText.text = string.Empty;
        }
    }

    /// <summary>
    /// The point is taken into rig-local space because the box is in the rig's tracking space. y is
    /// ignored.
    /// </summary>
    private bool IsWithinChaperoneBounds(Vector3 pos) {
        Vector3 diff = transform.InverseTransformPoint(pos);
        //Checks if its outside of the chaperone bounds
        if (diff.x < left || diff.x > right || diff.z > fwd || diff.z < bot) {
            return false;
        }
        else
            return true;
    }

    private float left;
    private float right;
    private float bot;
    private float fwd;

    void OnDrawGizmos() {

        if (bounds != null) {
            foreach (var b in bounds) {
                Gizmos.DrawSphere(transform.TransformPoint(b), 1f);
            }
        }

    }


    private Vector3[] bounds;

    /// <summary>
    /// One sway at a time: calls made while one runs are ignored.
    /// </summary>
    public void FeelPainInRealLife(Vector3 force) {
        if (!feelingPainInRealLife) {
            feelingPainInRealLife = true;
            StartCoroutine(FeelPainIRL(force));
        }
    }

    /// <summary>
    /// Tilts the rig around an axis along the force, through the head's floor point, at 210 degrees
    /// per second until past 40. It then swings back at 180 per second. It uses scaled time, so it
    /// stalls while time is stopped.
    /// </summary>
    IEnumerator FeelPainIRL(Vector3 force) {
        float haveRotatedAmount = 0f;
        Vector3 dir = force.normalized;
        Quaternion startRotation = transform.rotation;
        float startY = transform.position.y;
        while (haveRotatedAmount <= 40f) {

            Vector3 headPos = head.transform.position;
            headPos.y = 0f;
            transform.RotateAround(headPos, force, Time.deltaTime * 210f);
            haveRotatedAmount += Time.deltaTime * 210f;
            yield return null;
        }
        while (haveRotatedAmount > 0f) {
            Vector3 headPos = head.transform.position;
            headPos.y = 0f;
            transform.RotateAround(headPos, force, -Time.deltaTime * 180f);
            haveRotatedAmount -= Time.deltaTime * 180f;
            yield return null;
        }
        // The rig always ends with the rotation and height it had before the sway, whatever angle
        // is left over from the frame steps.
        transform.rotation = startRotation;

        Vector3 p = transform.position;
        p.y = startY;
        transform.position = p;
        feelingPainInRealLife = false;
    }
    /// <summary>
    /// As an AI target this is always the player, with both arms.
    /// </summary>
    public bool IsPlayer() {
        return true;
    }

    public bool HasRightArm() {
        return true;
    }

    public bool HasLeftArm() {
        return true;
    }

	/// <summary>
	/// Death state comes from the damage relay.
	/// </summary>
	public bool IsDead
	{
		get
		{
			return damageRelay.isDead;
		}
	}
}
