/*
 * Shows and acts on one trial's completion state. UpdateDoorState reads completion from
 * MetagameController's progress and updates the description text, torch and signboard color;
 * SwitchPulled starts the named trial's fight. The context-menu action records completion, saves
 * progress, refreshes every ChampionDoor's lock and then reruns UpdateDoorState.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrialDoor : MonoBehaviour {

    public string trialName;
    public Text trialRequirementText;
    public Torch trialCompleteTorch;
    public Renderer signboardRenderer;
    public Color completedSignboardColor;

    // Use this for initialization
    void Start () {
        UpdateDoorState();
    }

    private void UpdateDoorState()
    {
        bool owned = MetagameController.PlayerProgress.HaveCompletedTrial(trialName);

        if (trialRequirementText != null)
        {
            TrialLevelScriptable tl = MetagameController.Config.GetTrialLevelByTrialName(trialName);
            if (tl != null)
            {
                // Completed trials get a second line reading COMPLETED; with no matching trial
                // level the text is left as it is.
                trialRequirementText.text = tl.trialDescription +  (owned ? "\nCOMPLETED" : "");
            }
        }

        if (owned)
        {
            trialCompleteTorch.SwitchOn();
            // Renderer.material gives this renderer its own material instance, so other users of
            // the shared material keep their color.
            signboardRenderer.material.color = completedSignboardColor;
        }
        else
        {
            trialCompleteTorch.SwitchOff();
        }
    }

    private void SwitchPulled()
    {
        if (!string.IsNullOrEmpty(trialName))
        {
            CellController.StartFight(trialName);
        }
        else
        {
            Debug.LogError("No trial name set for door", gameObject);
        }
    }

    public bool IsTrialCompleted()
    {
        // Reads completedTrials directly, whereas UpdateDoorState asks HaveCompletedTrial.
        return (MetagameController.PlayerProgress.completedTrials.Contains(trialName));
    }

    [ContextMenu("Auto complete trial")]
    private void AutoCompleteTrial()
    {
        MetagameController.AddCompletedTrial(trialName);
        FileIO.SaveProgress(MetagameController.PlayerProgress);
        MetagameController.LastCompletedTrial = trialName;

        foreach (ChampionDoor cd in FindObjectsOfType<ChampionDoor>())
        {
            cd.UpdateLockState();
        }

        UpdateDoorState();
    }
}
