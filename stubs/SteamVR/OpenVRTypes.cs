// Stand-in for SteamVR's Valve.VR types (button ids, play-area quad) that the game names.
namespace Valve.VR {
	public enum EVRButtonId {
		k_EButton_ApplicationMenu = 1,
		k_EButton_Grip = 2,
		k_EButton_A = 7,
		k_EButton_Axis0 = 32,
		k_EButton_Axis1 = 33,
		k_EButton_Axis2 = 34
	}

	public struct HmdVector3_t {
		public float v0;
		public float v1;
		public float v2;
	}

	public struct HmdQuad_t {
		public HmdVector3_t vCorners0;
		public HmdVector3_t vCorners1;
		public HmdVector3_t vCorners2;
		public HmdVector3_t vCorners3;
	}
}
