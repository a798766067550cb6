// Stand-in for Oculus's OVRManager and OVRBoundary: reached only from branches that never run; no boundary.
using UnityEngine;

public class OVRManager : MonoBehaviour {
	public static OVRBoundary boundary = new OVRBoundary();
}

public class OVRBoundary {
	public enum BoundaryType { PlayArea }

	public Vector3[] GetGeometry(BoundaryType boundaryType) {
		return new Vector3[0];
	}
}
