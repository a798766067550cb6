// Stand-in for Unity's player loop: the entry points for the host and tests (scenes, prefabs, frames), and the messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Engine {
		sealed class Delayed {
			public MonoBehaviour owner;
			public Animator animator;
			public string message;
			public float at;
			public int frame;
		}

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Delayed> delayed = new List<Delayed>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		static string pendingScene;
		static double fixedAccumulator;
		static int tick;
		internal static int building, PrefabDepth;
		internal static Scene ActiveScene;

		/// <summary>Every line Debug.Log* wrote since the last Reset.</summary>
		public static readonly List<string> LogLines = new List<string>();

		/// <summary>Exceptions thrown by messages, coroutines and invokes since the last Reset (logged and swallowed, as Unity does).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>Whether log lines are also written to standard output.</summary>
		public static bool EchoLog = true;

		/// <summary>True once Application.Quit was called; Run stops there.</summary>
		public static bool IsQuitting { get; internal set; }

		public static void RegisterScene(string name, Action build) {
			if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
			scenes[name] = build;
		}

		/// <summary>A fresh world: every object destroyed (OnDisable/OnDestroy sent), time, input, gravity and Random reset; scene registrations kept.</summary>
		public static void Reset(string persistentDataPath, int randomSeed = 0) {
			foreach (GameObject go in objects.ToArray()) {
				if (!go.m_destroyed && go.transform.m_parent == null) DestroyNow(go);
			}
			objects.Clear();
			behaviours.Clear();
			pendingStarts.Clear();
			coroutines.Clear();
			delayed.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			fixedAccumulator = 0;
			building = PrefabDepth = 0;
			ActiveScene = new Scene();
			Time.Reset();
			Input.Reset();
			GUILayout.Reset();
			Random.InitState(randomSeed);
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			Application.persistentDataPath = persistentDataPath;
			IsQuitting = false;
			LogLines.Clear();
			Exceptions.Clear();
		}

		/// <summary>Loads a registered scene at once: objects not DontDestroyOnLoad are destroyed, the scene is built, then Awake/OnEnable run.</summary>
		public static void LoadSceneNow(string name) {
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject go in objects.ToArray()) {
				if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
			}
			ActiveScene = new Scene { name = name, buildIndex = sceneOrder.IndexOf(name) };
			Time.levelStart = Time.scaledTime;
			building++;
			try {
				build();
			} finally {
				building--;
			}
			foreach (GameObject go in objects.ToArray()) {
				if (!go.m_destroyed && go.transform.m_parent == null && go.activeInHierarchy) Activate(go);
			}
		}

		/// <summary>Builds a prefab template: every GameObject created inside `build` is an asset that never gets messages.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build) {
			PrefabDepth++;
			try {
				GameObject root = new GameObject(name);
				build(root);
				return root;
			} finally {
				PrefabDepth--;
			}
		}

		/// <summary>One frame: input edges, Start, fixed steps (FixedUpdate), Update, Invoke, coroutines, LateUpdate, OnGUI, destroys, scene load.</summary>
		public static void Step() {
			Time.frameCount++;
			Time.unscaled += Time.FrameLength;
			Time.frameDelta = Time.FrameLength * Time.timeScale;
			Time.scaledTime += Time.frameDelta;
			Input.BeginFrame();
			RunStarts();
			fixedAccumulator += Time.frameDelta;
			// Every owed fixed step runs in this frame, with no cap like Unity's
			// Time.maximumDeltaTime.
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5) {
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedStepTime += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try {
					RunStarts();
					SendToBehaviours("FixedUpdate");
					ResumeCoroutines(true);
				} finally {
					Time.inFixedStep = false;
				}
			}
			RunStarts();
			SendToBehaviours("Update");
			RunDelayed();
			ResumeCoroutines(false);
			SendToBehaviours("LateUpdate");
			// OnGUI is sent once per frame here; Unity calls it several times a frame, once for
			// each GUI event.
			SendToBehaviours("OnGUI");
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(d => Time.time >= d.Value);
			destroyQueue.RemoveAll(d => Time.time >= d.Value);
			foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
			behaviours.RemoveAll(b => b.m_destroyed);
			objects.RemoveAll(o => o.m_destroyed);
			if (pendingScene != null) {
				string name = pendingScene;
				pendingScene = null;
				LoadSceneNow(name);
			}
		}

		public static void Run(int frames) {
			for (int i = 0; i < frames && !IsQuitting; i++) Step();
		}

		public static void RunSeconds(float seconds) { Run((int)Math.Ceiling(seconds / Time.FrameLength - 1e-3)); }

		/// <summary>Steps until `condition` holds (checked after each frame) or `maxSeconds` of frames ran; returns whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds) {
			int frames = (int)Math.Ceiling(maxSeconds / Time.FrameLength);
			for (int i = 0; i < frames && !IsQuitting; i++) {
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		internal static void WriteLog(string prefix, object message) {
			string line = prefix + (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
			LogLines.Add(line);
			if (EchoLog) Console.Out.WriteLine(line);
		}

		internal static void RemoveRef<T>(List<T> list, T item) where T : class {
			for (int i = 0; i < list.Count; i++) {
				if (ReferenceEquals(list[i], item)) {
					list.RemoveAt(i);
					return;
				}
			}
		}

		internal static void RequestScene(string name) { pendingScene = name; }

		internal static void RequestScene(int index) {
			if (index >= 0 && index < sceneOrder.Count) pendingScene = sceneOrder[index];
			else Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
		}

		internal static IEnumerable<Object> FindLive(Type type) {
			foreach (GameObject go in objects.ToArray()) {
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_components.ToArray()) {
					if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			}
		}

		internal static void Register(GameObject go) {
			if (!go.m_template) objects.Add(go);
		}

		internal static void ComponentAdded(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.m_gameObject.m_template) return;
			behaviours.Add(mb);
			if (building == 0 && c.m_gameObject.activeInHierarchy) Wake(mb);
		}

		internal static void Activate(GameObject go) {
			if (building > 0 || go.m_template || go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Wake(mb);
			}
			foreach (Transform t in go.transform.m_children.ToArray()) {
				if (t.m_gameObject.m_activeSelf) Activate(t.m_gameObject);
			}
		}

		static void Wake(MonoBehaviour mb) {
			if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) return;
			if (!mb.m_awoken) {
				mb.m_awoken = true;
				Call(mb, "Awake", null);
			}
			if (mb.m_enabled && !mb.m_enableSent && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) {
				mb.m_enableSent = true;
				Call(mb, "OnEnable", null);
			}
			if (mb.m_enableSent && !mb.m_started && !mb.m_startQueued) {
				mb.m_startQueued = true;
				pendingStarts.Add(mb);
			}
		}

		internal static void Deactivate(GameObject go) {
			if (go.m_template) return;
			foreach (Component c in go.m_components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_enableSent) {
					StopCoroutines(mb, null, null);
					Disable(mb);
				}
			}
			foreach (Transform t in go.transform.m_children.ToArray()) {
				if (t.m_gameObject.m_activeSelf) Deactivate(t.m_gameObject);
			}
		}

		static void Disable(MonoBehaviour mb) {
			mb.m_enableSent = false;
			Call(mb, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b) {
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || ReferenceEquals(mb.m_gameObject, null) || mb.m_gameObject.m_template || building > 0) return;
			if (mb.m_enabled) Wake(mb);
			else if (mb.m_enableSent) Disable(mb);
		}

		static void RunStarts() {
			while (pendingStarts.Count > 0) {
				MonoBehaviour[] batch = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (MonoBehaviour mb in batch) {
					mb.m_startQueued = false;
					if (mb.m_destroyed || mb.m_started || !mb.m_enableSent) continue;
					mb.m_started = true;
					Call(mb, "Start", null);
				}
			}
		}

		static void SendToBehaviours(string message) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.m_started && mb.m_enableSent && !mb.m_destroyed) Call(mb, message, null);
			}
		}

		internal static void QueueDestroy(Object o, float t) {
			destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		internal static void DestroyNow(Object o) {
			if (!Object.IsAlive(o)) return;
			GameObject go = o as GameObject;
			Component c = o as Component;
			if (go != null) {
				if (go.activeInHierarchy) Deactivate(go);
				Transform parent = go.transform.m_parent;
				DestroyTree(go);
				if (parent != null) RemoveRef(parent.m_children, go.transform);
			} else if (c != null) {
				// A Transform is left alone without a message; Unity also refuses, but logs an
				// error.
				if (c is Transform) return;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_enableSent) Disable(mb);
				if (mb != null && mb.m_awoken) Call(mb, "OnDestroy", null);
				c.m_destroyed = true;
				RemoveRef(c.m_gameObject.m_components, c);
			} else {
				o.m_destroyed = true;
			}
		}

		static void DestroyTree(GameObject go) {
			foreach (Transform t in go.transform.m_children.ToArray()) DestroyTree(t.m_gameObject);
			foreach (Component c in go.m_components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_awoken && !go.m_template) Call(mb, "OnDestroy", null);
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
		}

		// Messages: found by name on the most-derived type that declares one (private and inherited included).
		static MethodInfo[] Candidates(Type type, string name) {
			Dictionary<string, MethodInfo[]> byName;
			if (!messageCache.TryGetValue(type, out byName)) messageCache[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				List<MethodInfo> list = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				}
				if (list.Count > 0) {
					found = list.ToArray();
					break;
				}
			}
			byName[name] = found;
			return found;
		}

		static MethodInfo Pick(MethodInfo[] candidates, object arg) {
			MethodInfo none = null, withNull = null;
			foreach (MethodInfo m in candidates) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) none = m;
				else if (arg != null && ps[0].ParameterType.IsInstanceOfType(arg)) return m;
				else if (arg == null && !ps[0].ParameterType.IsValueType) withNull = m;
			}
			return none ?? withNull;
		}

		internal static bool Call(MonoBehaviour target, string name, object arg) {
			MethodInfo[] candidates = Candidates(target.GetType(), name);
			if (candidates.Length == 0) return false;
			MethodInfo m = Pick(candidates, arg);
			if (m == null) return false;
			try {
				object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
				IEnumerator routine = result as IEnumerator;
				if (routine != null) StartCoroutine(target, routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		/// <summary>Sends a message to every MonoBehaviour of the GameObject that has it (the physics stand-in delivers collisions through this).</summary>
		internal static bool SendToAll(GameObject go, string name, object arg) {
			bool received = false;
			foreach (Component c in go.m_components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && Call(mb, name, arg)) received = true;
			}
			return received;
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time) {
			delayed.Add(new Delayed { owner = owner, message = method, at = Time.time + time, frame = Time.frameCount });
		}

		internal static void AddAnimationEvent(Animator animator, string message, float delay) {
			delayed.Add(new Delayed { animator = animator, message = message, at = Time.time + delay, frame = Time.frameCount });
		}

		static void RunDelayed() {
			foreach (Delayed d in delayed.ToArray()) {
				Object owner = d.owner != null ? (Object)d.owner : d.animator;
				if (!Object.IsAlive(owner)) {
					RemoveRef(delayed, d);
					continue;
				}
				if (Time.time < d.at || d.frame >= Time.frameCount) continue;
				RemoveRef(delayed, d);
				if (d.owner != null) {
					if (Pick(Candidates(d.owner.GetType(), d.message), null) == null) {
						Debug.LogError("Trying to Invoke method: " + d.owner.GetType().Name + "." + d.message + " couldn't be called.");
					} else {
						Call(d.owner, d.message, null);
					}
				} else if (d.animator.isActiveAndEnabled) {
					d.animator.gameObject.SendMessage(d.message, null, SendMessageOptions.RequireReceiver);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy || owner.m_gameObject.m_template) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle) {
			foreach (Coroutine c in coroutines) {
				if (!ReferenceEquals(c.owner, owner)) continue;
				if ((routine == null && handle == null) || ReferenceEquals(c.routine, routine) || ReferenceEquals(c, handle)) c.done = true;
			}
		}

		static void Advance(Coroutine c) {
			while (!c.done) {
				bool more;
				try {
					more = c.routine.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
				}
				if (c.done) return;
				if (!more) {
					c.done = true;
					foreach (Coroutine w in c.waiters.ToArray()) {
						if (!w.done && w.wait == Coroutine.Wait.Child) Advance(w);
					}
					return;
				}
				object y = c.routine.Current;
				c.frame = Time.frameCount;
				c.tick = ++tick;
				// Yielded values other than those below wait one frame, as null does. Unity
				// resumes some of them, such as WaitForEndOfFrame, at the end of the same frame
				// instead.
				c.wait = Coroutine.Wait.Frame;
				WaitForSeconds seconds = y as WaitForSeconds;
				Coroutine other = y as Coroutine;
				IEnumerator nested = y as IEnumerator;
				if (seconds != null) {
					c.wait = Coroutine.Wait.Seconds;
					c.until = Time.time + seconds.seconds;
				} else if (y is WaitForFixedUpdate) {
					c.wait = Coroutine.Wait.Fixed;
				} else if (other != null && !other.done) {
					c.wait = Coroutine.Wait.Child;
					other.waiters.Add(c);
				} else if (nested != null) {
					Coroutine child = new Coroutine(c.owner, nested);
					coroutines.Add(child);
					Advance(child);
					if (child.done) continue;
					c.wait = Coroutine.Wait.Child;
					child.waiters.Add(c);
				}
				return;
			}
		}

		static void ResumeCoroutines(bool fixedStep) {
			int start = ++tick;
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || c.tick >= start) continue;
				if (c.owner.m_destroyed) {
					c.done = true;
					continue;
				}
				bool ready = false;
				switch (c.wait) {
					case Coroutine.Wait.Frame:
						ready = !fixedStep && c.frame < Time.frameCount;
						break;
					case Coroutine.Wait.Seconds:
						ready = !fixedStep && c.frame < Time.frameCount && Time.time >= c.until;
						break;
					case Coroutine.Wait.Fixed:
						ready = fixedStep;
						break;
				}
				if (ready) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}
