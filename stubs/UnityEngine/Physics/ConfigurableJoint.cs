// Stand-in for Unity's UnityEngine.ConfigurableJoint: keeps motions, drives, limits and targets; drives move nothing.
namespace UnityEngine {
	public class ConfigurableJoint : Joint {
		public Vector3 secondaryAxis = Vector3.up;
		public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
		public JointDrive xDrive = DefaultDrive();
		public JointDrive yDrive = DefaultDrive();
		public JointDrive zDrive = DefaultDrive();
		public JointDrive angularXDrive = DefaultDrive();
		public JointDrive slerpDrive = DefaultDrive();
		public RotationDriveMode rotationDriveMode;
		public Quaternion targetRotation = Quaternion.identity;
		public Vector3 targetPosition;
		public SoftJointLimit linearLimit;
		public SoftJointLimitSpring linearLimitSpring;

		static JointDrive DefaultDrive() {
			JointDrive drive = new JointDrive();
			drive.maximumForce = float.MaxValue;
			return drive;
		}
	}
}
