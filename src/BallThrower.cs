/*
 * Each left click spawns a ball at this object and throws it toward the cursor, destroying the
 * ball five seconds later.
 */
using UnityEngine;

public class BallThrower : MonoBehaviour {
	public Rigidbody ballPrefab;
	void Update ()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Rigidbody clone = Instantiate(ballPrefab, transform.position, Quaternion.identity);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // The ray direction is unit length, so the impulse is always 160; a heavier prefab
            // launches slower.
            clone.AddForce(ray.direction * 160f, ForceMode.Impulse);
            Destroy(clone.gameObject, 5f);
        }
    }
}
