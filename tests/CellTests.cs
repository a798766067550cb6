/*
 * Plays the cell scene end to end under xUnit. Each test opens a Play and may first write saved
 * progress or options. It then loads the cell and works its levers, buttons, sliders and keys
 * through simulated hand, trigger and key input. After running the game clock, it checks the
 * scene, the saved files and GameController.currentLevelSetup, and always ends by asserting that
 * Engine.Exceptions is empty. The helpers keep no state of their own and find scene objects
 * through Object.FindObjectOfType. Whatever is saved before LoadCell or NewRun is what that load
 * sees, and NewRun is how a test checks what survives a restart.
 */
using System.IO;
using System.Linq;
using GameHost;
using UnityEngine;
using Valve.VR;
using Xunit;

public class CellTests
{
	/// <summary>
	/// Takes the first component of type T whose object name matches. First throws
	/// InvalidOperationException when none does, so a renamed scene object fails here rather than
	/// through a null later on.
	/// </summary>
	static T Named<T>(string name) where T : Component
	{
		return Object.FindObjectsOfType<T>().First(c => c.name == name);
	}

	/// <summary>
	/// Looked up again on every read, so after NewRun it gives the newly loaded cell rather than
	/// the one from before the restart.
	/// </summary>
	static CellController Cell
	{
		get { return Object.FindObjectOfType<CellController>(); }
	}

	static Controller RightHand
	{
		// The first Player's right hand, found again on each read for the same reason as Cell.
		get { return Object.FindObjectOfType<Player>().handRight; }
	}

	static void SaveProgress(System.Action<PlayerProgress> fill)
	{
		// Starts from an empty PlayerProgress on every call, so each save replaces the whole saved
		// progress; the champion door test saves two trials and then saves all three from scratch
		// rather than adding one.
		PlayerProgress progress = new PlayerProgress();
		fill(progress);
		FileIO.SaveProgress(progress);
	}

	static void LoadCell(Play play)
	{
		// Every test that inspects the cell comes through here, so the cell has always run 1.1
		// after loading before any lookup or input.
		play.Load(CellScene.Name);
		play.Run(1.1f);
	}

	static void NewRun(Play play)
	{
		// Restart and reload, used between the phases of one test: in the endless score test the
		// top score of 17 and the completed trials are read back after this.
		play.Restart();
		LoadCell(play);
	}

	static void Grab(Transform handle)
	{
		// The trigger stays pressed after this; callers release it with Play.Trigger(false), and
		// Tilt relies on it still being held.
		Play.MoveHandTo(handle.position);
		Play.Trigger(true);
	}

	/// <summary>
	/// Grabs the hinged handle and turns it to the angle, as far as its joint lets it; the hand keeps holding.
	/// </summary>
	static void Tilt(GameObject lever, float angle)
	{
		// The grab point is the first SphereCollider found under the lever.
		Grab(lever.GetComponentInChildren<SphereCollider>().transform);
		// Only a Locked angular X motion leaves the lever as it is, which is how a locked champion
		// door lever stays put; Free and Limited alike set the local rotation straight to the
		// angle about X, with no limit applied.
		if (lever.GetComponent<ConfigurableJoint>().angularXMotion != ConfigurableJointMotion.Locked)
			lever.transform.localRotation = Quaternion.Euler(angle, 0f, 0f);
		// The lever's scripts get five steps to see the new angle while the hand still holds it.
		Engine.Run(5);
	}

	static void PullLever(FlippySwitch lever)
	{
		// A tilt to -30 followed by letting go counts as a full pull for the levers; the elevator
		// tests call Tilt themselves to reach -90 or 0 and keep holding.
		Tilt(lever.gameObject, -30f);
		Play.Trigger(false);
	}

	internal static void Press(DiageticButton button)
	{
		// Pushes the cap along local Z to 1.5 times CellScene.ButtonTravel for two steps, then
		// puts it back to zero for two more. This happens even when the button's object is
		// inactive, which the locked glove test uses to show that such a press changes nothing.
		Transform cap = button.joint.transform;
		cap.localPosition = new Vector3(0f, 0f, CellScene.ButtonTravel * 1.5f);
		Engine.Run(2);
		cap.localPosition = Vector3.zero;
		Engine.Run(2);
	}

	static void OpenPanel(Play play, DiageticButton button, GameObject panel)
	{
		Press(button);
		// RunUntil gives true once the condition holds within the span; the champion door test
		// relies on it giving false when the condition never holds.
		Assert.True(play.RunUntil(() => panel.activeSelf, 1f));
		// A further 1.1 passes before the caller presses anything on the opened panel.
		play.Run(1.1f);
	}

	static bool IsLit(DiageticButton button)
	{
		// True only while the renderer's shared material is onMaterial itself. Reading the
		// renderer's material or materials swaps materials it does not own for copies, after which
		// this check gives false even for a lit button.
		return button.buttonRenderer.sharedMaterial == button.onMaterial;
	}

