/*
 * Turns on one player panel per active gamepad player and shows the VR player's kill count every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PartyGameplayUI : MonoBehaviour {

	public List<PartyGameplayPlayerUI> playerUIs;
	public Text VRPlayerText;

	// Use this for initialization
	void Start () 
	{
		for ( int i = 0; i < GamepadPlayerController.ActivePlayerCount; i++ )
		{
			// forPlayer is set right after activation, which is still before the panel's own Start
			// reads its colour.
			playerUIs[ i ].gameObject.SetActive( true );
			playerUIs[ i ].forPlayer = GamepadPlayerController.ActiveGamepadPlayers[ i ];
		}
	}

	void Update()
	{
		VRPlayerText.text = GameController.PartyModePlayerKills.ToString();
	}
}
