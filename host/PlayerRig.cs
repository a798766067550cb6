/*
 * Assembles the player rig entirely in code. The root carries Player and InputReader. The head
 * holds the eye camera, disabled image effects, a damage relay with its death timer, a chaperone
 * text, a keep-away trigger and a log, and two hands are bound to SteamVR tracked devices. The
 * fist template is built once through Engine.Prefab before the hands and handed to Player, with
 * every caestus variant in it created inactive. Parts are sized in metres, and the root is scaled
 * by 11 only after every child exists; the optional PrefabHolder reaches only the knife pouch and
 * the crossbow bolt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace GameHost {
	/// <summary>
	/// The VR player rig of the cell and arena scenes: a rig scaled 11 (its children in metres), the
	/// head camera, two tracked hands (SteamVR controllers 1 and 2) that get their fists from the
	/// fist template in Player.Start, and the global VR InputReader.
	/// </summary>
	public static class PlayerRig {
		/// <summary>
		/// These match the Device1 and Device2 indices that Create gives the left and right hands.
		/// </summary>
		public const int LeftDevice = 1;
		public const int RightDevice = 2;

		/// <summary>
		/// inCombatScene switches the head's PlayerDamageRelay on and adds the third-person body (both
		/// read GameController every frame); prefabHolder gives the knife pouch its throwing knives.
		/// </summary>
		public static Player Create(Transform parent, Vector3 localPos, bool inCombatScene, PrefabHolder prefabHolder) {
			int playerLayer = LayerMask.NameToLayer("Player");
			GameObject root = Build.Object("Player", parent, localPos);
			Player player = root.AddComponent<Player>();
			InputReader input = root.AddComponent<InputReader>();

			// The eye starts 1.7 m up; after the final scale by 11 that is 18.7 units above the
			// rig root.
			GameObject head = Build.Object("Camera (eye)", root.transform, new Vector3(0f, 1.7f, 0f));
			head.tag = "MainCamera";
			head.layer = playerLayer;
			Camera eye = head.AddComponent<Camera>();
			head.AddComponent<MainCamera>();
			// The low-pass filter and the image effects (vignette, tint, motion blur and
			// grayscale) are all added switched off. The grayscale component is also handed to
			// Player as chaperoneGrayScale.
			head.AddComponent<AudioLowPassFilter>().enabled = false;
			head.AddComponent<GazeTracker>();
			GornVignette vignette = head.AddComponent<GornVignette>();
			vignette.mat = Build.Material("Vignette");
			vignette.enabled = false;
			GornColorTint tint = head.AddComponent<GornColorTint>();
			tint.mat = Build.Material("ColorTint");
			tint.enabled = false;
			head.AddComponent<CameraMotionBlur>().enabled = false;
			Grayscale grayscale = head.AddComponent<Grayscale>();
			grayscale.enabled = false;
			Build.Sphere(head, 0.12f);
			// The head gets a 0.12 m sphere on a kinematic body of mass 5, so physics never moves
			// it, though it still touches other colliders.
			Build.Body(head, 5f).isKinematic = true;
			PlayerDamageRelay damageRelay = head.AddComponent<PlayerDamageRelay>();
			// The relay allows three hits, or four in easy mode. It stays disabled outside combat
			// scenes, so its Update-driven work does not run there.
			damageRelay.totalHits = 3;
			damageRelay.totalHitsEasyMode = 4;
			damageRelay.eyeCamera = eye;
			damageRelay.enabled = inCombatScene;

			GameObject chaperone = Build.Object("ChaperoneText", head.transform, new Vector3(0f, 0f, 0.5f));
			TextMesh chaperoneText = chaperone.AddComponent<TextMesh>();

			GameObject keepaway = Build.Object("KeepAway", head.transform);
			// The keep-away sphere, 0.15 m around the head, is a trigger on the NoCollision layer,
			// so it reports overlaps without pushing anything.
			SphereCollider keepawayCollider = Build.Sphere(keepaway, 0.15f);
			keepawayCollider.isTrigger = true;
			keepaway.layer = LayerMask.NameToLayer("NoCollision");

			GameObject thirdPerson = Build.Object("ThirdPersonHead", head.transform);
			thirdPerson.layer = playerLayer;
			MeshRenderer thirdPersonRenderer = Build.Visual(thirdPerson, "PlayerHelmet");
			damageRelay.thirdPersonRenderer = thirdPersonRenderer;

			// The death timer canvas floats 2.1 m over the root (23.1 units after scaling) and
			// starts inactive; the relay receives both it and its fill image.
			GameObject deathTimer = Build.Object("DeathTimer", root.transform, new Vector3(0f, 2.1f, 0f));
			deathTimer.AddComponent<Canvas>();
			GameObject fill = Build.Object("Fill", deathTimer.transform);
			Image fillImage = fill.AddComponent<Image>();
			deathTimer.SetActive(false);
			damageRelay.deathTimer = deathTimer;
			damageRelay.deathTimerFillImage = fillImage;

			GameObject log = Build.Object("VRLog", head.transform, new Vector3(0f, 0f, 1f));
			VRLog vrLog = log.AddComponent<VRLog>();
			vrLog.textOutputLog = Build.Object("Log", log.transform).AddComponent<Text>();
			vrLog.TextOutputContinuous = Build.Object("Continuous", log.transform).AddComponent<Text>();

			// The template is built before the hands so Player receives it through
			// playerFistPrefab; the hands themselves carry no fist here.
			Fist fistPrefab = FistTemplate(prefabHolder);
			player.head = head.transform;
			player.eyeCamera = eye;
			player.damageRelay = damageRelay;
			player.keepawayCollider = keepawayCollider;
			player.vrLog = vrLog;
			player.playerFistPrefab = fistPrefab;
			player.thirdPersonRenderer = thirdPersonRenderer;
			player.chaperoneText = chaperoneText;
			player.chaperoneGrayScale = grayscale;
			// The hands start 0.25 m either side of centre, 1.2 m up and 0.3 m forward. Their
			// SteamVR components are then passed to InputReader.
			player.handLeft = Hand("Controller (left)", root.transform, new Vector3(-0.25f, 1.2f, 0.3f), SteamVR_TrackedObject.EIndex.Device1);
			player.handRight = Hand("Controller (right)", root.transform, new Vector3(0.25f, 1.2f, 0.3f), SteamVR_TrackedObject.EIndex.Device2);
			input.leftController = player.handLeft.GetComponent<SteamVR_TrackedObject>();
			input.rightController = player.handRight.GetComponent<SteamVR_TrackedObject>();
			// The helmet object exists in every scene, but only combat scenes give it the animated
			// body, feet and step settings.
			if (inCombatScene)
				ThirdPersonBody(player, thirdPerson.transform);
			// Scaled last: a child parented to a scaled rig keeps its world size, and the parts are sized in metres.
			root.transform.localScale = Vector3.one * 11f;
			return player;
		}

		/// <summary>
		/// What the spectator camera shows of the player: the helmet follows the tracked head, a body hangs below it
		/// and two feet step after it on the ground.
		/// </summary>
		static void ThirdPersonBody(Player player, Transform helmet) {
			ThirdPersonPlayerAnimator animator = player.gameObject.AddComponent<ThirdPersonPlayerAnimator>();
			animator.headFollowTransform = player.head;
			animator.head = helmet;
			// The body attach point hangs 0.5 m below and 0.1 m behind the tracked head and moves
			// with it. The visible body, used as both body and center, is a child of the rig root
			// at 1.2 m, not of the head.
			animator.bodyAttach = Build.Object("BodyAttach", player.head, new Vector3(0f, -0.5f, -0.1f)).transform;
			animator.body = animator.center = Visible("ThirdPersonBody", player.transform, new Vector3(0f, 1.2f, -0.1f), "PlayerBody");
			// Foot targets sit 0.15 m left and right of the root at floor level, and each foot
			// visual is a child of its target at zero offset.
			animator.leftFootTargetTransform = Build.Object("LeftFootTarget", player.transform, new Vector3(-0.15f, 0f, 0f)).transform;
			animator.rightFootTargetTransform = Build.Object("RightFootTarget", player.transform, new Vector3(0.15f, 0f, 0f)).transform;
			animator.leftFoot = Visible("LeftFoot", animator.leftFootTargetTransform, Vector3.zero, "PlayerFoot");
			animator.rightFoot = Visible("RightFoot", animator.rightFootTargetTransform, Vector3.zero, "PlayerFoot");
			animator.defaultMinHeight = 6f;
			animator.defaultMaxHeight = 25f;
			animator.speedToStepM = 0.05f;
			animator.stepTime = 0.4f;
			animator.stepHeight = 2f;
			animator.avgSpeedLerpFactor = 5f;
			animator.bodyVelocityToFootOffsetFactor = 0.2f;
		}

		static Transform Visible(string name, Transform parent, Vector3 localPos, string material) {
			GameObject go = Build.Object(name, parent, localPos);
			go.layer = LayerMask.NameToLayer("Player");
			Build.Visual(go, material);
			return go.transform;
		}

		/// <summary>
		/// Binds the tracked object to the given SteamVR device index. The controller model is
		/// created under it and then switched off.
		/// </summary>
		static Controller Hand(string name, Transform parent, Vector3 localPos, SteamVR_TrackedObject.EIndex index) {
			GameObject go = Build.Object(name, parent, localPos);
			go.layer = LayerMask.NameToLayer("Player");
			go.AddComponent<SteamVR_TrackedObject>().index = index;
			Controller controller = go.AddComponent<Controller>();
			controller.controllerModel = Build.Object("Model", go.transform);
			Build.Visual(controller.controllerModel, "ViveController");
			controller.controllerModel.SetActive(false);
			return controller;
		}

		/// <summary>
		/// The hand Player.SetupCaestus copies onto each controller: the glove model and its poses,
		/// the grab hand, the punching fist and every caestus, off until Fist.SetupCaestus picks one.
		/// </summary>
		public static Fist FistTemplate(PrefabHolder prefabHolder) {
			// Engine.Prefab gets a builder that closes over prefabHolder, so the template uses the
			// holder passed to Create. The returned object must carry the Fist that BuildFist
			// adds, or GetComponent returns nothing.
			return Engine.Prefab("PlayerFist", root => BuildFist(root, prefabHolder)).GetComponent<Fist>();
		}

		static void BuildFist(GameObject root, PrefabHolder prefabHolder) {
			int playerLayer = LayerMask.NameToLayer("Player");
			root.layer = playerLayer;
			Fist fist = root.AddComponent<Fist>();
			fist.grabRange = 1.2f;
			// The fist root is a 0.05 m trigger sphere on a kinematic body, so it senses overlaps
			// without colliding or being pushed.
			Build.Sphere(root, 0.05f).isTrigger = true;
			Build.Body(root, 1f).isKinematic = true;

			GameObject model = Build.Object("HandModel", root.transform);
			model.AddComponent<Animator>();
			fist.handModelGameobject = model.AddComponent<HandAnimator>();
			GameObject glove = Build.Object("Glove", model.transform);
			SkinnedMeshRenderer gloveRenderer = glove.AddComponent<SkinnedMeshRenderer>();
			gloveRenderer.sharedMesh = new Mesh();
			gloveRenderer.sharedMaterial = Build.Material("Glove");
			fist.gloveMesh = glove;
			fist.glovedHandRenderer = gloveRenderer;
			fist.mobilityCaestusGloveMaterial = Build.Material("MobilityGlove");
			fist.leftFistModelHolder = Build.Object("LeftModelHolder", root.transform).transform;
			// A scale x of -1 mirrors anything placed under this holder, giving a left-handed copy
			// of right-handed models.
			fist.leftFistModelHolder.localScale = new Vector3(-1f, 1f, 1f);
			fist.pointTransform = Build.Object("PointTransform", model.transform, new Vector3(0f, 0f, 0.1f)).transform;
			fist.gestureOrientTransform = Build.Object("GestureOrient", root.transform).transform;
			fist.grabPointTransform = Build.Object("GrabPoint", root.transform, new Vector3(0f, 0f, 0.05f)).transform;

			GameObject grab = Build.Object("GrabHand", root.transform);
			GrabHand grabHand = grab.AddComponent<GrabHand>();
			grabHand.isPlayer = true;
			grabHand.anchorPoint = Build.Object("Anchor", grab.transform, new Vector3(0f, 0f, 0.05f)).transform;
			grabHand.visualModel = model;
			Build.Body(grab, 1f).isKinematic = true;
			// The grab hand uses the glove model as its visual and starts inactive, like every
			// caestus part below.
			grab.SetActive(false);
			fist.grabHand = grabHand;

			// The plain punch is a 0.06 m punch damager and the punch caestus a slightly larger
			// 0.07 m blunt one; both sit 0.05 m ahead of the fist root.
			fist.punchFist = Damager("PunchFist", root.transform, DamageType.Punch, 0.06f);
			fist.punchCaestusFist = Damager("PunchCaestusFist", root.transform, DamageType.Blunt, 0.07f);
			fist.punchCaestusMesh = Part("PunchCaestusMesh", root.transform, "PunchCaestus");

			GameObject wolverine = Build.Object("WolverineMesh", root.transform);
			SkinnedMeshRenderer claws = wolverine.AddComponent<SkinnedMeshRenderer>();
			claws.sharedMesh = new Mesh();
			claws.sharedMaterial = Build.Material("ClawCaestus");
			wolverine.SetActive(false);
			claws.SetBlendShapeWeight(0, 100f);
			fist.clawVisual = wolverine.AddComponent<ClawVisual>();
			fist.wolverineMesh = wolverine;
			fist.wolverineFist = Damager("WolverineFist", root.transform, DamageType.Stab, 0.05f);
			// The claw damager stabs and may also cut. Its two thin box colliders sit 0.02 m to
			// each side of it and 0.15 m ahead.
			fist.wolverineFist.GetComponent<DamagerRigidbody>().canAlsoCut = true;
			fist.wolverineColliderLeft = ClawCollider("ClawLeft", fist.wolverineFist.transform, -0.02f);
			fist.wolverineColliderRight = ClawCollider("ClawRight", fist.wolverineFist.transform, 0.02f);

			fist.grappleMesh = Part("GrappleMesh", root.transform, "GrappleCaestus");
			fist.grappleFist = GrappleFist(root.transform);

			// The pouch attach point sits 0.04 m to the side and 0.12 m behind the fist root, and
			// the pouch is rotated 180 degrees under it.
			fist.knifePouchAttach = Build.Object("KnifePouchAttach", root.transform, new Vector3(0.04f, 0f, -0.12f)).transform;
			fist.knifePouch = KnifePouch(fist.knifePouchAttach, prefabHolder);

			GameObject mobility = Part("MobilityMesh", root.transform, "MobilityCaestus");
			mobility.AddComponent<Animator>();
			fist.mobilityMesh = mobility.AddComponent<MobilityCaestusAnim>();

			fist.crossbowMesh = Part("CrossbowMesh", root.transform, "CrossbowCaestus");
			fist.crossbow = Crossbow(root.transform, prefabHolder);

			fist.crabMesh = Part("CrabMesh", root.transform, "CrabCaestus");
			fist.crabAnchorRight = Build.Object("CrabAnchorRight", root.transform, new Vector3(0.02f, 0f, 0.05f)).transform;
			fist.crabFist = CrabFist(root.transform);
		}

		/// <summary>
		/// Every visual-only part follows one pattern: a child with the named material, switched
		/// off at once.
		/// </summary>
		static GameObject Part(string name, Transform parent, string material) {
			GameObject go = Build.Object(name, parent);
			Build.Visual(go, material);
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// Every damager is a kinematic sphere on the Player layer, flagged as a player fist. Only
		/// its type and radius differ, and it is returned inactive.
		/// </summary>
		static GameObject Damager(string name, Transform parent, DamageType type, float radius) {
			GameObject go = Build.Object(name, parent, new Vector3(0f, 0f, 0.05f));
			go.layer = LayerMask.NameToLayer("Player");
			Build.Sphere(go, radius);
			Build.Body(go, 1f).isKinematic = true;
			DamagerRigidbody damager = go.AddComponent<DamagerRigidbody>();
			damager.isPlayerFist = true;
			damager.damageType = type;
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// Builds a box 0.01 wide, 0.02 high and 0.25 long, offset sideways by x and 0.15 forward.
		/// It returns the collider, with its object inactive.
		/// </summary>
		static Collider ClawCollider(string name, Transform parent, float x) {
			GameObject go = Build.Object(name, parent, new Vector3(x, 0f, 0.15f));
			Collider collider = Build.Box(go, new Vector3(0.01f, 0.02f, 0.25f));
			go.SetActive(false);
			return collider;
		}

		/// <summary>
		/// The grapple fist is also a GrabHand. It sits next to the Grapple, its reel sound, a line
		/// renderer and the winch animator, all on one inactive object.
		/// </summary>
		static GameObject GrappleFist(Transform parent) {
			GameObject go = Build.Object("GrappleFist", parent);
			Build.Body(go, 1f).isKinematic = true;
			GrabHand hand = go.AddComponent<GrabHand>();
			hand.isPlayer = true;
			go.AddComponent<GvrAudioSource>().clip = Silent("GrappleReel");
			go.AddComponent<LineRenderer>();
			Grapple grapple = go.AddComponent<Grapple>();
			grapple.fireTransform = Build.Object("FireTransform", go.transform, new Vector3(0f, 0f, 0.1f)).transform;
			grapple.retractDamper = 50f;
			grapple.grappleAimForce = 10f;
			grapple.grappleHomeRadius = 10f;
			grapple.grappleHomeForce = 10f;
			// The head prefab is built once through Engine.Prefab: a 0.5 radius sphere on a
			// non-kinematic body of mass 1, whose GrappleHead is sticky.
			grapple.grappleHeadPrefab = Engine.Prefab("GrappleHead", head => {
				Build.Sphere(head, 0.5f);
				Build.Body(head, 1f);
				head.AddComponent<GrappleHead>().isSticky = true;
			}).GetComponent<GrappleHead>();
			GameObject visual = Build.Object("GrappleHeadVisual", go.transform, new Vector3(0f, 0f, 0.08f));
			Build.Visual(visual, "GrappleHead");
			GrappleHeadVisual headVisual = visual.AddComponent<GrappleHeadVisual>();
			headVisual.claws = new Transform[] {
				Build.Object("Claw1", visual.transform).transform,
				Build.Object("Claw2", visual.transform).transform,
				Build.Object("Claw3", visual.transform).transform
			};
			grapple.grappleHeadVisual = headVisual;
			GrappleAnimator winch = go.AddComponent<GrappleAnimator>();
			winch.grapple = grapple;
			// The winch chain starts at the grapple's fire point 0.1 m ahead. One gear and one
			// inverse gear receive ratios 30 and 45, and linkDistance is 0.5.
			winch.chainOrigin = grapple.fireTransform;
			winch.turnTransforms = new Transform[] { Build.Object("Gear", go.transform).transform };
			winch.inverseTurnTransforms = new Transform[] { Build.Object("InverseGear", go.transform).transform };
			winch.grappleToTurnRatio = 30f;
			winch.inverseRatio = 45f;
			winch.linkDistance = 0.5f;
			winch.chainMesh = new Mesh();
			winch.chainMaterial = Build.Material("GrappleChain");
			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// Three holder transforms 0.02 m apart are handed to the pouch together with prefabHolder.
		/// That holder is null when Create received none, as in the party lobby.
		/// </summary>
		static GameObject KnifePouch(Transform parent, PrefabHolder prefabHolder) {
			GameObject go = Build.Object("KnifePouch", parent);
			go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			Build.Visual(go, "KnifePouch");
			KnifePouch pouch = go.AddComponent<KnifePouch>();
			pouch.prefabHolder = prefabHolder;
			pouch.knifeHolders = new Transform[] {
				Build.Object("Holder1", go.transform, new Vector3(-0.02f, 0f, 0f)).transform,
				Build.Object("Holder2", go.transform, new Vector3(0f, 0f, 0f)).transform,
				Build.Object("Holder3", go.transform, new Vector3(0.02f, 0f, 0f)).transform
			};
			go.SetActive(false);
			return go;
		}

		static CrossbowCaestus Crossbow(Transform parent, PrefabHolder prefabHolder) {
			GameObject go = Build.Object("Crossbow", parent, new Vector3(0.03f, 0.03f, 0f));
			go.AddComponent<GvrAudioSource>().clip = Silent("CrossbowCrank");
			CrossbowCaestus crossbow = go.AddComponent<CrossbowCaestus>();
			// The left-hand mount is parented to the fist root, not the crossbow, at -0.03 to
			// mirror the crossbow's own 0.03 offset.
			crossbow.mountLeftHand = Build.Object("MountLeftHand", parent, new Vector3(-0.03f, 0.03f, 0f)).transform;
			crossbow.flipMesh = Build.Object("FlipMesh", go.transform);
			Build.Visual(crossbow.flipMesh, "Crossbow");
			crossbow.crossbowAnimator = crossbow.flipMesh.AddComponent<Animator>();
			crossbow.animGear = Build.Object("Gear", go.transform).transform;
			crossbow.fireTransform = Build.Object("FireTransform", go.transform, new Vector3(0f, 0f, 0.2f)).transform;
			GameObject crank = Build.Object("Crank", go.transform, new Vector3(0.05f, 0f, 0f));
			Build.Box(crank, new Vector3(0.03f, 0.03f, 0.06f));
			Rigidbody crankBody = Build.Body(crank, 0.2f);
			crossbow.crank = crank.AddComponent<Grabbable>();
			crossbow.crank.grabRigidbody = crankBody;
			crossbow.crank.grabWobbly = true;
			// The crank joint locks all travel and the y and z rotations. x rotation stays at the
			// ConfigurableJoint default, which is free, so the crank can only spin about x.
			crossbow.crankJoint = crank.AddComponent<ConfigurableJoint>();
			crossbow.crankJoint.xMotion = crossbow.crankJoint.yMotion = crossbow.crankJoint.zMotion = ConfigurableJointMotion.Locked;
			crossbow.crankJoint.angularYMotion = crossbow.crankJoint.angularZMotion = ConfigurableJointMotion.Locked;
			// Without a holder the bolt prefab stays unset; with one, the bolt is the Arrow found
			// under the arrow weapon prefab.
			if (prefabHolder != null) {
				crossbow.boltPrefab = prefabHolder.GetWeaponPrefab(WeaponType.Arrow).GetComponentInChildren<Arrow>();
			}
			go.SetActive(false);
			return crossbow;
		}

		static CrabCaestus CrabFist(Transform parent) {
			GameObject go = Build.Object("CrabFist", parent, new Vector3(-0.02f, 0f, 0.05f));
			Build.Body(go, 1f).isKinematic = true;
			go.AddComponent<FixedJoint>();
			CrabCaestus crab = go.AddComponent<CrabCaestus>();
			crab.isPlayer = true;
			crab.crankJointAnchorLeft = Build.Object("CrankAnchorLeft", go.transform).transform;
			crab.crankJointAnchorRight = Build.Object("CrankAnchorRight", go.transform).transform;
			crab.clawTop = Build.Object("ClawTop", go.transform, new Vector3(0f, 0.03f, 0.08f)).transform;
			crab.clawBottom = Build.Object("ClawBottom", go.transform, new Vector3(0f, -0.03f, 0.08f)).transform;
			crab.damagePoint = Build.Object("DamagePoint", go.transform, new Vector3(0f, 0f, 0.12f)).transform;
			crab.triggerTransform = Build.Object("Trigger", go.transform).transform;
			crab.cogs1 = new Transform[] { Build.Object("Cog1", go.transform).transform };
			crab.cogs2 = new Transform[] { Build.Object("Cog2", go.transform).transform };
			crab.topClaw = CrabClaw("TopClaw", crab.clawTop);
			crab.botClaw = CrabClaw("BottomClaw", crab.clawBottom);
			// Both claws are built before they are cross-linked, since each needs the other's
			// Rigidbody.
			crab.topClaw.otherClaw = crab.botClaw.GetComponent<Rigidbody>();
			crab.botClaw.otherClaw = crab.topClaw.GetComponent<Rigidbody>();
			go.SetActive(false);
			return crab;
		}

		static CrabCaestusClaw CrabClaw(string name, Transform parent) {
			GameObject go = Build.Object(name, parent);
			Build.Visual(go, "CrabClaw");
			Build.Box(go, new Vector3(0.02f, 0.01f, 0.1f));
			Build.Body(go, 0.5f);
			CrabCaestusClaw claw = go.AddComponent<CrabCaestusClaw>();
			claw.joint = go.AddComponent<ConfigurableJoint>();
			// GetComponentInParent starts at the claw anchor, which has no body, and climbs to the
			// crab fist's kinematic body, so both claws are jointed to it.
			claw.joint.connectedBody = parent.GetComponentInParent<Rigidbody>();
			return claw;
		}

		/// <summary>
		/// 4410 samples of one channel at 44100 Hz make a 0.1 s clip; no sample data is written.
		/// </summary>
		static AudioClip Silent(string name) {
			return AudioClip.Create(name, 4410, 1, 44100, false);
		}
	}
}
