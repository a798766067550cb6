/*
 * Drives an in-world options menu built from DiageticButton objects. Each press reaches
 * ButtonWasPressed, which matches the sender against the button fields and flips or cycles the
 * matching setting on Options.Instance. It then relabels every button with SetupButtons and saves
 * through FileIO.SaveOptions. Tab buttons do not switch panels directly: they store a target panel
 * and fire the animator's ChangeOptions trigger, and RefreshRightPanel later hides all panels and
 * shows the stored one. Pointing at a button writes a hint into headerText, with rare joke
 * variants picked from one random number drawn at Start.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.UI;

public class DiageticOptionsController : MonoBehaviour
{
    /// <summary>
    /// Tab buttons; each one is lit while its own panel is active.
    /// </summary>
    public DiageticButton qualityOptionsButton;
    public DiageticButton gameplayOptionsButton;
    public DiageticButton movementOptionsButton;

    public GameObject qualityOptionsPanel;
    public GameObject gameplayOptionsPanel;
    public GameObject movementOptionsPanel;

    public DiageticButton pinyataButton;
    public DiageticButton vignetteButton;
    public DiageticButton strictChaperoneButton;
    public DiageticButton quitButton;
    public DiageticButton movementButton;
    public DiageticButton demoButton;
    public DiageticButton easyModeButton;
    public DiageticButton armorShattersButton;
    public DiageticButton persistentBloodButton;
    public DiageticButton rotationButton;
    public DiageticButton blurButton;
    public DiageticButton smoothCameraButton;
    public DiageticButton slowmoOnKillButton;
    public Text headerText;
    public Animator animator;

    /// <summary>
    /// Set by a tab button press and read by RefreshRightPanel; it stays null until some tab button
    /// has been pressed.
    /// </summary>
    private GameObject optionsPanelToDisplay;

    float hintTextDisplayTimeLeft;

    /// <summary>
    /// Drawn once in Start and reused by every hint, so within one scene the same rare variant
    /// appears each time. One draw decides the variants for all buttons at once: 0.015 gives both
    /// the first strict chaperone joke and the second quit joke.
    /// </summary>
    float randomFloat;

    // Use this for initialization
    void Start()
    {
        randomFloat = UnityEngine.Random.value;
        // Panels start hidden, so no tab button is lit until RefreshRightPanel shows one.
        DisableAllPanels();
        SetupButtons();
    }

    void DisableAllPanels()
    {
        qualityOptionsPanel.gameObject.SetActive(false);
        gameplayOptionsPanel.gameObject.SetActive(false);
        movementOptionsPanel.gameObject.SetActive(false);
    }

    void SetupButtons()
    {
        // Only reads state and never changes Options, so it can run after any change to refresh
        // the labels.
        pinyataButton.Lit = Options.Instance.pinataMode;
        vignetteButton.Lit = Options.Instance.comfortVignette;
        strictChaperoneButton.Lit = Options.Instance.strictChaperone;
        qualityOptionsButton.Lit = qualityOptionsPanel.gameObject.activeSelf;
        gameplayOptionsButton.Lit = gameplayOptionsPanel.gameObject.activeSelf;
        movementOptionsButton.Lit = movementOptionsPanel.gameObject.activeSelf;
        armorShattersButton.Lit = Options.Instance.armorShatters;
        persistentBloodButton.Lit = Options.Instance.persistentBlood;
        blurButton.Lit = Options.Instance.blur;
        // These two buttons may be left unassigned; the others are used without a check.
        if(slowmoOnKillButton != null)
        {
            slowmoOnKillButton.Lit = Options.Instance.slowmoOnKill;
        }
        if(smoothCameraButton != null)
        {
            smoothCameraButton.Lit = Options.Instance.autoEnableThirdPersonCamera;
        }
            // Labels come from the current value; a value outside the listed cases leaves the
            // previous label text in place.
            switch (Options.Instance.difficulty)
        {
            case GameDifficulty.Easy:
                easyModeButton.text.text = "Difficulty: Easy";
                break;
            case GameDifficulty.Normal:
                easyModeButton.text.text = "Difficulty: Normal";
                break;
            case GameDifficulty.Hard:
                easyModeButton.text.text = "Difficulty: Hard";
                break;
            case GameDifficulty.Nightmare:
                easyModeButton.text.text = "Difficulty: Nightmare";
                break;
        }
        switch (Options.Instance.movementMode)
        {
            case MovementMode.Gorn:
                movementButton.text.text = "Movement: Grab And Pull (default)";
                break;
            case MovementMode.GornTouchpadPress:
                movementButton.text.text = "Movement: Grab And Pull (Grip Button)";
                break;
            case MovementMode.InferiorTouchpad:
                movementButton.text.text = "Movement: Touchpad (HMD Orient)";
                break;
            case MovementMode.InferiorTouchpadControllerOriented:
                movementButton.text.text = "Movement: Touchpad (Controller Orient)";
                break;
        }
        switch (Options.Instance.rotationHand)
        {
            case RotationHand.None:
                rotationButton.text.text = "Rotation: Off";
                break;
            case RotationHand.LeftHand:
                rotationButton.text.text = "Swipe To Rotate: Left Hand";
                break;
            case RotationHand.RightHand:
                rotationButton.text.text = "Swipe To Rotate: Right Hand";
                break;
            case RotationHand.LeftHandSmooth:
                rotationButton.text.text = "Smooth Rotation: Left Hand";
                break;
            case RotationHand.RightHandSmooth:
                rotationButton.text.text = "Smooth Rotation: Right Hand";
                break;
        }
    }

    void ButtonWasPressed(object button)
    {
        // Each branch below compares identity with one button field. A press from a button
        // matching none of them changes no setting but still refreshes the labels and saves.
        DiageticButton d = button as DiageticButton;
        print(d.name + " pressed");
        if (d == pinyataButton)
        {
            Options.Instance.pinataMode = !Options.Instance.pinataMode;
        }

        if (d == vignetteButton)
        {
            Options.Instance.comfortVignette = !Options.Instance.comfortVignette;
        }

        if (d == strictChaperoneButton)
        {
            Options.Instance.strictChaperone = !Options.Instance.strictChaperone;
            // After the flag flips, looks up the scene's Player and has it re-read its play area.
            FindObjectOfType<Player>().ReadPlayArea();
        }

        if(d == smoothCameraButton)
        {
            Options.Instance.autoEnableThirdPersonCamera = !Options.Instance.autoEnableThirdPersonCamera;
        }

        if (d == quitButton)
        {
            print("QUIT!");
            Application.Quit();
        }

        if (d == movementButton)
        {
            // Cycles Gorn, GornTouchpadPress, InferiorTouchpad, InferiorTouchpadControllerOriented
            // and back to Gorn. When InputReader.IsUsingOculus is true, the GornTouchpadPress step
            // is skipped.
            switch (Options.Instance.movementMode)
            {
                case MovementMode.Gorn:
                    if (InputReader.IsUsingOculus)
                    {
                        Options.Instance.movementMode = MovementMode.InferiorTouchpad;
                    }
                    else
                    {
                        Options.Instance.movementMode = MovementMode.GornTouchpadPress;
                    }
                    break;
                case MovementMode.GornTouchpadPress:
                    Options.Instance.movementMode = MovementMode.InferiorTouchpad;
                    break;
                case MovementMode.InferiorTouchpad:
                    Options.Instance.movementMode = MovementMode.InferiorTouchpadControllerOriented;
                    break;
                case MovementMode.InferiorTouchpadControllerOriented:
                    Options.Instance.movementMode = MovementMode.Gorn;
                    break;
            }
        }

        if (d == easyModeButton)
        {
            // Cycles Easy, Normal, Hard, Nightmare and back to Easy.
            switch (Options.Instance.difficulty)
            {
                case GameDifficulty.Easy:
                    Options.Instance.difficulty = GameDifficulty.Normal;
                    break;
                case GameDifficulty.Normal:
                    Options.Instance.difficulty = GameDifficulty.Hard;
                    break;
                case GameDifficulty.Hard:
                    Options.Instance.difficulty = GameDifficulty.Nightmare;
                    break;
                case GameDifficulty.Nightmare:
                    Options.Instance.difficulty = GameDifficulty.Easy;
                    break;
            }
        }

        if (d == rotationButton)
        {
            // Cycles None, LeftHand, RightHand, LeftHandSmooth, RightHandSmooth and back to None.
            switch (Options.Instance.rotationHand)
            {
                case RotationHand.None:
                    Options.Instance.rotationHand = RotationHand.LeftHand;
                    break;
                case RotationHand.LeftHand:
                    Options.Instance.rotationHand = RotationHand.RightHand;
                    break;
                case RotationHand.RightHand:
                    Options.Instance.rotationHand = RotationHand.LeftHandSmooth;
                    break;
                case RotationHand.LeftHandSmooth:
                    Options.Instance.rotationHand = RotationHand.RightHandSmooth;
                    break;
                case RotationHand.RightHandSmooth:
                    Options.Instance.rotationHand = RotationHand.None;
                    break;
            }
        }

        if(d == blurButton)
        {
            Options.Instance.blur = !Options.Instance.blur;
        }

        if (d == demoButton)
        {
            CellController.StartDemoMode();
        }

        if (d == qualityOptionsButton)
        {
            optionsPanelToDisplay = qualityOptionsPanel;
            // The panel is not shown here; RefreshRightPanel swaps it when it runs. Until then,
            // the SetupButtons call below still lights the tab of the old panel.
            animator.SetTrigger("ChangeOptions");
        }

        if (d == gameplayOptionsButton)
        {
            optionsPanelToDisplay = gameplayOptionsPanel;
            animator.SetTrigger("ChangeOptions");
        }
        if (d == movementOptionsButton)
        {
            optionsPanelToDisplay = movementOptionsPanel;
            animator.SetTrigger("ChangeOptions");
        }

        if (d == armorShattersButton)
        {
            Options.Instance.armorShatters = !Options.Instance.armorShatters;
        }
        if (d == persistentBloodButton)
        {
            Options.Instance.persistentBlood = !Options.Instance.persistentBlood;
        }
        if (d == slowmoOnKillButton)
        {
            Options.Instance.slowmoOnKill = !Options.Instance.slowmoOnKill;
        }

        // Runs after every press, so labels and lit states match Options before Options is written
        // to disk.
        SetupButtons();
        FileIO.SaveOptions();
    }

    public void RefreshRightPanel()
    {
        // Hiding all three first leaves only the stored panel visible; the tabs are then relit
        // from the new active states. optionsPanelToDisplay must already have been set by a tab
        // press.
        DisableAllPanels();
        optionsPanelToDisplay.SetActive(true);
        SetupButtons();
    }

    void NotifyButtonPointedAt(UnityEngine.Object button)
    {
        DiageticButton d = button as DiageticButton;
        Debug.Log("Notified of being pointed at by " + d.ToString());
        // The hint countdown restarts at 0.2 seconds each time a button reports being pointed at.
        hintTextDisplayTimeLeft = 0.2f;

        if (d == pinyataButton)
        {
            // Because randomFloat is fixed at Start, this is roughly a 1% chance per scene: 0.995
            // gives the joke and 0.5 gives the normal line.
            if (randomFloat > 0.99f)
            {
                headerText.text = "GORN: now with 100% less murder!";
            }
            else
            {
                headerText.text = "A reduced violence mode for those so inclined";
            }
        }
        if (d == vignetteButton)
        {
            headerText.text = "To help address motion sickness. Contact the devs if this doesn't work for you!";
        }
        if (d == strictChaperoneButton)
        {
            // Bands are below 0.02, 0.02 to 0.04 and 0.04 to 0.05, so 2%, 2% and 1%; anything from
            // 0.05 up shows the plain description.
            if (randomFloat < 0.02f)
            {
                headerText.text = "Patron saint of TV's and innocent bystanders";
            }
            else if (randomFloat < 0.04f)
            {
                headerText.text = "Collateral damage mitigation";
            }
            else if (randomFloat < 0.05f)
            {
                headerText.text = "You can totally cheat with this and do the most powerful punches possible in the game. Don't tell anyone.";
            }
            else
            {
                headerText.text = "Pause the game when player exits playspace bounds";
            }
        }
        if (d == quitButton)
        {
            // An ordered ladder of thresholds in which the first test passed wins. Each message
            // owns the band between its threshold and the one before it, mostly 0.01 wide.
            if (randomFloat < 0.01f)
            {
                headerText.text = "Sure, go back to actual reality. See if that's better.";
            }
            else if (randomFloat < 0.02f)
            {
                headerText.text = "But... why?";
            }
            else if (randomFloat < 0.03f)
            {
                headerText.text = "Whatever you do, don't press this button.";
            }
            else if (randomFloat < 0.04f)
            {
                headerText.text = "I wouldn't leave if I were you. DOS is much worse.";
            }
            else if (randomFloat < 0.05f)
            {
                headerText.text = "I wouldn't leave if I were you. Reality is much worse.";
            }
            else if (randomFloat < 0.06f)
            {
                headerText.text = "It's too late, everybody knows what you've done.";
            }
            else if (randomFloat < 0.07f)
            {
                headerText.text = "So you're just going to go from killing a man with your bare hands to having a sandwich and watching TV?";
            }
            else if (randomFloat < 0.08f)
            {
                headerText.text = "I bet those men you killed wished they could quit.";
            }
            else if (randomFloat < 0.09f)
            {
                headerText.text = "Was this not real enough?";
            }
            else if (randomFloat < 0.1f)
            {
                headerText.text = "You can quit this reality, but can you quit the next?";
            }
            else if (randomFloat < 0.115f)
            {
                // Reached for values from 0.1 up to just under 0.115, a 1.5% band. For example,
                // 0.105 shows this line, while 0.117 falls through to the 0.005-wide band below.
                headerText.text = "You can quit this reality, but do you know how to quit the other?";
            }
            else if (randomFloat < 0.12f)
            {
                headerText.text = "Fine, quit. But do consider anger management.";
            }
            else if (randomFloat < 0.13f)
            {
                headerText.text = "Quitters never win, and winners never quit.";
            }
            else if (randomFloat < 0.14f)
            {
                headerText.text = "I wish I could quit you.";
            }
            else if (randomFloat < 0.15f)
            {
                headerText.text = "There is a 1% chance of this message showing up.";
            }
            else if (randomFloat < 0.16f)
            {
                headerText.text = "You can run, but you can't hide.";
            }
            else if (randomFloat < 0.17f)
            {
                headerText.text = "If you quit, this story ends. You wake up in your bed and believe whatever you want to believe.";
            }
            else if (randomFloat < 0.18f)
            {
                headerText.text = "You know, if I made this button not work, you would be trapped here forever.";
            }
            else if (randomFloat < 0.19f)
            {
                headerText.text = "WARNING! You can't do out there what you could do in here.";
            }
            else if (randomFloat < 0.2f)
            {
                headerText.text = "Chicken.";
            }
            else if (randomFloat < 0.21f)
            {
                headerText.text = "All this time spent on writing novel quit messages could have been spent on improving the game.";
            }
            else if (randomFloat < 0.22f)
            {
                headerText.text = "Reject this reality and substitute your own.";
            }
            else
            {
                // Everything from 0.22 upward, about 78% of draws, gets the plain label.
                headerText.text = "Quit the game.";
            }
        }
        if (d == movementButton)
        {
            headerText.text = "We HIGHLY recommend that you get used to GORN style movement for maximum agility, control and fun.";
        }
        if (d == demoButton)
        {
            headerText.text = "A quicker arcade version of the start of the campaign.";
        }
        if (d == easyModeButton)
        {
            headerText.text = "Take an extra hit before dying and do bonus damage. Only affects Arena battles.";
        }
    }

    // Update is called once per frame
    void Update()
    {
        hintTextDisplayTimeLeft -= Time.deltaTime;
        if (hintTextDisplayTimeLeft < 0)
        {
        }
    }
}
