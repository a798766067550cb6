/*
 * Moves the elevator platform up and down each physics step, using either the grabbed lever's tilt
 * or an automatic target stop. UpdateFloorAccess rebuilds the reachable stops from floorStops. It
 * drops floors whose FloorBlocker is still locked, adds the options stop when custom mode is
 * unlocked, and recomputes the lowest and highest y the lever may reach. FixedUpdate reads the
 * lever, moves and clamps the platform, and drives audio volume, pitch and gears. When motion ends
 * with snapToFloor set, it picks the nearest stop in the last lever direction as targetStop and
 * glides there on later steps. Start calls UpdateFloorAccess once so the limits are set.
 */
using System.Collections.Generic;
using LansaTor;
using UnityEngine;

public class Elevator : MonoBehaviour {

    public bool snapToFloor;
    public List<ElevatorFloorStop> floorStops;
    public ElevatorFloorStop shittyOptionsStop;
    ElevatorFloorStop currentFloor;
    public ElevatorSwitch elevatorSwitch;
    public Transform elevatorFinger;
    public GvrAudioSource audioSource;
    public float maxSpeed;
    public Transform[] forwardTurningGears;
    public Transform[] backwardTurningGears;

    public FloorBlocker secondFloorBlocker;
    public FloorBlocker thirdFloorBlocker;

    Player player;

    public float playerUseDistance = 25.0f;

    /// <summary>
    /// Stops the platform may currently reach. UpdateFloorAccess rebuilds this as a copy of
    /// floorStops, so the inspector list itself is not edited.
    /// </summary>
    List<ElevatorFloorStop> availableFloorStops;

    /// <summary>
    /// In the editor this is set from the arrow keys; a nonzero value is treated like a grabbed
    /// lever in FixedUpdate.
    /// </summary>
    float testSwitchAngle;

    /// <summary>
    /// Stop the platform drives to on its own after a snap; null while the lever is in direct
    /// control or once the stop is reached.
    /// </summary>
    Transform targetStop = null;

    /// <summary>
    /// Compared across steps to find the first step after motion ends, which triggers the clunk
    /// sound and the snap search.
    /// </summary>
    bool movedThisFrame;
    bool movedLastFrame;
    /// <summary>
    /// Sign of the last lever value used for direct control, 0 after a stop; the snap search
    /// considers only stops on that side of the platform.
    /// </summary>
    float lastSwitchDirection;

    /// <summary>
    /// Highest and lowest y among the available stops; direct lever motion is clamped to this
    /// range.
    /// </summary>
    float topPosition;
    float bottomPosition;

    private void Awake() {
        // Filled here so Start can read the first stop before UpdateFloorAccess has run.
        availableFloorStops = new List<ElevatorFloorStop>(floorStops);
    }

    void Start () {
        currentFloor = availableFloorStops[0];
        player = FindObjectOfType<Player>();
        UpdateFloorAccess();
	}

    public void UpdateFloorAccess() {
        // Rebuilt from scratch on every call, so a floor whose blocker has unlocked since the last
        // call comes back.
        availableFloorStops = new List<ElevatorFloorStop>(floorStops);

        // Second floor
        secondFloorBlocker.UpdateLockState();
        if (secondFloorBlocker.IsLocked) {
            // Matches by the stop Transform; if no entry uses the blocked floor, nothing is
            // removed.
            ElevatorFloorStop floorToRemove = availableFloorStops.Find((s) => { return s.stop == secondFloorBlocker.blockedFloor; });
            if (floorToRemove != null) {
                availableFloorStops.Remove(floorToRemove);
            }
        }

        // Third floor
        thirdFloorBlocker.UpdateLockState();
        if (thirdFloorBlocker.IsLocked) {
            ElevatorFloorStop floorToRemove = availableFloorStops.Find((s) => { return s.stop == thirdFloorBlocker.blockedFloor; });
            if (floorToRemove != null) {
                availableFloorStops.Remove(floorToRemove);
            }
        }

        // Add in the options floor
        if (MetagameController.IsCustomModeUnlocked || MetagameController.Config.forceUnlockCustomGameMode) {
            availableFloorStops.Add(shittyOptionsStop);
        }

        // The sentinels sit outside any expected range so the first stop sets both values; e.g.
        // stops at y 0, 12 and 24 give bottom 0 and top 24.
        topPosition = -10000f;
        bottomPosition = 10000f;

        for (int i = 0; i < availableFloorStops.Count; i++) {
            if (availableFloorStops[i].stop.position.y > topPosition) {
                topPosition = availableFloorStops[i].stop.position.y;
            }

            if (availableFloorStops[i].stop.position.y < bottomPosition) {
                bottomPosition = availableFloorStops[i].stop.position.y;
            }
        }

    }

