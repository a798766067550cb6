/*
 * Drives the end-of-round results panel. The parameterless Setup shows the player's rank. Setup
 * with round info runs a coroutine that unrolls a scroll model, pops in a victory banner, then
 * spawns a progress display for each style action and counts it up with sounds. Hide stops that
 * sequence and rolls the scroll back. Scroll state is a blend-shape weight, where 100 is rolled up
 * and 0 is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LansaTor;

public class UnlockProgressDisplayController : MonoBehaviour {
    public Text headerText;
    public WeaponUnlockProgressDisplay weaponUnlockProgressDisplayPrefab;
    public WeaponUnlockDisplay weaponUnlockDisplayPrefab;
    public Animator bannerAnim;
    public FanfareVictory victoryPrefab;
    public GameObject moveInstructions;
    public SkinnedMeshRenderer fanfareScroll;

    /// <summary>
    /// Every display spawned during the fanfare is appended here.
    /// </summary>
    List<WeaponUnlockProgressDisplay> weaponUnlockProgressDisplays = new List<WeaponUnlockProgressDisplay>();


    public void Setup() {
        if (moveInstructions != null) {
            moveInstructions.gameObject.SetActive(false);
        }

        if (headerText != null) {
            headerText.text = "RANK: " + MetagameController.PlayerProgress.rank.ToString() + " (" + MetagameController.PlayerProgress.RankInt.ToString() + ")";
        }
    }

    public void Setup(EndOfRoundFanfareDisplayInfo info) {
        if (moveInstructions != null) {
            moveInstructions.gameObject.SetActive(false);
        }

        StartCoroutine(RunFanfare(info));
    }

    public void Hide() {
        // Stopping the coroutines first keeps a running unfurl from fighting the retraction.
        StopAllCoroutines();
        StartCoroutine(Retract());
    }

    IEnumerator Retract() {
        if (fanfareScroll != null) {
            SoundController.PlaySoundEffect(SoundController.UISounds, "ScrollUnfurl", 0.75f, transform.position);
            // Starts from the current weight so a half-open scroll retracts from where it is. At
            // 400 per second a full roll takes 0.25 s.
            float scrollAmount = fanfareScroll.GetBlendShapeWeight(0);
            while (scrollAmount < 100) {
                scrollAmount = Mathf.MoveTowards(scrollAmount, 100, Time.deltaTime * 400);
                fanfareScroll.SetBlendShapeWeight(0, scrollAmount);

                yield return null;
            }

            if (bannerAnim != null) {
                bannerAnim.enabled = false;
            }
        }
    }

    IEnumerator RunFanfare(EndOfRoundFanfareDisplayInfo info) {
        yield return new WaitForSeconds(1.0f);


        //scroll up
        if (fanfareScroll != null) {
            SoundController.PlaySoundEffect(SoundController.UISounds, "ScrollUnfurl", 0.75f, transform.position);
            // The scroll is assumed fully rolled at the start, then opens over 0.25 s.
            float scrollAmount = 100;
            while (scrollAmount > 0) {
                scrollAmount = Mathf.MoveTowards(scrollAmount, 0, Time.deltaTime * 400);
                fanfareScroll.SetBlendShapeWeight(0, scrollAmount);

                yield return null;
            }

            if (bannerAnim != null) {
                bannerAnim.enabled = true;
            }
        }

        yield return new WaitForSeconds(0.5f);


        //show player victory or defeat
        if (info.playerVictory && victoryPrefab != null) {
            SoundController.PlaySoundEffect(SoundController.UISounds, "FanfareVictoryPopin", 0.75f, transform.position);
            yield return new WaitForSeconds(0.3f);
            GameObject.Instantiate(victoryPrefab, transform);
            yield return new WaitForSeconds(1f);
        }


        foreach (StyleActionCount sac in info.styleActionCounts) {
            //spawn the stat display
            WeaponUnlockProgressDisplay upd = GameObject.Instantiate(weaponUnlockProgressDisplayPrefab, transform);
            // The display starts at the pre-round count with the post-round total as its target. A
            // count of 4 before and 3 this round shows 4 / 7 and ticks up to 7 / 7.
            upd.Setup(sac.forWeapon, sac.styleAction, sac.countBeforeRound, sac.countBeforeRound + sac.countThisRound);
            weaponUnlockProgressDisplays.Add(upd);

            SoundController.PlaySoundEffect(SoundController.UISounds, "FanfareTitlePopin", 0.75f, transform.position);
            yield return new WaitForSeconds(0.75f);

            // Every entry whose action matches this display's objective runs the counting loop. It
            // takes up to sac.countThisRound ticks, and once the bar is full the remaining
            // iterations skip without waiting.
            foreach (StyleActionCount styleActionCount in info.styleActionCounts) {
                if (styleActionCount.styleAction == upd.objective) {
                    for (int j = 0; j < sac.countThisRound; j++) {
                        if (upd.currentAmount < upd.requiredAmount) {
                            upd.AddOne();
                            // Pitch rises with progress, from 0.75 up to 1.75 when full. At 3 / 6
                            // the pitch is 1.25.
                            SoundController.PlaySoundEffect(SoundController.UISounds, "FanfareStatCount", 0.75f, transform.position, 0.75f + (upd.currentAmount / upd.requiredAmount));
                            yield return new WaitForSeconds(0.5f);
                        }
                    }

                    if (sac.unlockedThisRound) {
                        upd.ShowUnlocked();
                    }
                }
            }

            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(0.5f);
    }

    void Update() {
    }
}
