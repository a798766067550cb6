// Stand-in for Unity's UnityEngine.SphereCollider: a sphere given by centre and radius in local space.
namespace UnityEngine {
	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;

		internal override Bounds BoundsAt(Vector3 position, Quaternion rotation) {
			Vector3 scale = transform.lossyScale;
			float r = radius * MaxAbs(scale);
			return new Bounds(position + rotation * Vector3.Scale(center, scale), new Vector3(r, r, r) * 2f);
		}
	}
}
