/*
 * Holds the victory screen's Text reference; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class FanfareVictory : MonoBehaviour {

	public Text victoryText;

}
