/*
 * Builds the whole cell scene in code, at world positions fixed here: four floor-stop anchors 60
 * units apart, an elevator carrying the player, the cell's levers, scroll, options board, glove
 * slabs and walls, then the trial floor, champion helmets and custom-rules board. Build is the
 * only entry point, and its order matters: the shared button materials must exist before any
 * PushButton call, and the player must exist before the spectator camera is given its head. Each
 * private helper makes one object tree and returns the component the caller wires into
 * CellController, Elevator or an options controller. Buttons, levers and sliders are each told
 * which GameObject to notify.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Make = GameHost.Build;

namespace GameHost {
	/// <summary>
	/// "CellScene JEM": the player's cell is an elevator (main levers, glove slabs, options board) that
	/// rides between the trial floor, two champion floors kept shut by floor blockers, and the
	/// custom-rules basement.
	/// </summary>
	public static class CellScene {
		public const string Name = "CellScene JEM";

		/// <summary>
		/// PushButton writes this as the z of the joint's connected anchor, so changing it moves
		/// every button cap's rest point at once.
		/// </summary>
		public const float ButtonTravel = 0.2f;

		/// <summary>
		/// Shared by every button PushButton makes; they stay null until Build assigns them, so
		/// PushButton must only run after that.
		/// </summary>
		static Material buttonOn, buttonOff;

		public static void Build() {
			GameData.CreateMetagameController();
			// These two assignments must come before BuildCell, BuildChampionFloor and
			// BuildCustomRules, since PushButton copies them into every button.
			buttonOn = Make.Material("ButtonLit");
			buttonOff = Make.Material("ButtonUnlit");

			GameObject cellObject = new GameObject("CellController");
			CellController cell = cellObject.AddComponent<CellController>();

			// Floor anchors are root objects in world space, 60 apart: Custom at y -60, Trials at
			// 0, Champions at 60 and Hall at 120. The string keys are only used inside Build.
			Dictionary<string, Transform> stops = new Dictionary<string, Transform>();
			stops["Trials"] = Make.Object("TrialFloorStop", null, Vector3.zero).transform;
			stops["Champions"] = Make.Object("ChampionFloorStop", null, new Vector3(0f, 60f, 0f)).transform;
			stops["Hall"] = Make.Object("HallFloorStop", null, new Vector3(0f, 120f, 0f)).transform;
			stops["Custom"] = Make.Object("CustomFloorStop", null, new Vector3(0f, -60f, 0f)).transform;

			// The elevator is built first so that its lever exists for elevatorControls, and its
			// transform can parent the cell's fittings in BuildCell.
			Elevator elevator = BuildElevator(stops);
			cell.elevator = elevator;
			cell.elevatorControls = elevator.elevatorSwitch.gameObject;
			// Created before SpectatorCamera, which reads this rig's head.
			cell.player = PlayerRig.Create(elevator.transform, Vector3.zero, false, null);
			BuildCell(cell, elevator.transform);
			SpectatorCamera(cell.player.head);

			BuildTrialFloor(stops["Trials"]);
			// Both champion helmets share the Champions stop, 20 either side of it; the Mountain
			// helmet stands alone on the Hall stop with an empty trial name.
			BuildChampionFloor(stops["Champions"], ChampionType.Berserker, "Champion1", -20f);
			BuildChampionFloor(stops["Champions"], ChampionType.Achilles, "Champion2", 20f);
			BuildChampionFloor(stops["Hall"], ChampionType.Mountain, "", 0f);
			// The toggle switch comes back through the out parameter straight into the
			// controller's field, while the returned lever becomes customSwitch.
			cell.customSwitch = BuildCustomRules(stops["Custom"], cellObject, out cell.customModeToggleSwitch);
		}

		static Elevator BuildElevator(Dictionary<string, Transform> stops) {
			GameObject go = Make.Object("Elevator", null);
			GvrAudioSource audio = go.AddComponent<GvrAudioSource>();
			// The looping source starts with a silent 0.1 s clip (see Silent) and zero volume.
			audio.clip = Silent("ElevatorLoop");
			audio.loop = true;
			audio.volume = 0f;
			Elevator elevator = go.AddComponent<Elevator>();
			elevator.audioSource = audio;
			elevator.snapToFloor = true;
			elevator.maxSpeed = 20f;
			elevator.playerUseDistance = 25f;
			// Only Trials, Champions and Hall are in the ordinary stop list, in that order; the
			// Custom stop is kept apart in shittyOptionsStop.
			elevator.floorStops = new List<ElevatorFloorStop> { Stop(stops["Trials"]), Stop(stops["Champions"]), Stop(stops["Hall"]) };
			elevator.shittyOptionsStop = Stop(stops["Custom"]);
			// The finger and both gears are bare marker objects under the elevator, with no
			// renderer or collider.
			elevator.elevatorFinger = Make.Object("Finger", go.transform, new Vector3(18f, 14f, 5f)).transform;
			elevator.forwardTurningGears = new Transform[] { Make.Object("GearForward", go.transform, new Vector3(18f, 20f, 8f)).transform };
			elevator.backwardTurningGears = new Transform[] { Make.Object("GearBackward", go.transform, new Vector3(18f, 20f, 2f)).transform };

			GameObject lever = Make.Object("ElevatorLever", go.transform, new Vector3(15f, 10f, 5f));
			// The tilt is set before Hinge adds the joint, so the joint is created in this -45
			// degree pose; Lever uses 30 and the custom toggle 45 in the same way.
			lever.transform.localRotation = Quaternion.Euler(-45f, 0f, 0f);
			Hinge(lever, 4f);
			elevator.elevatorSwitch = lever.AddComponent<ElevatorSwitch>();

			// The Champions floor's blocker needs one champion victory and the Hall floor's needs
			// two.
			elevator.secondFloorBlocker = Blocker("ChampionFloorBlocker", stops["Champions"], 1);
			elevator.thirdFloorBlocker = Blocker("HallFloorBlocker", stops["Hall"], 2);
			return elevator;
		}

		static ElevatorFloorStop Stop(Transform stop) {
			ElevatorFloorStop floor = new ElevatorFloorStop();
			floor.stop = stop;
			return floor;
		}

		static FloorBlocker Blocker(string name, Transform floor, int championVictories) {
			// A root object placed by the stop's world position, 15 up and 20 ahead, so the
			// blocker does not move with the elevator.
			GameObject go = Make.Object(name, null, floor.position + new Vector3(0f, 15f, 20f));
			FloorBlocker blocker = go.AddComponent<FloorBlocker>();
			blocker.blockedFloor = floor;
			blocker.requiredChampionVictories = championVictories;
			blocker.barSlideCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			blocker.bars = new Transform[3];
			for (int i = 0; i < blocker.bars.Length; i++) {
				// Three bars 10 apart: i = 0, 1, 2 gives x -10, 0 and 10. Each is a 1 by 30 by 1
				// box with an IronBar visual.
				GameObject bar = Make.Object("Bar" + i, go.transform, new Vector3(-10f + 10f * i, 0f, 0f));
				Make.Visual(bar, "IronBar");
				Make.Box(bar, new Vector3(1f, 30f, 1f));
				blocker.bars[i] = bar.transform;
			}
			return blocker;
		}

		/// <summary>
		/// The flat screen's view of the cell: a camera (off until CellCamera switches it on) trailing the player's
		/// head, with an overlay canvas that Z hides, and the debug fly camera that CellCamera turns on in the editor. The
		/// fly camera's highlighter glows around the grabbable under the cursor, lit by a spot light from the camera.
		/// </summary>
		static void SpectatorCamera(Transform playerHead) {
			GameObject go = Make.Object("CellCamera", null, new Vector3(0f, 12f, -20f));
			go.AddComponent<Camera>().enabled = false;
			CellCamera follow = go.AddComponent<CellCamera>();
			follow.playerHead = playerHead;
			follow.hackHideCanvas = Make.Object("HackHideCanvas", go.transform).AddComponent<Canvas>();
			// The fly controller is added disabled. Its fired object is a prefab that the lambda
			// builds: a sphere collider of radius 1, a body of mass 2 and a Rock visual.
			SimpleCameraMoveAndPush fly = go.AddComponent<SimpleCameraMoveAndPush>();
			fly.enabled = false;
			fly.pushForce = 50f;
			fly.impulseForce = 5f;
			fly.fireVelocity = 30f;
			fly.firePrefab = Engine.Prefab("DebugRock", root => {
				Make.Sphere(root, 1f);
				Make.Body(root, 2f);
				Make.Visual(root, "Rock");
			});
			// The glow object is a root object, while its light is a child of the camera. Both are
			// deactivated only at the end, after the fly controller holds references to them.
			GameObject glow = Make.Object("SelectionHighlighter", null);
			Make.Visual(glow, "Highlight");
			fly.highlighter = glow.AddComponent<SelectionHighlighter>();
			fly.highlighter.highlightLight = Make.Object("HighlightLight", go.transform).AddComponent<Light>();
			fly.highlighter.highlightLight.gameObject.SetActive(false);
			glow.SetActive(false);
		}

		static void BuildCell(CellController cell, Transform elevator) {
			// Every lever in the cell notifies the CellController's own GameObject.
			GameObject controller = cell.gameObject;
			// Three levers in a row at z 15, at x -15, -5 and 5.
			cell.startFightSwitch = Lever("StartFightLever", elevator, new Vector3(-15f, 10f, 15f), controller);
			cell.endlessModeSwitch = Lever("EndlessLever", elevator, new Vector3(-5f, 10f, 15f), controller);
			cell.championSwitch = Lever("ChampionLever", elevator, new Vector3(5f, 10f, 15f), controller);
			// Each blocker sits 2 above its lever. Only the endless one gets a 4 by 8 by 4 box
			// collider and starts active; the champion blocker has a visual only and starts
			// hidden.
			cell.endlessModeBlocker = Make.Object("EndlessLeverBlocker", elevator, new Vector3(-5f, 12f, 15f));
			Make.Visual(cell.endlessModeBlocker, "Planks");
			Make.Box(cell.endlessModeBlocker, new Vector3(4f, 8f, 4f));
			cell.championBlocker = Make.Object("ChampionLeverBlocker", elevator, new Vector3(5f, 12f, 15f));
			Make.Visual(cell.championBlocker, "Planks");
			cell.championBlocker.SetActive(false);

			GameObject scroll = Make.Object("MainScroll", elevator, new Vector3(0f, 20f, 20f));
			// Visual gives a single ScrollPaper material, which this replaces with a two-slot
			// array; materialIndex 1 below points at the second slot, ScrollText.
			Make.Visual(scroll, "ScrollPaper").sharedMaterials = new Material[] { Make.Material("ScrollPaper"), Make.Material("ScrollText") };
			cell.mainScroll = scroll.AddComponent<CellMainScroll>();
			cell.mainScroll.materialIndex = 1;
			cell.mainScroll.oculusMaterial = Make.Material("ScrollOculusControls");
			cell.mainScroll.viveMaterial = Make.Material("ScrollViveControls");
			cell.mainScroll.UIRenderMaterial = Make.Material("ScrollUI");
			// The movement canvas and both text labels are children of the scroll, and the endless
			// score label starts hidden.
			cell.movementCanvas = Make.Object("MovementCanvas", scroll.transform).AddComponent<Canvas>();
			cell.championText = Label(scroll.transform, "ChampionText", "");
			cell.endlessScoreText = Label(scroll.transform, "EndlessScoreText", "");
			cell.endlessScoreText.gameObject.SetActive(false);

			// A 50 by 30 by 50 trigger centred 15 up spans y 0 to 30 and x and z from -25 to 25,
			// just inside the walls at ±26.
			GameObject pointZone = Make.Object("PointZone", elevator, new Vector3(0f, 15f, 0f));
			Make.Box(pointZone, new Vector3(50f, 30f, 50f)).isTrigger = true;
			pointZone.AddComponent<PointTrigger>();

			BuildOptionsBoard(elevator);
			BuildGloveSlabs(elevator);
			BuildWalls(elevator);
		}

		/// <summary>
		/// The cell's walls on the PlayerTerrain layer, which the player's movement cannot pass.
		/// </summary>
		static void BuildWalls(Transform elevator) {
			int terrain = LayerMask.NameToLayer("PlayerTerrain");
			// The first two walls lie at z ±26 and the last two at x ±26, hence the i < 2 size
			// choice. Each is 54 long, 2 thick and 30 high, centred at y 15, so it reaches 27
			// either way and the four overlap at the corners.
			Vector3[] positions = { new Vector3(0f, 15f, 26f), new Vector3(0f, 15f, -26f), new Vector3(26f, 15f, 0f), new Vector3(-26f, 15f, 0f) };
			for (int i = 0; i < positions.Length; i++) {
				GameObject wall = Make.Object("Wall" + i, elevator, positions[i]);
				wall.layer = terrain;
				Make.Box(wall, i < 2 ? new Vector3(54f, 30f, 2f) : new Vector3(2f, 30f, 54f));
			}
		}

		static void BuildOptionsBoard(Transform elevator) {
			// The board stands at x -22 turned -90 degrees about y, mirrored by the glove slabs at
			// x 22 turned 90.
			GameObject board = Make.Object("OptionsBoard", elevator, new Vector3(-22f, 15f, 0f));
			board.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
			Animator animator = board.AddComponent<Animator>();
			animator.AddEvent("ChangeOptions", "RefreshRightPanel", 0.25f);
			// The controller must be on the board before any OptionButton call, because
			// OptionButton looks it up from each button's parent.
			DiageticOptionsController options = board.AddComponent<DiageticOptionsController>();
			options.animator = animator;
			options.headerText = Label(board.transform, "HeaderText", "OPTIONS");

			// The category buttons run down x -6 from y 8 to -8 in steps of 4.
			options.qualityOptionsButton = OptionButton(board.transform, "QualityButton", new Vector3(-6f, 8f, 0f), "Quality");
			options.gameplayOptionsButton = OptionButton(board.transform, "GameplayButton", new Vector3(-6f, 4f, 0f), "Gameplay");
			options.movementOptionsButton = OptionButton(board.transform, "MovementOptionsButton", new Vector3(-6f, 0f, 0f), "Movement");
			options.demoButton = OptionButton(board.transform, "DemoButton", new Vector3(-6f, -4f, 0f), "Arcade");
			options.quitButton = OptionButton(board.transform, "QuitButton", new Vector3(-6f, -8f, 0f), "Quit");

			// All three option panels share local position (6, 0, 0), so they overlap on the right
			// of the board; each panel's buttons start at y 8 and step down by 4.
			options.qualityOptionsPanel = Make.Object("QualityPanel", board.transform, new Vector3(6f, 0f, 0f));
			options.blurButton = OptionButton(options.qualityOptionsPanel.transform, "BlurButton", new Vector3(0f, 8f, 0f), "Damage Blur");
			options.persistentBloodButton = OptionButton(options.qualityOptionsPanel.transform, "PersistentBloodButton", new Vector3(0f, 4f, 0f), "Persistent Blood");
			options.armorShattersButton = OptionButton(options.qualityOptionsPanel.transform, "ArmorShattersButton", new Vector3(0f, 0f, 0f), "Armor Shatters");

			options.gameplayOptionsPanel = Make.Object("GameplayPanel", board.transform, new Vector3(6f, 0f, 0f));
			options.easyModeButton = OptionButton(options.gameplayOptionsPanel.transform, "DifficultyButton", new Vector3(0f, 8f, 0f), "Difficulty");
			options.pinyataButton = OptionButton(options.gameplayOptionsPanel.transform, "PinataButton", new Vector3(0f, 4f, 0f), "Pinata Mode");
			options.strictChaperoneButton = OptionButton(options.gameplayOptionsPanel.transform, "StrictChaperoneButton", new Vector3(0f, 0f, 0f), "Strict Chaperone");
			options.slowmoOnKillButton = OptionButton(options.gameplayOptionsPanel.transform, "SlowmoOnKillButton", new Vector3(0f, -4f, 0f), "Slow Motion On Kill");
			options.smoothCameraButton = OptionButton(options.gameplayOptionsPanel.transform, "ThirdPersonCameraButton", new Vector3(0f, -8f, 0f), "Spectator Camera");

			options.movementOptionsPanel = Make.Object("MovementPanel", board.transform, new Vector3(6f, 0f, 0f));
			options.movementButton = OptionButton(options.movementOptionsPanel.transform, "MovementButton", new Vector3(0f, 8f, 0f), "Movement");
			options.rotationButton = OptionButton(options.movementOptionsPanel.transform, "RotationButton", new Vector3(0f, 4f, 0f), "Rotation");
			options.vignetteButton = OptionButton(options.movementOptionsPanel.transform, "VignetteButton", new Vector3(0f, 0f, 0f), "Comfort Vignette");
		}

		static DiageticButton OptionButton(Transform parent, string name, Vector3 localPos, string label) {
			// GetComponentInParent checks the parent itself, then its ancestors. It therefore
			// finds the board's controller both for category buttons (parent is the board) and for
			// panel buttons (parent is a panel under it). With no controller above, it returns
			// null and reading gameObject throws.
			DiageticButton button = PushButton(parent, name, localPos, parent.GetComponentInParent<DiageticOptionsController>().gameObject, label);
			// A 3 by 2 by 0.2 trigger on the LookTrigger layer, half a unit in front of the button
			// along -z, carrying the OptionsPointNotifier.
			GameObject target = Make.Object("PointTarget", button.transform, new Vector3(0f, 0f, -0.5f));
			target.layer = LayerMask.NameToLayer("LookTrigger");
			Make.Box(target, new Vector3(3f, 2f, 0.2f)).isTrigger = true;
			target.AddComponent<OptionsPointNotifier>();
			return button;
		}

		static void BuildGloveSlabs(Transform elevator) {
			GameObject go = Make.Object("CaestusSelectPanel", elevator, new Vector3(22f, 15f, 0f));
			go.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			go.AddComponent<CaestusSelectPanel>();
			// Seven slabs, 4 apart: x = -12 + 4i gives -12 for Punch through 12 for CrabClaw.
			CaestusType[] types = {
				CaestusType.Punch, CaestusType.Wolverine, CaestusType.Grapple, CaestusType.Mobility,
				CaestusType.ThrowingKnife, CaestusType.Crossbow, CaestusType.CrabClaw
			};
			// One locked and one unlocked material are shared by every slab.
			Material locked = Make.Material("SlabLocked");
			Material unlocked = Make.Material("SlabUnlocked");
			for (int i = 0; i < types.Length; i++) {
				// The enum value's name prefixes the object's name, e.g. PunchSlab.
				GameObject slabObject = Make.Object(types[i] + "Slab", go.transform, new Vector3(-12f + 4f * i, 0f, 0f));
				CaestusSlab slab = slabObject.AddComponent<CaestusSlab>();
				slab.caestusType = types[i];
				slab.slabRenderer = Make.Visual(slabObject, "Slab" + types[i]);
				slab.lockedMaterial = locked;
				slab.unlockedMaterial = unlocked;
				// Both buttons notify the slab's own object. The button blocker sits at their
				// height, half a unit in front of them.
				slab.leftButton = PushButton(slabObject.transform, "LeftButton", new Vector3(-1f, -4f, 0f), slabObject, "L");
				slab.rightbutton = PushButton(slabObject.transform, "RightButton", new Vector3(1f, -4f, 0f), slabObject, "R");
				slab.buttonBlocker = Make.Object("ButtonBlocker", slabObject.transform, new Vector3(0f, -4f, -0.5f));
				Make.Visual(slab.buttonBlocker, "SlabLocked");
				slab.text = Label(slabObject.transform, "Text", "Use Grab And Pull movement for this caestus");
			}
		}

		static void BuildTrialFloor(Transform floor) {
			TrialDoor[] doors = new TrialDoor[3];
			for (int i = 0; i < doors.Length; i++) {
				// Doors Trial1 to Trial3 stand at x -30, 0 and 30, 45 ahead of the stop; the names
				// count from 1 while i counts from 0.
				doors[i] = TrialDoorAt("Trial" + (i + 1), floor.position + new Vector3(-30f + 30f * i, 0f, 45f));
			}
			GameObject go = Make.Object("ChampionDoor", null, floor.position + new Vector3(0f, 0f, -45f));
			ChampionDoor door = go.AddComponent<ChampionDoor>();
			// The same Champion1 name is given to the Berserker helmet in Build.
			door.trialName = "Champion1";
			door.trialDoors = new List<TrialDoor>(doors);
			door.trialRequiredToUnlockCorridor = "";
			// The door keeps the lever's ConfigurableJoint, which Hinge added inside Lever; the
			// lever itself notifies the door's own object.
			door.flippySwitchJoint = Lever("Lever", go.transform, new Vector3(8f, 10f, 5f), go).GetComponent<ConfigurableJoint>();
			door.locks = new GameObject[3];
			for (int i = 0; i < door.locks.Length; i++) {
				// Three locks at x -4, 0 and 4, 15 up; the lock gaze trigger below sits at that
				// same height and at the same depth, z 1.
				door.locks[i] = Make.Object("Lock" + i, go.transform, new Vector3(-4f + 4f * i, 15f, 1f));
				Make.Visual(door.locks[i], "Padlock");
				door.locks[i].AddComponent<Animator>();
			}
			door.doorUnlockedIndicators = new GameObject[] { Indicator(go.transform, "UnlockedLight") };
			door.championDefeatedIndicators = new GameObject[] { Indicator(go.transform, "ChampionBanner") };
			// Along the door's -z, the corridor entrance is 20 back, and the gate and its gaze
			// trigger are 10 back.
			door.corridorEntranceAnchor = Make.Object("CorridorEntrance", go.transform, new Vector3(0f, 0f, -20f)).transform;
			door.corridorGate = CorridorGate(go.transform);
			door.gateUnlockTrigger = Gaze(go, "GateGaze", new Vector3(0f, 15f, -10f));
			door.lockUnlockTrigger = Gaze(go, "LockGaze", new Vector3(0f, 15f, 1f));
		}

		static TrialDoor TrialDoorAt(string trialName, Vector3 position) {
			// A root object at the given world position, so doors are not children of the floor
			// anchor.
			GameObject go = Make.Object(trialName + "Door", null, position);
			Make.Visual(go, "TrialDoor");
			TrialDoor door = go.AddComponent<TrialDoor>();
			door.trialName = trialName;
			door.completedSignboardColor = Color.green;
			GameObject sign = Make.Object("Signboard", go.transform, new Vector3(0f, 25f, -1f));
			door.signboardRenderer = Make.Visual(sign, "Signboard");
			// The requirement label starts empty and is handed to PointLabel on the signboard as
			// the label it stores.
			door.trialRequirementText = Label(sign.transform, "Requirement", "");
			PointLabel(sign, door.trialRequirementText.gameObject);
			GameObject torch = Make.Object("Torch", go.transform, new Vector3(8f, 20f, -1f));
			door.trialCompleteTorch = torch.AddComponent<Torch>();
			door.trialCompleteTorch.flame = TorchFlame(torch.transform);
			// This lever is not stored on TrialDoor; its only link to the door is its notify
			// target.
			Lever("Lever", go.transform, new Vector3(8f, 10f, -5f), go);
			return door;
		}

		/// <summary>
		/// A torch's flame: an emitter of rising flame tongues and a flickering light.
		/// </summary>
		static GameObject TorchFlame(Transform torch) {
			GameObject flame = Make.Object("Flame", torch, new Vector3(0f, 2f, 0f));
			TorchFlameEmitter emitter = flame.AddComponent<TorchFlameEmitter>();
			// Engine.Prefab builds the object through the lambda, so the FlameRiseEffect fetched
			// after it is the one the lambda added to its root.
			emitter.flameEffectPrefab = Engine.Prefab("FlameRise", root => {
				root.AddComponent<FlameRiseEffect>();
				Make.Visual(root, "Flame");
			}).GetComponent<FlameRiseEffect>();
			Light light = flame.AddComponent<Light>();
			light.range = 15f;
			light.intensity = 1.5f;
			LightFlicker flicker = flame.AddComponent<LightFlicker>();
			flicker.rangeVariance = 2f;
			flicker.intensityVariance = 0.3f;
			flicker.rangeSpeed = 7f;
			flicker.intensitySpeed = 11f;
			flicker.movementRange = 0.1f;
			flicker.movementSpeed = 5f;
			return flame;
		}

		static void PointLabel(GameObject target, GameObject label) {
			GameObject go = Make.Object("PointTarget", target.transform);
			go.layer = LayerMask.NameToLayer("LookTrigger");
			// A 12 by 6 by 0.5 trigger on the LookTrigger layer, at the target's origin.
			Make.Box(go, new Vector3(12f, 6f, 0.5f)).isTrigger = true;
			go.AddComponent<PointLabelDisplay>().label = label;
		}

		static GameObject Indicator(Transform parent, string name) {
			// Every indicator sits 30 above its parent and uses a material named after the object.
			GameObject go = Make.Object(name, parent, new Vector3(0f, 30f, 0f));
			Make.Visual(go, name);
			return go;
		}

		static Gate CorridorGate(Transform parent) {
			GameObject go = Make.Object("CorridorGate", parent, new Vector3(0f, 0f, -10f));
			Gate gate = go.AddComponent<Gate>();
			gate.lowerSpeed = 10f;
			// A plain AudioSource, unlike the elevator's GvrAudioSource, given a silent clip.
			gate.gateAudioSource = go.AddComponent<AudioSource>();
			gate.gateAudioSource.clip = Silent("GateLower");
			gate.spikes = new GameObject[3];
			gate.bases = new GameObject[3];
			// Three spikes at x -6, 0 and 6, with their bases one unit below; the bases get no
			// renderer or collider.
			for (int i = 0; i < 3; i++) {
				gate.spikes[i] = Make.Object("Spike" + i, go.transform, new Vector3(-6f + 6f * i, 0f, 0f));
				Make.Visual(gate.spikes[i], "GateSpike");
				gate.bases[i] = Make.Object("Base" + i, go.transform, new Vector3(-6f + 6f * i, -1f, 0f));
			}
			return gate;
		}

		static GazeTrigger Gaze(GameObject door, string name, Vector3 localPos) {
			GameObject go = Make.Object(name, door.transform, localPos);
			// A 10 by 10 by 1 trigger whose GazeTrigger reports to the whole door GameObject
			// rather than to a component.
			Make.Box(go, new Vector3(10f, 10f, 1f)).isTrigger = true;
			GazeTrigger trigger = go.AddComponent<GazeTrigger>();
			trigger.objectToNotify = door;
			return trigger;
		}

		static void BuildChampionFloor(Transform floor, ChampionType champion, string trialName, float x) {
			// World position 15 up and 40 ahead of the stop, shifted by x; the name comes from the
			// enum, e.g. BerserkerHelmet.
			GameObject go = Make.Object(champion + "Helmet", null, floor.position + new Vector3(x, 15f, 40f));
			Make.Visual(go, champion + "Helmet");
			ChampionHelmetDisplay helmet = go.AddComponent<ChampionHelmetDisplay>();
			helmet.champion = champion;
			helmet.trialName = trialName;
			// The Fight button notifies the helmet's own object.
			PushButton(go.transform, "FightButton", new Vector3(0f, -5f, -1f), go, "Fight");
		}

		static FlippySwitch BuildCustomRules(Transform floor, GameObject cellController, out ToggleSwitch toggle) {
			// A root object 15 up and 30 ahead of the Custom stop; every rules button and slider
			// notifies this board object.
			GameObject board = Make.Object("CustomRulesBoard", null, floor.position + new Vector3(0f, 15f, 30f));
			DiageticShittyOptionsController rules = board.AddComponent<DiageticShittyOptionsController>();

			GameObject sign = Make.Object("FlippySign", board.transform, new Vector3(0f, 14f, 0f));
			Make.Visual(sign, "CustomRulesSign");
			rules.flippySign = sign.AddComponent<Animator>();

			GameObject toggleObject = Make.Object("CustomModeToggle", board.transform, new Vector3(14f, -10f, -4f));
			toggleObject.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
			Hinge(toggleObject, 4f);
			toggle = toggleObject.AddComponent<ToggleSwitch>();
			// The toggle notifies the board, and the same switch is handed back to Build through
			// toggle.
			toggle.notifyOnChange = board;
			rules.customGameToggleSwitch = toggle;

			GameObject buttonsPanel = Make.Object("RulesButtons", board.transform, new Vector3(-10f, 0f, 0f));
			GameObject slidersPanel = Make.Object("RulesSliders", board.transform, new Vector3(5f, 0f, 0f));
			// Panel order is buttons, then sliders.
			rules.customOptionPanels = new GameObject[] { buttonsPanel, slidersPanel };
			Transform b = buttonsPanel.transform;
			// Eight buttons from y 10 down to -11 in steps of 3.
			rules.resetButton = PushButton(b, "ResetButton", new Vector3(0f, 10f, 0f), board, "Reset");
			rules.invulnerablePlayerButton = PushButton(b, "InvulnerablePlayerButton", new Vector3(0f, 7f, 0f), board, "Invulnerable Player");
			rules.invulerableEnemiesButton = PushButton(b, "InvulnerableEnemiesButton", new Vector3(0f, 4f, 0f), board, "Invulnerable Enemies");
			rules.sortofFlightModeButton = PushButton(b, "FlightModeButton", new Vector3(0f, 1f, 0f), board, "Sort Of Flight Mode");
			rules.royalRumbleButton = PushButton(b, "RoyalRumbleButton", new Vector3(0f, -2f, 0f), board, "Royal Rumble");
			rules.enemyWeaponsButton = PushButton(b, "EnemyWeaponsButton", new Vector3(0f, -5f, 0f), board, "Enemy Weapons");
			rules.championModeButton = PushButton(b, "ChampionsButton", new Vector3(0f, -8f, 0f), board, "Champions");
			rules.arenaSelectButton = PushButton(b, "ArenaButton", new Vector3(0f, -11f, 0f), board, "Arena");

			Transform s = slidersPanel.transform;
			// Ten sliders from y 10 down to -8 in steps of 2.
			rules.playerSizeSlider = RulesSlider(s, "PlayerSizeSlider", 10f, board);
			rules.gameSpeedSlider = RulesSlider(s, "GameSpeedSlider", 8f, board);
			rules.enemySpeedSlider = RulesSlider(s, "EnemySpeedSlider", 6f, board);
			rules.bloodSlider = RulesSlider(s, "BloodSlider", 4f, board);
			rules.gravitySlider = RulesSlider(s, "GravitySlider", 2f, board);
			rules.knockSlider = RulesSlider(s, "KnockSlider", 0f, board);
			rules.damageSlider = RulesSlider(s, "DamageSlider", -2f, board);
			rules.headSizeSlider = RulesSlider(s, "HeadSizeSlider", -4f, board);
			rules.enemyArmorSlider = RulesSlider(s, "EnemyArmorSlider", -6f, board);
			rules.enemyAggressionSlider = RulesSlider(s, "EnemyAmountSlider", -8f, board);

			GameObject presetsObject = Make.Object("PresetsPanel", board.transform, new Vector3(20f, 0f, 0f));
			ShittyOptionsPresetPanel presets = presetsObject.AddComponent<ShittyOptionsPresetPanel>();
			presets.optionsController = rules;
			// Standard is a freshly made ShittyOptions; the other two each change one field of a
			// fresh one.
			presets.presets = new ShittyOptionPreset[] {
				Preset("Standard", new ShittyOptions()),
				Preset("Big Heads", BigHeads()),
				Preset("Moon Gravity", MoonGravity())
			};
			// The button array is sized from the preset array, one button per preset; y = 8 - 3i
			// gives 8, 5 and 2, and each label is the preset's name.
			presets.presetButtons = new DiageticButton[presets.presets.Length];
			for (int i = 0; i < presets.presetButtons.Length; i++) {
				presets.presetButtons[i] = PushButton(presetsObject.transform, "PresetButton" + i, new Vector3(0f, 8f - 3f * i, 0f), presetsObject, presets.presets[i].name);
			}
			SavePresetsPanel save = presetsObject.AddComponent<SavePresetsPanel>();
			save.presetPanel = presets;
			// The slot count is read from Options.Instance while the scene is built, so Options
			// must be available before Build. With zero slots, no slot or save buttons are made.
			int slots = Options.Instance.playerPresets.Count;
			presets.playerPresetButtons = new DiageticButton[slots];
			save.saveButtons = new DiageticButton[slots];
			for (int i = 0; i < slots; i++) {
				// Slot i loads at x 0 and saves at x 4, both at y -2 - 3i, e.g. -2, -5, -8. The
				// load buttons start labelled Empty Slot.
				presets.playerPresetButtons[i] = PushButton(presetsObject.transform, "PlayerPresetButton" + i, new Vector3(0f, -2f - 3f * i, 0f), presetsObject, "Empty Slot");
				save.saveButtons[i] = PushButton(presetsObject.transform, "SavePresetButton" + i, new Vector3(4f, -2f - 3f * i, 0f), presetsObject, "Save");
			}
			rules.shittyOptionsPresetPanel = presets;

			// This lever sits 6 nearer along -z than the toggle, at the same x and height, and
			// notifies the CellController rather than the board.
			return Lever("CustomFightLever", board.transform, new Vector3(14f, -10f, -10f), cellController);
		}

		static ShittyOptionPreset Preset(string name, ShittyOptions options) {
			ShittyOptionPreset preset = new ShittyOptionPreset();
			preset.name = name;
			preset.preset = options;
			return preset;
		}

		static ShittyOptions BigHeads() {
			ShittyOptions options = new ShittyOptions();
			// Only headSize differs from a fresh ShittyOptions.
			options.headSize = 1f;
			return options;
		}

		static ShittyOptions MoonGravity() {
			ShittyOptions options = new ShittyOptions();
			// Only gravity differs from a fresh ShittyOptions.
			options.gravity = 0.1f;
			return options;
		}

		/// <summary>
		/// A lever on a hinge: it rests tilted back (off) and is on once pulled past upright
		/// towards the puller (a negative tilt about x), sending SwitchPulled to notify.
		/// </summary>
		static FlippySwitch Lever(string name, Transform parent, Vector3 localPos, GameObject notify) {
			GameObject go = Make.Object(name, parent, localPos);
			// The rotation must be set before Hinge, so the joint is created at the resting tilt.
			go.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
			// A 5-unit shaft, against 4 for the elevator lever and the custom toggle.
			Hinge(go, 5f);
			FlippySwitch lever = go.AddComponent<FlippySwitch>();
			lever.notifyOnPull = notify;
			return lever;
		}

		/// <summary>
		/// A hinged handle: a grabbable body on a joint that only turns about x, its grip a
		/// collider at the top of the shaft.
		/// </summary>
		static void Hinge(GameObject go, float length) {
			// The same body is what the Grabbable moves.
			Rigidbody body = Make.Body(go, 2f);
			ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
			// No translation and rotation only about x; this code does not set the x limits.
			joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
			joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Locked;
			joint.angularXMotion = ConfigurableJointMotion.Limited;
			Grabbable grab = go.AddComponent<Grabbable>();
			grab.grabRigidbody = body;
			grab.grabWobbly = true;
			// Only the handle gets a collider; the shaft is visual only, centred at half the
			// length, e.g. 2.5 for a 5-unit lever.
			GameObject shaft = Make.Object("Shaft", go.transform, new Vector3(0f, length * 0.5f, 0f));
			Make.Visual(shaft, "LeverShaft");
			GameObject handle = Make.Object("Handle", go.transform, new Vector3(0f, length, 0f));
			Make.Visual(handle, "LeverHandle");
			Make.Sphere(handle, 1f);
		}

		/// <summary>
		/// A push button: the cap rests ButtonTravel out from the kinematic base it is jointed to,
		/// and counts as pressed once pushed in past the base along its z.
		/// </summary>
		static DiageticButton PushButton(Transform parent, string name, Vector3 localPos, GameObject notify, string label) {
			GameObject go = Make.Object(name, parent, localPos);
			// The base is kinematic, so physics never moves it, and it serves as the cap joint's
			// connected body.
			Rigidbody baseBody = Make.Body(go, 1f);
			baseBody.isKinematic = true;
			DiageticButton button = go.AddComponent<DiageticButton>();
			button.notifyOnPress = notify;
			// Both materials come from Build's static fields, shared by every button.
			button.onMaterial = buttonOn;
			button.offMaterial = buttonOff;
			// The cap starts at the base's origin, with a 2 by 1.5 by 0.5 box and a body of mass
			// 0.5.
			GameObject cap = Make.Object("Cap", go.transform);
			button.buttonRenderer = Make.Visual(cap, "ButtonUnlit");
			Make.Box(cap, new Vector3(2f, 1.5f, 0.5f));
			Make.Body(cap, 0.5f);
			button.joint = cap.AddComponent<ConfigurableJoint>();
			button.joint.xMotion = button.joint.yMotion = ConfigurableJointMotion.Locked;
			button.joint.angularXMotion = button.joint.angularYMotion = button.joint.angularZMotion = ConfigurableJointMotion.Locked;
			button.joint.zMotion = ConfigurableJointMotion.Limited;
			// With autoConfigureConnectedAnchor off, the connected anchor keeps the value set
			// next, (0, 0, ButtonTravel) in the base's space, instead of being recomputed from
			// where the cap currently is.
			button.joint.autoConfigureConnectedAnchor = false;
			button.joint.connectedAnchor = new Vector3(0f, 0f, ButtonTravel);
			button.joint.connectedBody = baseBody;
			button.text = Label(go.transform, "Label", label);
			return button;
		}

		static DiageticSlider RulesSlider(Transform parent, string name, float y, GameObject notify) {
			GameObject go = Make.Object(name, parent, new Vector3(0f, y, 0f));
			DiageticSlider slider = go.AddComponent<DiageticSlider>();
			slider.notifyOnChange = notify;
			// The track runs from x -5 to 5 about the slider's centre, a 10-unit span, and the
			// handle starts in the middle.
			slider.minEnd = Make.Object("Min", go.transform, new Vector3(-5f, 0f, 0f)).transform;
			slider.maxEnd = Make.Object("Max", go.transform, new Vector3(5f, 0f, 0f)).transform;
			GameObject handle = Make.Object("Handle", go.transform);
			Make.Visual(handle, "SliderKnob");
			Make.Sphere(handle, 0.6f);
			// The knob's body is kinematic, so physics does not push it; it moves as a Grabbable
			// with wobbly grab.
			Make.Body(handle, 0.5f).isKinematic = true;
			slider.handle = handle.AddComponent<Grabbable>();
			slider.handle.grabWobbly = true;
			slider.text = Label(go.transform, "Label", "");
			return slider;
		}

		static Text Label(Transform parent, string name, string text) {
			// Every label sits 1.5 above and 0.3 in front (along -z) of its parent.
			Text label = Make.Object(name, parent, new Vector3(0f, 1.5f, -0.3f)).AddComponent<Text>();
			label.text = text;
			return label;
		}

		static AudioClip Silent(string name) {
			// 4410 samples at 44100 Hz in one channel make 0.1 s; the last argument false means
			// the clip is not streamed.
			return AudioClip.Create(name, 4410, 1, 44100, false);
		}
	}
}
