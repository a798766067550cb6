/*
 * Scatters the Gib pieces under this object once, at start. Each piece gets an impulse explosion
 * from a randomly jittered centre, taken from explosionCenterTransform or else this object, plus
 * the hit impulse. A piece gets a blood trail with chance gibTrailProbability and is destroyed
 * after 15–25 s unless doNotAutodestruct is set; the holder itself goes after 25 s.
 */
using UnityEngine;

public class GibHolder : MonoBehaviour
{
		private float explosionForce = 50f;

		private float explosionRadius = 65f;

		public Vector3 hitForce;

		public Vector3 hitPoint;

		public Transform explosionCenterTransform;

		public float gibTrailProbability = 0.3f;

		private void Start()
		{
				Gib[] gibs = GetComponentsInChildren<Gib>();
				Vector3 explosionCenter = base.transform.position;
				if (explosionCenterTransform != null)
				{
						explosionCenter = explosionCenterTransform.position;
				}
				foreach (Gib gib in gibs)
				{
						Vector3 position = gib.rigidbody.position;
						Extensions.DoNothing(position);
						gib.rigidbody.AddExplosionForce(explosionForce, explosionCenter + Random.insideUnitSphere, explosionRadius, 0.5f, ForceMode.Impulse);
						// The hit impulse is capped at 15, which is 30% of explosionForce, and is
						// applied at hitPoint, so it also adds spin.
						gib.rigidbody.AddForceAtPosition(Vector3.ClampMagnitude(hitForce, explosionForce * 0.3f), hitPoint, ForceMode.Impulse);
						if (Random.value < gibTrailProbability)
						{
								BloodController.AddGibTrail(gib.transform);
						}
						if (!gib.doNotAutodestruct)
						{
								Object.Destroy(gib.gameObject, Random.Range(15f, 25f));
						}
				}
				Object.Destroy(base.gameObject, 25f);
		}

		private void Update()
		{
		}
}
