// Stand-in for Unity's UnityEngine.Rigidbody: keeps the values the game sets; impulses change velocity, continuous forces (integrated by a simulation this stand-in doesn't run) do not.
namespace UnityEngine {
	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public bool isKinematic;
		public bool useGravity = true;
		public Vector3 centerOfMass;

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation {
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 ClosestPointOnBounds(Vector3 position) {
			bool any = false;
			Bounds all = new Bounds(this.position, Vector3.zero);
			foreach (Collider c in GetComponentsInChildren<Collider>()) {
				if (!c.enabled || c.attachedRigidbody != this) continue;
				if (any) {
					all.Encapsulate(c.bounds.min);
					all.Encapsulate(c.bounds.max);
				} else {
					all = c.bounds;
				}
				any = true;
			}
			return all.ClosestPoint(position);
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			velocity += VelocityChange(force, mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			// position is ignored, so no spin is added; Unity's AddForceAtPosition also adds
			// torque when the point is off the centre of mass.
			velocity += VelocityChange(force, mode);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			// For Impulse the torque is divided by mass, where Unity scales it by the inverse
			// inertia tensor.
			angularVelocity += VelocityChange(transform.TransformDirection(torque), mode);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) {
			Vector3 centre = worldCenterOfMass;
			float distance = Vector3.Distance(centre, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius) return;
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			Vector3 direction = (centre - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			AddForce(direction * explosionForce * falloff, mode);
		}

		Vector3 VelocityChange(Vector3 force, ForceMode mode) {
			switch (mode) {
				case ForceMode.Impulse: return force / (mass > 0f ? mass : 1f);
				case ForceMode.VelocityChange: return force;
				default: return Vector3.zero;
			}
		}
	}
}
