/*
 * Starts play when its start switch is pulled. It loads the TestVR scene either normally or as a
 * demo with everything unlocked.
 */
using UnityEngine;

public class MovementIntroCellController : MonoBehaviour {

    public FlippySwitch startSwitch;

    // Use this for initialization
    void Start() {
        // Registers this object to receive the switch's SwitchPulled message.
        startSwitch.notifyOnPull = this.gameObject;
    }

    // Update is called once per frame
    void Update() {

    }

    void SwitchPulled(Object pulledSwitch) {
        // Ignores messages from any switch other than startSwitch.
        if (pulledSwitch == startSwitch) {
            if (GameController.IsSpecialPaxDemoBuild) {
                StartPAXDemo();
            } else {
                StartFight();
            }
        }
    }

    /// <summary>
    /// Resets the round number and setup data before loading, so the demo begins from a fresh
    /// state.
    /// </summary>
    public static void StartPAXDemo() {
        MetagameController.IsDemo = true;
        GameController.roundNumber = 0;
        MetagameController.UnlockEverything();
        GameController.lastRoundResult = null;
        GameController.currentLevelSetup = null;
        GameController.LoadScene("TestVR");
    }

    public static void StartFight() {
        MetagameController.IsDemo = false;
        GameController.LoadScene("TestVR");
    }
}
