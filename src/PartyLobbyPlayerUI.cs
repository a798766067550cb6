/*
 * Shows a lobby label in its player's colour that follows that player's input live.
 */
using UnityEngine;
using UnityEngine.UI;

using LansaTor;

public class PartyLobbyPlayerUI : MonoBehaviour 
{
	public Text text;

	public GamepadPlayer player;

	float textDrift = 20;

	void Update()
	{
		if ( player != null )
		{
			text.color = player.color;

			// The input state is refreshed here each frame before it is read below.
			LansaTor.InputReader.GetInput( player.inputDevice, player.inputState );

			Vector3 lp = text.rectTransform.localPosition;
			// Left-stick deflection times 20 shifts the text; xAxis 0.5 moves it 10 units.
			lp.x = player.inputState.xAxis * textDrift;
			lp.y = player.inputState.yAxis * textDrift;
			text.rectTransform.localPosition = lp;

			// The right stick tilts the text by up to 35 degrees per axis.
			text.rectTransform.localRotation = Quaternion.Euler( 0, 0, 35f * ( -player.inputState.rightXAxis + player.inputState.rightYAxis ) );
		}
	}
}
