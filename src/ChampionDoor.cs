/*
 * Gates a champion fight behind trial progress read from MetagameController. UpdateLockState
 * rebuilds every lock, indicator, corridor gate and switch joint from saved completions; it runs
 * at Start, and AutoCompleteTrial runs it again on each ChampionDoor found in the scene. A trial
 * matching LastCompletedTrial is left visibly locked with its gaze trigger armed, so OnGazeEnter
 * can play that one unlock when the player looks at it. Once the door is unlocked, the pull switch
 * can move and SwitchPulled starts the named fight.
 */
using LansaTor;
using System.Collections.Generic;
using UnityEngine;

public class ChampionDoor : MonoBehaviour
{
    public string trialName;
    public List<TrialDoor> trialDoors;
    /// <summary>
    /// Starts locked; only UpdateLockState clears it, once at least three trial doors are
    /// completed.
    /// </summary>
    private bool isLocked = true;
    public ConfigurableJoint flippySwitchJoint;
    /// <summary>
    /// Lock visuals, hidden from index 0 upward, one for each completed trial that is not the last
    /// completed one.
    /// </summary>
    public GameObject[] locks;
    public GameObject[] doorUnlockedIndicators;
    public GameObject[] championDefeatedIndicators;
    public Gate corridorGate;
    public Transform corridorEntranceAnchor;
    /// <summary>
    /// An empty value skips the progress check, so the corridor opens without any trial.
    /// </summary>
    public string trialRequiredToUnlockCorridor;
    public GazeTrigger gateUnlockTrigger;
    public GazeTrigger lockUnlockTrigger;
    // Use this for initialization
    void Start()
    {
        UpdateLockState();
    }

    void SwitchPulled()
    {
        // The joint already stops the switch while locked; this guard also drops any call that
        // still arrives.
        if (isLocked)
        {
            return;
        }
        
        if(!string.IsNullOrEmpty(this.trialName))
        {
            CellController.StartFight(this.trialName);
        } else
        {
            Debug.LogError("No trial name set for door", this.gameObject);
        }
    }

    public void UpdateLockState()
    {
        // Everything is reset first, so repeated calls recompute from progress alone and not from
        // earlier state.
        isLocked = true;

        gateUnlockTrigger.GetComponent<Collider>().enabled = false;
        lockUnlockTrigger.GetComponent<Collider>().enabled = false;

        string lastCompletedTrial = MetagameController.LastCompletedTrial;

        if (string.IsNullOrEmpty(trialRequiredToUnlockCorridor) || MetagameController.PlayerProgress.HaveCompletedTrial(trialRequiredToUnlockCorridor))
        {
            // If the required trial is the last completed one, the gate stays and its gaze trigger
            // is armed to lower it. A trial completed earlier just hides the gate. The comparison
            // ignores case.
            if (!string.IsNullOrEmpty(lastCompletedTrial) && lastCompletedTrial.ToLower().Equals(trialRequiredToUnlockCorridor.ToLower()))
            {
                gateUnlockTrigger.GetComponent<Collider>().enabled = true;
            } else
            {
                corridorGate.gameObject.SetActive(false);
            }             
        }

        int numberedOpen = 0;
        int numLocksRevealed = 0;

        for(int i = 0; i < trialDoors.Count; i++)
        {
            if(MetagameController.PlayerProgress.HaveCompletedTrial(trialDoors[i].trialName))
            {
                numberedOpen++;
                //if double door fell off and we recently beat trial, don't leave lock on
                if (!string.IsNullOrEmpty(lastCompletedTrial) && lastCompletedTrial.ToLower().Equals(trialDoors[i].trialName.ToLower()))
                {
                    // This trial's lock stays visible for the gaze animation, so it is not counted
                    // in numLocksRevealed.
                    lockUnlockTrigger.GetComponent<Collider>().enabled = true;
                }
                else
                {
                    numLocksRevealed++;
                }                
            }
        }

        for (int i = 0; i < locks.Length; i++)
        {
            // Example: three trial doors are all completed and one of them is the last completed
            // trial. numLocksRevealed is 2, so locks[0] and locks[1] hide and locks[2] stays for
            // the gaze animation.
            if (numLocksRevealed > i)
            {
                locks[i].SetActive(false);
            }
        }

        // Three completed trial doors unlock this door, whatever the length of trialDoors.
        if (numberedOpen >= 3)
        {
            isLocked = false;
        }
        for(int i = 0; i < doorUnlockedIndicators.Length; i++)
        {
            doorUnlockedIndicators[i].SetActive(!isLocked);
        }

        bool beatChampion = MetagameController.PlayerProgress.HaveCompletedTrial(this.trialName);
        for(int i = 0; i < championDefeatedIndicators.Length; i++)
        {
            championDefeatedIndicators[i].SetActive(beatChampion);
        }

        // Locked angular X motion keeps the switch from being pulled at all; Limited lets it swing
        // within the joint's limits.
        flippySwitchJoint.angularXMotion = isLocked ? ConfigurableJointMotion.Locked : ConfigurableJointMotion.Limited;
    }

    private void OnGazeEnter(GazeTrigger trigger)
    {
        if(trigger == gateUnlockTrigger)
        {
            corridorGate.isLowering = true;
            // Disabling the collider makes this trigger fire once per UpdateLockState.
            trigger.GetComponent<Collider>().enabled = false;
        } 
        if (trigger == lockUnlockTrigger)
        {
            for (int i = 0; i < locks.Length; i++)
            {
                if (locks[i].activeSelf)
                {
                    // Opens only the first lock still active, which after UpdateLockState is the
                    // one kept for the last completed trial; the break stops after one.
                    locks[i].GetComponent<Animator>().SetTrigger("Open");
                    LansaTor.SoundController.PlaySoundEffect("DoorLockOpen", 1f, this.transform.position);
                    break;
                }
            }
            trigger.GetComponent<Collider>().enabled = false;
        }
    }

    public bool ContainsTrial(string trialName)
    {
        // Case-insensitive match against this door's champion trial, then each trial door's name.
        if (this.trialName.ToLower().Equals(trialName.ToLower()))
        {
            return true;
        }
        for(int i = 0; i < trialDoors.Count; i++)
        {
            if(trialDoors[i].trialName.ToLower().Equals(trialName.ToLower()))
            {
                return true;
            }
        }
        return false;
    }

    [ContextMenu("Auto complete champion trial")]
    void AutoCompleteTrial()
    {
        MetagameController.AddCompletedTrial(this.trialName);
        FileIO.SaveProgress(MetagameController.PlayerProgress);
        // Setting LastCompletedTrial makes the refresh below treat this trial as just beaten, so
        // its unlock animations are armed.
        MetagameController.LastCompletedTrial = this.trialName;

        // Trigger an update of all door lock states.        
        ChampionDoor[] doors = FindObjectsOfType<ChampionDoor>();
        for (int i = 0; i < doors.Length; i++)
        {
            // Rebuilds each door found in the scene, this one included.
            doors[i].UpdateLockState();
        }

        // Trigger update of all floor locks
        Elevator elevator = FindObjectOfType<Elevator>();
        if (elevator != null)
        {
            elevator.UpdateFloorAccess();
        }
    }
}
