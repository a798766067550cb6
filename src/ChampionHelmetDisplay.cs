/*
 * Starts a fight when a button reports a press: by trial name when one is set, otherwise a
 * champion battle in the Great arena.
 */
using UnityEngine;

public class ChampionHelmetDisplay : MonoBehaviour
{
    public ChampionType champion;
    public string trialName;

    // Use this for initialization
    void Start()
    {

    }
    void ButtonWasPressed(object button)
    {
        if (!string.IsNullOrEmpty(trialName))
        {
            CellController.StartFight(trialName);
        }
        else
        {
            CellController.StartChampionBattle(champion, Arena.Great);
        }
    }
}
