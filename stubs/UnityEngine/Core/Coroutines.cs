// Stand-in for Unity's coroutine handle and yield instructions; the Engine resumes them at Unity's points of the frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Seconds, Fixed, Child }

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal float until;
		internal int frame, tick;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			this.routine = routine;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }
}
