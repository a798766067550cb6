/*
 * Keeps a floor shut until enough trials whose names contain "champion" (ignoring case) are in the
 * player's completed list. UpdateLockState counts those trials. Once the count reaches
 * requiredChampionVictories, it unlocks the floor and either animates the bars away with a looping
 * sound or hides them at once. Elevator calls UpdateLockState and reads IsLocked to decide which
 * floors it can reach.
 */
using System.Collections;
using System.Collections.Generic;
using LansaTor;
using UnityEngine;

public class FloorBlocker : MonoBehaviour {
    public float barSlideDuration = 5f;

    public Transform blockedFloor;
    public int requiredChampionVictories;

    /// <summary>
    /// Starts locked; UpdateLockState only ever clears this.
    /// </summary>
    bool isLocked = true;
    public AnimationCurve barSlideCurve;
    public Transform[] bars;

    public bool IsLocked {
        get {
            // In the editor, debugNotLocked reports the floor as open whatever the progress.
            if (Application.isEditor && debugNotLocked) {
                return false;
            }
             return isLocked;
        }
    }

    public bool debugNotLocked;

    public void UpdateLockState() {
        string lastTrial = MetagameController.LastCompletedTrial;

        int champVictories = 0;
        bool passedChampion = false;

        for (int i = 0; i < MetagameController.PlayerProgress.completedTrials.Count; i++) {
            string trial = MetagameController.PlayerProgress.completedTrials[i];
            if (trial.ToLower().Contains("champion")) {
                champVictories++;
                // Set when the most recently completed trial is one of the counted champion
                // trials.
                if (!string.IsNullOrEmpty(lastTrial) && lastTrial.ToLower().Equals(trial.ToLower())) {
                    passedChampion = true;
                }
            }
        }

        if (champVictories >= requiredChampionVictories) {
            isLocked = false;

            // The animation plays only when the requirement has just been met by the last trial.
            // E.g. with a requirement of 2, two wins with the last one a champion trial animates,
            // while three wins hides the bars instantly.
            if (passedChampion && champVictories == requiredChampionVictories) {
                ShowOpenAnimation();
            } else {
                HideBars();
            }
        }
    }

    void ShowOpenAnimation() {
        for (int i = 0; i < bars.Length; i++) {
            StartCoroutine(SlideBarRoutine(bars[i]));
        }

        StartCoroutine(PlayAudioRoutine());
    }

    void HideBars() {
        for (int i = 0; i < bars.Length; i++) {
            bars[i].gameObject.SetActive(false);
        }
    }

    IEnumerator SlideBarRoutine(Transform bar) {
        // A random delay of 0 to 3 seconds before each bar starts.
        yield return new WaitForSeconds(Random.Range(0.0f, 3.0f));

        Vector3 startingPosition = bar.position;
        // Each bar slides 80 units along its own up axis, up or down at random.
        Vector3 targetPosition = bar.position + (bar.up * 80.0f * (Random.value < 0.5f ? 1 : -1));
        float timer = 0.0f;
        while (timer < barSlideDuration) {
            timer += Time.deltaTime;
            // barSlideCurve maps elapsed time over barSlideDuration to slide progress.
            bar.position = Vector3.Lerp(startingPosition, targetPosition, barSlideCurve.Evaluate(timer / barSlideDuration));
            yield return null;
        }
    }

    IEnumerator PlayAudioRoutine() {
        GvrAudioSource openSound = SoundController.PlaySoundEffect("CellFloorOpen", 1.0f, transform.position);
        openSound.loop = true;
        // The looping open sound is stopped after barSlideDuration.
        yield return new WaitForSeconds(barSlideDuration);
        openSound.Stop();
    }

}
