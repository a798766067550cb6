// Stand-in for Unity's UnityEngine.Screen and Display: a fixed window size the host may change; one display.
namespace UnityEngine {
	public static class Screen {
		public static int width = 1920;
		public static int height = 1080;
	}

	public class Display {
		public static Display[] displays = new Display[] { new Display() };

		public void Activate() { }
	}
}
