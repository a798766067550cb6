/*
 * Tracks up to four gamepad players in two static lists and moves each one from inactive to active
 * when its Start button is pressed. Update picks lobby joining or in-game drop-in, and drop-in
 * also hands the new player an idle enemy AI while fighting. The lists are static and outlive the
 * component, so the inactive list stays null until SetupLists runs from Start or ClearPlayers.
 * ClearPlayers rebuilds them only when an instance exists. Controllers are rescanned on a
 * countdown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class GamepadPlayerController: MonoBehaviour {

    /// <summary>
    /// Built lazily by SetupLists; it is null before that, so the Update paths need Start to have
    /// run.
    /// </summary>
    private static List<GamepadPlayer> inactiveGamepadPlayers;
    private static List<GamepadPlayer> activeGamepadPlayers = new List<GamepadPlayer>();
    /// <summary>
    /// In the special demo build, drop-in is allowed only in round 4. Otherwise it follows the
    /// shitty-options flag, or is allowed in the editor outside party mode.
    /// </summary>
    public static bool AllowGamepadPlayerDropin
    {
        get
        {
            if (GameController.IsSpecialPaxDemoBuild)
                return GameController.roundNumber == 4;

            return GameController.AreShittyOptionsActiveAndAllowed || (Application.isEditor && !GameController.IsPartyMode);
        }
    }

    public bool isInPartyModeLobby;

    /// <summary>
    /// Does nothing unless both lists exist. Walking backwards moves the players in reverse order,
    /// and they keep their power level and AI link.
    /// </summary>
    public static void ResetActivePlayers()
    {
        Debug.Log("Deactivate gamepad players!");
        if (activeGamepadPlayers != null && inactiveGamepadPlayers != null)
        {
            Debug.Log("Counts:" + activeGamepadPlayers.Count + "," + inactiveGamepadPlayers.Count);
            for (int i = activeGamepadPlayers.Count - 1; i >= 0; i--)
            {
                inactiveGamepadPlayers.Add(activeGamepadPlayers[i]);
                activeGamepadPlayers.RemoveAt(i);
            }
            Debug.Log("after Deactivate gamepad players! Counts:" + activeGamepadPlayers.Count + "," + inactiveGamepadPlayers.Count);
        }
    }

    public static bool AlwaysTargetPlayer
    {
        get
        {
            return GameController.IsSpecialPaxDemoBuild;
        }
    }

    /// <summary>
    /// The first rescan happens after 5 s; after that the lobby rescans every 3 s and drop-in every
    /// 5 s.
    /// </summary>
    private float controllerCheckDelay = 5;

    /// <summary>
    /// Set by Awake, so the most recent instance wins; ActivePlayerCount reports 0 while none
    /// exists.
    /// </summary>
    static GamepadPlayerController instance;
    void Awake()
    {
        instance = this;
    }

    public static List<GamepadPlayer> ActiveGamepadPlayers
    {
        get
        {
            return activeGamepadPlayers;
        }
    }

    public static int ActivePlayerCount
    {
        get
        {
            if (instance == null)
                return 0;
            if (activeGamepadPlayers == null)
                return 0;
            return activeGamepadPlayers.Count;
        }
    }

    /// <summary>
    /// Drops both lists and, when an instance exists, rebuilds four fresh inactive players; without
    /// an instance the lists stay null until a Start runs.
    /// </summary>
    public static void ClearPlayers()
    {
        inactiveGamepadPlayers = null;
        activeGamepadPlayers = null;
        if (instance != null)
            instance.SetupLists();
    }

    /// <summary>
    /// Null-safe, unlike the Update paths, and also clears the game's record of which gamepad
    /// player last hit the player.
    /// </summary>
    public static void ResetPlayerScores()
    {
        if (activeGamepadPlayers != null)
        {
            foreach (GamepadPlayer gamePad in activeGamepadPlayers)
            {
                {
                    gamePad.powerLevel = 0;
                    gamePad.controllingAI = null;
                }
            }
        }
        GameController.PlayerLastHitByGamepadPlayer = null;
    }
    // Use this for initialization
    void Start () {
        SetupLists();
    }

    /// <summary>
    /// Creates only the lists that are missing, so existing static lists and their players survive
    /// a new instance. The four players use fixed colours and indices 0 to 3.
    /// </summary>
    void SetupLists()
    {
        if (inactiveGamepadPlayers == null)
        {
            inactiveGamepadPlayers = new List<GamepadPlayer>();
            GamepadPlayer controller = new GamepadPlayer(LansaTor.InputReader.Device.Gamepad1, new Color(1, 0.36f, 0.36f), 0);
            inactiveGamepadPlayers.Add(controller);
            controller = new GamepadPlayer(LansaTor.InputReader.Device.Gamepad2, new Color(0.36f, 0.90f, 1), 1);
            inactiveGamepadPlayers.Add(controller);
            controller = new GamepadPlayer(LansaTor.InputReader.Device.Gamepad3, new Color(0.81f, 0.36f, 1), 2);
            inactiveGamepadPlayers.Add(controller);
            controller = new GamepadPlayer(LansaTor.InputReader.Device.Gamepad4, new Color(0.55f, 1, 0.36f), 3);
            inactiveGamepadPlayers.Add(controller);
        }
        if (activeGamepadPlayers == null)
            activeGamepadPlayers = new List<GamepadPlayer>();
    }

    void Update()
    {
        // The lobby flag takes priority over drop-in.
        if (isInPartyModeLobby)
        {
            RunPartyModeLobby();
        }
        else if (AllowGamepadPlayerDropin)
        {
            RunCustomGameDropin();
        }
    }

    void RunPartyModeLobby()
    {
        controllerCheckDelay -= Time.deltaTime;
        if (controllerCheckDelay < 0)
        {
            controllerCheckDelay = 3;
            LansaTor.InputReader.CheckControllers();
        }

        // Iterating backwards lets a player be removed from the inactive list without skipping the
        // next entry. GetInput refills each player's input state in place before Start is read.
        for (int i = inactiveGamepadPlayers.Count - 1; i >= 0 ; i--)
        {
            LansaTor.InputReader.GetInput(inactiveGamepadPlayers[i].inputDevice, inactiveGamepadPlayers[i].inputState);
            if (inactiveGamepadPlayers[i].inputState.start)
            {
                GamepadPlayer startedNewPlayer = inactiveGamepadPlayers[i];
                activeGamepadPlayers.Add(inactiveGamepadPlayers[i]);

                inactiveGamepadPlayers.RemoveAt(i);
            }
        }
    }

    void RunCustomGameDropin()
    {
        controllerCheckDelay -= Time.deltaTime;
        if (controllerCheckDelay < 0)
        {
            controllerCheckDelay = 5;
            LansaTor.InputReader.CheckControllers();
        }

        for (int i = inactiveGamepadPlayers.Count - 1; i >= 0 ; i--)
        {
            LansaTor.InputReader.GetInput(inactiveGamepadPlayers[i].inputDevice, inactiveGamepadPlayers[i].inputState);
            if (inactiveGamepadPlayers[i].inputState.start)
            {
                GamepadPlayer startedNewPlayer = inactiveGamepadPlayers[i];
                activeGamepadPlayers.Add(inactiveGamepadPlayers[i]);

                inactiveGamepadPlayers.RemoveAt(i);
                // Every join switches to the third-person camera, even outside a fight.
                GameController.ActivateThirdPersonCamera();

                // While fighting, the foundOne flag hands exactly one enemy not already answering
                // input over to the new player. If every enemy is taken, the player joins without
                // an AI.
                if (GameController.GameState == GameController.State.Fighting)
                {
                    Enemy[] enemies = GameController.GetEnemies().ToArray();
                    bool foundOne = false;

                    foreach (Enemy enemy in enemies)
                    {
                        if (!foundOne && !enemy.AI.respondToInput)
                        {
                            enemy.AI.respondToInput = true;
                            enemy.AI.controlledBy = startedNewPlayer;
                            startedNewPlayer.controllingAI = enemy.AI;

                            foundOne = true;
                        }
                    }
                }
            }
        }
    }
}
