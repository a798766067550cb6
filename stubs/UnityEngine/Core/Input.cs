// Stand-in for Unity's UnityEngine.Input: keys, mouse buttons, axes and buttons read from state that the host or a test sets.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, bool> staged = new Dictionary<KeyCode, bool>();
		static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> buttons = new HashSet<string>();
		static string[] joystickNames = new string[0];

		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName) {
			float v;
			// An axis that was never set gives 0 in this stub, while Unity throws for an axis name
			// that is not set up in its input settings.
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		/// <summary>
		/// An unknown button name gives false here, while Unity throws for a button that is not set
		/// up.
		/// </summary>
		public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }

		public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

		// Host/test entry points: a key change takes effect at the start of the next Engine.Step.
		public static void SetKey(KeyCode key, bool pressed) { staged[key] = pressed; }

		// Pressed in the next frame (GetKeyDown true there) and released in the frame after.
		public static void TapKey(KeyCode key) {
			staged[key] = true;
			tapped.Add(key);
		}

		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		public static void SetButton(string buttonName, bool pressed) {
			if (pressed) buttons.Add(buttonName);
			else buttons.Remove(buttonName);
		}

		public static void SetJoystickNames(params string[] names) { joystickNames = names ?? new string[0]; }

		internal static void BeginFrame() {
			down.Clear();
			up.Clear();
			List<KeyCode> release = new List<KeyCode>();
			foreach (KeyCode k in held) {
				if (tapped.Contains(k) && !staged.ContainsKey(k)) release.Add(k);
			}
			foreach (KeyCode k in release) {
				tapped.Remove(k);
				held.Remove(k);
				up.Add(k);
			}
			foreach (KeyValuePair<KeyCode, bool> s in staged) {
				if (s.Value && held.Add(s.Key)) down.Add(s.Key);
				else if (!s.Value && held.Remove(s.Key)) up.Add(s.Key);
			}
			staged.Clear();
		}

		internal static void Reset() {
			held.Clear();
			down.Clear();
			up.Clear();
			staged.Clear();
			tapped.Clear();
			axes.Clear();
			buttons.Clear();
			mousePosition = Vector3.zero;
			joystickNames = new string[0];
		}
	}
}
