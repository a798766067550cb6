// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): draws nothing and returns the values it is given.
namespace UnityEngine {
	public static class GUI {
		public static string TextArea(Rect position, string text) { return text; }
	}

	public static class GUILayout {
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void Label(string text) { }
		public static bool Toggle(bool value, string text) { return value; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue) { return value; }
	}
}
