// Stand-in for SteamVR's SteamVR_PlayArea: GetBounds answers from the play area this stand-in holds (host or test set it).
using Valve.VR;

public static class SteamVR_PlayArea {
	public enum Size { Calibrated }

	public static float calibratedWidth = 2f;
	public static float calibratedDepth = 1.5f;

	public static bool GetBounds(Size size, ref HmdQuad_t pRect) {
		if (calibratedWidth <= 0f || calibratedDepth <= 0f)
			return false;
		float x = calibratedWidth * 0.5f;
		float z = calibratedDepth * 0.5f;
		pRect.vCorners0 = Corner(x, -z);
		pRect.vCorners1 = Corner(x, z);
		pRect.vCorners2 = Corner(-x, z);
		pRect.vCorners3 = Corner(-x, -z);
		return true;
	}

	static HmdVector3_t Corner(float x, float z) {
		HmdVector3_t corner = new HmdVector3_t();
		corner.v0 = x;
		corner.v2 = z;
		return corner;
	}
}
