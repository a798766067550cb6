// Stand-in for Unity's joint settings structs: JointDrive, SoftJointLimit, SoftJointLimitSpring.
using System;

namespace UnityEngine {
	[Serializable]
	public struct JointDrive {
		public float positionSpring;
		public float positionDamper;
		public float maximumForce;
	}

	[Serializable]
	public struct SoftJointLimit {
		public float limit;
	}

	[Serializable]
	public struct SoftJointLimitSpring {
		public float spring;
		public float damper;
	}
}
