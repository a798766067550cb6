// Stand-in for Unity's UnityEngine.XR settings and device: no headset model; the mirror flag is kept.
namespace UnityEngine.XR {
	public static class XRSettings {
		public static bool showDeviceView = true;
	}

	public static class XRDevice {
		public static string model = "";
	}
}
