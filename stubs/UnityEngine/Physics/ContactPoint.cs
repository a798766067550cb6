// Stand-in for Unity's UnityEngine.ContactPoint: one point of a delivered collision.
namespace UnityEngine {
	public struct ContactPoint {
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_ThisCollider;

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_ThisCollider; } }
	}
}
