/*
 * Pushes this object out of any collider on the "PlayerTerrain" layer that overlaps its sphere
 * collider, once per frame. Holding the 0 key moves it forward so the push-out can be watched
 * against terrain.
 */
using UnityEngine;

public class DepenetrationTest : MonoBehaviour {
    SphereCollider keepawayCollider;


    void Start() {
        // The sphere must be on this same GameObject, because Update moves this transform and
        // reads the sphere's transform expecting them to be the same.
        keepawayCollider = GetComponent<SphereCollider>();
    }

    void Update() {
        if (Input.GetKey(KeyCode.Alpha0)) {
            // Moves one unit per second along the object's own forward axis.
            transform.Translate(Vector3.forward * Time.deltaTime, Space.Self);
        }

        // The mask is a single bit shifted by the layer index, so only colliders on that one layer
        // are returned.
        Collider[] collisions = Physics.OverlapSphere(keepawayCollider.transform.position, keepawayCollider.radius, 1 << LayerMask.NameToLayer("PlayerTerrain"));
        if (collisions.Length > 0) {
            foreach (Collider col in collisions) {
                Vector3 direction;
                float distance;
                // On overlap, direction and distance give the smallest move that separates the
                // sphere from col. Because the sphere shares this transform, each push-out is
                // already applied when the next collider is tested.
                if (Physics.ComputePenetration(keepawayCollider, keepawayCollider.transform.position, keepawayCollider.transform.rotation,
                    col, col.transform.position, col.transform.rotation, out direction, out distance)) {

                    print(distance);
                    Debug.DrawLine(transform.position, transform.position + direction * distance);
                    transform.position += direction * distance;
                }
            }
        }
    }
}
