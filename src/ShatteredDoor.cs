using UnityEngine;

public class ShatteredDoor : MonoBehaviour
{
		public Vector3 explosionCenter;

		public float explosionForce;

		public float explosionRange;

		private void Start()
		{
				Rigidbody[] componentsInChildren = GetComponentsInChildren<Rigidbody>();
				Rigidbody[] array = componentsInChildren;
				foreach (Rigidbody rigidbody in array)
				{
						// Kinematic pieces receive the force call but stay in place and are never
						// destroyed.
						rigidbody.AddExplosionForce(explosionForce, base.transform.TransformPoint(explosionCenter), explosionRange, 0f, ForceMode.Impulse);
						if (!rigidbody.isKinematic)
						{
								Object.Destroy(rigidbody.gameObject, Random.Range(5f, 15f));
						}
				}
		}
}
