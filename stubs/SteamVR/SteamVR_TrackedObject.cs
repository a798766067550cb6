// Stand-in for SteamVR's SteamVR_TrackedObject: the device index a controller object follows.
using UnityEngine;

public class SteamVR_TrackedObject : MonoBehaviour {
	public enum EIndex { None = -1, Hmd, Device1, Device2, Device3, Device4 }

	public EIndex index;
}
