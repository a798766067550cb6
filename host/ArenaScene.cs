/*
 * Builds the arena scene in code from GameHost.Build helpers and Engine.Prefab templates. Build
 * first creates the metagame controller and the prefab holder. It then adds the floor and the
 * player rig, plus one GameController object that carries the EnemySpawner, and fills the
 * controller's fields with spawn points, doors, gate, lever, level lists, displays and cameras.
 * Later helpers add the gong, the emperor's box with its cutscene directory, the crowd seats, the
 * blood effect templates and the props. Most helpers create a GameObject, attach components and
 * return the one reference the caller stores; Engine.Prefab results are kept as template fields
 * rather than placed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost {
	/// <summary>
	/// "TestVR" and the other arenas: the GameController with its spawner, spawn points, doors, gate and lever; the
	/// player rig and the PrefabHolder; the gong and its imp; the emperor with the cutscenes; the crowd; blood effects;
	/// the fanfare display; the spectator, director and kill cameras. The player stands at the centre facing +z,
	/// where the enemies wait behind the gate and the emperor's box (his sign on the LookTrigger layer) looks down.
	/// </summary>
	public static class ArenaScene {
		/// <summary>
		/// Radius in world units that sizes the floor (2.5 times it, 150 across), the pit (5 times
		/// it), the ring of doors (2 beyond it) and the ring of crowd seats (20 beyond it); it is
		/// also handed to GameController as arenaSize.
		/// </summary>
		const float ArenaRadius = 60f;

		/// <summary>
		/// Order matters where one step reads another. The metagame controller comes first because
		/// its configuration feeds the emperor's campaign cutscenes. The prefab holder is made
		/// before the player rig, spawner, controller, emperor and crowd, which all take it.
		/// </summary>
		public static void Build() {
			MetagameController metagame = GameData.CreateMetagameController();
			PrefabHolder prefabs = Prefabs.CreatePrefabHolder();

			// The floor box is 2 high with its centre at y = -1, so its top face lies at y = 0,
			// where the player and the spawn points stand; with ArenaRadius 60 it spans 150 by
			// 150.
			GameObject floor = GameHost.Build.Object("Floor", null, new Vector3(0f, -1f, 0f));
			floor.layer = LayerMask.NameToLayer("Ground");
			GameHost.Build.Box(floor, new Vector3(ArenaRadius * 2.5f, 2f, ArenaRadius * 2.5f));
			GameHost.Build.Visual(floor, "Sand");
			BloodSurface(floor.transform);

			// The player is created before the controller object because its reference goes into
			// game.player and its head becomes the director camera's follow target.
			Player player = PlayerRig.Create(null, Vector3.zero, true, prefabs);

			GameObject controllerObject = GameHost.Build.Object("GameController", null);
			GameController game = controllerObject.AddComponent<GameController>();
			// The spawner shares the controller's GameObject and gets the same prefab holder, plus
			// one holder of two shoulder lackeys: one with an empty right hand and a throwing
			// knife at scale 0.6, and one with a spear at full scale.
			EnemySpawner spawner = controllerObject.AddComponent<EnemySpawner>();
			spawner.prefabHolder = prefabs;
			spawner.shoulderLackeyESIHolder = Holder("ShoulderLackeys",
				Rider(EnemyWeaponType.None, EnemyWeaponType.ThrowingKnife, 0.6f), Rider(EnemyWeaponType.Spear, EnemyWeaponType.None, 1f));
			game.arenaSize = ArenaRadius;
			game.player = player;
			game.prefabHolder = prefabs;
			// Five enemy spawns on an arc 28 to 42 units in front of the player, each turned 180
			// degrees about y so its forward points back toward the centre (-z).
			game.enemySpawnPoint = new[] {
				Point("EnemySpawn1", new Vector3(0f, 0f, 42f), 180f), Point("EnemySpawn2", new Vector3(-18f, 0f, 38f), 180f),
				Point("EnemySpawn3", new Vector3(18f, 0f, 38f), 180f), Point("EnemySpawn4", new Vector3(-32f, 0f, 28f), 180f),
				Point("EnemySpawn5", new Vector3(32f, 0f, 28f), 180f)
			};
			// Four rock spawns 30 units up, one above each quarter of the floor at x = ±25, z =
			// ±20.
			game.rockSpawnPoint = new[] {
				Point("RockSpawn1", new Vector3(-25f, 30f, 20f), 0f), Point("RockSpawn2", new Vector3(25f, 30f, 20f), 0f),
				Point("RockSpawn3", new Vector3(-25f, 30f, -20f), 0f), Point("RockSpawn4", new Vector3(25f, 30f, -20f), 0f)
			};
			// The player's weapon appears 10 units up and 12 in front of the player.
			game.playerWeaponSpawn = Point("PlayerWeaponSpawn", new Vector3(0f, 10f, 12f), 0f);
			// Doors at bearings 60, 180 and 300 degrees: north-east, behind and north-west of the
			// player, so none stands straight ahead where the gate is at z = 24.
			game.offscreenSpawnDoor = new[] { Door("DoorNorthEast", 60f), Door("DoorSouth", 180f), Door("DoorNorthWest", 300f) };
			game.gate = SpikeGate();
			// The lever notifies the GameController's own object, the same object that carries the
			// spawner.
			game.abandonGameFlippySwitch = Lever(new Vector3(-14f, 10f, -6f), controllerObject);
			game.partyModeESIs = PartyModeSetups();
			game.levels = GameData.ArcadeLevels();
			game.specialLevels = GameData.SpecialLevels();
			// The objectives label gets its own canvas object, 40 up and 72 ahead, just in front
			// of the emperor's box at z = 75.
			game.text = Label("ObjectivesText", CanvasObject("ObjectivesCanvas", null, new Vector3(0f, 40f, 72f)).transform, "");
			// No objectiveDisplayCamera yet: the objectives are written to game.text instead.
			game.objectiveDisplayPrefab = ObjectiveDisplayTemplate();
			game.unlockProgressDisplay = FanfareDisplay();
			// The kill camera starts 30 up and 30 behind the player; its object holds both the
			// Camera and the KillCam component that the controller keeps.
			GameObject killCam = GameHost.Build.Object("KillCam", null, new Vector3(0f, 30f, -30f));
			killCam.AddComponent<Camera>();
			game.killCam = killCam.AddComponent<KillCam>();
			game.thirdpersonCamera = ThirdPersonCamera();

			// These two controllers are not stored in any field here; each stands on its own root
			// object.
			GameHost.Build.Object("GroupAI", null).AddComponent<GroupAIController>();
			GameHost.Build.Object("GamepadPlayers", null).AddComponent<GamepadPlayerController>();

			// The gong is 16 to the player's right, 14 up and 6 ahead.
			GongAndImp(new Vector3(16f, 14f, 6f));
			Emperor(metagame.configuration, prefabs);
			Stands(prefabs);
			// The BloodController that CreateBloodController returns is not kept here.
			CreateBloodController();

			// A second camera starts 30 up and 40 behind and trails the player's head through
			// CameraSmoothFollow.
			GameObject director = GameHost.Build.Object("DirectorCamera", null, new Vector3(0f, 30f, -40f));
			director.AddComponent<Camera>();
			director.AddComponent<CameraSmoothFollow>().transformToFollow = player.head;

			// Three seagulls perch behind and to the left of the player at (-40, 24, -46), spaced
			// 2 apart along x.
			Seagulls(new Vector3(-40f, 24f, -46f), 3);
			Crate(new Vector3(25f, 1f, -15f));
			Springboard(new Vector3(-25f, 0f, -15f));
		}

		/// <summary>
		/// "Test DeathPit": the arena with a pit floor below the sand where a fallen fighter is out of bounds.
		/// </summary>
		public static void BuildDeathPit() {
			// The normal arena is built first; the pit floor only adds to it.
			Build();
			// The pit's top face is at y = -3.5, under the sand's underside at y = -2. At 300
			// across it is twice as wide as the sand, so anything that falls past the sand's edge
			// still lands on the pit.
			GameObject pit = GameHost.Build.Object("PitFloor", null, new Vector3(0f, -4f, 0f));
			GameHost.Build.Box(pit, new Vector3(ArenaRadius * 5f, 1f, ArenaRadius * 5f));
			pit.AddComponent<OutOfBoundsGladiatorKiller>();
		}

		/// <summary>
		/// The sand's top skin that blood drops and spurts paint: a thin collider on the BloodSurface layer.
		/// </summary>
		static void BloodSurface(Transform floor) {
			// The skin is a child of the floor at local y = 1, half the floor's height of 2, which
			// puts it on the floor's top face; at 0.02 thick it adds almost no height.
			GameObject skin = GameHost.Build.Object("BloodSurface", floor, new Vector3(0f, 1f, 0f));
			skin.layer = LayerMask.NameToLayer("BloodSurface");
			GameHost.Build.Box(skin, new Vector3(ArenaRadius * 2.5f, 0.02f, ArenaRadius * 2.5f));
			GameHost.Build.Visual(skin, "SandBlood");
			BloodSprayableSurface surface = skin.AddComponent<BloodSprayableSurface>();
			surface.horizontal = false;
			surface.isFloor = true;
			surface.FadeMaterial = GameHost.Build.Material("BloodFade");
		}

		/// <summary>
		/// Point makes an empty marker that is used only for its transform: a position plus a turn
		/// of yaw degrees about y, so yaw 180 points its forward to -z.
		/// </summary>
		static Transform Point(string name, Vector3 position, float yaw) {
			GameObject go = GameHost.Build.Object(name, null, position);
			go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			return go.transform;
		}

		/// <summary>
		/// Label creates the object and puts a UI Text on it; most callers pass an empty string, so
		/// the label starts blank.
		/// </summary>
		static Text Label(string name, Transform parent, string text) {
			Text label = GameHost.Build.Object(name, parent).AddComponent<Text>();
			label.text = text;
			return label;
		}

		/// <summary>
		/// CanvasObject returns the GameObject rather than the Canvas, so a caller that needs the
		/// component, as the emperor's tutorial does, fetches it with GetComponent.
		/// </summary>
		static GameObject CanvasObject(string name, Transform parent, Vector3 localPos) {
			GameObject go = GameHost.Build.Object(name, parent, localPos);
			go.AddComponent<Canvas>();
			return go;
		}

		/// <summary>
		/// Silent creates a one-channel clip of 44100 samples at 44100 samples per second, one
		/// second long, with no sample data written; the gate uses it as its looping lowering clip.
		/// </summary>
		static AudioClip Silent(string name) {
			return AudioClip.Create(name, 44100, 1, 44100, false);
		}

		/// <summary>
		/// Rider builds a shoulder-lackey setup that is always helmeted, in leather and at
		/// difficulty 1, with the given hand weapons and scale.
		/// </summary>
		static EnemySetupInfo Rider(EnemyWeaponType right, EnemyWeaponType left, float scale) {
			return new EnemySetupInfo { type = SpecialEnemyType.ShoulderLackey, rightHandWeapon = right, leftHandWeapon = left, helmet = true, armorType = ArmorType.Leather, scale = scale, difficulty = 1 };
		}

		/// <summary>
		/// Holder copies the given setups into a new list, so the holder does not share the params
		/// array; with no arguments its list is empty.
		/// </summary>
		static EnemySetupInfoHolder Holder(string name, params EnemySetupInfo[] esis) {
			EnemySetupInfoHolder holder = ScriptableObject.CreateInstance<EnemySetupInfoHolder>();
			holder.name = name;
			holder.esis = new List<EnemySetupInfo>(esis);
			return holder;
		}

		/// <summary>
		/// Party mode gets three holders, PartyPower0 to PartyPower2: two unarmoured fighters, then
		/// two with helmet, breastplate and shield, then one armoured spearman.
		/// </summary>
		static PartyModeEnemySetups PartyModeSetups() {
			PartyModeEnemySetups setups = ScriptableObject.CreateInstance<PartyModeEnemySetups>();
			setups.name = "PartyModeESIs";
			setups.esiHolders = new List<EnemySetupInfoHolder> {
				Holder("PartyPower0", Fighter(EnemyWeaponType.Sword, EnemyWeaponType.None, false), Fighter(EnemyWeaponType.Mace, EnemyWeaponType.None, false)),
				Holder("PartyPower1", Fighter(EnemyWeaponType.Sword, EnemyWeaponType.Shield, true), Fighter(EnemyWeaponType.Axe, EnemyWeaponType.Shield, true)),
				Holder("PartyPower2", Fighter(EnemyWeaponType.Spear, EnemyWeaponType.None, true))
			};
			return setups;
		}

		/// <summary>
		/// Fighter sets both helmet and breastplate from the one armoured flag; armour is always
		/// leather and difficulty 1, and type and scale keep their defaults.
		/// </summary>
		static EnemySetupInfo Fighter(EnemyWeaponType right, EnemyWeaponType left, bool armoured) {
			return new EnemySetupInfo { rightHandWeapon = right, leftHandWeapon = left, helmet = armoured, breastPlate = armoured, armorType = ArmorType.Leather, difficulty = 1 };
		}

		/// <summary>
		/// A door in the arena wall at the given bearing: the door itself sinks by lowerDistance to open; the spawn
		/// point behind it and the walk-to point inside stay where they are.
		/// </summary>
		static ArenaDoor Door(string name, float bearing) {
			// The frame is first turned to the bearing, so rotating forward by that turn places it
			// ArenaRadius + 2 = 62 units out along the bearing; bearing 180, for example, gives
			// (0, 0, -62). It is then turned another 180 degrees so its forward faces the centre,
			// and the children below are placed in that facing.
			GameObject frame = GameHost.Build.Object(name, null);
			frame.transform.rotation = Quaternion.Euler(0f, bearing, 0f);
			frame.transform.position = frame.transform.rotation * (Vector3.forward * (ArenaRadius + 2f));
			frame.transform.rotation = Quaternion.Euler(0f, bearing + 180f, 0f);
			// The door panel's centre is 12 up, so its 24-high box rests on the ground; sinking it
			// by 26 puts its top 2 units below the floor.
			GameObject doorObject = GameHost.Build.Object("Door", frame.transform, new Vector3(0f, 12f, 0f));
			GameHost.Build.Box(doorObject, new Vector3(16f, 24f, 2f));
			GameHost.Build.Visual(doorObject, "ArenaDoor");
			ArenaDoor door = doorObject.AddComponent<ArenaDoor>();
			door.lowerDistance = 26f;
			// The spawn point is 12 behind the door, outside the arena at 74 from the centre. The
			// walk-to point is 18 inside, at 44 from the centre.
			door.spawnPoint = GameHost.Build.Object("SpawnPoint", frame.transform, new Vector3(0f, 0f, -12f)).transform;
			door.walkToPoint = GameHost.Build.Object("WalkToPoint", frame.transform, new Vector3(0f, 0f, 18f)).transform;
			// The shattered-door template is three 5-wide slabs centred at x = -5, 0 and 5, which
			// nearly cover the 16-wide door, each a body of mass 20; the explosion centre is 4
			// units behind the door's middle.
			door.shatteredDoorPrefab = Engine.Prefab("ShatteredDoor", root => {
				ShatteredDoor shattered = root.AddComponent<ShatteredDoor>();
				shattered.explosionCenter = new Vector3(0f, 12f, -4f);
				shattered.explosionForce = 400f;
				shattered.explosionRange = 30f;
				for (int i = 0; i < 3; i++) {
					GameObject piece = GameHost.Build.Object("Piece" + i, root.transform, new Vector3(-5f + i * 5f, 12f, 0f));
					GameHost.Build.Box(piece, new Vector3(5f, 24f, 2f));
					GameHost.Build.Body(piece, 20f);
					GameHost.Build.Visual(piece, "ArenaDoor");
				}
			});
			return door;
		}

		static Gate SpikeGate() {
			// The gate stands 24 units ahead, between the player and the enemy spawns at z = 28 to
			// 42.
			GameObject root = GameHost.Build.Object("Gate", null, new Vector3(0f, 0f, 24f));
			Gate gate = root.AddComponent<Gate>();
			gate.lowerSpeed = 10f;
			gate.gateAudioSource = root.AddComponent<AudioSource>();
			// The lowering sound is the silent one-second clip set to loop, so the gate's audio
			// source always has a clip.
			gate.gateAudioSource.clip = Silent("GateLower");
			gate.gateAudioSource.loop = true;
			// Seven spikes at x = -30, -20 … 30, 10 apart, with a base just past each end at x =
			// ±35.
			gate.spikes = new GameObject[7];
			for (int i = 0; i < gate.spikes.Length; i++) {
				gate.spikes[i] = GameHost.Build.Object("Spike" + i, root.transform, new Vector3(-30f + i * 10f, 0f, 0f));
				GameHost.Build.Visual(gate.spikes[i], "GateSpike");
			}
			gate.bases = new[] { GameHost.Build.Object("BaseLeft", root.transform, new Vector3(-35f, 0f, 0f)), GameHost.Build.Object("BaseRight", root.transform, new Vector3(35f, 0f, 0f)) };
			foreach (GameObject gateBase in gate.bases) {
				GameHost.Build.Visual(gateBase, "GateBase");
			}
			return gate;
		}

		/// <summary>
		/// The abandon lever beside the player: pulled back past upright while held, it tells the GameController.
		/// </summary>
		static FlippySwitch Lever(Vector3 position, GameObject notify) {
			// The lever stands to the player's left and slightly behind, 10 up; its own Rigidbody
			// of mass 2 is what Grabbable holds when a hand grabs it.
			GameObject lever = GameHost.Build.Object("AbandonLever", null, position);
			GameHost.Build.Box(lever, new Vector3(0.6f, 5f, 0.6f));
			GameHost.Build.Visual(lever, "Lever");
			Grabbable handle = lever.AddComponent<Grabbable>();
			handle.grabRigidbody = GameHost.Build.Body(lever, 2f);
			FlippySwitch flippy = lever.AddComponent<FlippySwitch>();
			flippy.notifyOnPull = notify;
			return flippy;
		}

		/// <summary>
		/// The gong the player may strike, and the imp whose strike animation sends OnGongHit when it lands.
		/// </summary>
		static void GongAndImp(Vector3 position) {
			// The gong is turned -60 degrees about y, and its body is kinematic, so collisions
			// register on it but physics never pushes it away.
			GameObject gong = GameHost.Build.Object("Gong", null, position);
			gong.transform.rotation = Quaternion.Euler(0f, -60f, 0f);
			GameHost.Build.Box(gong, new Vector3(8f, 8f, 0.5f));
			GameHost.Build.Body(gong, 30f).isKinematic = true;
			GameHost.Build.Visual(gong, "Gong");
			gong.AddComponent<Gong>();

			// The imp stands 3 right, 6 down and 3 ahead of the gong's centre.
			GameObject imp = GameHost.Build.Object("GongImp", null, position + new Vector3(3f, -6f, 3f));
			GameHost.Build.Visual(imp, "GongImp");
			Animator animator = imp.AddComponent<Animator>();
			// The OnGongHit event is attached to the HitGong clip at 0.6, and the same Animator is
			// handed to GongImp.
			animator.AddEvent("HitGong", "OnGongHit", 0.6f);
			imp.AddComponent<GongImp>().animator = animator;
		}

		/// <summary>
		/// The emperor in his box across the arena, his sign (the player's look target) and the cutscenes he speaks:
		/// a generic intro and victory, and one of each per trial ("Cutscene_" + trial name). Achilles' intro ends with the
		/// salute: his side salutes the emperor, who waits for the player's raised hand. The first trial's intro is the
		/// tutorial: a fist, a weapon taken up, an arrow at the emperor's head.
		/// </summary>
		static void Emperor(MetagameConfiguration config, PrefabHolder prefabs) {
			// The box is 75 units ahead and turned 180 degrees, so its children's local +z points
			// back toward the arena; the emperor at local z = 2 ends up at world z = 73.
			GameObject box = GameHost.Build.Object("EmperorBox", null, new Vector3(0f, 0f, 75f));
			box.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

			// The sign's collider gives the LookTrigger layer a 40 by 20 target centred 25 up.
			GameObject sign = GameHost.Build.Object("EmperorSign", box.transform, new Vector3(0f, 25f, 0f));
			sign.layer = LayerMask.NameToLayer("LookTrigger");
			GameHost.Build.Box(sign, new Vector3(40f, 20f, 1f));

			// The emperor stands 30 up, 5 above the sign's centre and 2 units nearer the arena.
			GameObject emperorObject = GameHost.Build.Object("Emperor", box.transform, new Vector3(0f, 30f, 2f));
			GameHost.Build.Box(emperorObject, new Vector3(4f, 8f, 4f));
			emperorObject.AddComponent<GvrAudioSource>();
			NaziTalkingHead emperor = emperorObject.AddComponent<NaziTalkingHead>();
			emperor.isMainHead = true;
			emperor.prefabHolder = prefabs;
			// The face parts are empty transforms placed around the head: eyes and eyelids ±0.5
			// across and 1 forward, the jaw 1 down. The throw spawn is a child of the right
			// shoulder, so it moves with it.
			emperor.head = GameHost.Build.Object("Head", emperorObject.transform, new Vector3(0f, 3f, 0f)).transform;
			GameHost.Build.Visual(emperor.head.gameObject, "EmperorFace");
			emperor.jaw = GameHost.Build.Object("Jaw", emperor.head, new Vector3(0f, -1f, 0.5f)).transform;
			emperor.jawBoneScaling = GameHost.Build.Object("JawScale", emperor.head).transform;
			emperor.leftEye = GameHost.Build.Object("EyeL", emperor.head, new Vector3(-0.5f, 0.3f, 1f)).transform;
			emperor.rightEye = GameHost.Build.Object("EyeR", emperor.head, new Vector3(0.5f, 0.3f, 1f)).transform;
			emperor.leftEyelidBone = GameHost.Build.Object("EyelidL", emperor.head, new Vector3(-0.5f, 0.5f, 1f)).transform;
			emperor.rightEyelidBone = GameHost.Build.Object("EyelidR", emperor.head, new Vector3(0.5f, 0.5f, 1f)).transform;
			emperor.rightShoulderTransform = GameHost.Build.Object("ShoulderR", emperorObject.transform, new Vector3(1.5f, 1f, 0f)).transform;
			emperor.throwSpawnTransform = GameHost.Build.Object("ThrowSpawn", emperor.rightShoulderTransform, new Vector3(1f, 1f, 0.5f)).transform;

			// One tutorial object holds both the cutscene directory and the TutorialController,
			// with the canvas and scroll as its children.
			GameObject tutorialObject = GameHost.Build.Object("Tutorial", box.transform, new Vector3(0f, 20f, 3f));
			CutsceneDirectory directory = tutorialObject.AddComponent<CutsceneDirectory>();
			directory.genericCutscenes = new List<CutsceneScriptable> {
				CutscenePair("Cutscene_Generic", "Fight for the Emperor!", "The crowd loves you! Raise your arms!")
			};
			directory.campaignCutscenes = new List<CutsceneScriptable>();
			// Each trial's pair is named from the trial so the lookups below can find it. Find
			// returns null when no pair has the name, and reading startCutscene from null then
			// throws, so the configuration must contain trials named Champion2 and Trial1.
			foreach (TrialLevelScriptable trial in config.trialLevels) {
				directory.campaignCutscenes.Add(CutscenePair("Cutscene_" + trial.name, trial.trialDescription, "Well fought! Raise your arms for the crowd!"));
			}
			Cutscene achillesIntro = directory.campaignCutscenes.Find(c => c.name == "Cutscene_Champion2").startCutscene;
			// Only the intro's first part, the trial description, is kept, and the salute part is
			// appended; the parts array is replaced outright, and CutscenePair makes exactly one
			// part, so nothing is lost.
			achillesIntro.parts = new[] { achillesIntro.parts[0], TutorialPart("Salute your Emperor!", CutscenePart.CompletionCriteria.Salute) };
			Cutscene firstTrialIntro = directory.campaignCutscenes.Find(c => c.name == "Cutscene_Trial1").startCutscene;
			// The first trial's intro grows to four parts: its description, then the trigger,
			// weapon and head-shot steps in that order, each with its own completion criterion.
			firstTrialIntro.parts = new[] { firstTrialIntro.parts[0],
				TutorialPart("Make a fist: hold the trigger!", CutscenePart.CompletionCriteria.HoldTrigger),
				TutorialPart("Now take up a weapon!", CutscenePart.CompletionCriteria.HoldWeapon),
				TutorialPart("Shoot an arrow at my head, if you dare!", CutscenePart.CompletionCriteria.HitHead) };
			// The controller gets the emperor's head, the directory, the canvas component, a blank
			// text label and the rolled-up scroll.
			TutorialController tutorial = tutorialObject.AddComponent<TutorialController>();
			tutorial.naziHead = emperor;
			tutorial.cutsceneDirectory = directory;
			GameObject canvas = CanvasObject("EmperorCanvas", tutorialObject.transform, Vector3.zero);
			tutorial.canvas = canvas.GetComponent<Canvas>();
			tutorial.text = Label("EmperorText", canvas.transform, "");
			tutorial.emperorScroll = Scroll("EmperorScroll", tutorialObject.transform);
		}

		/// <summary>
		/// TutorialPart makes a talking part with the given text and criterion and an empty audio
		/// clip name.
		/// </summary>
		static CutscenePart TutorialPart(string text, CutscenePart.CompletionCriteria criteria) {
			return new CutscenePart { startText = text, criteria = criteria, headAction = CutscenePart.HeadAction.Talk, audioClipName = "" };
		}

		/// <summary>
		/// CutscenePair builds a one-part intro that completes on LookAtSign while the head talks,
		/// and a one-part victory that completes on CelebrateVictory while the head laughs. For
		/// example, a trial named Trial1 yields Cutscene_Trial1, whose intro text is that trial's
		/// description.
		/// </summary>
		static CutsceneScriptable CutscenePair(string name, string introText, string victoryText) {
			CutsceneScriptable cutscene = ScriptableObject.CreateInstance<CutsceneScriptable>();
			cutscene.name = name;
			cutscene.startCutscene = new Cutscene { parts = new[] { new CutscenePart { startText = introText, criteria = CutscenePart.CompletionCriteria.LookAtSign, headAction = CutscenePart.HeadAction.Talk, audioClipName = "" } } };
			cutscene.victoryCutscene = new Cutscene { parts = new[] { new CutscenePart { startText = victoryText, criteria = CutscenePart.CompletionCriteria.CelebrateVictory, headAction = CutscenePart.HeadAction.Laugh, audioClipName = "" } } };
			return cutscene;
		}

		/// <summary>
		/// A scroll whose blend shape 0 is 100 when rolled up and 0 when open; it starts rolled up.
		/// </summary>
		static SkinnedMeshRenderer Scroll(string name, Transform parent) {
			// The scroll hangs 4 below its parent, and its mesh is a new empty Mesh.
			GameObject go = GameHost.Build.Object(name, parent, new Vector3(0f, -4f, 0f));
			SkinnedMeshRenderer scroll = go.AddComponent<SkinnedMeshRenderer>();
			scroll.sharedMesh = new Mesh();
			scroll.sharedMaterial = GameHost.Build.Material("Scroll");
			scroll.SetBlendShapeWeight(0, 100f);
			return scroll;
		}

		/// <summary>
		/// The crowd in the stands around the arena: seats that CrowdController fills with crowd people at start.
		/// </summary>
		static void Stands(PrefabHolder prefabs) {
			GameObject stands = GameHost.Build.Object("Crowd", null);
			CrowdController crowd = stands.AddComponent<CrowdController>();
			crowd.prefabHolder = prefabs;
			crowd.laughProb = 0.5f;
			crowd.talkTimerMin = 1f;
			crowd.talkTimerMax = 4f;
			for (int i = 0; i < 12; i++) {
				// Twelve seats, one every 30 degrees on a ring 80 units out (ArenaRadius + 20) and
				// 25 up. Seat1, at bearing 0, lands at (0, 25, 80); each seat is then turned 180
				// degrees past its bearing so it faces the centre.
				float bearing = i * 30f;
				Quaternion facing = Quaternion.Euler(0f, bearing, 0f);
				GameObject seat = GameHost.Build.Object("Seat" + (i + 1), stands.transform, facing * (Vector3.forward * (ArenaRadius + 20f)) + Vector3.up * 25f);
				seat.transform.rotation = Quaternion.Euler(0f, bearing + 180f, 0f);
				seat.AddComponent<CrowdPersonSeat>();
			}
		}

		/// <summary>
		/// The BloodController and the effect templates it spawns: blood drops, candy, puffs, impacts, the style
		/// bubble, the knocked-out tooth and the spurt and trail particle systems.
		/// </summary>
		public static BloodController CreateBloodController() {
			// Every blood field holds an Engine.Prefab template, not an object placed in the
			// scene; the drop and candy arrays hold one template each.
			BloodController blood = GameHost.Build.Object("BloodController", null).AddComponent<BloodController>();
			blood.bloodPrefab = new[] {
				Engine.Prefab("BloodDrop", root => {
					// The drop template is scaled to 0.2, with a draw radius of 1 and a reflectVel
					// of 0.2.
					root.transform.localScale = Vector3.one * 0.2f;
					BloodDrop drop = root.AddComponent<BloodDrop>();
					drop.bloodDrawRadius = 1f;
					drop.reflectVel = 0.2f;
					GameHost.Build.Visual(root, "Blood");
				}).GetComponent<BloodDrop>()
			};
			blood.candyPrefab = new[] {
				Engine.Prefab("Candy", root => {
					// Candy is a 0.3 sphere with a body of mass 0.05, so it falls and rolls under
					// physics.
					GameHost.Build.Sphere(root, 0.3f);
					GameHost.Build.Body(root, 0.05f);
					GameHost.Build.Visual(root, "Candy");
				})
			};
			// Particles templates carry a bare ParticleSystem with no visual, while Effect
			// templates also get a visual named after the effect.
			blood.gibTrailPrefab = Particles("GibTrail");
			blood.gibTrailPrefabCandy = Particles("GibTrailCandy");
			blood.starPuffPrefab = Particles("StarPuff");
			blood.dustPuff = Particles("DustPuff");
			blood.weaponDisappearPuff = Particles("WeaponDisappearPuff");
			blood.bloodSpurtParticleSystem = Particles("BloodSpurt");
			blood.candySpurtParticleSystem = Particles("CandySpurt");
			blood.bloodTrailParticleSystem = Particles("BloodTrail");
			blood.bluntImpact = Effect("BluntImpact");
			blood.bluntImpactNoBlood = Effect("BluntImpactNoBlood");
			blood.sliceImpact = Effect("SliceImpact");
			blood.sliceImpactNoBlood = Effect("SliceImpactNoBlood");
			blood.shieldImpact = Effect("ShieldImpact");
			blood.shieldImpactWeak = Effect("ShieldImpactWeak");
			// The tooth is a 0.1 sphere with a body of mass 0.01 and no visual.
			blood.knockedOutToothPrefab = Engine.Prefab("KnockedOutTooth", root => {
				GameHost.Build.Sphere(root, 0.1f);
				GameHost.Build.Body(root, 0.01f);
			});
			blood.styleActionBubblePrefab = Engine.Prefab("StyleActionBubble", root => {
				StyleActionBubble bubble = root.AddComponent<StyleActionBubble>();
				bubble.text = GameHost.Build.Object("Text", root.transform).AddComponent<TextMesh>();
				bubble.stars = new[] { GameHost.Build.Object("Star1", root.transform).transform, GameHost.Build.Object("Star2", root.transform).transform };
				bubble.rotationSpeed = 90f;
				bubble.floatUpSpeed = 2f;
				bubble.stayTime = 1.5f;
				// The pop-in curve rises from 0 to 1.2 at time 0.7 and settles at 1 at the end,
				// overshooting before it rests.
				bubble.popinCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.2f), new Keyframe(1f, 1f));
			}).GetComponent<StyleActionBubble>();
			return blood;
		}

		static ParticleSystem Particles(string name) {
			return Engine.Prefab(name, root => root.AddComponent<ParticleSystem>()).GetComponent<ParticleSystem>();
		}

		static GameObject Effect(string name) {
			return Engine.Prefab(name, root => {
				root.AddComponent<ParticleSystem>();
				GameHost.Build.Visual(root, name);
			});
		}

		/// <summary>
		/// The end-of-round fanfare beside the emperor's box: a scroll, the victory banner and one progress display
		/// per style action counted.
		/// </summary>
		static UnlockProgressDisplayController FanfareDisplay() {
			// The fanfare stands to the left of the emperor's box, 30 up at z = 70, turned 200
			// degrees so it faces back across the arena.
			GameObject root = GameHost.Build.Object("FanfareDisplay", null, new Vector3(-30f, 30f, 70f));
			root.transform.rotation = Quaternion.Euler(0f, 200f, 0f);
			UnlockProgressDisplayController display = root.AddComponent<UnlockProgressDisplayController>();
			display.fanfareScroll = Scroll("FanfareScroll", root.transform);
			display.headerText = Label("Header", CanvasObject("FanfareCanvas", root.transform, Vector3.zero).transform, "");
			GameObject banner = GameHost.Build.Object("Banner", root.transform, new Vector3(0f, 6f, 0f));
			GameHost.Build.Visual(banner, "Banner");
			display.bannerAnim = banner.AddComponent<Animator>();
			// The banner's Animator starts disabled, so it does not animate until it is enabled.
			display.bannerAnim.enabled = false;
			display.moveInstructions = GameHost.Build.Object("MoveInstructions", root.transform, new Vector3(0f, -6f, 0f));
			// The victory, unlock-progress and unlock templates are each a canvas with its own
			// component and the labels and images that component fills.
			display.victoryPrefab = Engine.Prefab("FanfareVictory", go => {
				go.AddComponent<Canvas>();
				FanfareVictory victory = go.AddComponent<FanfareVictory>();
				victory.victoryText = Label("VictoryText", go.transform, "VICTORY");
			}).GetComponent<FanfareVictory>();
			display.weaponUnlockProgressDisplayPrefab = Engine.Prefab("WeaponUnlockProgressDisplay", go => {
				go.AddComponent<Canvas>();
				WeaponUnlockProgressDisplay progress = go.AddComponent<WeaponUnlockProgressDisplay>();
				progress.headerText = Label("Header", go.transform, "");
				progress.weaponIcon = GameHost.Build.Object("WeaponIcon", go.transform).AddComponent<Image>();
				progress.progressBar = GameHost.Build.Object("ProgressBar", go.transform).AddComponent<Image>();
			}).GetComponent<WeaponUnlockProgressDisplay>();
			display.weaponUnlockDisplayPrefab = Engine.Prefab("WeaponUnlockDisplay", go => {
				go.AddComponent<Canvas>();
				WeaponUnlockDisplay unlock = go.AddComponent<WeaponUnlockDisplay>();
				unlock.text = Label("Text", go.transform, "");
				unlock.icon = GameHost.Build.Object("Icon", go.transform).AddComponent<Image>();
			}).GetComponent<WeaponUnlockDisplay>();
			return display;
		}

		/// <summary>
		/// The trial objective panel the GameController spawns once the fight starts (icon, counter, bar).
		/// </summary>
		static ObjectiveDisplay ObjectiveDisplayTemplate() {
			// The template's canvas sits 12 up and 8 ahead of the player. The icon and counter
			// share the Counter container, so deactivating that container hides both.
			return Engine.Prefab("ObjectiveDisplay", root => {
				root.transform.position = new Vector3(0f, 12f, 8f);
				root.AddComponent<Canvas>();
				ObjectiveDisplay display = root.AddComponent<ObjectiveDisplay>();
				display.headerText = GameHost.Build.Object("Header", root.transform).AddComponent<TextMeshProUGUI>();
				display.objectiveCounterContainer = GameHost.Build.Object("Counter", root.transform);
				display.objectiveIcon = GameHost.Build.Object("Icon", display.objectiveCounterContainer.transform).AddComponent<Image>();
				display.progressCounter = GameHost.Build.Object("Progress", display.objectiveCounterContainer.transform).AddComponent<TextMeshProUGUI>();
				display.progressBar = GameHost.Build.Object("ProgressBar", root.transform).AddComponent<Slider>();
			}).GetComponent<ObjectiveDisplay>();
		}

		/// <summary>
		/// The spectator camera for the flat screen (off until Space or party mode), with its help text and the
		/// party HUD.
		/// </summary>
		static Camera ThirdPersonCamera() {
			// The whole camera object is deactivated at the end, so the spectator camera, its help
			// UI and the party HUD all start off while their references stay wired.
			GameObject go = GameHost.Build.Object("ThirdPersonCamera", null, new Vector3(0f, 30f, -30f));
			Camera camera = go.AddComponent<Camera>();
			ThirdpersonCamera spectator = go.AddComponent<ThirdpersonCamera>();
			spectator.followDistance = 30f;
			spectator.followHeight = 8f;
			spectator.followSpeed = 3f;
			spectator.rotationSpeed = 3f;

			GameObject ui = CanvasObject("ThirdPersonUI", go.transform, Vector3.zero);
			ThirdPersonCameraUI cameraUI = ui.AddComponent<ThirdPersonCameraUI>();
			cameraUI.mainText = Label("MainText", ui.transform, "");
			cameraUI.controlsImage = GameHost.Build.Object("ControlsImage", ui.transform).AddComponent<Image>();

			GameObject party = GameHost.Build.Object("PartyUI", ui.transform);
			PartyGameplayUI partyUI = party.AddComponent<PartyGameplayUI>();
			// The VR player's text starts at "0".
			partyUI.VRPlayerText = Label("VRPlayerText", party.transform, "0");
			partyUI.playerUIs = new List<PartyGameplayPlayerUI>();
			for (int i = 0; i < 4; i++) {
				// Four player slots sit 200 below the UI's origin at x = -150, -50, 50 and 150;
				// each slot starts inactive, and so does the party panel.
				GameObject slot = GameHost.Build.Object("Player" + (i + 1), party.transform, new Vector3(-150f + i * 100f, -200f, 0f));
				PartyGameplayPlayerUI playerUI = slot.AddComponent<PartyGameplayPlayerUI>();
				playerUI.text = Label("PowerLevel", slot.transform, "");
				playerUI.image = slot.AddComponent<Image>();
				slot.SetActive(false);
				partyUI.playerUIs.Add(playerUI);
			}
			party.SetActive(false);
			spectator.partyUI = partyUI;

			go.SetActive(false);
			return camera;
		}

		/// <summary>
		/// Seagulls perched on the arena wall behind the player: each with a startle zone, in a flock that
		/// flies them about the sky until they settle back.
		/// </summary>
		static void Seagulls(Vector3 perch, int count) {
			GameObject root = GameHost.Build.Object("Flock", null, perch);
			for (int i = 0; i < count; i++) {
				// Each gull has a Rigidbody, a 0.3 collider on itself and a 2-radius trigger on a
				// child StartleZone.
				GameObject go = GameHost.Build.Object("Seagull" + i, root.transform, new Vector3(i * 2f, 0f, 0f));
				go.AddComponent<Rigidbody>();
				GameHost.Build.Sphere(go, 0.3f);
				GameHost.Build.Sphere(GameHost.Build.Object("StartleZone", go.transform), 2f).isTrigger = true;
				GameHost.Build.Visual(go, "Seagull");
				Bird bird = go.AddComponent<Bird>();
				bird.animator = go.AddComponent<Animator>();
				bird.gibFeastChance = 0.5f;
			}
			Flock flock = root.AddComponent<Flock>();
			// The flock treats the Ground layer as its obstacles and follows a Sky point 30 above
			// and 30 ahead of the perch.
			flock.obstacleLayerMask = LayerMask.GetMask("Ground");
			flock.followTarget = GameHost.Build.Object("Sky", root.transform, new Vector3(0f, 30f, 30f)).transform;
		}

		static void Crate(Vector3 position) {
			GameObject crate = GameHost.Build.Object("Crate", null, position);
			GameHost.Build.Box(crate, Vector3.one * 2f);
			GameHost.Build.Visual(crate, "Crate");
			// The crate has 3 health, and its broken template is three planks of mass 1 stacked at
			// y = -0.6, 0 and 0.6 about the crate's centre.
			BreakableProp prop = crate.AddComponent<BreakableProp>();
			prop.health = 3f;
			prop.soundEffectName = "DoorBreak";
			prop.brokenPrefab = Engine.Prefab("BrokenCrate", root => {
				for (int i = 0; i < 3; i++) {
					GameObject plank = GameHost.Build.Object("Plank" + i, root.transform, new Vector3(0f, i * 0.6f - 0.6f, 0f));
					GameHost.Build.Box(plank, new Vector3(2f, 0.5f, 2f));
					GameHost.Build.Body(plank, 1f);
					GameHost.Build.Visual(plank, "Crate");
				}
			});
		}

		/// <summary>
		/// A springboard whose joint kicks the board out when something lands on its pad.
		/// </summary>
		static void Springboard(Vector3 position) {
			// The board's Rigidbody has mass 10 and carries the ConfigurableJoint. The 5 by 5
			// Frame is a solid child collider, and the 4 by 4 Pad, 1 unit up, is the collider
			// SpringBoard gets as triggerCollider.
			GameObject board = GameHost.Build.Object("Springboard", null, position);
			GameHost.Build.Body(board, 10f);
			GameHost.Build.Visual(board, "Springboard");
			SpringBoard spring = board.AddComponent<SpringBoard>();
			spring.joint = board.AddComponent<ConfigurableJoint>();
			GameHost.Build.Box(GameHost.Build.Object("Frame", board.transform), new Vector3(5f, 1f, 5f));
			spring.triggerCollider = GameHost.Build.Box(GameHost.Build.Object("Pad", board.transform, new Vector3(0f, 1f, 0f)), new Vector3(4f, 0.3f, 4f));
		}
	}
}
