// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): draws nothing and returns the values it is given, except
// a control's value that the host or a test set as a mouse would, taken the next time that control is drawn.
using System.Collections.Generic;

namespace UnityEngine {
	public static class GUI {
		public static string TextArea(Rect position, string text) { return text; }
	}

	public static class GUILayout {
		static readonly Dictionary<string, bool> toggles = new Dictionary<string, bool>();
		static readonly Dictionary<string, float> sliders = new Dictionary<string, float>();
		static string lastLabel = "";

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void Label(string text) { lastLabel = text; }

		public static bool Toggle(bool value, string text) {
			bool set;
			if (toggles.TryGetValue(text, out set)) {
				toggles.Remove(text);
				value = set;
			}
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue) {
			foreach (KeyValuePair<string, float> set in sliders) {
				if (lastLabel.StartsWith(set.Key)) {
					sliders.Remove(set.Key);
					return Mathf.Clamp(set.Value, leftValue, rightValue);
				}
			}
			return value;
		}

		// Host/test entry points: the toggle with this text, or the slider drawn after a label starting with this text.
		public static void SetToggle(string text, bool value) { toggles[text] = value; }

		public static void SetSlider(string label, float value) { sliders[label] = value; }

		internal static void Reset() {
			toggles.Clear();
			sliders.Clear();
		}
	}
}
