/*
 * Tests party mode by feeding simulated gamepad and SteamVR input to the running game and checking
 * lobby, round and custom-battle behaviour. Each test plugs in named joysticks with PlugIn, loads
 * a scene inside a Play scope, and joins pads with PressStart. It then advances time with
 * play.Run, Engine.Run or RunUntil and asserts on the lobby text, the active pad count, which
 * enemy each pad controls and the current scene. Every test ends by requiring that
 * Engine.Exceptions stayed empty.
 */
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;

public class PartyTests
{
	/// <summary>
	/// Holds the pad's Start button for two engine frames, then releases it for two more, so one
	/// full press and release is seen before the caller asserts. Pad 1 uses the input name "Joy1
	/// Start". The tests check the join right after this returns, so it has to have taken effect
	/// within these four frames.
	/// </summary>
	static void PressStart(int pad)
	{
		Input.SetButton("Joy" + pad + " Start", true);
		Engine.Run(2);
		Input.SetButton("Joy" + pad + " Start", false);
		Engine.Run(2);
	}

	/// <summary>
	/// Sets the connected joystick names and then has the input reader rescan them. The tests call
	/// this before loading a scene, so the pads exist from the first frame.
	/// </summary>
	static void PlugIn(params string[] names)
	{
		Input.SetJoystickNames(names);
		LansaTor.InputReader.CheckControllers();
	}

