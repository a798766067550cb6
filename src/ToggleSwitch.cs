/*
 * Treats a jointed lever as a two-way switch: each physics step it reads which side the lever
 * points to, and on a change it notifies a target by SendMessage, drives the joint toward that
 * side and plays a sound at most once per second.
 */
using UnityEngine;
using LansaTor;

public class ToggleSwitch : MonoBehaviour {

    public GameObject notifyOnChange;
    public int toggledPosition = 1;
    public float toggledAngle = 45f;
    private ConfigurableJoint joint;
    private float lastSoundTime;

    void Awake()
    {
        joint = GetComponent<ConfigurableJoint>();
    }

    // Use this for initialization
    void Start () {
        joint.targetRotation = Quaternion.Euler(toggledAngle * (Mathf.Sign(toggledPosition)) * -1, 0, 0);
    }

    private void FixedUpdate()
    {
        // forward.y below zero gives 1 and above zero gives -1; exactly zero gives 1, since
        // Mathf.Sign(0) is 1.
        int newPos = (int)Mathf.Sign(transform.forward.y * -1);

        if (newPos != toggledPosition)
        {
            toggledPosition = newPos;

            if (notifyOnChange != null)
            {
                notifyOnChange.SendMessage("ToggleSwitchChanged", this);
            }

            joint.targetRotation = Quaternion.Euler(toggledAngle * (Mathf.Sign(toggledPosition)) * -1, 0, 0);

            if (Time.time - lastSoundTime > 1f)
            {
                lastSoundTime = Time.time;
                SoundController.PlaySoundEffect("LeverIn", 0.5f, transform.position);
            }
        }
    }
}
