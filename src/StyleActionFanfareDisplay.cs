/*
 * Makes a text element briefly grow to 125% of its starting font size when Bump is called, then
 * shrink back as the factor decays.
 */
using UnityEngine;
using UnityEngine.UI;

public class StyleActionFanfareDisplay : MonoBehaviour {
    public Text text;

    int defaultSize;
    float currentSizeM;


    void Start() {
        defaultSize = text.fontSize;
    }

    public void Bump() {
        currentSizeM = 1;
    }

    void Update() {
        if (currentSizeM > 0) {
            // Exponential decay at rate 15 per second. A font size of 40 starts at 50 after a bump
            // and approaches 40.
            currentSizeM = Mathf.Lerp(currentSizeM, 0, Time.deltaTime * 15);
            text.fontSize = (int)Mathf.Lerp(defaultSize, defaultSize * 1.25f, currentSizeM);
        }
    }
}