	static void Slide(DiageticSlider slider, float value)
	{
		// Vector3.Lerp clamps value to 0..1, so 0.3 puts the hand 30% of the way from minEnd to
		// maxEnd, and anything above 1 stops at maxEnd.
		Grab(slider.handle.transform);
		Play.MoveHandTo(Vector3.Lerp(slider.minEnd.position, slider.maxEnd.position, value));
		Engine.Run(2);
		Play.Trigger(false);
	}

	static void Type(string letters)
	{
		// Each character is upper-cased and parsed as a KeyCode name, with two steps after each
		// tap; Enum.Parse throws on a character with no such name, such as a space.
		foreach (char c in letters.ToUpper())
		{
			Input.TapKey((KeyCode)System.Enum.Parse(typeof(KeyCode), c.ToString()));
			Engine.Run(2);
		}
	}

	static void DefeatedBerserker(PlayerProgress progress)
	{
		// The Berserker beaten, with its trial Champion1 completed, is the state that opens the
		// endless lever and the upper elevator floor in the tests below.
		progress.defeatedChampions.Add(ChampionType.Berserker);
		progress.completedTrials.Add("Champion1");
	}

	// Job 2

	[Fact]
	public void SettingsChangedOnTheBoardsAreReadBackByANewRun()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			// The pinata button is on the gameplay panel, so that panel is opened first; the rules
			// board and the save slot need no panel.
			OpenPanel(play, options.gameplayOptionsButton, options.gameplayOptionsPanel);
			Press(options.pinyataButton);
			DiageticShittyOptionsController rules = Object.FindObjectOfType<DiageticShittyOptionsController>();
			Press(rules.royalRumbleButton);
			// Saving to slot 0 copies the current rules, royal rumble included, into
			// playerPresets[0], whose button then reads Custom 1.
			Press(Object.FindObjectOfType<SavePresetsPanel>().saveButtons[0]);

			// Everything below is found again after the restart, so the checks see values read
			// back from the saved files, not the objects that were pressed.
			NewRun(play);

