/*
 * Blows the door's rigidbody pieces apart once at start from explosionCenter, which is given in
 * this object's local space; non-kinematic pieces are destroyed after 5–15 s.
 */
using UnityEngine;

public class ShatteredDoor : MonoBehaviour
{
		public Vector3 explosionCenter;

		public float explosionForce;

		public float explosionRange;

		private void Start()
		{
				Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
				foreach (Rigidbody body in bodies)
				{
						body.AddExplosionForce(explosionForce, base.transform.TransformPoint(explosionCenter), explosionRange, 0f, ForceMode.Impulse);
						if (!body.isKinematic)
						{
								Object.Destroy(body.gameObject, Random.Range(5f, 15f));
						}
				}
		}
}