    private void FixedUpdate() {
        float bottomToTopProgress = Mathf.InverseLerp(bottomPosition, topPosition, transform.position.y);

        // In the editor the arrow keys drive the lever joint to ±45 degrees, or back to 0 when
        // released.
        if (Application.isEditor) {
            ConfigurableJoint cj = elevatorSwitch.GetComponent<ConfigurableJoint>();
            if (Input.GetKey(KeyCode.UpArrow)) {
                testSwitchAngle = 45.0f;
            } else if (Input.GetKey(KeyCode.DownArrow)) {
                testSwitchAngle = -45.0f;
            } else {
                testSwitchAngle = 0.0f;
            }
            cj.targetRotation = Quaternion.Euler(testSwitchAngle, 0.0f, 0.0f);
        }

        if (CanPlayerUseLever()) {
            // Motion is handled only while the lever is held, an arrow key is down, or a snap
            // target is pending; otherwise the audio is silenced.
            if (elevatorSwitch.IsGrabbed || testSwitchAngle != 0.0f || targetStop != null) {
                float upDownAmount = elevatorSwitch.GetUpDownAmount();

                // Direct control cancels any pending snap target and records its direction for the
                // next snap.
                if (elevatorSwitch.IsGrabbed || testSwitchAngle != 0.0f) {
                    lastSwitchDirection = Mathf.Sign(upDownAmount);
                    targetStop = null;
                }

                if (targetStop != null) {
                    // Arrival test; MoveTowards below lands exactly on the stop's y, so this
                    // equality check is reached.
                    if (Mathf.Approximately(transform.position.y - targetStop.position.y, 0.0f)) {
                        targetStop = null;
                        SoundController.PlaySoundEffect("ElevatorOut", 0.5f, audioSource.transform.position);
                    }

                    if (targetStop != null) {
                        // Replaces the lever reading with ±1 toward the stop, so audio and gears
                        // act as if the lever were fully tilted.
                        upDownAmount = Mathf.Sign(targetStop.position.y - transform.position.y);
                    }

                }

                // Dead zone: readings under 0.2 in size count as centred, e.g. 0.15 produces no
                // motion.
                if (Mathf.Abs(upDownAmount) < 0.2f) {
                    upDownAmount = 0.0f;
                }

                Vector3 newPos = transform.position;

                if (targetStop != null) {
                    newPos.y = Mathf.MoveTowards(newPos.y, targetStop.position.y, maxSpeed * Time.deltaTime);
                } else {
                    // Speed scales with tilt: with maxSpeed 10 and upDownAmount 0.5, the platform
                    // moves 5 units per second.
                    newPos = newPos + (Vector3.up * maxSpeed * Time.deltaTime * upDownAmount);
                    newPos.y = Mathf.Clamp(newPos.y, bottomPosition, topPosition);
                }

                float moveDistance = Mathf.Abs(transform.position.y - newPos.y);
                float movementAmount = Mathf.Abs(upDownAmount);

                // Less than 0.01 units of movement counts as stopped, e.g. when pushing against
                // the clamp at the top, so volume falls to zero.
                if (moveDistance > 0.01f) {
                    movedThisFrame = true;
                } else {
                    movedThisFrame = false;
                    movementAmount = 0.0f;
                }

                transform.position = newPos;
                // Volume runs from 0 to 0.5 and pitch from 0.8 to 1.2 with the size of the lever
                // tilt.
                audioSource.volume = movementAmount * 0.5f;
                audioSource.pitch = Mathf.Lerp(0.8f, 1.2f, movementAmount);

                if (movedThisFrame) {
                    for (int i = 0; i < forwardTurningGears.Length; i++) {
                        // Each gear turns by twice upDownAmount in degrees per step about world z;
                        // the backward set turns the opposite way.
                        forwardTurningGears[i].Rotate(Vector3.forward, upDownAmount * 2.0f, Space.World);
                    }
                    for (int i = 0; i < backwardTurningGears.Length; i++) {
                        backwardTurningGears[i].Rotate(Vector3.forward, -upDownAmount * 2.0f, Space.World);
                    }
                }
            } else {
                movedThisFrame = false;
                audioSource.volume = 0.0f;
            }
        } else {
            movedThisFrame = false;
            audioSource.volume = 0.0f;
        }

        // Runs once, on the first step the platform stops after moving.
        if (movedLastFrame && !movedThisFrame) {
            //Stop moving - play a clunk sound
            if (!snapToFloor)
                SoundController.PlaySoundEffect("ElevatorOut", Mathf.Abs(elevatorSwitch.GetUpDownAmount()) * 0.5f, audioSource.transform.position);

            if (snapToFloor) {
                float closestDistance = 100000f;
                targetStop = null;

                for (int i = 0; i < availableFloorStops.Count; i++) {
                    // Only stops on the side of the last lever direction qualify. If none qualify,
                    // targetStop stays null and the platform rests where it is.
                    if (Mathf.Sign(availableFloorStops[i].stop.position.y - transform.position.y) == lastSwitchDirection) {
                        float distance = Vector3.Distance(transform.position, availableFloorStops[i].stop.position);
                        // The comparison uses <=, so on a tie the later stop in the list wins.
                        if (distance <= closestDistance) {
                            closestDistance = distance;
                            targetStop = availableFloorStops[i].stop;
                        }
                    }
                }


            }

            // Cleared so a later stop does not reuse an old direction.
            lastSwitchDirection = 0.0f;
        }

        movedLastFrame = movedThisFrame;
    }

    /// <summary>
    /// Measures the head's horizontal distance from the world origin, ignoring height; e.g. a head
    /// at x 15, z 20 is 25 away and is still allowed. If no Player was found, use is always
    /// allowed.
    /// </summary>
    bool CanPlayerUseLever() {
        // Don't let the player use it while they're standing over the top of it.
        if (player != null) {
            Vector3 playerPos = new Vector3(player.head.position.x, 0.0f, player.head.position.z);
            // magnitude is the plain distance, not its square, so playerUseDistance is in world
            // units.
            float distance = playerPos.magnitude;
            if (distance > playerUseDistance) {
                return false;
            }
        }

        return true;
    }
}
