// Stand-in for Unity's UnityEngine.FixedJoint: a Joint with no settings of its own.
namespace UnityEngine {
	public class FixedJoint : Joint {
	}
}
