/*
 * Builds the party-mode lobby from code. It creates the metagame controller, then a VR player rig
 * set up for a non-combat scene with no PrefabHolder, so that rig's crossbow gets no bolt prefab.
 * One lobby object then carries the gamepad controller, the lobby cell controller with its start
 * lever, a world-space canvas of join prompts and four player slots, and a scroll of party text.
 * Build only wires references and sets which objects start visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameHost {
	/// <summary>
	/// "CellScene_PartyModeLobby": gamepads join with Start, their labels follow the sticks, the start lever (or F9)
	/// begins the party round in "TestVR".
	/// </summary>
	public static class PartyLobbyScene {
		public static void Build() {
			GameData.CreateMetagameController();
			PlayerRig.Create(null, Vector3.zero, false, null);

			GameObject lobby = GameHost.Build.Object("PartyLobby", null);
			GamepadPlayerController gamepads = lobby.AddComponent<GamepadPlayerController>();
			gamepads.isInPartyModeLobby = true;

			PartyModeLobbyCellController controller = lobby.AddComponent<PartyModeLobbyCellController>();
			// The lever sits 9 units up and 6 forward of the lobby, and the cell controller keeps
			// the FlippySwitch that Lever returns. The label above it at y 15 starts with the
			// waiting prompt.
			controller.startSwitch = Lever(GameHost.Build.Object("StartSwitch", lobby.transform, new Vector3(0f, 9f, 6f)));
			controller.switchText = Label("SwitchText", lobby.transform, new Vector3(0f, 15f, 7f), "Waiting on gamepads to join");

			GameObject canvas = GameHost.Build.Object("LobbyCanvas", lobby.transform, new Vector3(0f, 25f, 30f));
			// At scale 0.05, 100 canvas units span 5 world units. The slots placed below at x
			// -150, -50, 50 and 150 therefore land at -7.5, -2.5, 2.5 and 7.5.
			canvas.transform.localScale = Vector3.one * 0.05f;
			canvas.AddComponent<Canvas>();
			PartyLobbyUI ui = canvas.AddComponent<PartyLobbyUI>();
			// Only the press-start image starts visible; the controls image and the main prompt
			// are switched off here.
			ui.controlImagePreJoin = GameHost.Build.Object("PressStartImage", canvas.transform).AddComponent<Image>();
			ui.controlImagePostJoin = GameHost.Build.Object("ControlsImage", canvas.transform).AddComponent<Image>();
			ui.controlImagePostJoin.gameObject.SetActive(false);
			ui.mainText = Label("MainText", canvas.transform, new Vector3(0f, 100f, 0f), "Pull the lever when everyone has joined");
			ui.mainText.gameObject.SetActive(false);
			ui.playerUIs = new PartyLobbyPlayerUI[4];
			for (int i = 0; i < ui.playerUIs.Length; i++) {
				GameObject slot = GameHost.Build.Object("PlayerSlot" + (i + 1), canvas.transform, new Vector3(-150f + i * 100f, 0f, 0f));
				PartyLobbyPlayerUI playerUI = slot.AddComponent<PartyLobbyPlayerUI>();
				playerUI.text = Label("PlayerText", slot.transform, Vector3.zero, "Ready!");
				// Each slot starts inactive, with its label already set to Ready!.
				slot.SetActive(false);
				ui.playerUIs[i] = playerUI;
			}

			GameObject scroll = GameHost.Build.Object("Scroll", lobby.transform, new Vector3(-15f, 15f, 15f));
			PartyModeScrollUI scrollUI = scroll.AddComponent<PartyModeScrollUI>();
			scrollUI.playerScoreText = Label("PlayerScoreText", scroll.transform, Vector3.zero, "Party Mode");
			scrollUI.nextUpPlayerText = Label("NextUpPlayerText", scroll.transform, new Vector3(0f, -2f, 0f), "Gamepads: press Start to join");
		}

		/// <summary>
		/// The lever rests tilted back and turns about its pivot (the switch's transform) on a hinge; the hand grabs
		/// the handle at its top and pulls it past upright.
		/// </summary>
		static FlippySwitch Lever(GameObject lever) {
			lever.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
			GameObject handle = GameHost.Build.Object("Handle", lever.transform, new Vector3(0f, 3f, 0f));
			GameHost.Build.Box(handle, new Vector3(0.5f, 1.5f, 0.5f));
			GameHost.Build.Visual(handle, "Lever");
			Rigidbody body = GameHost.Build.Body(lever, 1f);
			ConfigurableJoint hinge = lever.AddComponent<ConfigurableJoint>();
			hinge.xMotion = hinge.yMotion = hinge.zMotion = ConfigurableJointMotion.Locked;
			hinge.angularYMotion = hinge.angularZMotion = ConfigurableJointMotion.Locked;
			hinge.angularXMotion = ConfigurableJointMotion.Limited;
			// The Grabbable drives the lever's own jointed body, so a hand pulling the handle
			// turns the whole switch on its hinge.
			lever.AddComponent<Grabbable>().grabRigidbody = body;
			return lever.AddComponent<FlippySwitch>();
		}

		static Text Label(string name, Transform parent, Vector3 localPos, string text) {
			Text label = GameHost.Build.Object(name, parent, localPos).AddComponent<Text>();
			label.text = text;
			return label;
		}
	}
}
