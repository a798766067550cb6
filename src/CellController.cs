/*
 * Runs the hub scene where the player picks a mode and starts a match. Awake registers the static
 * instance, starts the cheat-code watcher, and sets time scale and gravity. It also subscribes to
 * the fight switches and, after an endless round, updates the top score and shows the result on
 * the main scroll. SwitchPulled maps a switch to one of the static starters. These store a setup
 * (null for the demo) in GameController.currentLevelSetup, clear lastRoundResult and call
 * SwitchToGameplayScene. That call saves the elevator height in a static field, which Start
 * restores when the hub loads again.
 */
using System.Collections;
using LansaTor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CellController : MonoBehaviour
{
	public PrefabHolder prefabHolder;

	public Text championText;

	public LevelSetupInfo testLevelSetupInfo;

	public bool generateTestLevel;

	/// <summary>
	/// Set in Awake; IsCellScene and SwitchToGameplayScene both rely on it.
	/// </summary>
	private static CellController instance;

	public Player player;

	public GameObject elevatorControls;

	public Elevator elevator;

	/// <summary>
	/// Static so the elevator height survives scene loads. It is written before leaving the hub and
	/// read back in Start.
	/// </summary>
	private static float lastElevatorHeight;

	public CellMainScroll mainScroll;

	public Canvas movementCanvas;

	public Text endlessScoreText;

	public UnlockProgressDisplayController unlockDisplayController;

	public FlippySwitch startFightSwitch;

	public FlippySwitch endlessModeSwitch;

	public FlippySwitch championSwitch;

	public FlippySwitch customSwitch;

	public ToggleSwitch customModeToggleSwitch;

	public GameObject endlessModeBlocker;

	public GameObject championBlocker;

	private void UnlockEverything()
	{
		Debug.Log("UNLOCK EVERYTHING");
		MetagameController.UnlockEverything();
	}

	public static bool IsCellScene
	{
		get
		{
			return instance != null;
		}
	}

	/// <summary>
	/// Checks A to Z each frame and advances through the code on each matching key press; any wrong
	/// letter resets progress to zero. On a full match it invokes the named method by string with
	/// zero delay, starts over and plays a gong.
	/// </summary>
	private IEnumerator RunCheckCheatCode(string code, string function)
	{
		int currentIndex = 0;
		char[] codeArray = code.ToUpper().ToCharArray();
		while (true)
		{
			for (KeyCode keyCode = KeyCode.A; keyCode <= KeyCode.Z; keyCode++)
			{
				if (Input.GetKeyDown(keyCode))
				{
					// Maps the key to an uppercase letter to compare with the uppercased code. For
					// example, KeyCode.C is two past A, giving 65 + 2, which is 'C'.
					int letterIndex = keyCode - KeyCode.A;
					char c = (char)(65 + letterIndex);
					if (codeArray[currentIndex] == c)
					{
						currentIndex++;
						if (currentIndex >= codeArray.Length)
						{
							Invoke(function, 0f);
							currentIndex = 0;
							SoundController.PlaySoundEffect("GongHard");
						}
					}
					else
					{
						currentIndex = 0;
					}
				}
			}
			yield return null;
		}
	}

	private void Awake()
	{
		instance = this;
		StartCoroutine(RunCheckCheatCode("alaskanpipeline", "UnlockEverything"));
		// Time scale and gravity are global engine settings that persist across scene loads, so
		// the hub sets its own values on entry.
		Time.timeScale = 1f;
		Physics.gravity = Vector3.down * 130f;
		// Pulling one of these switches calls back SwitchPulled on this object.
		startFightSwitch.notifyOnPull = gameObject;
		customSwitch.notifyOnPull = gameObject;
		if (MetagameController.IsEndlessUnlocked())
		{
			endlessModeBlocker.gameObject.SetActive(false);
			endlessModeSwitch.gameObject.SetActive(true);
			endlessModeSwitch.notifyOnPull = gameObject;
			if (GameController.lastRoundResult != null && GameController.lastRoundResult.WasEndless)
			{
				// Rounds with custom rules never raise the top score. For example, 20 kills over a
				// top score of 12 sets 20 only when custom rules were off.
				if (!GameController.lastRoundResult.customRulesEnabled && GameController.lastRoundResult.kills > MetagameController.PlayerProgress.endlessTopScore)
				{
					MetagameController.PlayerProgress.endlessTopScore = GameController.lastRoundResult.kills;
				}
				// Progress is saved in every case except in the editor with test progress
				// configured.
				if (!MetagameController.Config.useTestProgress || !Application.isEditor)
				{
					FileIO.SaveProgress(MetagameController.PlayerProgress);
				}
				endlessScoreText.text = "LAST ROUND SCORE: " + GameController.lastRoundResult.kills + "\n\nTOP SCORE: " + MetagameController.PlayerProgress.endlessTopScore;
				// Above 15 kills the unlock line is added; otherwise the hint appears only while
				// custom mode is still locked.
				if (GameController.lastRoundResult.kills > 15)
				{
					endlessScoreText.text += "\nCUSTOM GAME BASEMENT UNLOCKED!";
				}
				else if (!MetagameController.IsCustomModeUnlocked)
				{
					endlessScoreText.text += "\nGET 15 KILLS TO UNLOCK CUSTOM GAME MODE!";
				}
				// Switches the scroll to its UI material and hides the movement canvas, so the
				// score text shows instead.
				mainScroll.ShowUI();
				movementCanvas.gameObject.SetActive(false);
				endlessScoreText.gameObject.SetActive(true);
			}
		}
		else
		{
			endlessModeBlocker.gameObject.SetActive(true);
			endlessModeSwitch.gameObject.SetActive(false);
		}
	}

	private void SwitchPulled(Object pulledSwitch)
	{
		if (pulledSwitch == startFightSwitch)
		{
			StartFight(string.Empty);
		}
		else if (pulledSwitch == endlessModeSwitch)
		{
			StartEndlessMode();
		}
		else if (pulledSwitch == championSwitch)
		{
			StartChampionBattle();
		}
		else if (pulledSwitch == customSwitch)
		{
			// With a toggle present, position 1 starts a custom battle and any other position
			// starts endless mode.
			if (customModeToggleSwitch != null)
			{
				if (customModeToggleSwitch.toggledPosition == 1)
				{
					StartCustomBattle();
				}
				else
				{
					StartEndlessMode();
				}
			}
			else
			{
				StartCustomBattle();
			}
		}
	}

	internal bool IsBossScene(LevelSetupInfo lsi)
	{
		if (lsi.scenarioType == GroupFlavour.BossOneSpecial || lsi.scenarioType == GroupFlavour.BossTwoSpecial || lsi.scenarioType == GroupFlavour.BossThreeSpecial || lsi.scenarioType == GroupFlavour.BossFourSpecial || lsi.scenarioType == GroupFlavour.BossFiveSpecial || lsi.scenarioType == GroupFlavour.BossSixSpecial || lsi.scenarioType == GroupFlavour.BossLocoSpecial)
		{
			return true;
		}
		return false;
	}

	private void Start()
	{
		// Restores the height saved when the hub was last left. On the first load the static is
		// still 0.
		Vector3 localPosition = elevator.transform.localPosition;
		localPosition.y = lastElevatorHeight;
		elevator.transform.localPosition = localPosition;
		string lastPlayedTrial = MetagameController.LastPlayedTrial;
		if (string.IsNullOrEmpty(lastPlayedTrial))
		{
			return;
		}
		ChampionDoor[] championDoors = Object.FindObjectsOfType<ChampionDoor>();
		for (int i = 0; i < championDoors.Length; i++)
		{
			if (championDoors[i].ContainsTrial(lastPlayedTrial) && championDoors[i].corridorEntranceAnchor != null)
			{
				break;
			}
		}
	}

	public static void LoadCellScene()
	{
		GameController.LoadScene("CellScene JEM");
	}

	private void Update()
	{
		if (Application.isEditor)
		{
			if (Input.GetKeyDown(KeyCode.F7))
			{
				StartFight(string.Empty);
			}
			if (Input.GetKeyDown(KeyCode.F6))
			{
				LoadCellScene();
			}
			// In the editor, a set demo flag is copied into the config and sends the hub straight
			// to the test scene.
			if (MetagameController.IsDemo)
			{
				MetagameController.Config.isDemo = true;
				GameController.LoadScene("TestVR");
			}
		}
	}

	public static void StartDemoMode()
	{
		MetagameController.IsDemo = true;
		GameController.roundNumber = 0;
		GameController.lastRoundResult = null;
		GameController.currentLevelSetup = null;
		// Demo mode starts from round 0 with no level setup, in the standard arena.
		SwitchToGameplayScene(Arena.Standard);
	}

	public static void StartCustomBattle()
	{
		MetagameController.LastCompletedTrial = string.Empty;
		MetagameController.IsDemo = false;
		LevelSetupInfo levelSetupInfo = new LevelSetupInfo();
		levelSetupInfo.enemies.Add(new EnemySetupInfo());
		// Unlike endless mode, a custom battle gets every unlocked weapon, turns on
		// shittyOptionsEnabled and uses the arena from Options.Instance.shittyOptions.
		MetagameController.GiveAllUnlockedWeapons(levelSetupInfo);
		levelSetupInfo.gameMode = GameMode.Endless;
		levelSetupInfo.shittyOptionsEnabled = true;
		// The hand choices come from CaestusSelectPanel's static fields, so they are the last
		// selection made in the hub.
		levelSetupInfo.leftCaestus = CaestusSelectPanel.leftCaestusType;
		levelSetupInfo.rightCaestus = CaestusSelectPanel.rightCaestusType;
		GameController.lastRoundResult = null;
		GameController.currentLevelSetup = levelSetupInfo;
		SwitchToGameplayScene(Options.Instance.shittyOptions.arena);
	}

	public static void SwitchToGameplayScene(Arena arena = Arena.Great)
	{
		// Needs the hub instance to exist. The elevator height is saved here so Start can put the
		// elevator back when the hub reloads.
		lastElevatorHeight = instance.elevator.transform.localPosition.y;
		GameController.LoadScene(MetagameController.GetSceneName(arena));
	}

	public static void StartEndlessMode()
	{
		MetagameController.LastCompletedTrial = string.Empty;
		MetagameController.IsDemo = false;
		LevelSetupInfo levelSetupInfo = new LevelSetupInfo();
		levelSetupInfo.enemies.Add(new EnemySetupInfo());
		levelSetupInfo.gameMode = GameMode.Endless;
		levelSetupInfo.leftCaestus = CaestusSelectPanel.leftCaestusType;
		levelSetupInfo.rightCaestus = CaestusSelectPanel.rightCaestusType;
		GameController.lastRoundResult = null;
		GameController.currentLevelSetup = levelSetupInfo;
		SwitchToGameplayScene(Arena.DeathPit);
	}

	public static void StartChampionBattle(ChampionType champ = ChampionType.Nothing, Arena arena = Arena.Great)
	{
		MetagameController.LastCompletedTrial = string.Empty;
		MetagameController.IsDemo = false;
		LevelSetupInfo levelSetupInfo = new LevelSetupInfo();
		levelSetupInfo.gameMode = GameMode.Champion;
		// With no champion argument, as from the hub switch, both caestus choices are cleared. The
		// setup's own championType is then kept, and if it is Nothing, Berserker is used below.
		if (champ == ChampionType.Nothing)
		{
			CaestusSelectPanel.leftCaestusType = CaestusType.None;
			CaestusSelectPanel.rightCaestusType = CaestusType.None;
		}
		else
		{
			levelSetupInfo.championType = champ;
		}
		if (levelSetupInfo.championType == ChampionType.Nothing)
		{
			Debug.Log("champ was not set?");
			levelSetupInfo.championType = ChampionType.Berserker;
		}
		// Each listed case adds the champion's setup and any fixed player weapons, and overrides
		// the arena argument. Crab gets Arena.Great and the rest get StandardNight. Berserker
		// alone is added as a wave rather than to the enemies list.
		switch (levelSetupInfo.championType)
		{
		case ChampionType.Berserker:
		{
			EnemyGroupInfo enemyGroupInfo = new EnemyGroupInfo();
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Berserker, false);
			enemyGroupInfo.enemies.Add(championESI);
			levelSetupInfo.waves.Add(enemyGroupInfo);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Mace);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.Achilles:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Achilles, false);
			levelSetupInfo.enemies.Add(championESI);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Sword);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.Mountain:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Mountain, false);
			levelSetupInfo.enemies.Add(championESI);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.MorningStar);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.Fencer:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Fencer, false);
			levelSetupInfo.enemies.Add(championESI);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Shield);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Mace);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.Defender:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Defender, false);
			levelSetupInfo.enemies.Add(championESI);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Shield);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.ArmorBreaker);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.BadgerMancer:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.BadgerMancer, false);
			levelSetupInfo.enemies.Add(championESI);
			arena = Arena.StandardNight;
			break;
		}
		case ChampionType.Giant:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Giant, false);
			levelSetupInfo.enemies.Add(championESI);
			arena = Arena.StandardNight;
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Mace);
			break;
		}
		case ChampionType.Crab:
		{
			EnemySetupInfo championESI = MetagameController.GetChampionESI(ChampionType.Crab, false);
			levelSetupInfo.enemies.Add(championESI);
			arena = Arena.Great;
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.TowerShield);
			levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.CrabMallet);
			break;
		}
		}
		GameController.lastRoundResult = null;
		GameController.currentLevelSetup = levelSetupInfo;
		SwitchToGameplayScene(arena);
	}

	/// <summary>
	/// Records the trial as last played even when the name is empty or unknown. It switches scenes
	/// only when GetTrial finds a setup, and stamps the trial name on that setup first.
	/// </summary>
	public static void StartFight(string trialName)
	{
		MetagameController.LastCompletedTrial = string.Empty;
		MetagameController.LastPlayedTrial = trialName;
		MetagameController.IsDemo = false;
		if (!string.IsNullOrEmpty(trialName))
		{
			LevelSetupInfo trial = MetagameController.GetTrial(trialName);
			if (trial != null)
			{
				GameController.lastRoundResult = null;
				GameController.currentLevelSetup = trial;
				GameController.currentLevelSetup.trialName = trialName;
				SwitchToGameplayScene(trial.arena);
			}
			else
			{
				Debug.LogError("Could not find setup for level " + trialName);
			}
		}
		else
		{
			Debug.LogError("Trial name was empty " + trialName);
		}
	}

	/// <summary>
	/// Unlike the static starters, this clears gamepad players and loads the party lobby, but saves
	/// the elevator height the same way.
	/// </summary>
	public void StartPartyMode()
	{
		GamepadPlayerController.ClearPlayers();
		lastElevatorHeight = instance.elevator.transform.localPosition.y;
		GameController.LoadScene("CellScene_PartyModeLobby");
	}

	/// <summary>
	/// Any item not listed logs an error and counts as not a weapon.
	/// </summary>
	public static bool IsWeapon(PlayerInventoryItem item)
	{
		switch (item)
		{
		case PlayerInventoryItem.None:
		case PlayerInventoryItem.Chair:
		case PlayerInventoryItem.Stool:
		case PlayerInventoryItem.Table:
		case PlayerInventoryItem.Coin:
		case PlayerInventoryItem.Eel:
		case PlayerInventoryItem.Sticker:
		case PlayerInventoryItem.ThrowingKnife:
			return false;
		case PlayerInventoryItem.Sword:
		case PlayerInventoryItem.Mace:
		case PlayerInventoryItem.MorningStar:
		case PlayerInventoryItem.Shield:
		case PlayerInventoryItem.Bow:
		case PlayerInventoryItem.Spear:
		case PlayerInventoryItem.Warhammer:
		case PlayerInventoryItem.GiantFlail:
		case PlayerInventoryItem.Gladius:
		case PlayerInventoryItem.Nunchucks:
		case PlayerInventoryItem.Axe:
		case PlayerInventoryItem.Glaive:
		case PlayerInventoryItem.ArmorBreaker:
		case PlayerInventoryItem.Boulder:
		case PlayerInventoryItem.QuarterStaff:
		case PlayerInventoryItem.ThrowingShield:
		case PlayerInventoryItem.Kitana:
		case PlayerInventoryItem.BaseballBat:
			return true;
		default:
			Debug.LogError("I dont know whether " + item.ToString() + " is a weapon or not !");
			return false;
		}
	}

	/// <summary>
	/// Moves the player rig so the head, not the rig origin, sits over the anchor horizontally,
	/// keeping the current height. The head's local offset is scaled by 10; for example, a head at
	/// local (0.05, 0.17, 0.02) shifts the rig by (-0.5, 0, -0.2).
	/// </summary>
	private void PositionPlayer(Transform anchor)
	{
		Debug.Log("positioning player...");
		Vector3 headOffset = player.head.transform.localPosition * 10f;
		headOffset.y = 0f;
		float y = player.transform.position.y;
		Vector3 position = anchor.position;
		position.y = y;
		position -= headOffset;
		player.transform.position = position;
	}
}
