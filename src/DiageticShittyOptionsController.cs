/*
 * Backs the custom-game options board. Buttons toggle or cycle flags in
 * Options.Instance.ShittyOptions, and sliders write their normalized positions into the matching
 * fields. Changes are saved through FileIO.SaveOptions and passed to shittyOptionsPresetPanel, so
 * it can light the preset that matches. Button presses arrive through ButtonWasPressed and slider
 * grabs and releases through SliderGrabbed and SliderReleased, each with the sender as argument,
 * while a toggle switch shows or hides the custom panels. Start pulls the stored values back into
 * the sliders and labels, so the board matches what was saved.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.UI;

public class DiageticShittyOptionsController : MonoBehaviour
{
    /// <summary>
    /// Shown only while customGameToggleSwitch is in position 1.
    /// </summary>
    public GameObject[] customOptionPanels;
    public ToggleSwitch customGameToggleSwitch;
    public Animator flippySign;

    public DiageticButton resetButton;
    public DiageticButton invulnerablePlayerButton;
    public DiageticButton invulerableEnemiesButton;
    public DiageticButton sortofFlightModeButton;
    public DiageticButton royalRumbleButton;
    public DiageticButton enemyWeaponsButton;
    public DiageticButton championModeButton;
    public DiageticButton arenaSelectButton;

    public DiageticSlider playerSizeSlider;
    public DiageticSlider gameSpeedSlider;
    public DiageticSlider enemySpeedSlider;
    public DiageticSlider bloodSlider;
    public DiageticSlider gravitySlider;
    public DiageticSlider knockSlider;
    public DiageticSlider damageSlider;
    public DiageticSlider headSizeSlider;
    public DiageticSlider enemyArmorSlider;
    public DiageticSlider enemyAggressionSlider;
    public ShittyOptionsPresetPanel shittyOptionsPresetPanel;

    void SetupButtons()
    {
        invulnerablePlayerButton.Lit = Options.Instance.ShittyOptions.invulnerablePlayer;
        invulerableEnemiesButton.Lit = Options.Instance.ShittyOptions.invulnerableEnemies;
        sortofFlightModeButton.Lit = Options.Instance.ShittyOptions.sortofFlightMode;
        royalRumbleButton.Lit = Options.Instance.ShittyOptions.royalRumble;
        enemyWeaponsButton.Lit = Options.Instance.ShittyOptions.enemyWeapons;
        // Cycled values are shown by enum name, so Always reads "Champions: Always".
        championModeButton.text.text = "Champions: " + Options.Instance.ShittyOptions.championFrequency.ToString();
        arenaSelectButton.text.text = "Arena: " + Options.Instance.shittyOptions.arena.ToString();
    }

    void SetSliderTexts()
    {
        // Labels show the multiplier properties, not the stored normalized values, formatted to
        // one decimal: a multiplier of 2 reads "Player Size: x2.0".
        playerSizeSlider.Text = "Player Size: x" + Options.Instance.ShittyOptions.PlayerSizeMult.ToString("0.0");
        gameSpeedSlider.Text = "Game Speed: x" + Options.Instance.ShittyOptions.GameSpeedMult.ToString("0.0");
        enemySpeedSlider.Text = "Enemy Speed: x" + Options.Instance.ShittyOptions.EnemySpeedMult.ToString("0.0");
        bloodSlider.Text = "Blood: x" + Options.Instance.ShittyOptions.BloodMult.ToString("0.0");
        gravitySlider.Text = "Gravity: x" + Options.Instance.ShittyOptions.GravityMult.ToString("0.0");
        knockSlider.Text = "Knock Scale: x" + Options.Instance.ShittyOptions.KnockbackMult.ToString("0.0");
        damageSlider.Text = "Damage Scale: x" + Options.Instance.ShittyOptions.DamageScaleMult.ToString("0.0");
        headSizeSlider.Text = "Head Size: x" + Options.Instance.ShittyOptions.HeadSizeMult.ToString("0.0");
        enemyArmorSlider.Text = "Enemy Armor: x" + Options.Instance.ShittyOptions.EnemyArmorMult.ToString("0.0");
        enemyAggressionSlider.Text = "Enemy Amount: x" + Options.Instance.ShittyOptions.EnemyAggressionMult.ToString("0.0");
    }

    void SetupSliders()
    {
        // Moves each slider to its saved normalized position; UpdateSliderValue holds the reverse
        // mapping.
        playerSizeSlider.NormalizedValue = Options.Instance.ShittyOptions.playerSize;
        gameSpeedSlider.NormalizedValue = Options.Instance.ShittyOptions.gameSpeed;
        enemySpeedSlider.NormalizedValue = Options.Instance.ShittyOptions.enemySpeed;
        bloodSlider.NormalizedValue = Options.Instance.ShittyOptions.blood;
        gravitySlider.NormalizedValue = Options.Instance.ShittyOptions.gravity;
        knockSlider.NormalizedValue = Options.Instance.ShittyOptions.knockBack;
        damageSlider.NormalizedValue = Options.Instance.ShittyOptions.damageScale;
        headSizeSlider.NormalizedValue = Options.Instance.ShittyOptions.headSize;
        enemyArmorSlider.NormalizedValue = Options.Instance.ShittyOptions.enemyArmor;
        enemyAggressionSlider.NormalizedValue = Options.Instance.ShittyOptions.enemyAggression;
    }

    public void Start()
    {
        SetupSliders();
        SetupButtons();
        SetSliderTexts();
    }

    void ButtonWasPressed(object button)
    {
        // A sender that is not a DiageticButton becomes null and matches no branch; labels are
        // still refreshed and the options saved.
        DiageticButton d = button as DiageticButton;

        if (d == invulerableEnemiesButton)
        {
            Options.Instance.ShittyOptions.invulnerableEnemies = !Options.Instance.ShittyOptions.invulnerableEnemies;
        }
        if (d == invulnerablePlayerButton)
        {
            Options.Instance.ShittyOptions.invulnerablePlayer = !Options.Instance.ShittyOptions.invulnerablePlayer;
        }

        if (d == resetButton)
        {
            // Reset replaces the values, so sliders and their texts are re-synced here; the toggle
            // buttons are relit by SetupButtons at the end.
            Options.Instance.ResetShittyOptions();
            SetupSliders();
            SetSliderTexts();
        }

        if (d == sortofFlightModeButton)
        {
            Options.Instance.ShittyOptions.sortofFlightMode = !Options.Instance.ShittyOptions.sortofFlightMode;
        }

        if (d == royalRumbleButton)
        {
            Options.Instance.ShittyOptions.royalRumble = !Options.Instance.ShittyOptions.royalRumble;
        }

        if (d == enemyWeaponsButton)
        {
            Options.Instance.ShittyOptions.enemyWeapons = !Options.Instance.ShittyOptions.enemyWeapons;
        }

        if (d == championModeButton)
        {
            // Cycles Standard, None, Always, BossRushUltra and back to Standard.
            switch (Options.Instance.ShittyOptions.championFrequency)
            {
                case ChampionFrequency.Standard:
                    Options.Instance.ShittyOptions.championFrequency = ChampionFrequency.None;
                    break;
                case ChampionFrequency.None:
                    Options.Instance.ShittyOptions.championFrequency = ChampionFrequency.Always;
                    break;
                case ChampionFrequency.Always:
                    Options.Instance.ShittyOptions.championFrequency = ChampionFrequency.BossRushUltra;
                    break;
                case ChampionFrequency.BossRushUltra:
                    Options.Instance.ShittyOptions.championFrequency = ChampionFrequency.Standard;
                    break;
            }
        }

        if (d == arenaSelectButton)
        {
            // Cycles Standard, Great, StandardNight and DeathPit. Any value outside the first
            // three, DeathPit included, goes back to Standard.
            if (Options.Instance.shittyOptions.arena == Arena.Standard)
            {
                Options.Instance.shittyOptions.arena = Arena.Great;
            }
            else if (Options.Instance.shittyOptions.arena == Arena.Great)
            {
                Options.Instance.shittyOptions.arena = Arena.StandardNight;
            }
            else if (Options.Instance.shittyOptions.arena == Arena.StandardNight)
            {
                Options.Instance.shittyOptions.arena = Arena.DeathPit;
            }
            else
            {
                Options.Instance.shittyOptions.arena = Arena.Standard;
            }

        }
        SetupButtons();
        FileIO.SaveOptions();
        // Runs after saving, so the preset panel lights the preset matching the options just
        // changed.
        shittyOptionsPresetPanel.LightPresetButtonByCurrentOptions();
    }

    void ToggleSwitchChanged(ToggleSwitch toggleSwitch)
    {
        if (toggleSwitch == customGameToggleSwitch)
        {
            // Position 1 shows the custom panels and unflips the sign; any other position hides
            // them and flips it.
            if (toggleSwitch.toggledPosition == 1)
            {
                for (int i = 0; i < customOptionPanels.Length; i++)
                {
                    customOptionPanels[i].SetActive(true);
                }
                flippySign.SetBool("IsFlipped", false);
            }
            else
            {
                for (int i = 0; i < customOptionPanels.Length; i++)
                {
                    customOptionPanels[i].SetActive(false);
                }
                flippySign.SetBool("IsFlipped", true);
            }
        }
    }

    void SliderGrabbed(UnityEngine.Object slider)
    {
        // On grab the value and labels update but nothing is saved; saving and preset lighting
        // wait for SliderReleased.
        UpdateSliderValue(slider as DiageticSlider);
        SetSliderTexts();
    }

    void UpdateSliderValue(DiageticSlider s)
    {
        // Maps slider identity to its option field; a slider matching no field, or a null from the
        // cast, changes nothing.
        if (s == playerSizeSlider)
        {
            Options.Instance.ShittyOptions.playerSize = s.NormalizedValue;
        }
        if (s == gameSpeedSlider)
        {
            Options.Instance.ShittyOptions.gameSpeed = s.NormalizedValue;
        }
        if (s == enemySpeedSlider)
        {
            Options.Instance.ShittyOptions.enemySpeed = s.NormalizedValue;
        }
        if (s == bloodSlider)
        {
            Options.Instance.ShittyOptions.blood = s.NormalizedValue;
        }
        if (s == gravitySlider)
        {
            Options.Instance.ShittyOptions.gravity = s.NormalizedValue;
        }
        if (s == knockSlider)
        {
            Options.Instance.ShittyOptions.knockBack = s.NormalizedValue;
        }
        if (s == damageSlider)
        {
            Options.Instance.ShittyOptions.damageScale = s.NormalizedValue;
        }
        if (s == headSizeSlider)
        {
            Options.Instance.ShittyOptions.headSize = s.NormalizedValue;
        }
        if (s == enemyAggressionSlider)
        {
            Options.Instance.ShittyOptions.enemyAggression = s.NormalizedValue;
        }
        if (s == enemyArmorSlider)
        {
            Options.Instance.ShittyOptions.enemyArmor = s.NormalizedValue;
        }
    }

    void SliderReleased(UnityEngine.Object slider)
    {
        DiageticSlider s = slider as DiageticSlider;
        UpdateSliderValue(s);
        // Saved only on release, after the final value has been written.
        FileIO.SaveOptions();
        SetSliderTexts();
        shittyOptionsPresetPanel.LightPresetButtonByCurrentOptions();
    }
}
