/*
 * Holds the challenge screen's three Text references; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDisplay : MonoBehaviour {

	public Text topText;
	public Text challengeDescriptionText;
	public Text successFailText;

}