	[Fact]
	public void GamepadsJoinWithStartMoveTheirLabelsAndTheLeverStartsThePartyRound()
	{
		using (Play play = new Play())
		{
			PlugIn("Pad 1", "Pad 2");
			play.Load("CellScene_PartyModeLobby");
			play.Run(0.5f);
			PartyModeLobbyCellController lobby = Object.FindObjectOfType<PartyModeLobbyCellController>();
			PartyLobbyUI ui = Object.FindObjectOfType<PartyLobbyUI>();
			Assert.Equal("Waiting on gamepads to join", lobby.switchText.text);

			PressStart(1);
			PressStart(2);
			Assert.Equal(2, GamepadPlayerController.ActivePlayerCount);
			Assert.Equal("Pull To Start", lobby.switchText.text);
			Assert.True(ui.playerUIs[0].gameObject.activeSelf);
			Assert.True(ui.playerUIs[1].gameObject.activeSelf);
			Assert.False(ui.playerUIs[2].gameObject.activeSelf);
			Assert.True(ui.mainText.gameObject.activeSelf);

			// After 0.1 s, a stick of (1, -0.5) on pad 2 moves that pad's label to (20, -10, 0),
			// which is 20 units per unit of stick. Pad 1's label stays at zero because its stick
			// is idle.
			Input.SetAxis("Joy2 LeftStickX", 1f);
			Input.SetAxis("Joy2 LeftStickY", -0.5f);
			play.Run(0.1f);
			Assert.Equal(new Vector3(20f, -10f, 0f), ui.playerUIs[1].text.rectTransform.localPosition);
			Assert.Equal(Vector3.zero, ui.playerUIs[0].text.rectTransform.localPosition);

			// With two pads joined, pulling the lever must load TestVR within 2 s and turn on
			// party mode.
			Play.GrabAndPull(lobby.startSwitch);
			Assert.True(play.RunUntil(() => Play.Scene == "TestVR", 2f));
			Assert.True(GameController.IsPartyMode);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EachPadDrivesItsOwnEnemyAndItsHitEndsTheRoundBackInTheLobby()
	{
		using (Play play = new Play())
		{
			PlugIn("Pad 1", "Pad 2");
			play.Load("CellScene_PartyModeLobby");
			PressStart(1);
			PressStart(2);
			// Tapping F9 starts the round here instead of the lever, and the test waits at most 1
			// s for TestVR.
			Input.TapKey(KeyCode.F9);
			Assert.True(play.RunUntil(() => Play.Scene == "TestVR", 1f));
			play.Run(0.1f);
			GamepadPlayer pad1 = GamepadPlayerController.ActiveGamepadPlayers[0];
			GamepadPlayer pad2 = GamepadPlayerController.ActiveGamepadPlayers[1];
			Assert.Equal(2, GameController.GetEnemies().Count);
			// Single() fails unless each pad controls exactly one of the two enemies.
			EnemyAI enemy1 = GameController.GetEnemies().Single(e => e.AI.controlledBy == pad1).AI;
			EnemyAI enemy2 = GameController.GetEnemies().Single(e => e.AI.controlledBy == pad2).AI;
			Assert.Same(enemy1, pad1.controllingAI);
			Assert.True(enemy1.respondToInput && enemy2.respondToInput);

			// Velocities are measured only once both enemies are fighting, which may take up to 20
			// s.
			Assert.True(play.RunUntil(() => enemy1.state == EnemyAI.State.Fighting && enemy2.state == EnemyAI.State.Fighting, 20f));
			Rigidbody pelvis1 = enemy1.guy.pelvis.GetComponent<Rigidbody>();
			Rigidbody pelvis2 = enemy2.guy.pelvis.GetComponent<Rigidbody>();
			Vector3 before1 = pelvis1.velocity;
			Vector3 before2 = pelvis2.velocity;
			// Only pad 2's stick is pushed, for 0.2 s. Pad 2's pelvis velocity must change by more
			// than 1 while pad 1's stays exactly the same, which shows that each pad moves only
			// its own enemy.
			Input.SetAxis("Joy2 LeftStickX", 1f);
			play.Run(0.2f);
			Input.SetAxis("Joy2 LeftStickX", 0f);
			Assert.True((pelvis2.velocity - before2).magnitude > 1f);
			Assert.Equal(before1, pelvis1.velocity);

			// Pressing A on pad 1 must start enemy 1's right-fist attack within 3 s. Enemy 2 must
			// not attack.
			Input.SetButton("Joy1 A", true);
			Assert.True(play.RunUntil(() => enemy1.guy.rightFist.IsAttacking, 3f));
			Input.SetButton("Joy1 A", false);
			Assert.False(enemy2.guy.rightFist.IsAttacking);
			Collider weapon = Object.FindObjectsOfType<WeaponBase>().Single(w => w.wieldedBy == enemy1.guy).GetComponent<Collider>();
			Collider head = GameController.Player.head.GetComponent<Collider>();
			// The physics engine's part: the swing's speed, then the weapon meeting the head.
			weapon.attachedRigidbody.velocity = new Vector3(0f, -50f, -70f);
			// Six frames let the new velocity take hold before the collision is simulated.
			Engine.Run(6);
			Assert.True(Physics.SimulateCollision(head, weapon, weapon.attachedRigidbody.velocity, head.transform.position));
			play.Run(0.1f);
			// The hit on the VR player's head raises pad 1's power level to 1, and gameplay UI
			// slot 0 shows "1".
			Assert.Equal(1, pad1.powerLevel);
			Assert.Equal("1", Object.FindObjectOfType<PartyGameplayUI>().playerUIs[0].text.text);

			// The round returns to the lobby within 10 s. The scroll shows "Next Up In VR!" in pad
			// 1's colour, and no pads remain joined.
			Assert.True(play.RunUntil(() => Play.Scene == "CellScene_PartyModeLobby", 10f));
			play.Run(0.1f);
			PartyModeScrollUI scroll = Object.FindObjectOfType<PartyModeScrollUI>();
			Assert.Equal("Next Up In VR!", scroll.nextUpPlayerText.text);
			Assert.Equal(pad1.color, scroll.nextUpPlayerText.color);
			Assert.Equal(0, GamepadPlayerController.ActivePlayerCount);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheLeverStartsNothingWithoutAJoinedPadOrAHandOnIt()
	{
		using (Play play = new Play())
		{
			PlugIn("Pad 1");
			play.Load("CellScene_PartyModeLobby");
			PartyModeLobbyCellController lobby = Object.FindObjectOfType<PartyModeLobbyCellController>();
			// Only one pad is plugged in, so Start on pad 2 joins nobody.
			PressStart(2);
			Assert.Equal(0, GamepadPlayerController.ActivePlayerCount);
			// Pulling the lever with no pads joined changes neither the scene nor the lever text.
			Play.GrabAndPull(lobby.startSwitch);
			play.Run(1f);
			Assert.Equal("CellScene_PartyModeLobby", Play.Scene);
			Assert.Equal("Waiting on gamepads to join", lobby.switchText.text);

			// The lever is tilted directly, and the left trigger is released so that no hand holds
			// it. Even after pad 1 joins and the lever is turned to -20 degrees, the lobby must
			// stay loaded.
			lobby.startSwitch.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
			SteamVR_Controller.Device device = SteamVR_Controller.Input(GameHost.PlayerRig.LeftDevice);
			device.SetAxis(EVRButtonId.k_EButton_Axis1, Vector2.zero);
			device.SetPress(EVRButtonId.k_EButton_Axis1, false);
			play.Run(0.2f);
			Assert.False(lobby.startSwitch.GetComponent<Grabbable>().IsGrabbed);
			PressStart(1);
			Assert.Equal("Pull To Start", lobby.switchText.text);
			lobby.startSwitch.transform.localRotation = Quaternion.Euler(-20f, 0f, 0f);
			play.Run(1f);
			Assert.Equal("CellScene_PartyModeLobby", Play.Scene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PadsDropIntoACustomGameTakingAFreeEnemyOrWaitingWithoutOne()
	{
		using (Play play = new Play())
		{
			PlugIn("Pad 1", "Pad 2");
			play.Load("CellScene JEM");
			play.Run(0.1f);
			// This custom battle has a single enemy. It responds to no input until a pad joins.
			CellController.StartCustomBattle();
			Assert.True(play.RunUntil(() => Play.Scene != "CellScene JEM", 1f));
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 15f));
			Assert.Single(GameController.GetEnemies());
			EnemyAI enemy = GameController.GetEnemies()[0].AI;
			Assert.False(enemy.respondToInput);

			// The first pad to join takes the free enemy, and both sides of that link are set. A
			// ThirdpersonCamera also appears.
			PressStart(1);
			GamepadPlayer pad1 = GamepadPlayerController.ActiveGamepadPlayers[0];
			Assert.True(enemy.respondToInput);
			Assert.Same(pad1, enemy.controlledBy);
			Assert.Same(enemy, pad1.controllingAI);
			Assert.True(Object.FindObjectOfType<ThirdpersonCamera>() != null);

			// Pad 2 still joins, but with no free enemy its controllingAI stays null and pad 1
			// keeps its enemy. The test then runs 2.5 s to check that no exception follows.
			PressStart(2);
			Assert.Equal(2, GamepadPlayerController.ActivePlayerCount);
			Assert.Null(GamepadPlayerController.ActiveGamepadPlayers[1].controllingAI);
			Assert.Same(pad1, enemy.controlledBy);
			play.Run(2.5f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PadStartIsIgnoredInRoundsWithoutCustomRules()
	{
		using (Play play = new Play())
		{
			PlugIn("Pad 1");
			play.Load("CellScene JEM");
			play.Run(0.1f);
			// In endless mode, Start joins no pad, even after 2 s, and no enemy responds to input.
			CellController.StartEndlessMode();
			Assert.True(play.RunUntil(() => Play.Scene != "CellScene JEM", 1f));
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 15f));
			PressStart(1);
			play.Run(2f);
			Assert.Equal(0, GamepadPlayerController.ActivePlayerCount);
			Assert.DoesNotContain(GameController.GetEnemies(), e => e.AI.respondToInput);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
