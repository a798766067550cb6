// Stand-in for Unity's UnityEngine.Plane: a plane through three points, hit by rays.
namespace UnityEngine {
	public struct Plane {
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 a, Vector3 b, Vector3 c) {
			normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			distance = -Vector3.Dot(normal, a);
		}

		public bool Raycast(Ray ray, out float enter) {
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(along, 0f)) {
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}
	}
}
