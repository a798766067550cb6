/*
 * Mirrors log messages into two on-screen texts. One is a growing history with the newest line on
 * top. The other shows only the lines logged with LogContinuous during the current frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRLog : MonoBehaviour {
    static VRLog instance;

    public Text textOutputLog;
    public Text TextOutputContinuous;

    string continuousText = string.Empty;


    void Awake() {
        instance = this;
    }

    void LateUpdate() {
        // Runs after Update, so lines added in this frame's Updates are shown, then cleared for
        // the next frame.
        TextOutputContinuous.text = continuousText;
        continuousText = string.Empty;
    }

    public static void Log(string s) {
        if (instance != null) {
            // Every message is prepended to the history text, and the history is never trimmed.
            instance.textOutputLog.text = s + "\n" + instance.textOutputLog.text;
        }
        Debug.Log(s);
    }

    public static void Log(object o) {
        // A string argument binds to the string overload, so this editor-only check applies only
        // to non-string objects.
        if (!Application.isEditor) {
            return;
        }
        Log(o.ToString());
    }

    public static void LogContinuous(object o) {
        LogContinuous(o.ToString());
    }

    public static void LogContinuous(string s) {
        // Lines are only collected while the log object is enabled and active, so nothing builds
        // up when it is hidden.
        if (instance != null && instance.enabled && instance.gameObject.activeInHierarchy) {
            instance.continuousText += s + "\n";
        }
    }
}
