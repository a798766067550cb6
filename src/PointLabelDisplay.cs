/*
 * Shows a label while it is being pointed at and hides it shortly after pointing stops.
 */
using UnityEngine;

public class PointLabelDisplay : PointNotifier {

    float hideDelay = 0.0f;
    public GameObject label;

    void Start() {

    }

    void Update() {
        // The countdown runs only while the timer is not negative, so the label is hidden once and
        // the timer then stays negative.
        if (hideDelay >= 0.0f) {
            hideDelay -= Time.deltaTime;
            if (hideDelay < 0.0f) {
                label.gameObject.SetActive(false);
            }
        }
    }

    public override void YouAreBeingPointedAt() {
        label.gameObject.SetActive(true);
        // Pointing must repeat within 0.1 seconds, or Update hides the label.
        hideDelay = 0.1f;
    }
}
