/*
 * Cycles the attached Text's color through the colors array, blending each pair over 1/speed
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextGlow : MonoBehaviour {
	public Color[] colors;
	private Text text;
	private int colorIndex;
	public float speed;
	private float counter;

	// Use this for initialization
	void Start () {
		text = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
		counter += speed * Time.deltaTime;
		if (counter >= 1.0f) {
			counter = 0.0f;
			colorIndex = (colorIndex + 1) % colors.Length;
		}
		// Wraps to the first color after the last; an empty colors array makes the modulo throw.
		text.color = Color.Lerp(colors[colorIndex], colors[(colorIndex + 1) % colors.Length], counter);
	}
}
