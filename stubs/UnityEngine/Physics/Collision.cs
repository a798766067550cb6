// Stand-in for Unity's UnityEngine.Collision: what OnCollisionEnter/Stay/Exit receive; made by Physics.SimulateCollision.
namespace UnityEngine {
	public class Collision {
		internal Collider m_Collider;
		internal Vector3 m_RelativeVelocity;
		internal Vector3 m_Impulse;
		internal ContactPoint[] m_Contacts;

		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public GameObject gameObject {
			get {
				Rigidbody body = rigidbody;
				return body != null ? body.gameObject : (m_Collider != null ? m_Collider.gameObject : null);
			}
		}
		public Transform transform {
			get {
				GameObject go = gameObject;
				return go != null ? go.transform : null;
			}
		}
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public Vector3 impulse { get { return m_Impulse; } }
		/// <summary>
		/// Gives back the stored array itself, so a caller that edits it changes this Collision;
		/// Unity's contacts returns a new array on each read.
		/// </summary>
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}
}
