/*
 * Exposes whether the elevator lever is held and turns its local x rotation into a signed up/down
 * amount for Elevator.
 */
using UnityEngine;

public class ElevatorSwitch : MonoBehaviour {

    Grabbable grab;

    public bool IsGrabbed {
        get {
            if (grab == null) {
                return false;
            }

            return grab.IsGrabbed;
        }
    }

    void Start () {
        grab = GetComponent<Grabbable>();
    }

    public float GetUpDownAmount() {

        // The angle is shifted by 45 and wrapped into 0–360, then scaled by 1/45. For example, x
        // 10 gives 55 and returns -1.22, and x 350 gives 35 and returns -0.78.
        float eulerAngle = (transform.localRotation.eulerAngles.x + 45.0f) % 360.0f;
        if (eulerAngle > 0.0f && eulerAngle < 180.0f) {
            return -eulerAngle / 45.0f;
        } else if (eulerAngle > 180.0f && eulerAngle < 360.0f) {
            return (-(eulerAngle - 360.0f)) / 45.0f;
        } else {
            return -eulerAngle / 45.0f;
        }
    }
}
