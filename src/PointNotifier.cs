/*
 * Base class for objects that react to being pointed at; the default reaction does nothing.
 */
using UnityEngine;

public class PointNotifier : MonoBehaviour {
    public virtual void YouAreBeingPointedAt() {
    }
}
