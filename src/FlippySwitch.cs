/*
 * Reports a lever as on from its local x rotation. On each off-to-on change it plays a click and
 * sends SwitchPulled, passing itself, to notifyOnPull.
 */
using LansaTor;
using UnityEngine;

public class FlippySwitch : MonoBehaviour {

    bool wasOn = false;

    public bool IsOn {
        get {
            return transform.localRotation.eulerAngles.x < -10.0f || transform.localRotation.eulerAngles.x > 180.0f;
        }
    }

    public GameObject notifyOnPull;

    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    float lastSoundTime = 0.0f;

    private void FixedUpdate() {
        // The click plays at most once per second, however often the switch flips.
        if (wasOn != IsOn && IsOn && Time.time - lastSoundTime > 1.0f) {
            lastSoundTime = Time.time;
            SoundController.PlaySoundEffect("LeverIn", 0.5f, transform.position, 128);
        }

        if (IsOn && !wasOn && notifyOnPull != null) {
            // Outside the editor, only a pull made while the lever is grabbed notifies the
            // listener.
            if (GetComponent<Grabbable>().IsGrabbed || Application.isEditor) {
                notifyOnPull.SendMessage("SwitchPulled", this);
            }
        }
        wasOn = IsOn;

    }
}
