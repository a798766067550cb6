// Stand-in for Unity's UnityEngine.Collider: a shape whose world bounds answer the physics queries; no contact solving.
namespace UnityEngine {
	/// <summary>
	/// Physics queries read world bounds: the local box scaled by lossyScale, rotated, then wrapped
	/// in an axis-aligned box.
	/// </summary>
	public class Collider : Component {
		bool m_Enabled = true;

		public bool enabled {
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger;
		public PhysicMaterial material;

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		public Bounds bounds { get { return BoundsAt(transform.position, transform.rotation); } }

		/// <summary>
		/// Unlike Unity, which uses the collider's true shape, this gives the closest point on the
		/// bounds.
		/// </summary>
		public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		// The shape in the collider's own space (before scale): a box of this centre and size.
		protected virtual void GetLocalBox(out Vector3 center, out Vector3 size) {
			center = Vector3.zero;
			size = Vector3.zero;
		}

		internal virtual Bounds BoundsAt(Vector3 position, Quaternion rotation) {
			Vector3 center, size;
			GetLocalBox(out center, out size);
			Vector3 scale = transform.lossyScale;
			Vector3 half = Vector3.Scale(size * 0.5f, scale);
			Vector3 r = rotation * new Vector3(half.x, 0f, 0f), u = rotation * new Vector3(0f, half.y, 0f), f = rotation * new Vector3(0f, 0f, half.z);
			Vector3 extents = new Vector3(
				Mathf.Abs(r.x) + Mathf.Abs(u.x) + Mathf.Abs(f.x),
				Mathf.Abs(r.y) + Mathf.Abs(u.y) + Mathf.Abs(f.y),
				Mathf.Abs(r.z) + Mathf.Abs(u.z) + Mathf.Abs(f.z));
			Bounds b = new Bounds();
			b.center = position + rotation * Vector3.Scale(center, scale);
			b.extents = extents;
			return b;
		}

		internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }
	}
}
