/*
 * The Up and Down buttons raise or lower this renderer's _blurSizeXY shader value by one unit per
 * second, kept within 0–20. The current value is printed on screen.
 */
using UnityEngine;


public class BlurControl : MonoBehaviour
{
    float value;

	void Start()
    {
        value = 0f;
        // Reading Renderer.material gives this object its own material instance, so only this
        // plane's blur changes.
        transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
    }


    void Update()
    {
        if (Input.GetButton("Up"))
        {
            value += Time.deltaTime;
            if(value > 20f)
                value = 20f;
            transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
        }
        else if (Input.GetButton("Down"))
        {
            value = (value - Time.deltaTime) % 20f;
            if(value < 0f)
                value = 0f;
            transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
        }

    }

    private void OnGUI()
    {
        GUI.TextArea(new Rect(10, 10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: " + value);
    }
}
