/*
 * On Start, pushes each child rigidbody of the broken armor outward from breakPoint, destroys each
 * piece after 5 to 15 seconds and the root after 15.
 */
using UnityEngine;

public class ShatteredArmor : MonoBehaviour
{
	public Vector3 breakVector;
	public Vector3 breakPoint;

	void Start()
	{
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>())
		{
			Vector3 bodyPos = body.position;
			bodyPos = Vector3.Lerp(bodyPos, bodyPos, 1.0f);
			// Magnitude 40 with random 0.5 gives 20; random 0.1 gives 4, clamped up to 5.
			float force = Mathf.Clamp (breakVector.magnitude * Random.value, 5f, 105f);
			body.AddExplosionForce(force, breakPoint, 25f, 0.0f, ForceMode.VelocityChange);

			Destroy(body.gameObject, Random.Range(5f, 15f));
		}

		Destroy(gameObject, 15.0f);
	}
}
