// Stand-in for Unity's UnityEngine.MonoBehaviour: coroutines, Invoke by name, print; the Engine sends its messages.
using System.Collections;

namespace UnityEngine {
	public partial class MonoBehaviour : Behaviour {
		internal bool m_awoken, m_enableSent, m_started, m_startQueued;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, routine, null); }

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, null, routine); }

		public void StopAllCoroutines() { Engine.StopCoroutines(this, null, null); }

		/// <summary>
		/// This stub has only one-shot Invoke, unlike Unity, whose MonoBehaviour also offers
		/// InvokeRepeating, CancelInvoke and IsInvoking.
		/// </summary>
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }

		public static void print(object message) { Debug.Log(message); }
	}
}
