/*
 * Tints an image with one gamepad player's colour and shows that player's power level as text
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyGameplayPlayerUI : MonoBehaviour {

	public GamepadPlayer forPlayer;

	public Text text;
	public Image image;

	// Use this for initialization
	void Start () 
	{
		image.color = forPlayer.color;	
	}
	
	void Update()
	{
		text.text = forPlayer.powerLevel.ToString();
	}
}
