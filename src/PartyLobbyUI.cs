/*
 * Runs the party lobby: it flashes a join prompt until any gamepad player is active, then shows
 * the joined controls. It also gives each active player a free slot from playerUIs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyLobbyUI : MonoBehaviour 
{
	public PartyLobbyPlayerUI[] playerUIs;
	public Image controlImagePreJoin;
	public Image controlImagePostJoin;
	public Text mainText;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( GamepadPlayerController.ActiveGamepadPlayers != null )
		{
			if ( GamepadPlayerController.ActivePlayerCount > 0 )
			{
				controlImagePreJoin.color = Color.clear;
				controlImagePostJoin.gameObject.SetActive( true );
				mainText.gameObject.SetActive( true );
			}
			else
			{
				// PingPong over Time.time*5 fades the prompt between white and clear about two and
				// a half times a second.
				controlImagePreJoin.color = Color.Lerp( Color.white, Color.clear, Mathf.PingPong( Time.time * 5f, 1 ) );
			}

			// Each active player goes to the first empty slot reached before any slot matching
			// that player is found. Players beyond the slot count get no panel.
			for ( int i = 0; i < GamepadPlayerController.ActiveGamepadPlayers.Count; i++ )
			{
				bool found = false;
				for ( int j = 0; j < playerUIs.Length; j++ )
				{
					if ( playerUIs[ j ].player == GamepadPlayerController.ActiveGamepadPlayers[ i ] )
					{
						found = true;
					}
					else if ( !found && playerUIs[ j ].player == null ) // No player has been set yet
					{
						playerUIs[ j ].player = GamepadPlayerController.ActiveGamepadPlayers[ i ];
						playerUIs[ j ].gameObject.SetActive( true );
						found = true;
					}
				}
			}
		}
	}
}