			Assert.True(Options.Instance.pinataMode);
			Assert.True(Options.Instance.ShittyOptions.royalRumble);
			Assert.True(Options.Instance.playerPresets[0].royalRumble);
			Assert.True(IsLit(Object.FindObjectOfType<DiageticOptionsController>().pinyataButton));
			Assert.True(IsLit(Object.FindObjectOfType<DiageticShittyOptionsController>().royalRumbleButton));
			Assert.Equal("Custom 1", Object.FindObjectOfType<ShittyOptionsPresetPanel>().playerPresetButtons[0].text.text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F11InTheArenaSavesTheSettings()
	{
		using (Play play = new Play())
		{
			// Loaded straight into the standard arena without the cell; no options file exists
			// until F11 is tapped.
			play.Load(MetagameController.STANDARD_ARENA);
			play.Run(0.5f);
			string file = Path.Combine(play.SaveFolder, "Options.xml");
			Assert.False(File.Exists(file));

			Input.TapKey(KeyCode.F11);
			play.Run(0.1f);

			Assert.True(File.Exists(file));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 3

	[Fact]
	public void AFirstRunStartsWithNewProgress()
	{
		using (Play play = new Play())
		{
			// With no SaveProgress call, the cell must start from zero levels, no trials or items,
			// rank 1 and a top score of 0.
			LoadCell(play);

			PlayerProgress progress = MetagameController.PlayerProgress;
			Assert.Equal(0, progress.levelsBeaten);
			Assert.Empty(progress.completedTrials);
			Assert.Empty(progress.inventory);
			Assert.Equal(1, progress.RankInt);
			Assert.Equal(0, progress.endlessTopScore);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessScoreIsSavedWithTheProgressAndReadBackByANewRun()
	{
		using (Play play = new Play())
		{
			// A last round of 17 endless kills, set before the cell loads, beats the saved top
			// score of 0 and is at least the 15 kills the next test's message asks for, so the
			// text reports the custom basement as unlocked.
			SaveProgress(p => { DefeatedBerserker(p); p.levelsBeaten = 3; p.completedTrials.Add("Trial1"); });
			GameController.lastRoundResult = new Result { gameMode = GameMode.Endless, kills = 17 };
			LoadCell(play);
			Assert.Equal("LAST ROUND SCORE: 17\n\nTOP SCORE: 17\nCUSTOM GAME BASEMENT UNLOCKED!", Cell.endlessScoreText.text);
			Assert.True(Cell.endlessScoreText.gameObject.activeSelf);

			// After the restart the score text is hidden, while the top score of 17 and the other
			// progress persist.
			NewRun(play);

			PlayerProgress progress = MetagameController.PlayerProgress;
			Assert.Equal(17, progress.endlessTopScore);
			Assert.Equal(3, progress.levelsBeaten);
			// The order follows the saves: DefeatedBerserker added Champion1 before Trial1 was
			// added.
			Assert.Equal(new[] { "Champion1", "Trial1" }, progress.completedTrials.ToArray());
			Assert.Equal(new[] { ChampionType.Berserker }, progress.defeatedChampions.ToArray());
			Assert.True(MetagameController.IsCustomModeUnlocked);
			Assert.False(Cell.endlessScoreText.gameObject.activeSelf);
			TrialDoor trial1 = Object.FindObjectsOfType<TrialDoor>().First(d => d.trialName == "Trial1");
			Assert.Equal("Defeat two swordsmen.\nCOMPLETED", trial1.trialRequirementText.text);
			Assert.True(trial1.trialCompleteTorch.flame.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OnlyABetterPlainEndlessRoundRaisesTheTopScore()
	{
		using (Play play = new Play())
		{
			// A plain round of 5 kills does not beat the saved 12, and 12 is under 15, so the text
			// asks for 15 kills.
			SaveProgress(p => { DefeatedBerserker(p); p.endlessTopScore = 12; });
			GameController.lastRoundResult = new Result { gameMode = GameMode.Endless, kills = 5 };
			LoadCell(play);
			Assert.Equal("LAST ROUND SCORE: 5\n\nTOP SCORE: 12\nGET 15 KILLS TO UNLOCK CUSTOM GAME MODE!", Cell.endlessScoreText.text);

			NewRun(play);
			// 30 kills with custom rules enabled must not count: the text still shows 12 as the
			// top score, and the saved value is still 12 after the next restart.
			GameController.lastRoundResult = new Result { gameMode = GameMode.Endless, kills = 30, customRulesEnabled = true };
			LoadCell(play);
			Assert.StartsWith("LAST ROUND SCORE: 30\n\nTOP SCORE: 12", Cell.endlessScoreText.text);

			NewRun(play);
			Assert.Equal(12, MetagameController.PlayerProgress.endlessTopScore);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 4

	[Fact]
	public void EndlessLeverStartsAnEndlessRoundInTheDeathPit()
	{
		using (Play play = new Play())
		{
			SaveProgress(DefeatedBerserker);
			LoadCell(play);
			Assert.False(Cell.endlessModeBlocker.activeSelf);

			PullLever(Cell.endlessModeSwitch);

			// The endless lever leads to the death pit with one enemy and custom rules off.
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.DEATH_PIT, 1f));
			LevelSetupInfo lsi = GameController.currentLevelSetup;
			Assert.Equal(GameMode.Endless, lsi.gameMode);
			Assert.Single(lsi.enemies);
			Assert.False(lsi.shittyOptionsEnabled);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessLeverIsBlockedUntilAChampionIsDefeated()
	{
		using (Play play = new Play())
		{
			// A champion of type Nothing in defeatedChampions must not count as beaten: the
			// blocker stays up and the lever stays hidden.
			SaveProgress(p => { p.completedTrials.Add("Trial1"); p.defeatedChampions.Add(ChampionType.Nothing); });
			LoadCell(play);

			Assert.True(Cell.endlessModeBlocker.activeSelf);
			Assert.False(Cell.endlessModeSwitch.gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CustomLeverStartsACustomBattleInTheArenaOfTheRules()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => {
				DefeatedBerserker(p);
				p.endlessTopScore = 15;
				p.inventory.AddRange(new[] { PlayerInventoryItem.Sword, PlayerInventoryItem.Bow, PlayerInventoryItem.PunchCaestus });
			});
			// The rules saved before loading choose the Great arena, which is where the custom
			// lever must lead.
			Options.Instance.ShittyOptions.arena = Arena.Great;
			FileIO.SaveOptions();
			LoadCell(play);

			PullLever(Cell.customSwitch);

			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.GREAT_ARENA, 1f));
			LevelSetupInfo lsi = GameController.currentLevelSetup;
			Assert.Equal(GameMode.Endless, lsi.gameMode);
			Assert.True(lsi.shittyOptionsEnabled);
			// Of the sword, bow and punch caestus owned, only the sword and bow become weapons;
			// both sides are sorted so that order is ignored.
			Assert.Equal(new[] { PlayerInventoryItem.Sword, PlayerInventoryItem.Bow }.OrderBy(w => w), lsi.playerWeapons.OrderBy(w => w));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ChampionLeverStartsTheBerserkerBattleWithoutGloves()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => p.inventory.Add(PlayerInventoryItem.PunchCaestus));
			LoadCell(play);
			// The punch glove is picked on the left, yet the Berserker battle must clear it both
			// in the level setup and on CaestusSelectPanel, and arm only a mace.
			Press(Named<CaestusSlab>("PunchSlab").leftButton);
			Assert.Equal(CaestusType.Punch, CaestusSelectPanel.leftCaestusType);
			PullLever(Cell.championSwitch);

			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA_NIGHT, 1f));
			LevelSetupInfo lsi = GameController.currentLevelSetup;
			Assert.Equal(GameMode.Champion, lsi.gameMode);
			Assert.Equal(ChampionType.Berserker, lsi.championType);
			Assert.Equal(SpecialEnemyType.Berserker, lsi.waves.Single().enemies.Single().type);
			Assert.Equal(new[] { PlayerInventoryItem.Mace }, lsi.playerWeapons.ToArray());
			Assert.Equal(CaestusType.None, lsi.leftCaestus);
			Assert.Equal(CaestusType.None, CaestusSelectPanel.leftCaestusType);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 5

	[Fact]
	public void TrialDoorLeverStartsThatTrial()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			// Started with no saved progress: Trial2's setup holds an axe enemy and then a mace
			// enemy, and Trial2 becomes the last played trial.
			TrialDoor door = Object.FindObjectsOfType<TrialDoor>().First(d => d.trialName == "Trial2");
			PullLever(door.GetComponentInChildren<FlippySwitch>());

			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA, 1f));
			LevelSetupInfo lsi = GameController.currentLevelSetup;
			Assert.Equal("Trial2", lsi.trialName);
			Assert.Equal(GameMode.Trial, lsi.gameMode);
			Assert.Equal(new[] { EnemyWeaponType.Axe, EnemyWeaponType.Mace }, lsi.enemies.Select(e => e.rightHandWeapon).ToArray());
			Assert.Equal("Trial2", MetagameController.LastPlayedTrial);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ChampionDoorOpensOnlyAfterThreeCompletedTrials()
	{
		using (Play play = new Play())
		{
			// Two trials are completed, one written as TRIAL2. The first two locks are inactive
			// and the third active, and the lever joint stays Locked, so Tilt leaves it unmoved
			// and the scene must not change within 0.5.
			SaveProgress(p => p.completedTrials.AddRange(new[] { "Trial1", "TRIAL2" }));
			LoadCell(play);
			ChampionDoor door = Object.FindObjectOfType<ChampionDoor>();
			Assert.Equal(ConfigurableJointMotion.Locked, door.flippySwitchJoint.angularXMotion);
			Assert.False(door.doorUnlockedIndicators[0].activeSelf);
			Assert.Equal(new[] { false, false, true }, door.locks.Select(l => l.activeSelf).ToArray());
			PullLever(door.GetComponentInChildren<FlippySwitch>());
			Assert.False(play.RunUntil(() => Play.Scene != CellScene.Name, 0.5f));

			// Saved again from scratch with all three trials: after the restart the joint is
			// Limited, every lock is off, and the pull starts the Champion1 trial against the
			// Berserker.
			SaveProgress(p => p.completedTrials.AddRange(new[] { "Trial1", "TRIAL2", "Trial3" }));
			NewRun(play);
			door = Object.FindObjectOfType<ChampionDoor>();
			Assert.Equal(ConfigurableJointMotion.Limited, door.flippySwitchJoint.angularXMotion);
			Assert.True(door.doorUnlockedIndicators[0].activeSelf);
			Assert.All(door.locks, l => Assert.False(l.activeSelf));
			PullLever(door.GetComponentInChildren<FlippySwitch>());

			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA, 1f));
			Assert.Equal("Champion1", GameController.currentLevelSetup.trialName);
			Assert.Equal(ChampionType.Berserker, GameController.currentLevelSetup.championType);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LookingAtTheLastLockOfTheChampionDoorOpensIt()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => p.completedTrials.AddRange(new[] { "Trial1", "Trial2", "Trial3" }));
			// With Trial3 as the trial just completed, the third lock is still shown and its Open
			// trigger has not fired before the player looks at it.
			MetagameController.LastCompletedTrial = "Trial3";
			LoadCell(play);
			ChampionDoor door = Object.FindObjectOfType<ChampionDoor>();
			Assert.Equal(new[] { false, false, true }, door.locks.Select(l => l.activeSelf).ToArray());
			Assert.Equal(0, door.locks[2].GetComponent<Animator>().TimesTriggered("Open"));

			Transform head = Object.FindObjectOfType<Player>().head;
			// Aims the head at the lock trigger. After 0.1 the lock's Open trigger has fired
			// exactly once, DoorLockOpen has sounded and the trigger's collider is off.
			head.rotation = Quaternion.LookRotation(door.lockUnlockTrigger.transform.position - head.position);
			play.Run(0.1f);

			Assert.Equal(1, door.locks[2].GetComponent<Animator>().TimesTriggered("Open"));
			Assert.True(Play.Sounded("DoorLockOpen"));
			Assert.False(door.lockUnlockTrigger.GetComponent<Collider>().enabled);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void HelmetButtonsStartTheChampionsTrialOrBattle()
	{
		using (Play play = new Play())
		{
			// With Champion1 and Champion2 completed, the Berserker helmet starts the Champion1
			// trial; after a restart, the Mountain helmet starts a night battle against a single
			// Mountain enemy.
			SaveProgress(p => { DefeatedBerserker(p); p.completedTrials.Add("Champion2"); });
			LoadCell(play);
			Press(Named<ChampionHelmetDisplay>("BerserkerHelmet").GetComponentInChildren<DiageticButton>());
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA, 1f));
			Assert.Equal("Champion1", GameController.currentLevelSetup.trialName);

			NewRun(play);
			Press(Named<ChampionHelmetDisplay>("MountainHelmet").GetComponentInChildren<DiageticButton>());
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA_NIGHT, 1f));
			Assert.Equal(ChampionType.Mountain, GameController.currentLevelSetup.championType);
			Assert.Equal(SpecialEnemyType.Mountain, GameController.currentLevelSetup.enemies.Single().type);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 6

	[Fact]
	public void GloveButtonsArmTheFistsOfTheNextRound()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => { DefeatedBerserker(p); p.inventory.AddRange(new[] { PlayerInventoryItem.PunchCaestus, PlayerInventoryItem.GrappleCaestus }); });
			LoadCell(play);
			CaestusSlab punch = Named<CaestusSlab>("PunchSlab");
			CaestusSlab grapple = Named<CaestusSlab>("GrappleSlab");
			// Punch goes on the left and grapple on the right, and the punch slab's right button
			// stays unlit.
			Press(punch.leftButton);
			Press(grapple.rightbutton);
			Assert.True(IsLit(punch.leftButton));
			Assert.False(IsLit(punch.rightbutton));
			Assert.True(IsLit(grapple.rightbutton));

			PullLever(Cell.endlessModeSwitch);

			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.DEATH_PIT, 1f));
			Assert.Equal(CaestusType.Punch, GameController.currentLevelSetup.leftCaestus);
			Assert.Equal(CaestusType.Grapple, GameController.currentLevelSetup.rightCaestus);
			// After 0.2 in the death pit, the player's fists carry the picked gloves and show
			// their meshes.
			play.Run(0.2f);
			Player player = Object.FindObjectOfType<Player>();
			Assert.Equal(CaestusType.Punch, player.handLeft.fist.caestusType);
			Assert.True(player.handLeft.fist.punchCaestusMesh.activeSelf);
			Assert.Equal(CaestusType.Grapple, player.handRight.fist.caestusType);
			Assert.True(player.handRight.fist.grappleFist.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LockedGlovesCannotBePickedAndASecondPressTakesAGloveOff()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => p.inventory.AddRange(new[] { PlayerInventoryItem.PunchCaestus, PlayerInventoryItem.MobilityCaestus }));
			Options.Instance.movementMode = MovementMode.InferiorTouchpad;
			LoadCell(play);
			CaestusSlab crossbow = Named<CaestusSlab>("CrossbowSlab");
			// Without the crossbow glove its slab is blocked and its button hidden, and a press on
			// that hidden button leaves the left glove at None.
			Assert.True(crossbow.buttonBlocker.activeSelf);
			Assert.False(crossbow.leftButton.gameObject.activeSelf);
			Press(crossbow.leftButton);
			Assert.Equal(CaestusType.None, CaestusSelectPanel.leftCaestusType);

			CaestusSlab mobility = Named<CaestusSlab>("MobilitySlab");
			// The mobility glove is owned but is not offered with touchpad movement: its slab is
			// unblocked, its button is hidden and its text is shown instead.
			Assert.False(mobility.buttonBlocker.activeSelf);
			Assert.False(mobility.leftButton.gameObject.activeSelf);
			Assert.True(mobility.text.gameObject.activeSelf);

			CaestusSlab punch = Named<CaestusSlab>("PunchSlab");
			Press(punch.leftButton);
			Assert.Equal(CaestusType.Punch, CaestusSelectPanel.leftCaestusType);
			// A second press on the lit left button takes the glove off again and unlights the
			// button.
			Press(punch.leftButton);
			Assert.Equal(CaestusType.None, CaestusSelectPanel.leftCaestusType);
			Assert.False(IsLit(punch.leftButton));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 7

	[Fact]
	public void ElevatorLeverRidesToTheChampionFloorAndNoFurtherAndAFightReturnsThere()
	{
		using (Play play = new Play())
		{
			SaveProgress(DefeatedBerserker);
			LoadCell(play);
			Elevator elevator = Object.FindObjectOfType<Elevator>();
			GameObject lever = elevator.elevatorSwitch.gameObject;
			Assert.All(elevator.secondFloorBlocker.bars, b => Assert.False(b.gameObject.activeSelf));

			// -90 is up: a full tilt, held, must lift the elevator past 30 within 3.
			Tilt(lever, -90f);
			Assert.True(play.RunUntil(() => elevator.transform.position.y > 30f, 3f));
			Play.Trigger(false);
			// The lever is released and set back to -45; the ride must then end exactly at y 60
			// and still be there after a further 0.5.
			lever.transform.localRotation = Quaternion.Euler(-45f, 0f, 0f);
			Assert.True(play.RunUntil(() => elevator.transform.position.y == 60f, 3f));
			play.Run(0.5f);
			Assert.Equal(60f, elevator.transform.position.y);

			// A second full tilt must not carry the elevator past 60, and the player's head,
			// riding along, is above 60.
			Tilt(lever, -90f);
			play.Run(1f);
			Assert.Equal(60f, elevator.transform.position.y);
			Assert.True(Object.FindObjectOfType<Player>().head.position.y > 60f);
			Play.Trigger(false);
			lever.transform.localRotation = Quaternion.Euler(-45f, 0f, 0f);

			// After a Berserker fight and Escape back, the elevator in the reloaded cell is found
			// again and is still at 60.
			Press(Named<ChampionHelmetDisplay>("BerserkerHelmet").GetComponentInChildren<DiageticButton>());
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.STANDARD_ARENA, 1f));
			play.Run(0.1f);
			Input.TapKey(KeyCode.Escape);
			Assert.True(play.RunUntil(() => Play.Scene == CellScene.Name, 1f));
			play.Run(0.1f);
			Assert.Equal(60f, Object.FindObjectOfType<Elevator>().transform.position.y);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void FloorBlockersKeepTheElevatorDownAndTheCustomFloorOpensWithTheTopScore()
	{
		using (Play play = new Play())
		{
			// No champion beaten but a top score of 15: the second floor bars are up, so a full
			// tilt keeps the elevator at 0, while a tilt to 0 sends it down to -60 within 5.
			SaveProgress(p => p.endlessTopScore = 15);
			LoadCell(play);
			Elevator elevator = Object.FindObjectOfType<Elevator>();
			GameObject lever = elevator.elevatorSwitch.gameObject;
			Assert.All(elevator.secondFloorBlocker.bars, b => Assert.True(b.gameObject.activeSelf));

			Tilt(lever, -90f);
			play.Run(1f);
			Assert.Equal(0f, elevator.transform.position.y);

			Tilt(lever, 0f);
			Assert.True(play.RunUntil(() => elevator.transform.position.y == -60f, 5f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 8

	[Fact]
	public void OptionsBoardButtonsChangeAndSaveTheSettings()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			// Both panels start closed; a press opens gameplay within 1 and lights its button.
			Assert.False(options.gameplayOptionsPanel.activeSelf);
			Press(options.gameplayOptionsButton);
			Assert.True(play.RunUntil(() => options.gameplayOptionsPanel.activeSelf, 1f));
			Assert.True(IsLit(options.gameplayOptionsButton));
			Assert.False(options.qualityOptionsPanel.activeSelf);
			play.Run(1.1f);

			// One press each turns on pinata, sets difficulty to Normal, turns on the third-person
			// camera and turns off slowmo on kill, as the saved file read below confirms.
			Press(options.pinyataButton);
			Press(options.easyModeButton);
			Press(options.smoothCameraButton);
			Press(options.slowmoOnKillButton);
			Assert.True(IsLit(options.pinyataButton));
			Assert.False(IsLit(options.slowmoOnKillButton));
			Assert.Equal("Difficulty: Normal", options.easyModeButton.text.text);

			// Opening the quality panel closes the gameplay panel and unlights its button.
			Press(options.qualityOptionsButton);
			Assert.True(play.RunUntil(() => options.qualityOptionsPanel.activeSelf, 1f));
			Assert.False(options.gameplayOptionsPanel.activeSelf);
			Assert.False(IsLit(options.gameplayOptionsButton));
			play.Run(1.1f);
			Press(options.blurButton);
			Press(options.persistentBloodButton);
			Press(options.armorShattersButton);

			// Read back from the saved file with no separate save call, so every press must
			// already have saved.
			Options saved = FileIO.LoadOptions();
			Assert.True(saved.pinataMode);
			Assert.Equal(GameDifficulty.Normal, saved.difficulty);
			Assert.True(saved.autoEnableThirdPersonCamera);
			Assert.False(saved.slowmoOnKill);
			Assert.False(saved.blur || saved.persistentBlood || saved.armorShatters);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void StrictChaperoneOnAtStartKeepsTheGameRunningAndTheBoardTurnsItOff()
	{
		using (Play play = new Play())
		{
			// Strict chaperone is saved as on before the cell loads; at start the time scale stays
			// 1 and the chaperone text is empty, and one press on the board writes it as off.
			Options.Instance.strictChaperone = true;
			FileIO.SaveOptions();
			LoadCell(play);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("", Object.FindObjectOfType<Player>().chaperoneText.text);
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			OpenPanel(play, options.gameplayOptionsButton, options.gameplayOptionsPanel);
			Press(options.strictChaperoneButton);
			Assert.False(FileIO.LoadOptions().strictChaperone);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void StrictChaperoneTurnedOnFromTheBoardPausesOnlyOutsideThePlayAreaAndTurningItOffResumes()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			Player player = Object.FindObjectOfType<Player>();
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			OpenPanel(play, options.gameplayOptionsButton, options.gameplayOptionsPanel);
			// Turned on from the board while the hand is in place, the game keeps a time scale of
			// 1.
			Press(options.strictChaperoneButton);
			play.Run(0.1f);
			Assert.Equal(1f, Time.timeScale);

			// Moving the right hand to local (1.5, 1.2, 0.3) pauses the game at a time scale of 0;
			// pressing the button again must restore 1 within 3.5 and clear the text and
			// grayscale.
			player.handRight.transform.localPosition = new Vector3(1.5f, 1.2f, 0.3f);
			play.Run(0.1f);
			Assert.Equal(0f, Time.timeScale);
			Press(options.strictChaperoneButton);
			Assert.True(play.RunUntil(() => Time.timeScale == 1f, 3.5f));
			play.Run(0.1f);
			Assert.Equal("", player.chaperoneText.text);
			Assert.False(player.chaperoneGrayScale.enabled);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void MovementButtonsCycleThroughEveryChoiceAndQuitEndsTheGame()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			OpenPanel(play, options.movementOptionsButton, options.movementOptionsPanel);

			string[] movement = new string[4];
			for (int i = 0; i < movement.Length; i++)
			{
				Press(options.movementButton);
				movement[i] = options.movementButton.text.text;
			}
			Assert.Equal(new[] {
				"Movement: Grab And Pull (Grip Button)", "Movement: Touchpad (HMD Orient)",
				"Movement: Touchpad (Controller Orient)", "Movement: Grab And Pull (default)"
			}, movement);
			for (int i = 0; i < 5; i++)
				Press(options.rotationButton);
			Assert.Equal("Rotation: Off", options.rotationButton.text.text);
			Press(options.vignetteButton);
			Assert.True(IsLit(options.vignetteButton));
			Options saved = FileIO.LoadOptions();
			Assert.Equal(RotationHand.None, saved.rotationHand);
			Assert.True(saved.comfortVignette);

			// Quit only has to set Engine.IsQuitting.
			Press(options.quitButton);
			Assert.True(Engine.IsQuitting);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PointingAtAnOptionShowsItsHint()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticOptionsController options = Object.FindObjectOfType<DiageticOptionsController>();
			OpenPanel(play, options.gameplayOptionsButton, options.gameplayOptionsPanel);

			Fist fist = RightHand.fist;
			// Puts the fist inside the PointZone trigger, aims the hand at the hint target from 3
			// back along the target's forward axis, and shifts the hand so that the fist's point
			// transform sits on that spot.
			Physics.SimulateTrigger(Named<BoxCollider>("PointZone"), fist.GetComponent<Collider>());
			Transform target = options.easyModeButton.GetComponentInChildren<OptionsPointNotifier>().transform;
			Vector3 from = target.position - target.forward * 3f;
			RightHand.transform.rotation = Quaternion.LookRotation(target.position - from);
			RightHand.transform.position += from - fist.pointTransform.position;
			play.Run(0.1f);

			Assert.Equal("Take an extra hit before dying and do bonus damage. Only affects Arena battles.", options.headerText.text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 9

	[Fact]
	public void CustomRulesBoardChangesTheNextRound()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => { DefeatedBerserker(p); p.endlessTopScore = 15; });
			LoadCell(play);
			DiageticShittyOptionsController rules = Object.FindObjectOfType<DiageticShittyOptionsController>();

			Press(rules.invulnerablePlayerButton);
			Press(rules.arenaSelectButton);
			Press(rules.championModeButton);
			// Arena pressed once gives Great, champion mode once gives None, and the gravity
			// slider at 1 shows x3.0 and saves 1.
			Slide(rules.gravitySlider, 1f);

			Assert.True(IsLit(rules.invulnerablePlayerButton));
			Assert.Equal("Arena: Great", rules.arenaSelectButton.text.text);
			Assert.Equal("Champions: None", rules.championModeButton.text.text);
			Assert.Equal("Gravity: x3.0", rules.gravitySlider.Text);
			ShittyOptions saved = FileIO.LoadOptions().shittyOptions;
			Assert.True(saved.invulnerablePlayer);
			Assert.Equal(Arena.Great, saved.arena);
			Assert.Equal(ChampionFrequency.None, saved.championFrequency);
			Assert.Equal(1f, saved.gravity);

			PullLever(Cell.customSwitch);
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.GREAT_ARENA, 1f));
			play.Run(0.2f);
			// In the Great arena the saved gravity of 1 must give a y of -360, to 3 decimals.
			Assert.Equal(-360f, Physics.gravity.y, 3);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EachSliderSetsItsOwnRule()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticShittyOptionsController rules = Object.FindObjectOfType<DiageticShittyOptionsController>();
			DiageticSlider[] sliders = {
				rules.playerSizeSlider, rules.gameSpeedSlider, rules.enemySpeedSlider, rules.bloodSlider, rules.gravitySlider,
				rules.knockSlider, rules.damageSlider, rules.headSizeSlider, rules.enemyArmorSlider, rules.enemyAggressionSlider
			};
			// Slider i goes to i/10, from 0 up to 0.9, and each rule in the matching order must
			// read back that value, so a slider wired to the wrong rule fails; the enemy amount
			// slider at 0.9 shows x3.4.
			for (int i = 0; i < sliders.Length; i++)
				Slide(sliders[i], i / 10f);

			ShittyOptions o = FileIO.LoadOptions().shittyOptions;
			float[] values = { o.playerSize, o.gameSpeed, o.enemySpeed, o.blood, o.gravity, o.knockBack, o.damageScale, o.headSize, o.enemyArmor, o.enemyAggression };
			for (int i = 0; i < values.Length; i++)
				Assert.Equal(i / 10f, values[i], 3);
			Assert.Equal("Enemy Amount: x3.4", rules.enemyAggressionSlider.Text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PresetsLoadSaveAndLightUpAndResetRestoresTheDefaults()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			DiageticShittyOptionsController rules = Object.FindObjectOfType<DiageticShittyOptionsController>();
			ShittyOptionsPresetPanel presets = Object.FindObjectOfType<ShittyOptionsPresetPanel>();
			// presetButtons are the fixed presets (standard, then big heads); playerPresetButtons
			// are the saved slots, and index 1 is the second slot.
			DiageticButton standard = presets.presetButtons[0];
			DiageticButton bigHeads = presets.presetButtons[1];
			DiageticButton slot = presets.playerPresetButtons[1];
			Assert.True(IsLit(standard));

			// Big heads sets headSize to 1 and moves the slider; saving to slot 1 names it Custom
			// 2 and lights it, reset returns headSize to 0.5 and lights only standard, and
			// pressing the slot restores 1, which is also in the saved file.
			Press(bigHeads);
			Assert.Equal(1f, Options.Instance.ShittyOptions.headSize);
			Assert.Equal(1f, rules.headSizeSlider.NormalizedValue, 3);
			Assert.True(IsLit(bigHeads));
			Assert.False(IsLit(standard));

			Press(Object.FindObjectOfType<SavePresetsPanel>().saveButtons[1]);
			Assert.Equal("Custom 2", slot.text.text);
			Assert.True(IsLit(slot));

			Press(rules.resetButton);
			Assert.Equal(0.5f, Options.Instance.ShittyOptions.headSize);
			Assert.Equal(0.5f, rules.headSizeSlider.NormalizedValue, 3);
			Assert.True(IsLit(standard));
			Assert.False(IsLit(bigHeads));
			Assert.False(IsLit(slot));

			Press(slot);
			Assert.Equal(1f, Options.Instance.ShittyOptions.headSize);
			Assert.True(IsLit(slot));
			Assert.Equal(1f, FileIO.LoadOptions().playerPresets[1].headSize);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ToggleSwitchHidesTheRulesAndTheCustomLeverThenStartsPlainEndless()
	{
		using (Play play = new Play())
		{
			SaveProgress(p => { DefeatedBerserker(p); p.endlessTopScore = 15; });
			LoadCell(play);
			DiageticShittyOptionsController rules = Object.FindObjectOfType<DiageticShittyOptionsController>();

			// A tilt to -45 and release sets toggledPosition to -1, hides the rule panels and sets
			// IsFlipped on the sign, after which the custom lever starts plain endless in the
			// death pit.
			Tilt(rules.customGameToggleSwitch.gameObject, -45f);
			Play.Trigger(false);

			Assert.Equal(-1, rules.customGameToggleSwitch.toggledPosition);
			Assert.All(rules.customOptionPanels, p => Assert.False(p.activeSelf));
			Assert.True(rules.flippySign.GetBool("IsFlipped"));

			PullLever(Cell.customSwitch);
			Assert.True(play.RunUntil(() => Play.Scene == MetagameController.DEATH_PIT, 1f));
			Assert.False(GameController.currentLevelSetup.shittyOptionsEnabled);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 10

	[Fact]
	public void TypingTheCheatCodeInTheCellRingsTheGong()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			// The code is typed two steps per letter with 0.05 after the last one; the log must
			// hold both the unlock line and the error line, and GongHard must sound.
			Type("alaskanpipeline");
			play.Run(0.05f);

			Assert.Contains("UNLOCK EVERYTHING", Engine.LogLines);
			Assert.Contains("Error: This cheat currently broken soz", Engine.LogLines);
			Assert.True(Play.Sounded("GongHard"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AMistypedLetterStartsTheCheatCodeOver()
	{
		using (Play play = new Play())
		{
			LoadCell(play);
			// One wrong letter (x for i) unlocks nothing. The full code typed twice in a row then
			// logs the unlock line twice, so matching starts over after each success.
			Type("alaskanpxpeline");
			play.Run(0.05f);
			Assert.DoesNotContain("UNLOCK EVERYTHING", Engine.LogLines);

			Type("alaskanpipelinealaskanpipeline");
			play.Run(0.05f);
			Assert.Equal(2, Engine.LogLines.Count(l => l == "UNLOCK EVERYTHING"));
			Assert.Empty(Engine.Exceptions);
		}
	}
}
