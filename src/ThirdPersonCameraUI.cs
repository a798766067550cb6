/*
 * Provides one static text line on screen that any code can set through SetText, optionally
 * clearing itself after 3.5 seconds. In the flagged demo build it also shows the controls image
 * only in round 4.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.UI;

public class ThirdPersonCameraUI : MonoBehaviour {
    static ThirdPersonCameraUI instance;
    float textClearDelay;


    public Text mainText;
    public Image controlsImage;


    void Awake() {
        // SetText goes through this reference, so an instance must have woken before any call.
        instance = this;
    }

    void Start() {
        if (GameController.IsSpecialPaxDemoBuild) {
            controlsImage.gameObject.SetActive(GameController.roundNumber == 4);
        }
    }

    void Update() {
        if (textClearDelay > 0) {
            textClearDelay -= Time.deltaTime;
            // Text is cleared once the countdown drops below zero. A countdown still running from
            // an earlier timed call also clears text set later without a timeout.
            if (textClearDelay < 0) {
                mainText.text = string.Empty;
            }
        }
    }

    public static void SetText(string text, bool timeout = false) {
        instance.mainText.text = text;
        if (timeout) {
            instance.textClearDelay = 3.5f;
        }
    }
}
