// Stand-in for Unity's UnityEngine.RaycastHit: the answer of a physics query.
namespace UnityEngine {
	/// <summary>
	/// Holds a query's hit; transform is the collider's, where Unity gives the attached
	/// rigidbody's.
	/// </summary>
	public struct RaycastHit {
		internal Collider m_Collider;

		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Vector2 textureCoord;
		public Vector2 textureCoord2;

		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}
}
