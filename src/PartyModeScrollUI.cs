/*
 * At Start, fills the between-rounds screen with the VR player's last kill count and, if a gamepad
 * player last hit the VR player, shows a next-up message in that player's colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyModeScrollUI : MonoBehaviour {

	public Text playerScoreText;
	public Text nextUpPlayerText;
	
	// Use this for initialization
	void Start () 
	{
		// With zero kills the score text keeps whatever it held in the scene.
		if ( GameController.PartyModePlayerKills > 0 )
		{	
			playerScoreText.text = "VR Player Got " + GameController.PartyModePlayerKills + " Kills Last Round!";
		}

		if ( GameController.PlayerLastHitByGamepadPlayer != null )
		{
			nextUpPlayerText.color = GameController.PlayerLastHitByGamepadPlayer.color;
			nextUpPlayerText.text = "Next Up In VR!";
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
