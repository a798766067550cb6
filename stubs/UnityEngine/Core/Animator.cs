// Stand-in for Unity's UnityEngine.Animator: keeps parameters and the state played; animation events are registered by the scene.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly Dictionary<string, int> triggerCounts = new Dictionary<string, int>();
		readonly Dictionary<string, KeyValuePair<string, float>> events = new Dictionary<string, KeyValuePair<string, float>>();

		public string playedState { get; private set; }

		public float speed { get; set; } = 1f;

		public static int StringToHash(string name) {
			unchecked {
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void Play(string stateName) { Play(stateName, -1, 0f); }

		public void Play(string stateName, int layer, float normalizedTime) {
			playedState = stateName;
			Fire(stateName);
		}

		public void SetTrigger(string name) {
			int n;
			triggerCounts.TryGetValue(name, out n);
			triggerCounts[name] = n + 1;
			Fire(name);
		}

		public void SetFloat(int id, float value) { }

		public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }

		// Scene/test entry points.
		public bool GetBool(string name) {
			bool v;
			return bools.TryGetValue(StringToHash(name), out v) && v;
		}

		public int TimesTriggered(string name) {
			int n;
			return triggerCounts.TryGetValue(name, out n) ? n : 0;
		}

		// When the trigger is set or the state played, the GameObject gets `message` after `delay` seconds of game time
		// (the animation event of that clip), if the Animator is then enabled and active.
		public void AddEvent(string triggerOrState, string message, float delay = 0f) {
			events[triggerOrState] = new KeyValuePair<string, float>(message, delay);
		}

		void Fire(string name) {
			KeyValuePair<string, float> e;
			if (events.TryGetValue(name, out e)) Engine.AddAnimationEvent(this, e.Key, e.Value);
		}
	}
}
