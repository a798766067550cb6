// Stand-in for Unity's UnityEngine.Joint: keeps the values the game sets; the load and the break come from the host or a test.
namespace UnityEngine {
	public class Joint : Component {
		Rigidbody m_ConnectedBody;
		Vector3 m_Anchor;
		Vector3 m_ConnectedAnchor;
		bool m_AutoConfigureConnectedAnchor = true;
		Vector3 m_CurrentForce;
		Vector3 m_CurrentTorque;

		public Vector3 axis = Vector3.right;
		public float breakForce = Mathf.Infinity;
		public float breakTorque = Mathf.Infinity;
		public float massScale = 1f;
		public float connectedMassScale = 1f;

		public Rigidbody connectedBody {
			get { return m_ConnectedBody; }
			set {
				m_ConnectedBody = value;
				ConfigureConnectedAnchor();
			}
		}

		public Vector3 anchor {
			get { return m_Anchor; }
			set {
				m_Anchor = value;
				ConfigureConnectedAnchor();
			}
		}

		public Vector3 connectedAnchor {
			get { return m_ConnectedAnchor; }
			set { m_ConnectedAnchor = value; }
		}

		public bool autoConfigureConnectedAnchor {
			get { return m_AutoConfigureConnectedAnchor; }
			set {
				m_AutoConfigureConnectedAnchor = value;
				ConfigureConnectedAnchor();
			}
		}

		public Vector3 currentForce { get { return m_CurrentForce; } }
		public Vector3 currentTorque { get { return m_CurrentTorque; } }

		// Host/test entry point: the load the physics engine would measure this step. Past breakForce or breakTorque the joint breaks.
		public void SimulateLoad(Vector3 force, Vector3 torque) {
			m_CurrentForce = force;
			m_CurrentTorque = torque;
			if (force.magnitude > breakForce || torque.magnitude > breakTorque) SimulateBreak();
		}

		// Host/test entry point: breaks the joint as Unity does: OnJointBreak(force) to its GameObject, then the joint is destroyed.
		public void SimulateBreak() {
			float force = m_CurrentForce.magnitude > 0f ? m_CurrentForce.magnitude : breakForce;
			Engine.SendToAll(gameObject, "OnJointBreak", force);
			Destroy(this);
		}

		void ConfigureConnectedAnchor() {
			if (!m_AutoConfigureConnectedAnchor) return;
			Vector3 world = transform.TransformPoint(m_Anchor);
			m_ConnectedAnchor = m_ConnectedBody != null ? m_ConnectedBody.transform.InverseTransformPoint(world) : world;
		}
	}
}
