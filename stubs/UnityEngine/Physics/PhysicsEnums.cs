// Stand-in for Unity's physics enums: ForceMode, ConfigurableJointMotion, RotationDriveMode.
namespace UnityEngine {
	public enum ForceMode {
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum ConfigurableJointMotion {
		Locked = 0,
		Limited = 1,
		Free = 2
	}

	public enum RotationDriveMode {
		XYAndZ = 0,
		Slerp = 1
	}
}
