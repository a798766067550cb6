/*
 * Sets inPointZone on any Fist collider while it is inside this trigger, and clears it on exit.
 */
using UnityEngine;

public class PointTrigger : MonoBehaviour {
    void OnTriggerEnter(Collider col) {
        if (col.GetComponent<Fist>() != null) {
            col.GetComponent<Fist>().inPointZone = true;
        }
    }

    void OnTriggerExit(Collider col) {
        if (col.GetComponent<Fist>() != null) {
            col.GetComponent<Fist>().inPointZone = false;
        }
    }
}
