/*
 * Shows progress toward a style-action goal for one weapon: the weapon icon, a fill bar and a
 * counter header. Setup fills in the values, AddOne advances the count and flashes the header, and
 * ShowUnlocked switches the header to an unlocked message with a longer highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponUnlockProgressDisplay : MonoBehaviour {
    public Text headerText;
    public Image weaponIcon;
    public Image progressBar;
    public float requiredAmount;
    public float currentAmount;
    public StyleAction objective;

    float defaultTextSize;
    Color defaultTextColor;
    float counterTextSizeM;
    PlayerInventoryItem item;
    bool showingUnlocked;


    void Start() {
        defaultTextSize = headerText.fontSize;
    }

    public void Setup(PlayerInventoryItem item, StyleAction action, int currentAmount, int requiredAmount) {
        objective = action;
        this.item = item;
        // The same icon sprite is used for both the weapon image and the fill bar.
        weaponIcon.sprite = progressBar.sprite = MetagameController.Config.GetIcon(item);
        this.currentAmount = Mathf.Clamp(currentAmount, 0, requiredAmount);
        this.requiredAmount = requiredAmount;

        defaultTextColor = headerText.color;

        headerText.text = this.currentAmount.ToString("0") + " / " + requiredAmount.ToString("0") + "\n" + action.ToFanfareString();
        if (requiredAmount > 0) {
            // Setup sets the fill directly to the starting ratio, so the bar animates only from
            // later AddOne calls.
            progressBar.fillAmount = this.currentAmount / this.requiredAmount;
        }
    }

    void Update() {
        if (requiredAmount > 0) {
            progressBar.fillAmount = Mathf.Lerp(progressBar.fillAmount, currentAmount / requiredAmount, Time.deltaTime * 20);
        }

        // The header scales from 1 to 1.2 and tints yellow in step with the decaying highlight
        // factor.
        headerText.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.2f, counterTextSizeM);
        // Decay is slower once the item is unlocked, at 1.5 per second instead of 3.5, so the
        // unlocked highlight lingers.
        counterTextSizeM = Mathf.Lerp(counterTextSizeM, 0, showingUnlocked ? Time.deltaTime * 1.5f : Time.deltaTime * 3.5f);
        headerText.color = Color.Lerp(defaultTextColor, Color.yellow, counterTextSizeM);
        
    }

    internal void AddOne() {
        currentAmount++;
        // Clamped like Setup, so AddOne calls past the target leave the bar full.
        currentAmount = Mathf.Clamp(currentAmount, 0, requiredAmount);
        headerText.text = currentAmount.ToString("0") + " / " + requiredAmount.ToString("0") + "\n" + objective.ToFanfareString();
        counterTextSizeM = 1;
    }

    public void ShowUnlocked() {
        showingUnlocked = true;
        headerText.text = item.ToFanfareString() + "\n" + "Unlocked!";
        // Starting above 1 holds full scale and full yellow, because both lerps clamp, until the
        // factor decays below 1. At 1.5 per second that takes about 0.12 s.
        counterTextSizeM = 1.2f;
    }
}
