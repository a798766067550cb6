/*
 * Runs the party-mode lobby. It resets gamepad players on Awake, shows whether anyone has joined,
 * and starts a party match from the switch or F9.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PartyModeLobbyCellController : MonoBehaviour {

    public FlippySwitch startSwitch;
    public Text switchText;

    // Use this for initialization
    void Start() {
        startSwitch.notifyOnPull = this.gameObject;
    }

    /// <summary>
    /// Clears joined players before this scene's Update starts counting them.
    /// </summary>
    void Awake() {
        GamepadPlayerController.ResetActivePlayers();
    }

    // Update is called once per frame
    void Update() {
        if (GamepadPlayerController.ActivePlayerCount == 0) {
            switchText.text = "Waiting on gamepads to join";
        } else {
            switchText.text = "Pull To Start";
        }

        // F9 starts a match without checking whether any gamepad has joined.
        if (Input.GetKeyDown(KeyCode.F9)) {
            StartFight();
        }
    }

    void SwitchPulled(Object pulledSwitch) {
        if (pulledSwitch == startSwitch) {
            // A switch pull starts a match only if at least one gamepad has joined.
            if (GamepadPlayerController.ActivePlayerCount > 0) {
                StartFight();
            }
        }
    }

    public static void StartFight() {
        GamepadPlayerController.ResetPlayerScores();
        GameController.PartyModePlayerKills = 0;
        MetagameController.IsDemo = false;
        LevelSetupInfo party = new LevelSetupInfo();
        party.gameMode = GameMode.Party;
        party.playerWeapons.Add(PlayerInventoryItem.Shield);
        // Every loadout gets a shield plus one weapon. Each check draws a new random number, so
        // the odds are mace 1/2, sword 1/4, axe 1/8 and armor breaker 1/8.
        if (Random.value < 0.5f) {
            party.playerWeapons.Add(PlayerInventoryItem.Mace);
        } else if (Random.value < 0.5f) {
            party.playerWeapons.Add(PlayerInventoryItem.Sword);
        } else if (Random.value < 0.5f) {
            party.playerWeapons.Add(PlayerInventoryItem.Axe);
        } else {
            party.playerWeapons.Add(PlayerInventoryItem.ArmorBreaker);
        }
        GameController.lastRoundResult = null;
        GameController.currentLevelSetup = party;

        GameController.LoadScene("TestVR");
    }
}
