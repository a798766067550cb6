/*
 * Turns a physical button, moved along a ConfigurableJoint, into one press event per push. Each
 * press is forwarded by SendMessage to notifyOnPress as ButtonWasPressed, with the button itself
 * as the argument. The Lit setter swaps the renderer's shared material to show an on or off state.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.UI;

public class DiageticButton : MonoBehaviour
{
    /// <summary>
    /// Seconds during which pushes are ignored; it counts down in Update and is never reset.
    /// </summary>
    private float canPressDelay = 1f;
    public GameObject notifyOnPress;
    public Text text;
    public ConfigurableJoint joint;
    bool pressedLastFrame;
    public bool showLinearOffset;
    public Renderer buttonRenderer;
    public Material onMaterial;
    public Material offMaterial;

    // Use this for initialization
    void Start()
    {

    }

    public bool Lit
    {
        set
        {
            if (value)
            {
                buttonRenderer.sharedMaterial = onMaterial;
            }
            else
            {
                buttonRenderer.sharedMaterial = offMaterial;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (showLinearOffset)
        {
            print(joint.CurrentLinearOffset(Space.Self));
        }
        canPressDelay -= Time.deltaTime;
        if (canPressDelay < 0)
        {
            if (joint.CurrentLinearOffset(Space.Self).z > 0)
            {
                // Fires only on the frame the local Z offset first turns positive, so holding the
                // button in does not repeat the press.
                if (!pressedLastFrame)
                {
                    WasPressed();
                }
                pressedLastFrame = true;
            }
            else
            {
                pressedLastFrame = false;
            }
        }
    }

    protected virtual void WasPressed()
    {
        if(this.notifyOnPress != null)
        {
            SoundController.PlaySoundEffect("ButtonClick", 0.5f, this.transform.position);
            this.notifyOnPress.SendMessage("ButtonWasPressed", this);
        } else
        {
            Debug.LogWarning("Button is not wired to anything");
        }
    }
}
