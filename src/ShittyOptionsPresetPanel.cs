using UnityEngine;

/// <summary>
/// Buttons that load a set of custom rules: the designers' named presets and one button per player
/// slot (Options.playerPresets, written by SavePresetsPanel). The buttons whose preset matches the
/// current rules are lit.
/// </summary>
public class ShittyOptionsPresetPanel : MonoBehaviour {
	public DiageticShittyOptionsController optionsController;
	public ShittyOptionPreset[] presets;
	public DiageticButton[] presetButtons;
	public DiageticButton[] playerPresetButtons;

	void Start() {
		for (int i = 0; i < presetButtons.Length; i++) {
			presetButtons[i].text.text = presets[i].name;
		}
		for (int i = 0; i < playerPresetButtons.Length; i++) {
			UpdatePlayerPreset(i);
		}
		LightPresetButtonByCurrentOptions();
	}

	/// <summary>
	/// Relabels the slot's button: a slot that still holds the default rules shows as empty.
	/// </summary>
	public void UpdatePlayerPreset(int slot) {
		bool empty = Matches(Options.Instance.playerPresets[slot], new ShittyOptions());
		playerPresetButtons[slot].text.text = empty ? "Empty Slot" : "Custom " + (slot + 1);
	}

	public void LightPresetButtonByCurrentOptions() {
		ShittyOptions current = Options.Instance.ShittyOptions;
		for (int i = 0; i < presetButtons.Length; i++) {
			presetButtons[i].Lit = Matches(presets[i].preset, current);
		}
		for (int i = 0; i < playerPresetButtons.Length; i++) {
			playerPresetButtons[i].Lit = Matches(Options.Instance.playerPresets[i], current);
		}
	}

	/// <summary>
	/// Loads a copy of the pressed button's preset, saves, and moves the rules board to match.
	/// </summary>
	void ButtonWasPressed(Object button) {
		ShittyOptions preset = null;
		for (int i = 0; i < presetButtons.Length; i++) {
			if (button == presetButtons[i])
				preset = presets[i].preset;
		}
		for (int i = 0; i < playerPresetButtons.Length; i++) {
			if (button == playerPresetButtons[i])
				preset = Options.Instance.playerPresets[i];
		}
		if (preset == null)
			return;

		Options.Instance.shittyOptions = Options.Instance.CopyShittyOptions(preset);
		FileIO.SaveOptions();
		optionsController.Start();
		LightPresetButtonByCurrentOptions();
	}

	static bool Matches(ShittyOptions a, ShittyOptions b) {
		return a.upsideDown == b.upsideDown && a.badger == b.badger && a.spookyMode == b.spookyMode
			&& a.invulnerablePlayer == b.invulnerablePlayer && a.invulnerableEnemies == b.invulnerableEnemies
			&& a.sortofFlightMode == b.sortofFlightMode && a.royalRumble == b.royalRumble && a.enemyWeapons == b.enemyWeapons
			&& a.arena == b.arena && a.championFrequency == b.championFrequency
			&& a.playerSize == b.playerSize && a.blood == b.blood && a.gravity == b.gravity && a.headSize == b.headSize
			&& a.knockBack == b.knockBack && a.gameSpeed == b.gameSpeed && a.enemySpeed == b.enemySpeed
			&& a.damageScale == b.damageScale && a.enemyArmor == b.enemyArmor && a.enemyAggression == b.enemyAggression;
	}
}
