/*
 * Shows one rank objective as a header, a "current / required" counter and a fill bar. Setup fills
 * in the values, Update eases the bar and fades a highlight pulse, and AddOne advances the count
 * by one and restarts the pulse.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUpgradeRequirementDisplay : MonoBehaviour {
    public Text headerText;
    public Text counterText;
    public Image progressBar;
    public float requiredAmount;
    public float currentAmount;
    public RankObjectiveType objective;

    /// <summary>
    /// Start captures the font size and Setup captures the color. Both are the resting values the
    /// highlight pulse returns to.
    /// </summary>
    float defaultCounterTextSize;
    Color defaultCounterTextColor;
    float counterTextSizeM;


    void Start() {
        defaultCounterTextSize = counterText.fontSize;
    }

    public void Setup(RankObjectiveType objective, int currentAmount, int requiredAmount) {
        this.objective = objective;
        // The count is kept within 0..required, so the fill ratio never exceeds 1.
        this.currentAmount = Mathf.Clamp(currentAmount, 0, requiredAmount);
        this.requiredAmount = requiredAmount;

        defaultCounterTextColor = counterText.color;

        headerText.text = RankObjective.GetDescription(objective);
        counterText.text = this.currentAmount.ToString("0") + " / " + requiredAmount.ToString("0");
    }

    void Update() {
        if (requiredAmount > 0) {
            // Moves the bar a fraction of 20 × deltaTime toward the ratio each frame, so the bar
            // settles quickly without jumping.
            progressBar.fillAmount = Mathf.Lerp(progressBar.fillAmount, currentAmount / requiredAmount, Time.deltaTime * 20);
        }

        // At a pulse of 1, a font size of 20 becomes 26. The int cast truncates, so a pulse of 0.5
        // gives 23.
        counterText.fontSize = (int)Mathf.Lerp(defaultCounterTextSize, defaultCounterTextSize * 1.3f, counterTextSizeM);
        counterText.color = Color.Lerp(defaultCounterTextColor, Color.yellow, counterTextSizeM);

        // The pulse decays linearly and reaches zero one second after AddOne.
        counterTextSizeM = Mathf.MoveTowards(counterTextSizeM, 0, Time.deltaTime);
    }

    /// <summary>
    /// Extra calls past the required amount leave the count at the maximum but still restart the
    /// pulse.
    /// </summary>
    internal void AddOne() {
        currentAmount++;
        currentAmount = Mathf.Clamp(currentAmount, 0, requiredAmount);
        counterText.text = currentAmount.ToString("0") + " / " + requiredAmount.ToString("0");
        counterTextSizeM = 1;
    }
}
