/*
 * Answers the game's input queries through static properties and methods that read the two tracked
 * SteamVR controllers held by the single instance set in Awake. Each member first checks
 * IsUsingOvr, which is fixed false, and otherwise turns an untracked controller (index None) into
 * false or zero before asking SteamVR_Controller. Button roles depend on IsUsingOculus, detected
 * once from the XR device model, and on the movement mode in Options. On Oculus hardware the A
 * button moves and Axis1 gestures. On other controllers grip and trackpad swap between moving and
 * gesturing depending on the mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

public class InputReader : MonoBehaviour
{

    /// <summary>
    /// Assigned in the inspector; its index is None while the controller is not tracked, which
    /// every reader checks before calling SteamVR_Controller.Input.
    /// </summary>
    public SteamVR_TrackedObject leftController;
    public SteamVR_TrackedObject rightController;

    /// <summary>
    /// Set in Awake; static members read controllers through it, and only some of them also return
    /// false when it is null.
    /// </summary>
    static InputReader instance;
    /// <summary>
    /// Cache flag: the device model is read once, on the first IsUsingOculus access, and the answer
    /// is kept for the rest of the run.
    /// </summary>
    private static bool haveCheckedIsOculus;
    private static bool isUsingOculus;

    public static bool IsUsingOculus
    {
        get
        {
            if (!haveCheckedIsOculus)
            {
                haveCheckedIsOculus = true;

                // Any model string containing "Rift" counts as Oculus; any other model leaves the
                // cached value false.
                if (UnityEngine.XR.XRDevice.model.Contains("Rift"))
                {
                    isUsingOculus = true;
                }
            }

            return isUsingOculus;
        }
    }

    public static bool IsUsingOvr
    {
        get
        {
            // Every reader checks this first; since it returns false, each one reads through
            // SteamVR.
            return false;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Trackpad position of one hand from its Axis0 axis; (0, 0) when that hand is untracked.
    /// </summary>
    public static Vector2 GetTrackpadPos(bool left)
    {
        if (IsUsingOvr)
        {
            return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch);
        }
        else
        {
            if (left)
            {
                // Checking None first keeps the cast index of an untracked hand from reaching
                // SteamVR_Controller.Input.
                if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                    return Vector2.zero;
                return SteamVR_Controller.Input((int)instance.leftController.index).GetAxis(EVRButtonId.k_EButton_Axis0);
            }
            else
            {
                if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                    return Vector2.zero;
                return SteamVR_Controller.Input((int)instance.rightController.index).GetAxis(EVRButtonId.k_EButton_Axis0);

            }
        }
    }

    /// <summary>
    /// Pulses the chosen hand for amount through SteamVR's TriggerHapticPulse on Axis0; an
    /// untracked hand is skipped silently. The OVR path runs DoHapticPulse instead.
    /// </summary>
    public static void VibrateController(ushort amount, bool left)
    {
        if (IsUsingOvr)
        {
            instance.StartCoroutine(instance.DoHapticPulse(amount, left ? OVRInput.Controller.LTouch : OVRInput.Controller.RTouch));
        }
        else
        {
            if (left)
            {
                if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                    return;
                SteamVR_Controller.Input((int)instance.leftController.index).TriggerHapticPulse(amount, Valve.VR.EVRButtonId.k_EButton_Axis0);
            }
            else
            {
                if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                    return;
                SteamVR_Controller.Input((int)instance.rightController.index).TriggerHapticPulse(amount, Valve.VR.EVRButtonId.k_EButton_Axis0);
            }
        }
    }

    /// <summary>
    /// Vibrates at a fixed 0.2 frequency and amplitude, waits frame by frame until the duration has
    /// passed, then stops the vibration.
    /// </summary>
    System.Collections.IEnumerator DoHapticPulse(ushort durationMicroSec, OVRInput.Controller controllerMask)
    {
        OVRInput.SetControllerVibration(.2f, .2f, controllerMask);
        // Microseconds become seconds by dividing by one million, so 500000 gives 0.5 s; the
        // do-while yields at least one frame, so even a tiny duration lasts one frame.
        float endTime = Time.time + durationMicroSec / 1000000f;

        do
        {
            yield return null;
        }
        while (Time.time < endTime);

        OVRInput.SetControllerVibration(0, 0, controllerMask);
    }

    /// <summary>
    /// True only in the frame the left menu button goes down; on Oculus or not, it reads
    /// ApplicationMenu.
    /// </summary>
    public static bool LeftApplicationButtonPressDown
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.GetDown(OVRInput.RawButton.Start, OVRInput.Controller.Active);

            if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                return false;
            if (IsUsingOculus)
            {
                return (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_ApplicationMenu));
            }
            else
            {
                return (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_ApplicationMenu));
            }
        }
    }

    /// <summary>
    /// Held state of the left menu button; false on Oculus hardware or before an instance exists.
    /// </summary>
    public static bool LeftApplicationButtonPressed
    {
        get
        {
            if (IsUsingOvr)
                return false;

            // Oculus hardware returns false here before the tracking check is reached.
            if (instance == null || IsUsingOculus)
                return false;
            if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                return false;

            return (SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_ApplicationMenu));
        }
    }

    /// <summary>
    /// Right-hand counterpart of LeftApplicationButtonPressed, with the same Oculus and null cases.
    /// </summary>
    public static bool RightApplicationButtonPressed
    {
        get
        {
            if (IsUsingOvr)
                return false;

            if (instance == null || IsUsingOculus)
                return false;
            if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                return false;

            return (SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_ApplicationMenu));
        }
    }

    /// <summary>
    /// Press-down of the left ApplicationMenu button, the same button
    /// LeftApplicationButtonPressDown reads, so both fire in the same frame.
    /// </summary>
    public static bool LeftToggleHoldButtonPressDown
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.GetDown(OVRInput.RawButton.Y, OVRInput.Controller.Active);

            if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                return false;

            return (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_ApplicationMenu));
        }
    }

    /// <summary>
    /// Press-down of the right ApplicationMenu button, with no Oculus distinction.
    /// </summary>
    public static bool RightToggleHoldButtonPressDown
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.GetDown(OVRInput.RawButton.B, OVRInput.Controller.Active);

            if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                return false;

            return (SteamVR_Controller.Input((int)instance.rightController.index).GetPressDown(EVRButtonId.k_EButton_ApplicationMenu));
        }
    }

    /// <summary>
    /// True in the frame either trackpad is pressed down; the left hand is checked first and the
    /// right only if the left gave nothing.
    /// </summary>
    public static bool TrackpadButtonPressed
    {
        get
        {
            if (IsUsingOvr)
                return false;

            // With no instance this returns false rather than reading a controller.
            if (instance != null)
            {
                if (instance.leftController.index != SteamVR_TrackedObject.EIndex.None)
                {
                    if (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_Axis0))
                    {
                        return true;
                    }
                }
                if (instance.rightController.index != SteamVR_TrackedObject.EIndex.None)
                {
                    if (SteamVR_Controller.Input((int)instance.rightController.index).GetPressDown(EVRButtonId.k_EButton_Axis0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Whether the left trackpad is touched, not pressed; false with no instance or an untracked
    /// hand.
    /// </summary>
    public static bool LeftTouchpadTouched
    {
        get
        {
            if (IsUsingOvr)
                return false;

            if (instance != null)
            {
                if (instance.leftController.index != SteamVR_TrackedObject.EIndex.None)
                {
                    return SteamVR_Controller.Input((int)instance.leftController.index).GetTouch(EVRButtonId.k_EButton_Axis0);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Right-hand counterpart of LeftTouchpadTouched.
    /// </summary>
    public static bool RightTouchpadTouched
    {
        get
        {
            if (IsUsingOvr)
                return false;

            if (instance != null)
            {
                if (instance.rightController.index != SteamVR_TrackedObject.EIndex.None)
                {
                    return SteamVR_Controller.Input((int)instance.rightController.index).GetTouch(EVRButtonId.k_EButton_Axis0);
                }
            }
            return false;
        }
    }



    /// <summary>
    /// Held move button for the left hand: the A button on Oculus hardware; otherwise grip in
    /// GornTouchpadPress mode and trackpad press in any other mode.
    /// </summary>
    public static bool LeftMoveButtonPress
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.RawButton.X, OVRInput.Controller.Active);

            if (instance.leftController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_A);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_Grip));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_Axis0))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Right-hand mirror of LeftMoveButtonPress.
    /// </summary>
    public static bool RightMoveButtonPress
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.RawButton.A, OVRInput.Controller.Active);

            if (instance.rightController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_A);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_Grip));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_Axis0))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Held gesture button for the left hand: Axis1 on Oculus hardware. Otherwise it inverts the
    /// move mapping, trackpad press in GornTouchpadPress mode and grip in the rest, so move and
    /// gesture never share a button.
    /// </summary>
    public static bool LeftGestureButtonPress
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active);

            if (instance.leftController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_Axis1);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_Axis0));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.leftController.index).GetPress(EVRButtonId.k_EButton_Grip))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Right-hand mirror of LeftGestureButtonPress.
    /// </summary>
    public static bool RightGestureButtonPress
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active);

            if (instance.rightController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_Axis1);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_Axis0));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.rightController.index).GetPress(EVRButtonId.k_EButton_Grip))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Same mapping as LeftGestureButtonPress, but true only in the frame the button goes down.
    /// </summary>
    public static bool LeftGestureButtonPressDown
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.GetDown(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active);

            if (instance.leftController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_Axis1);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_Axis0));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.leftController.index).GetPressDown(EVRButtonId.k_EButton_Grip))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Zero when that controller is not tracked.
    /// </summary>
    public static float GetOculusGripAmount(bool left)
    {
        if (IsUsingOvr)
            return OVRInput.Get(left ? OVRInput.RawAxis1D.LIndexTrigger : OVRInput.RawAxis1D.RIndexTrigger, OVRInput.Controller.Active);

        // Both device kinds read the x of Axis1 here, unlike LeftTrigger, which switches to Axis2
        // on Oculus.
        if (left)
        {
            if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                return 0;
            return SteamVR_Controller.Input((int)instance.leftController.index).GetAxis(EVRButtonId.k_EButton_Axis1).x;
        }
        else
        {
            if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                return 0;
            return SteamVR_Controller.Input((int)instance.rightController.index).GetAxis(EVRButtonId.k_EButton_Axis1).x;
        }
    }

    /// <summary>
    /// Right-hand press-down mirror of LeftGestureButtonPressDown.
    /// </summary>
    public static bool RightGestureButtonPressDown
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.GetDown(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active);

            if (instance.rightController.index != SteamVR_TrackedObject.EIndex.None)
            {
                if (IsUsingOculus)
                {
                    return SteamVR_Controller.Input((int)instance.rightController.index).GetPressDown(EVRButtonId.k_EButton_Axis1);
                }
                else
                {
                    if (Options.Instance.movementMode == MovementMode.GornTouchpadPress)
                    {
                        return (SteamVR_Controller.Input((int)instance.rightController.index).GetPressDown(EVRButtonId.k_EButton_Axis0));
                    }
                    else
                    {
                        if (SteamVR_Controller.Input((int)instance.rightController.index).GetPressDown(EVRButtonId.k_EButton_Grip))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Analog x of one axis for the left hand: Axis2 on Oculus hardware and Axis1 elsewhere, 0 when
    /// untracked.
    /// </summary>
    public static float LeftTrigger
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Active);

            if (instance.leftController.index == SteamVR_TrackedObject.EIndex.None)
                return 0;
            if (IsUsingOculus)
                return SteamVR_Controller.Input((int)instance.leftController.index).GetAxis(EVRButtonId.k_EButton_Axis2).x;
            else
                return SteamVR_Controller.Input((int)instance.leftController.index).GetAxis(EVRButtonId.k_EButton_Axis1).x;
        }
    }

    /// <summary>
    /// Right-hand mirror of LeftTrigger.
    /// </summary>
    public static float RightTrigger
    {
        get
        {
            if (IsUsingOvr)
                return OVRInput.Get(OVRInput.Axis1D.SecondaryHandTrigger, OVRInput.Controller.Active);
            if (instance.rightController.index == SteamVR_TrackedObject.EIndex.None)
                return 0;
            if (IsUsingOculus)
                return SteamVR_Controller.Input((int)instance.rightController.index).GetAxis(EVRButtonId.k_EButton_Axis2).x;
            else
                return SteamVR_Controller.Input((int)instance.rightController.index).GetAxis(EVRButtonId.k_EButton_Axis1).x;
        }
    }
}
