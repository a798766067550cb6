// Stand-in for Unity's UnityEngine.GameObject: components, hierarchy through its Transform, active state, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public partial class GameObject : Object {
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_template;
		internal bool m_dontDestroyOnLoad;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			m_template = Engine.PrefabDepth > 0;
			base.SetName(name);
			m_transform = new Transform();
			Attach(m_transform);
			Engine.Register(this);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is kept as the layer in this stub, while Unity logs an error for a layer outside
		/// 0 to 31.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
		/// in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = m_transform; t != null; t = t.m_parent) {
					if (!t.m_gameObject.m_activeSelf) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value) {
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (was && !now) Engine.Deactivate(this);
			else if (!was && now) Engine.Activate(this);
		}

		internal void Attach(Component c) {
			c.m_gameObject = this;
			m_components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) {
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Serializer.InitFields(c);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		internal Component GetComponent(Type type) {
			foreach (Component c in m_components) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components) {
				if (c is T) list.Add((T)(object)c);
			}
			foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, includeInactive, list);
		}

		public T GetComponentInParent<T>() {
			for (Transform t = m_transform; t != null; t = t.m_parent) {
				if (!t.m_gameObject.activeInHierarchy) continue;
				foreach (Component c in t.m_gameObject.m_components) {
					if (c is T) return (T)(object)c;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!activeInHierarchy || m_template) return;
			if (!Engine.SendToAll(this, methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
