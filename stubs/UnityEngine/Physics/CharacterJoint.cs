// Stand-in for Unity's UnityEngine.CharacterJoint: a Joint with no settings that the game reads.
namespace UnityEngine {
	public class CharacterJoint : Joint {
	}
}
