/*
 * Draws a debug ray from this object's position each physics frame it is entering or staying in a
 * collision, tinted with the chosen color. The ray points along the contact normals averaged
 * together, and its length is the collision's total impulse magnitude.
 */
using UnityEngine;

public class CollisionTest : MonoBehaviour {
    public Color color;


    void OnCollisionEnter(Collision collision) {
        // Each contact adds its normal times mag / contactCount, so two upward contacts with
        // impulse 4 give a ray of length 4 pointing up. With zero contacts the loop is skipped and
        // the ray has zero length.
        int contactCount = collision.contacts.Length;
        float mag = collision.impulse.magnitude;
        Vector3 avgnorm = Vector3.zero;
        for (int i = 0; i < contactCount; ++i) {
            // add up normals scaled by total impulse
            avgnorm += collision.contacts[i].normal * mag / contactCount;
        }

        Debug.DrawRay(transform.position, avgnorm, color);
    }

    void OnCollisionStay(Collision collision) {
        // Same averaging as on entry, repeated for every frame the contact persists.
        int contactCount = collision.contacts.Length;
        float mag = collision.impulse.magnitude;
        Vector3 avgnorm = Vector3.zero;
        for (int i = 0; i < contactCount; ++i) {
            // add up normals scaled by total impulse
            avgnorm += collision.contacts[i].normal * mag / contactCount;
        }

        Debug.DrawRay(transform.position, avgnorm, color);
    }
}
