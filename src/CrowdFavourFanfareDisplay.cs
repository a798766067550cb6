/*
 * Eases a progress bar toward currentAmount/target and slides the style-action canvas up to its
 * own height. Tick adds to currentAmount, and Update reads that total every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrowdFavourFanfareDisplay : MonoBehaviour {

	public float target;
	public float currentAmount;

	public Image progressBar;
	public Text bonusText;

	public Transform styleActionCanvas;

	public bool print;

	public void Tick( int amount )
	{
		currentAmount += amount;
	}

	void Update()
	{
		// A target of zero or less would give a bad ratio, so the bar is left as it is. With a
		// Lerp factor of deltaTime*15 at 60 fps, the fill covers a quarter of the remaining gap
		// each frame.
		if ( target > 0 )
		{
			progressBar.fillAmount = Mathf.Lerp( progressBar.fillAmount, currentAmount / target, Time.deltaTime * 15 );
		}

		RectTransform trans = styleActionCanvas.GetComponent<RectTransform>();
		Vector2 pos = styleActionCanvas.GetComponent<RectTransform>().anchoredPosition;
		// The canvas rises only while its anchored y is below its height and that height is
		// positive. It covers a third of the gap per frame at 60 fps.
		if ( trans.sizeDelta.y > 0f )
		{
			if ( pos.y < trans.sizeDelta.y )
			{
				pos.y = Mathf.Lerp( pos.y, styleActionCanvas.GetComponent<RectTransform>().sizeDelta.y, Time.deltaTime * 20f );
				styleActionCanvas.GetComponent<RectTransform>().anchoredPosition = pos;
			}
		}

		// When print is set, the canvas's positions and rect are logged every frame.
		if ( print )
		{
			MonoBehaviour.print( "local position " + styleActionCanvas.transform.localPosition );
			MonoBehaviour.print( "Rect " + styleActionCanvas.GetComponent<RectTransform>().rect );
			MonoBehaviour.print( "anchored position " + styleActionCanvas.GetComponent<RectTransform>().anchoredPosition );
		}
	}
}
