using UnityEngine;

/// <summary>
/// Holds the summary and next-mission canvases for the intermission screen.
/// </summary>
public class IntermissionMenu : MonoBehaviour
{
    public Canvas summaryCanvas;
    public Canvas nextMissionCanvas;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
