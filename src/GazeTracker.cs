/*
 * Sphere-casts from this transform each frame and notifies GazeTrigger components along the ray.
 * OnGazeEnter is called on every frame that a trigger is hit, not just the first. OnGazeExit is
 * called once, on the first frame a trigger from the previous frame is no longer hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class GazeTracker : MonoBehaviour
{

    private List<GazeTrigger> gazeEnterTriggers;
    private List<GazeTrigger> gazeExitTriggers;

    public float triggerDistance = 100;
    public float triggerRayRadius = 5;

    // Use this for initialization
    void Awake()
    {
        gazeEnterTriggers = new List<GazeTrigger>();
        gazeExitTriggers = new List<GazeTrigger>();
    }

    // Update is called once per frame
    void Update()
    {
        // Last frame's hits become exit candidates, and every trigger hit again this frame is
        // removed from them.
        gazeExitTriggers = new List<GazeTrigger>(gazeEnterTriggers);
        gazeEnterTriggers.Clear();

        RaycastHit[] hits = Physics.SphereCastAll(transform.position, triggerRayRadius, transform.forward, triggerDistance);

        for (int i = 0; i < hits.Length; i++)
        {
            GazeTrigger gazeTrigger = hits[i].collider.GetComponent<GazeTrigger>();
            // The Contains check stops a trigger with several hit colliders from being entered
            // twice in one frame.
            if (gazeTrigger != null && !gazeEnterTriggers.Contains(gazeTrigger)
                )
            {
                gazeTrigger.OnGazeEnter();
                gazeEnterTriggers.Add(gazeTrigger);

                if (gazeExitTriggers.Contains(gazeTrigger))
                    gazeExitTriggers.Remove(gazeTrigger);
            }
        }

        for (int i = 0; i < gazeExitTriggers.Count; i++)
        {
            gazeExitTriggers[i].OnGazeExit();
        }
    }
}
