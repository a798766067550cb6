/*
 * End-to-end xUnit tests drive whole rounds of the arena game through a Play session. Each test
 * loads a scene, feeds simulated keys, controller buttons and collisions, advances simulated time,
 * and then checks scene names, GameController's static state and on-screen text. The helpers build
 * on one another: StartFromCell or PressArcade enters a round, WaitForTheFight waits for the gate,
 * Kill repeats Punch, and KillEveryone and WinTheRound sit on top of those. Much of the checked
 * state is static, so a new round is detected by comparing GameController.instance references.
 * Every test ends by requiring Engine.Exceptions to be empty.
 */
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;

public class RoundTests
{
	/// <summary>
	/// Gives the cell scene 0.2 s of simulated time before calling start. It then allows up to 2 s
	/// for the arena scene named by arena to load, and adds 0.1 s so the new round runs a few
	/// frames before the caller asserts.
	/// </summary>
	static void StartFromCell(Play play, System.Action start, string arena)
	{
		play.Load("CellScene JEM");
		play.Run(0.2f);
		start();
		// Both conditions are checked because a matching scene name alone does not guarantee that
		// the round's GameController exists yet.
		Assert.True(play.RunUntil(() => Play.Scene == arena && GameController.instance != null, 2f));
		play.Run(0.1f);
	}

	static void StartTrial(Play play, string trial)
	{
		// In these tests, every trial started from the cell plays in the "TestVR" scene.
		StartFromCell(play, () => CellController.StartFight(trial), "TestVR");
	}

	static void WaitForTheFight(Play play)
	{
		// The lowered gate marks the start of the fight. The 20 s budget covers the emperor's
		// intro.
		Assert.True(play.RunUntil(() => GameController.GateIsDown, 20f));
	}

	/// <summary>
	/// Enemies here cannot walk (the stand-in does not integrate their steps): this puts one where its steps would
	/// have carried it, its pelvis at ground level, its chest's facing kept.
	/// </summary>
	static void CarryTo(Enemy enemy, Vector3 ground)
	{
		// Only the pelvis is moved, to 9 units above the given point. For example, ground (0,0,10)
		// puts the pelvis at (0,9,10).
		enemy.pelvis.transform.position = ground + Vector3.up * 9f;
	}

	static SteamVR_Controller.Device RightController
	{
		// The device is looked up from the rig's right index on every read, so it always follows
		// the current rig.
		get { return SteamVR_Controller.Input(GameHost.PlayerRig.RightDevice); }
	}

