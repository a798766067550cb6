/*
 * Saves the current options into a preset slot chosen by which button was pressed, writes them to
 * disk, and refreshes the preset panel.
 */
using UnityEngine;

public class SavePresetsPanel : MonoBehaviour {

    public DiageticButton[] saveButtons;
    public ShittyOptionsPresetPanel presetPanel;

    void ButtonWasPressed(Object pressedButton) {
        for (int i = 0; i < saveButtons.Length; i++) {
            // The button's index in saveButtons is the preset slot number; a button not in the
            // array does nothing.
            if (pressedButton == saveButtons[i]) {
                SavePreset(i);
                return;
            }
        }
    }

    // Just copy the current fields in options and save
    void SavePreset(int slot) {
        // Stores a copy, so later option changes do not alter the saved preset.
        Options.Instance.playerPresets[slot] = Options.Instance.CopyShittyOptions(Options.Instance.ShittyOptions);
        FileIO.SaveOptions();
        presetPanel.UpdatePlayerPreset(slot);
        presetPanel.LightPresetButtonByCurrentOptions();
    }
}