	static void SetTrigger(SteamVR_Controller.Device device, bool pressed)
	{
		// The analog axis and the pressed flag are set together, so code that reads either one
		// sees the same trigger state: 1 when pressed, 0 when released.
		device.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(pressed ? 1f : 0f, 0f));
		device.SetPress(EVRButtonId.k_EButton_Axis1, pressed);
	}

	/// <summary>
	/// The right fist swung at the enemy's head at about 10 m/s; the physics engine's part is the contact.
	/// </summary>
	static void Punch(Enemy enemy)
	{
		Transform hand = GameController.Player.handRight.transform;
		Vector3 target = enemy.head.transform.position;
		// The swing direction runs from the player's head towards the enemy's head with y zeroed,
		// so the swing stays level. For example, an enemy head at (0,y,10) seen from the origin
		// gives towards = (0,0,1).
		Vector3 towards = (target - GameController.PlayerHead.position);
		towards.y = 0f;
		towards.Normalize();
		// The fist starts 12 units back along that line. With the example above, it starts at
		// (0,y,-2).
		hand.position = target - towards * 12f;
		SetTrigger(RightController, true);
		// The trigger is held for 0.25 s so the hand has closed into a fist before the swing
		// begins.
		Engine.RunSeconds(0.25f);
		// Six steps of 2 units cover the full 12-unit offset, so the fist finishes at the target.
		for (int i = 0; i < 6; i++)
		{
			hand.position += towards * 2f;
			Engine.Step();
		}
		Collider fist = GameController.Player.handRight.fist.punchFist.GetComponent<Collider>();
		// The contact is forced at the enemy's head with a velocity of 120 along the swing
		// direction, so the hit no longer depends on the physics step finding the overlap.
		Physics.SimulateCollision(enemy.head.GetComponent<Collider>(), fist, towards * 120f, target);
		Engine.Step();
		// The trigger is released so that the next Punch starts again from an open hand.
		SetTrigger(RightController, false);
		Engine.RunSeconds(0.1f);
	}

	static void Kill(Enemy enemy, Vector3 ground)
	{
		CarryTo(enemy, ground);
		// At most 12 punches are thrown; the assert fails if the enemy is still alive after that.
		for (int i = 0; i < 12 && !enemy.dead; i++)
		{
			Punch(enemy);
		}
		Assert.True(enemy.dead);
	}

	static void KillEveryone(Play play)
	{
		// At most six passes. Each pass re-reads the list, kills its first entry at (0,0,10), and
		// then gives the round 0.1 s to react.
		for (int i = 0; i < 6 && GameController.GetEnemies().Count > 0; i++)
		{
			Kill(GameController.GetEnemies()[0], new Vector3(0f, 0f, 10f));
			play.Run(0.1f);
		}
	}

	static void PressArcade(Play play)
	{
		play.Load("CellScene JEM");
		// The cell runs for 1.1 s here, rather than the 0.2 s used in StartFromCell, before the
		// demo button is pressed.
		play.Run(1.1f);
		CellTests.Press(Object.FindObjectOfType<DiageticOptionsController>().demoButton);
		Assert.True(play.RunUntil(() => Play.Scene == "TestVR" && GameController.instance != null, 2f));
		play.Run(0.1f);
	}

	static void WinTheRound(Play play)
	{
		// The current round is captured first, so that a different, non-null instance can later be
		// recognised as the next round.
		GameController round = GameController.instance;
		WaitForTheFight(play);
		KillEveryone(play);
		Assert.True(GameController.IsFinished);
		// The match is exact, including the trailing empty color tag, and the line must appear
		// within 12 s.
		Assert.True(play.RunUntil(() => EmperorText == "The crowd loves you! Raise your arms!<color=#00000000></color>", 12f));
		RaiseBothHands();
		Assert.True(play.RunUntil(() => GameController.instance != round && GameController.instance != null, 6f));
		play.Run(0.1f);
	}

	static void RaiseBothHands()
	{
		Player player = GameController.Player;
		// Both hands are placed 4 units above the head, one 3 units to each side.
		player.handLeft.transform.position = player.head.position + new Vector3(-3f, 4f, 0f);
		player.handRight.transform.position = player.head.position + new Vector3(3f, 4f, 0f);
	}

	static string EmperorText
	{
		// Reads the text of the first TutorialController found in the scene.
		get { return Object.FindObjectOfType<TutorialController>().text.text; }
	}

	static Animator GongImp
	{
		// Reads the animator of the first GongImp found; tests count its "HitGong" triggers.
		get { return Object.FindObjectOfType<GongImp>().animator; }
	}

	// Job 11: keys in the arena

	[Fact]
	public void EscapeInTheArenaReturnsToTheCell()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			// Escape must bring the player back to the cell within 1 s.
			Input.TapKey(KeyCode.Escape);
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 1f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PullingTheAbandonLeverReturnsToTheCellButKnockingItOverDoesNot()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			FlippySwitch lever = GameController.instance.abandonGameFlippySwitch;
			// Tilting the lever by setting its rotation directly, without grabbing it, must leave
			// the round running for a full second.
			lever.transform.localRotation = Quaternion.Euler(-20f, 0f, 0f);
			play.Run(1f);
			Assert.Equal("TestVR", Play.Scene);

			lever.transform.localRotation = Quaternion.identity;
			play.Run(0.1f);
			// Only a grab and pull after resetting the rotation is expected to return to the cell.
			Play.GrabAndPull(lever);
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 1f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void HoldingAMenuButtonForTwoSecondsReturnsToTheCellButShortPressesDoNot()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			SteamVR_Controller.Device device = SteamVR_Controller.Input(GameHost.PlayerRig.LeftDevice);
			// There are two holds of 1.5 s each, separated by 0.1 s releases. Neither hold reaches
			// two seconds, so the scene must stay in the arena.
			for (int i = 0; i < 2; i++)
			{
				device.SetPress(EVRButtonId.k_EButton_ApplicationMenu, true);
				play.Run(1.5f);
				device.SetPress(EVRButtonId.k_EButton_ApplicationMenu, false);
				play.Run(0.1f);
			}
			Assert.Equal("TestVR", Play.Scene);

			device.SetPress(EVRButtonId.k_EButton_ApplicationMenu, true);
			// A continuous hold this time must reach the cell within 2.7 s.
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 2.7f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F7ReturnsToTheTitleWithTutorialsAndRoundReset()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			// roundNumber is set to 2 first so that the reset to 0 can actually be observed.
			GameController.roundNumber = 2;
			Input.TapKey(KeyCode.F7);
			Assert.True(play.RunUntil(() => Play.Scene == "Title", 1f));
			Assert.Equal(0, GameController.roundNumber);
			Assert.Null(GameController.currentLevelSetup);
			Assert.All(TutorialController.haveCompletedTutorial, Assert.False);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void F5LoadsTheStandardArenaWithTheSameRound()
	{
		using (Play play = new Play())
		{
			// The round starts in endless mode in "Test DeathPit". F5 must load "TestVR" while
			// keeping the Endless mode.
			StartFromCell(play, CellController.StartEndlessMode, "Test DeathPit");
			Input.TapKey(KeyCode.F5);
			Assert.True(play.RunUntil(() => Play.Scene == "TestVR" && GameController.instance != null, 1f));
			play.Run(0.1f);
			Assert.Equal(GameMode.Endless, GameController.currentLevelSetup.gameMode);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpaceShowsTheThirdPersonCameraWithItsHint()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			Camera camera = GameController.instance.thirdpersonCamera;
			// The third-person camera stays inactive until Space is tapped.
			Assert.False(camera.gameObject.activeSelf);
			Input.TapKey(KeyCode.Space);
			play.Run(0.1f);
			Assert.True(camera.gameObject.activeSelf);
			Assert.Equal("Press Space To Toggle Camera Mode", camera.GetComponentInChildren<ThirdPersonCameraUI>().mainText.text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 12: setup by mode

	[Fact]
	public void ATrialSpawnsItsArmouredSwordsmenThePlayersSwordAndTheEmperorsIntro()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial3");
			GameController game = GameController.instance;
			// Trial3 fields two enemies. Each must stand at its spawn point's z, compared to one
			// decimal place, and each must carry a sword and wear head and chest armour.
			Assert.Equal(2, GameController.GetEnemies().Count);
			for (int i = 0; i < 2; i++)
			{
				Enemy enemy = GameController.GetEnemies()[i];
				Assert.Equal(game.enemySpawnPoint[i].position.z, enemy.transform.position.z, 1);
				Assert.Equal(WeaponType.Sword, enemy.rightFist.WieldedWeaponType);
				Assert.NotNull(enemy.head.armorPiece);
				Assert.NotNull(enemy.chest.armorPiece);
			}
			WeaponBase[] weapons = Object.FindObjectsOfType<WeaponBase>();
			// Single requires exactly one unwielded sword. It must rest at playerWeaponSpawn and
			// start kinematic.
			WeaponBase sword = weapons.Single(w => w.type == WeaponType.Sword && w.wieldedBy == null);
			Assert.Equal(game.playerWeaponSpawn.position, sword.transform.position);
			Assert.True(sword.grabbable.grabRigidbody.isKinematic);
			// Between zero and three rocks may spawn. Each must sit exactly on a rock spawn point,
			// and no two may share a point.
			Vector3[] rocks = weapons.Where(w => w.type == WeaponType.SpikedRock).Select(w => w.transform.position).ToArray();
			Assert.InRange(rocks.Length, 0, 3);
			Assert.All(rocks, rock => Assert.Contains(game.rockSpawnPoint, point => point.position == rock));
			Assert.Equal(rocks.Length, rocks.Distinct().Count());

			// After 1.5 s the intro text must begin with "Defeat" and still contain the color tag,
			// and the round must still be in the Tutorial state.
			play.Run(1.5f);
			Assert.StartsWith("Defeat", EmperorText);
			Assert.Contains("<color=#00000000>", EmperorText);
			Assert.Equal(GameController.State.Tutorial, GameController.GameState);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheArcadeButtonsFirstTwoRoundsAreTheAuthoredLevels()
	{
		using (Play play = new Play())
		{
			PressArcade(play);
			// The first arcade round must be the same object as levels[0], with a sword and a mace
			// enemy.
			Assert.Same(GameController.instance.levels[0], GameController.currentLevelSetup);
			Assert.Equal(new[] { WeaponType.Sword, WeaponType.Mace }, GameController.GetEnemies().Select(e => e.rightFist.WieldedWeaponType));
			WinTheRound(play);
			Assert.Equal("TestVR", Play.Scene);
			// After one win, the second round fields an axe, a spear and a sword enemy, with
			// nobody left queued.
			Assert.Equal(new[] { WeaponType.Axe, WeaponType.Spear, WeaponType.Sword }, GameController.GetEnemies().Select(e => e.rightFist.WieldedWeaponType));
			Assert.Empty(GameController.instance.queuedEnemies);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void InAnArcadeRoundTheNumberKeysLoadTheSpecialLevels()
	{
		using (Play play = new Play())
		{
			PressArcade(play);
			GameController round = GameController.instance;
			// Alpha2 must leave the same round running for 0.5 s. Only Alpha1 is expected to
			// replace it.
			Input.TapKey(KeyCode.Alpha2);
			play.Run(0.5f);
			Assert.Same(round, GameController.instance);

			Input.TapKey(KeyCode.Alpha1);
			Assert.True(play.RunUntil(() => GameController.instance != round && GameController.instance != null, 2f));
			play.Run(0.1f);
			Assert.Equal("TestVR", Play.Scene);
			// The level loaded by Alpha1 fields sword, axe and mace enemies, all with head armour,
			// and holds one more enemy in the queue.
			Assert.Equal(new[] { WeaponType.Sword, WeaponType.Axe, WeaponType.Mace }, GameController.GetEnemies().Select(e => e.rightFist.WieldedWeaponType));
			Assert.All(GameController.GetEnemies(), e => Assert.NotNull(e.head.armorPiece));
			Assert.Single(GameController.instance.queuedEnemies);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ARandomRoundIsAnOrdinaryRoundAndWinningItRecordsNoChampion()
	{
		using (Play play = new Play())
		{
			PressArcade(play);
			WinTheRound(play);
			WinTheRound(play);
			// This is the third round, after two wins, and it must not be one of the authored
			// levels.
			LevelSetupInfo level = GameController.currentLevelSetup;
			Assert.DoesNotContain(level, GameController.instance.levels);
			// At most three of the level's enemies are on the field at once. For example, a level
			// listing five enemies shows three.
			Assert.Equal(System.Math.Min(level.enemies.Count, 3), GameController.GetEnemies().Count);
			WaitForTheFight(play);
			// With a fight under way, the random round allows only one engagement at a time.
			Assert.Equal(1, GroupAIController.MaxEngagements);
			WinTheRound(play);
			Assert.True(GameController.lastRoundResult.victory);
			Assert.DoesNotContain(StyleAction.DefeatChampion, GameController.lastRoundResult.styleActions);
			Assert.Empty(MetagameController.PlayerProgress.defeatedChampions);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CustomRulesResizeThePlayerChangeGravityAndSpeedAndLetTheBadgerIn()
	{
		using (Play play = new Play())
		{
			// The options are set before the round starts, so the round reads them when it is set
			// up.
			ShittyOptions rules = Options.Instance.ShittyOptions;
			rules.playerSize = 1f;
			rules.gravity = 0f;
			rules.gameSpeed = 1f;
			rules.badger = true;
			rules.royalRumble = true;
			rules.arena = Arena.Great;
			StartFromCell(play, CellController.StartCustomBattle, "TestVR Enviro 02");
			// The asserted mappings: playerSize 1 gives a scale of 33, gravity 0 gives -120 × 0.05
			// = -6, and gameSpeed 1 gives a time scale of 2.5.
			Assert.Equal(33f, GameController.Player.transform.localScale.x, 3);
			Assert.Equal(-120f * 0.05f, Physics.gravity.y, 3);
			Assert.Equal(2.5f, Time.timeScale, 3);
			Assert.NotNull(Object.FindObjectOfType<BadgerBouncer>());
			Assert.True(GroupAIController.instance.isRoyalRumble);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 13: fight start

	[Fact]
	public void LookingAtTheEmperorsSignStartsTheFightWithTheGongAndTheSalute()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			Transform head = GameController.Player.head;
			// The head is turned 180° to face away. After 10 s the intro must have stopped on its
			// last line, with the state still Tutorial and the gong not yet struck.
			head.rotation = Quaternion.Euler(0f, 180f, 0f);
			play.Run(10f);
			Assert.Equal("Defeat an axeman and a maceman.", EmperorText.Replace("<color=#00000000></color>", ""));
			Assert.Equal(GameController.State.Tutorial, GameController.GameState);
			Assert.Equal(0, GongImp.TimesTriggered("HitGong"));

			// Facing forward again must start the fight within 3 s. The gong is struck once, the
			// gate starts lowering, all enemies speak, and then each enemy fights with a non-zero
			// move offset.
			head.rotation = Quaternion.identity;
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 3f));
			Assert.Equal(1, GongImp.TimesTriggered("HitGong"));
			Assert.True(GameController.instance.gate.isLowering);
			Assert.True(play.RunUntil(() => GameController.GetEnemies().All(e => e.IsSpeaking()), 3f));
			WaitForTheFight(play);
			Assert.True(play.RunUntil(() => GameController.GetEnemies().All(e => e.AI.state == EnemyAI.State.Fighting && e.AI.moveTargetOffset != Vector3.zero), 5f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheFirstTrialsIntroWaitsForAFistAGrabAndAnArrowInTheEmperorsHead()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial1");
			Player player = GameController.Player;
			// Each stage waits 3 s after its prompt to show that the prompt does not move on
			// without the player's action.
			Assert.True(play.RunUntil(() => EmperorText == "Make a fist: hold the trigger!<color=#00000000></color>", 15f));
			play.Run(3f);
			Assert.StartsWith("Make a fist", EmperorText);
			SetTrigger(RightController, true);
			Assert.True(play.RunUntil(() => EmperorText == "Now take up a weapon!<color=#00000000></color>", 15f));
			SetTrigger(RightController, false);
			play.Run(3f);
			Assert.StartsWith("Now take up", EmperorText);

			Bow bow = Object.FindObjectOfType<Bow>();
			// The left hand is shifted by the gap between the bow and the hand's grab point, so
			// the grab point lands on the bow.
			player.handLeft.transform.position += bow.transform.position - player.handLeft.fist.grabPointTransform.position;
			SetTrigger(SteamVR_Controller.Input(GameHost.PlayerRig.LeftDevice), true);
			Assert.True(play.RunUntil(() => EmperorText == "Shoot an arrow at my head, if you dare!<color=#00000000></color>", 15f));
			play.Run(3f);
			Assert.Equal(GameController.State.Tutorial, GameController.GameState);

			Collider emperor = Object.FindObjectOfType<NaziTalkingHead>().GetComponent<Collider>();
			// An arrow held on the bow is made to strike the talking head at (0,10,150) to end the
			// intro.
			Physics.SimulateCollision(emperor, bow.heldArrows[0].GetComponent<Collider>(), new Vector3(0f, 10f, 150f), emperor.transform.position);
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 3f));
			// The bow must still be in the left hand once the fight has started.
			Assert.Same(bow, player.handLeft.fist.grabHand.GrabbedObject);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void StrikingTheGongCutsTheEmperorShort()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WeaponBase sword = Object.FindObjectsOfType<WeaponBase>().First(w => w.type == WeaponType.Sword && w.wieldedBy == null);
			Collider gong = Object.FindObjectOfType<Gong>().GetComponent<Collider>();
			// A loose sword is made to hit the gong at 20 along x. Within 0.1 s the round must be
			// fighting, even though the emperor's text is still in place.
			Physics.SimulateCollision(gong, sword.GetComponentInChildren<Collider>(), new Vector3(20f, 0f, 0f), gong.transform.position);
			play.Run(0.1f);
			Assert.Equal(GameController.State.Fighting, GameController.GameState);
			Assert.Contains("<color=#00000000>", EmperorText);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 14: waves

	[Fact]
	public void AnotherTrialEnemyComesInThroughADoorWhileTheObjectiveIsOpen()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			// The objective text is trimmed before comparing it, and must read 0 of 2 before the
			// first kill.
			Assert.True(play.RunUntil(() => GameController.instance.text.text.Trim() == "KillEnemy 0/2", 5f));
			Kill(GameController.GetEnemies()[0], new Vector3(0f, 0f, 10f));
			Assert.Equal("KillEnemy 1/2", GameController.instance.text.text.Trim());

			ArenaDoor door = null;
			// The assignment inside the lambda keeps the first door found in use, for the checks
			// that follow.
			Assert.True(play.RunUntil(() => (door = GameController.instance.offscreenSpawnDoor.FirstOrDefault(d => d.isInUse)) != null, 3f));
			Enemy newcomer = GameController.GetEnemies().Last();
			Assert.Equal(EnemyAI.State.MoveToPoint, newcomer.AI.state);
			Assert.Equal(door.walkToPoint, newcomer.AI.moveTarget);
			play.Run(1.5f);
			Assert.True(door.shouldBeOpen);
			Assert.True(door.transform.localPosition.y < 0f);

			// Because enemies cannot walk here, the newcomer is carried to the door's walk point
			// to finish its entry.
			CarryTo(newcomer, door.walkToPoint.position);
			Assert.True(play.RunUntil(() => newcomer.AI.state != EnemyAI.State.MoveToPoint, 2f));
			// After the entry, the door must be released and closed within 6 s.
			Assert.True(play.RunUntil(() => !door.isInUse && !door.shouldBeOpen, 6f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessSendsAGeneratedWaveWhenTheArenaIsEmpty()
	{
		using (Play play = new Play())
		{
			StartFromCell(play, CellController.StartEndlessMode, "Test DeathPit");
			// Endless starts with a single enemy. After it is killed, the counter reads "1 KILL"
			// and a new enemy must arrive within 3 s, still walking in.
			Assert.Single(GameController.GetEnemies());
			WaitForTheFight(play);
			Kill(GameController.GetEnemies()[0], new Vector3(0f, 0f, 10f));
			Assert.Equal("1 KILL", GameController.instance.text.text);
			Assert.True(play.RunUntil(() => GameController.GetEnemies().Count > 0, 3f));
			Assert.Equal(EnemyAI.State.MoveToPoint, GameController.GetEnemies()[0].AI.state);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 15: win

	[Fact]
	public void KillingEveryEnemyWinsTheTrialAndRaisedArmsStartTheNext()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			UnlockProgressDisplayController fanfare = GameController.instance.unlockProgressDisplay;
			WaitForTheFight(play);
			KillEveryone(play);
			Assert.True(GameController.IsFinished);
			// The asserted gong count of 2 covers both the fight start and the finish.
			Assert.Equal(2, GongImp.TimesTriggered("HitGong"));
			Assert.Equal(1, GameController.roundNumber);
			Assert.True(GameController.lastRoundResult.victory);
			// The saved progress is read back through FileIO, so this checks what was written, not
			// just the state in memory.
			PlayerProgress saved = FileIO.LoadProgress();
			Assert.Contains("Trial2", saved.completedTrials);
			Assert.Equal(1, saved.levelsBeaten);

			Assert.True(play.RunUntil(() => fanfare.GetComponentInChildren<FanfareVictory>() != null, 5f));
			Assert.Equal(0f, fanfare.fanfareScroll.GetBlendShapeWeight(0));
			Assert.True(fanfare.bannerAnim.enabled);
			Assert.True(play.RunUntil(() => EmperorText == "Well fought! Raise your arms for the crowd!<color=#00000000></color>", 12f));
			// Waiting 3 s without raising the arms must leave the round finished and in place.
			play.Run(3f);
			Assert.True(GameController.IsFinished);

			RaiseBothHands();
			// Raised arms must lead to Trial3 in the same scene, beginning in the Tutorial state.
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Tutorial, 4f));
			Assert.Equal("TestVR", Play.Scene);
			Assert.Equal("Trial3", GameController.currentLevelSetup.trialName);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void WinningAChampionTrialRecordsTheChampionAndReturnsToTheCell()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Champion1");
			WaitForTheFight(play);
			KillEveryone(play);
			Assert.True(GameController.IsFinished);
			// Beating Champion1 must save Berserker as defeated and record the matching style
			// action.
			Assert.Contains(ChampionType.Berserker, FileIO.LoadProgress().defeatedChampions);
			Assert.Contains(StyleAction.DefeatBerserker, GameController.lastRoundResult.styleActions);
			Assert.True(play.RunUntil(() => EmperorText.StartsWith("Well fought! Raise your arms for the crowd!"), 12f));
			RaiseBothHands();
			// Unlike an ordinary trial, raised arms after a champion win must lead back to the
			// cell.
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 5f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	// No player-build round fills styleActionCounts (ProcessLevelResult adds none; displayTestFanfare is editor-only),
	// so the test makes the round's Setup call with a filled one.
	[Fact]
	public void TheFanfareSetsUpAProgressDisplayForEachStyleActionCount()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			UnlockProgressDisplayController fanfare = GameController.instance.unlockProgressDisplay;
			EndOfRoundFanfareDisplayInfo info = new EndOfRoundFanfareDisplayInfo();
			info.playerVictory = true;
			// The asserts expect the amounts 1 and 2 given here to show as "1 / 3" and then count
			// up to "3 / 3".
			info.AddStyleAction(StyleAction.CleanDecapitation, 1, 2, PlayerInventoryItem.Sword, false);
			fanfare.Setup(info);
			WeaponUnlockProgressDisplay display = null;
			Assert.True(play.RunUntil(() => (display = fanfare.GetComponentInChildren<WeaponUnlockProgressDisplay>()) != null, 5f));
			Assert.Equal(StyleAction.CleanDecapitation, display.objective);
			Assert.Equal(3f, display.requiredAmount);
			Assert.Contains("1 / 3", display.headerText.text);
			Assert.True(play.RunUntil(() => display.currentAmount == 3f, 3f));
			Assert.Contains("3 / 3", display.headerText.text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 16: loss

	static void TakeAPunch(Play play, Enemy enemy)
	{
		// The enemy is carried to z = 9, one unit nearer than the spot used for punches, and then
		// given up to 10 s to start swinging with either fist.
		CarryTo(enemy, new Vector3(0f, 0f, 9f));
		Assert.True(play.RunUntil(() => enemy.rightFist.IsAttacking || enemy.leftFist.IsAttacking, 10f));
		FisticuffFist fist = enemy.rightFist.IsAttacking ? enemy.rightFist : enemy.leftFist;
		// The attacking fist is forced into the player's head at -60 along z.
		Physics.SimulateCollision(GameController.Player.head.GetComponent<Collider>(), fist.GetComponent<Collider>(), new Vector3(0f, 0f, -60f), GameController.PlayerHead.position);
		play.Run(0.1f);
		// The hit must put the player into damage recovery.
		Assert.True(GameController.Player.damageRelay.inDamageRecovery);
	}

	[Fact]
	public void AHitNotAvengedInTimeEndsTheEndlessRoundInTheCell()
	{
		using (Play play = new Play())
		{
			StartFromCell(play, CellController.StartEndlessMode, "Test DeathPit");
			WaitForTheFight(play);
			TakeAPunch(play, GameController.GetEnemies()[0]);
			// After 9 s the round must still be in the arena with the death timer showing. The
			// cell must then follow within 2 s, recorded as a loss.
			play.Run(9f);
			Assert.Equal("Test DeathPit", Play.Scene);
			Assert.True(GameController.Player.damageRelay.deathTimer.activeSelf);
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 2f));
			Assert.False(GameController.lastRoundResult.victory);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LosingATrialRetriesItInTheSameArena()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			TakeAPunch(play, GameController.GetEnemies()[0]);
			GameController first = GameController.instance;
			// A lost trial must reload within 12 s as a new round of the same trial in the same
			// scene.
			Assert.True(play.RunUntil(() => GameController.instance != first && GameController.instance != null, 12f));
			Assert.Equal("TestVR", Play.Scene);
			Assert.Equal("Trial2", GameController.currentLevelSetup.trialName);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LosingAnArcadeRoundRetriesItWithTheSameEnemies()
	{
		using (Play play = new Play())
		{
			PressArcade(play);
			WaitForTheFight(play);
			TakeAPunch(play, GameController.GetEnemies()[0]);
			GameController first = GameController.instance;
			Assert.True(play.RunUntil(() => GameController.instance != first && GameController.instance != null, 12f));
			play.Run(0.1f);
			// The retry must field the same sword and mace enemies as the first arcade round, with
			// none queued.
			Assert.Equal(new[] { WeaponType.Sword, WeaponType.Mace }, GameController.GetEnemies().Select(e => e.rightFist.WieldedWeaponType));
			Assert.Empty(GameController.instance.queuedEnemies);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 17: slow motion and kill cam

	[Fact]
	public void AKillSlowsTimeMufflesTheSoundAndShowsTheKillCam()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			// The low-pass filter on the player's head must be off before the kill.
			AudioLowPassFilter filter = GameController.Player.head.GetComponent<AudioLowPassFilter>();
			Camera killCam = GameController.instance.killCam.GetComponent<Camera>();
			Assert.False(filter.enabled);
			Kill(GameController.GetEnemies()[0], new Vector3(0f, 0f, 10f));
			Assert.True(GameController.TimeBumpActive);
			Assert.True(filter.enabled);
			Assert.True(killCam.enabled);
			// Within half a second, time must slow to 0.2 and the filter cutoff must reach 1000.
			Assert.True(play.RunUntil(() => Time.timeScale == 0.2f, 0.5f));
			Assert.True(play.RunUntil(() => filter.cutoffFrequency == 1000f, 0.5f));
			Assert.Equal(0.2f, Time.timeScale);
			// Once the time bump ends, within 2 s, time returns to 1 and the filter turns off. The
			// kill cam must switch off within a further 3 s.
			Assert.True(play.RunUntil(() => !GameController.TimeBumpActive, 2f));
			Assert.Equal(1f, Time.timeScale);
			Assert.False(filter.enabled);
			Assert.True(play.RunUntil(() => !killCam.enabled, 3f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OnNightmareAKillDoesNotSlowTime()
	{
		using (Play play = new Play())
		{
			// The difficulty is set before the trial starts, so the round begins on Nightmare.
			Options.Instance.difficulty = GameDifficulty.Nightmare;
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Kill(GameController.GetEnemies()[0], new Vector3(0f, 0f, 10f));
			Assert.False(GameController.TimeBumpActive);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
