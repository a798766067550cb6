/*
 * Assembles the enemy ragdoll prefab in code. Create hands BuildEnemy to Engine.Prefab. BuildEnemy
 * stacks box limbs from the pelvis up to the head, then adds arms and legs, storing each one on
 * the Enemy component. Every limb comes from Limb, which adds a rigidbody, a position-locked slerp
 * joint to its parent, a damage relay, a Choppable and a Grabbable. Children then links the
 * Choppables into a tree, so a cut knows what hangs below it. Arm and Leg each drive their limbs
 * through an IKMuscleChain that follows a rig of empty transforms.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// The gladiator ragdoll template: a jointed body about 18 units tall facing +z, its muscle
	/// chains and follow rigs, the AI with its action clips, head (and the gibs it bursts into), voice,
	/// eyes, jaw and heart.
	/// </summary>
	public static class EnemyPrefab {
		/// <summary>
		/// Layer index given to every limb object. BuildEnemy sets it before the first Limb call,
		/// which reads it.
		/// </summary>
		static int character;

		public static Enemy Create() {
			// Passes BuildEnemy as the builder for the "Enemy" prefab and returns the Enemy
			// component on the object Engine.Prefab gives back.
			return Engine.Prefab("Enemy", BuildEnemy).GetComponent<Enemy>();
		}

		static void BuildEnemy(GameObject root) {
			// Must come first, because every Limb call below copies this value into its object's
			// layer.
			character = LayerMask.NameToLayer("Character");
			Enemy enemy = root.AddComponent<Enemy>();
			EnemyAI ai = root.AddComponent<EnemyAI>();
			ai.attackCooldown = 2f;

			GameObject bodyMesh = Build.Object("Body", root.transform);
			SkinnedMeshRenderer skin = bodyMesh.AddComponent<SkinnedMeshRenderer>();
			skin.sharedMesh = new Mesh();
			skin.sharedMaterial = Build.Material("GladiatorSkin");
			CharacterDamageDisplay damageDisplay = bodyMesh.AddComponent<CharacterDamageDisplay>();
			// The damage blend texture is 64 by 64.
			damageDisplay.blendTexWidth = damageDisplay.blendTexHeight = 64;
			damageDisplay.UVToWorldScale = 1f;
			enemy.meshRenderer = skin;
			enemy.pinataMaterial = Build.Material("Pinata");
			enemy.pinataSkeletonMaterial = Build.Material("PinataSkeleton");
			enemy.pinataMaterialBerserker = Build.Material("PinataBerserker");
			enemy.berserkerSkinMaterial = Build.Material("BerserkerSkin");
			enemy.giantMaterial = Build.Material("GiantSkin");
			enemy.mitchMaterial = Build.Material("MitchSkin");
			enemy.pinataMesh = new Mesh();
			enemy.giantMesh = new Mesh();
			enemy.mitchMesh = new Mesh();
			enemy.footHighFriction = new PhysicMaterial();
			enemy.footNoFriction = new PhysicMaterial();
			enemy.jointDamper = 50f;
			enemy.balanceThreshhold = 3f;
			enemy.balanceToppleThreshold = 8f;

			// Limb positions are world heights: pelvis 9, lower chest 11, chest 13.5, head 17.
			// Only the pelvis has no parent limb, so it gets no joint and is the root of the chop
			// tree. The torso pieces pass snap 0, which gives them a chop threshold of 0. The head
			// passes snap 4, which gives 40.
			SeverableLimb pelvis = Limb<SeverableLimb>("Pelvis", root.transform, null, new Vector3(0, 9, 0), new Vector3(4, 2, 2.5f), 10f, 1f, 0f);
			SeverableLimb lowerChest = Limb<SeverableLimb>("LowerChest", pelvis.transform, pelvis, new Vector3(0, 11, 0), new Vector3(4, 2, 2.5f), 8f, 1f, 0f);
			SeverableLimb chest = Limb<SeverableLimb>("Chest", lowerChest.transform, lowerChest, new Vector3(0, 13.5f, 0), new Vector3(5, 3, 3), 10f, 1f, 0f);
			Head head = Limb<Head>("Head", chest.transform, chest, new Vector3(0, 17, 0), new Vector3(3, 3, 3), 4f, 2f, 4f);
			enemy.pelvis = pelvis;
			enemy.lowerChest = lowerChest;
			enemy.chest = chest;
			enemy.head = head;
			// Limb sets both chop flags true, so these overrides must come after it. The lower
			// chest ends up choppable only by heavy hits and kills the enemy when severed. The
			// pelvis and chest cannot be chopped at all.
			lowerChest.killOwnerOnSever = true;
			lowerChest.GetComponent<Choppable>().canBeChoppedByHeavy = true;
			pelvis.GetComponent<Choppable>().canBeChopped = chest.GetComponent<Choppable>().canBeChopped = false;
			pelvis.GetComponent<Choppable>().canBeChoppedByHeavy = chest.GetComponent<Choppable>().canBeChoppedByHeavy = false;
			lowerChest.GetComponent<Choppable>().canBeChopped = false;
			enemy.hammerSpawn = Build.Object("HammerSpawn", chest.transform, new Vector3(0, -2, 6)).transform;

			// The desired height of 9 matches the pelvis's starting height of 9.
			CharacterMaintainHeight height = pelvis.gameObject.AddComponent<CharacterMaintainHeight>();
			height.desiredHeight = 9f;
			height.pullUpForce = 40f;
			enemy.characterMaintainHeight = height;
			// Both torso pieces get the same upright settings, but only the chest hovers above the
			// feet.
			Upright(pelvis.gameObject, false);
			Upright(chest.gameObject, true);

			// Must run before the next line, which reads the skull renderer that BuildHead
			// creates.
			BuildHead(head, chest);
			enemy.skeletonMaterial = head.skullRenderer.sharedMaterial;
			enemy.stunnedIndicators = new[] { StunStars(head) };
			BuildHeart(chest);

			// Both spine joints are driven from the chest, with targets taken relative to the
			// pelvis.
			SpineMuscleChain spine = chest.gameObject.AddComponent<SpineMuscleChain>();
			spine.upperMuscle = chest.GetComponent<ConfigurableJoint>();
			spine.lowerMuscle = lowerChest.GetComponent<ConfigurableJoint>();
			spine.targetsAreRelativeTo = pelvis.transform;
			spine.massScale = 1f;
			enemy.spineMuscle = spine;

			// Side 1 builds the right arm and -1 the left. The two fists point at each other, and
			// the right one is the main fist.
			FisticuffFist rightFist = Arm(enemy, root, chest, 1f);
			FisticuffFist leftFist = Arm(enemy, root, chest, -1f);
			rightFist.otherFist = leftFist;
			leftFist.otherFist = rightFist;
			rightFist.isMainFist = true;
			Leg(enemy, root, pelvis, 1f);
			Leg(enemy, root, pelvis, -1f);
			// These calls must follow Arm and Leg, because they read the thigh and upper-arm
			// fields those calls fill. Before that, the fields would still be null. Each call
			// replaces the limb's whole children array.
			Children(pelvis, lowerChest, enemy.leftThigh, enemy.rightThigh);
			Children(lowerChest, chest);
			Children(chest, head, enemy.leftUpperArm, enemy.rightUpperArm);

			// The crosshair sits at height 22, above the head at 17.
			GameObject crosshair = Build.Object("Crosshair", root.transform, new Vector3(0, 22, 0));
			Build.Visual(Build.Object("Mesh", crosshair.transform), "Crosshair");
			ai.crosshair = crosshair;
			GameObject highlight = Build.Object("SelectedHighlight", root.transform, new Vector3(0, 1.25f, 0));
			Build.Visual(Build.Object("Mesh", highlight.transform), "SelectionHighlight");
			ai.selectedHighlight = highlight;

			// Built last, after every limb and muscle field on the enemy has been set.
			ai.clipHolder = EnemyClips.Build(enemy, root.transform);
		}

		/// <summary>
		/// Builds one ragdoll box, attaches it to its parent limb's rigidbody when one is given,
		/// and adds the relay, chop and grab components. snap sets both the limb's snap distance
		/// and whether its relay has a chop threshold.
		/// </summary>
		static T Limb<T>(string name, Transform parent, SeverableLimb parentLimb, Vector3 pos, Vector3 size, float mass, float damageMod, float snap) where T : SeverableLimb {
			GameObject go = Build.Object(name, parent);
			// Sets the world position, so the positions passed in are world coordinates, not
			// offsets from the parent.
			go.transform.position = pos;
			go.layer = character;
			Rigidbody rb = Build.Body(go, mass);
			rb.drag = 0.5f;
			BoxCollider box = Build.Box(go, size);
			// All three axes of linear motion are locked, so the joint only turns. A slerp drive
			// with spring 5000 and damper 50 pulls it toward its target rotation.
			if (parentLimb != null) {
				ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
				joint.connectedBody = parentLimb.GetComponent<Rigidbody>();
				joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
				joint.rotationDriveMode = RotationDriveMode.Slerp;
				JointDrive drive = joint.slerpDrive;
				drive.positionSpring = 5000f;
				drive.positionDamper = 50f;
				joint.slerpDrive = drive;
			}
			T limb = go.AddComponent<T>();
			limb.rigidbody = rb;
			limb.collider = box;
			// For the pelvis no joint is added here, so this picks up whatever Joint the object
			// already has.
			limb.severJoint = go.GetComponent<Joint>();
			limb.parentLimb = parentLimb;
			limb.snapDistance = snap;
			// Only fists get a FistDamageRelay. Arm later looks that component up by that exact
			// type.
			DamageRelay relay = typeof(T) == typeof(FisticuffFist) ? go.AddComponent<FistDamageRelay>() : go.AddComponent<DamageRelay>();
			relay.healthDamageMod = damageMod;
			// Any positive snap gives a threshold of 40. Snap 0 gives 0.
			relay.chopThreshhold = snap > 0f ? 40f : 0f;
			Choppable choppable = go.AddComponent<Choppable>();
			choppable.canBeChopped = choppable.canBeChoppedByHeavy = true;
			choppable.parentBoneTransform = parent;
			// The stump sits on the parent limb, the side that stays on the body after this limb
			// is cut.
			if (parentLimb != null)
				choppable.parentSpurter = Spurter(parentLimb.transform);
			Grabbable grab = go.AddComponent<Grabbable>();
			grab.isLimb = true;
			grab.grabWobbly = true;
			grab.grabRigidbody = rb;
			return limb;
		}

		/// <summary>
		/// Collects the children's Choppable components into the parent's Choppable children array,
		/// in the order they are passed. This overwrites any earlier array rather than adding to
		/// it.
		/// </summary>
		static void Children(SeverableLimb limb, params SeverableLimb[] children) {
			List<Choppable> list = new List<Choppable>();
			foreach (SeverableLimb child in children)
				list.Add(child.GetComponent<Choppable>());
			limb.GetComponent<Choppable>().children = list.ToArray();
		}

		/// <summary>
		/// One triangle mesh, created on first use and shared by every stump.
		/// </summary>
		static Mesh stumpMesh;

		/// <summary>
		/// The stump on the body side of a cut: hidden until ChopScript shows it.
		/// </summary>
		static MeshBloodSpurter Spurter(Transform on) {
			if (stumpMesh == null) {
				stumpMesh = new Mesh();
				stumpMesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward };
				stumpMesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up };
				stumpMesh.triangles = new[] { 0, 1, 2 };
			}
			GameObject go = Build.Object("Stump", on);
			go.AddComponent<SkinnedMeshRenderer>().sharedMesh = stumpMesh;
			MeshBloodSpurter spurter = go.AddComponent<MeshBloodSpurter>();
			spurter.attachedTo = on;
			// Starts inactive, so nothing shows until the stump is switched on.
			go.SetActive(false);
			return spurter;
		}

		/// <summary>
		/// Every upright component gets the same force, offset, angle and damping values. Only the
		/// hover flag differs between callers.
		/// </summary>
		static void Upright(GameObject go, bool hover) {
			CharacterUpright upright = go.AddComponent<CharacterUpright>();
			upright.uprightForce = 200f;
			upright.uprightOffset = 10f;
			upright.maxAngularOffset = 45f;
			upright.dampAngle = 30f;
			upright.hoverAboveFeet = hover;
			upright.hoverForce = 20f;
			upright.hoverDamper = 5f;
		}

		/// <summary>
		/// Marks the head as fatal to sever and able to gib. It then builds the skull, jaw, teeth,
		/// moustache, eyelids, eyes and voice as children of the head.
		/// </summary>
		static void BuildHead(Head head, SeverableLimb chest) {
			head.isHead = true;
			head.killOwnerOnSever = true;
			DamageRelay relay = head.GetComponent<DamageRelay>();
			relay.isHead = true;
			relay.vomitOnDamage = true;
			relay.canGib = true;
			// Gibbing is allowed once health drops to the cutoff of -40.
			relay.gibHealthCutoff = -40f;
			// Two gib prefabs, one normal and one pinata, differing only in material.
			relay.gibHolderPrefab = Gibs("HeadGibs", "Gib");
			relay.gibHolderPinata = Gibs("HeadGibsPinata", "GibPinata");
			Transform t = head.transform;
			GameObject skull = Build.Object("Skull", t);
			head.skull = skull;
			head.skullRenderer = Build.Visual(skull, "Skull");
			head.shatteredSkull = Build.Object("ShatteredSkull", t);
			// The shattered skull starts hidden beside the intact one.
			head.shatteredSkull.SetActive(false);
			head.skullAttachPoint = Build.Object("SkullAttach", t).transform;
			// This attach point is parented to the chest, not the head, so it stays on the body.
			head.jawAttachPoint = Build.Object("JawAttach", chest.transform, new Vector3(0, 2, 0.5f)).transform;
			GameObject jaw = Build.Object("Jaw", t, new Vector3(0, -1, 0.8f));
			Rigidbody jawBody = Build.Body(jaw, 0.5f);
			// The jaw is kinematic, so physics does not move it. The voice moves it by its
			// transform.
			jawBody.isKinematic = true;
			head.jawBone = jaw;
			head.jawRigidbody = jawBody;
			head.teeth = new List<GameObject>();
			for (int i = 0; i < 4; i++) {
				// Four teeth spaced 0.2 apart: x is -0.3, -0.1, 0.1 and 0.3.
				GameObject tooth = Build.Object("Tooth" + i, jaw.transform, new Vector3(-0.3f + i * 0.2f, 0.2f, 0.3f));
				Build.Visual(tooth, "Tooth");
				head.teeth.Add(tooth);
			}
			head.moustache = Build.Object("Moustache", t, new Vector3(0, -0.4f, 1.4f));
			head.moustache.SetActive(false);
			head.leftEyelidBone = Build.Object("EyelidL", t, new Vector3(-0.5f, 0.4f, 1.3f)).transform;
			head.rightEyelidBone = Build.Object("EyelidR", t, new Vector3(0.5f, 0.4f, 1.3f)).transform;
			// Each eye sits 0.5 to either side, and the holder transform is passed back through
			// the out field.
			head.leftEye = MakeEye(head, "L", -0.5f, out head.leftEyeHolder);
			head.rightEye = MakeEye(head, "R", 0.5f, out head.rightEyeHolder);

			// The audio source is added before the Voice component on the same head object.
			head.gameObject.AddComponent<GvrAudioSource>();
			Voice voice = head.gameObject.AddComponent<Voice>();
			voice.soundHolder = LansaTor.SoundController.VoiceSounds;
			voice.jawTransform = jaw.transform;
			voice.jawMoveScale = 20f;
			voice.bloodVomitTransform = Build.Object("Mouth", t, new Vector3(0, -0.8f, 1.5f)).transform;
		}

		/// <summary>
		/// Two stars circling above the head, hidden until the enemy is stunned or dazed.
		/// </summary>
		static StunnedIndicator StunStars(Head head) {
			GameObject go = Build.Object("StunnedIndicator", head.transform, new Vector3(0, 3, 0));
			StunnedIndicator indicator = go.AddComponent<StunnedIndicator>();
			indicator.rotSpeed = 180f;
			indicator.wobbleAmount = 0.3f;
			indicator.wobbleSpeed = 4f;
			indicator.starRotSpeed = 360f;
			indicator.stars = new GameObject[2];
			for (int i = 0; i < 2; i++) {
				// With i*3-1.5 the two stars sit at x -1.5 and 1.5, orbiting the head.
				indicator.stars[i] = Build.Object("Star" + i, go.transform, new Vector3(i * 3 - 1.5f, 0, 0));
				TrailRenderer trail = indicator.stars[i].AddComponent<TrailRenderer>();
				trail.sharedMaterial = Build.Material("StunStar");
				// A trail time of 0 gives each star a trail with no length.
				trail.time = 0f;
			}
			// Scaled to zero and deactivated, so it shows nothing until switched on.
			go.transform.localScale = Vector3.zero;
			go.SetActive(false);
			return indicator;
		}

		/// <summary>
		/// Builds a holder at the given x in front of the head, with a kinematic eye body jointed
		/// to the head.
		/// </summary>
		static Eye MakeEye(Head head, string side, float x, out Transform holder) {
			holder = Build.Object("EyeHolder" + side, head.transform, new Vector3(x, 0.2f, 1.2f)).transform;
			GameObject go = Build.Object("Eye" + side, holder);
			Rigidbody rb = Build.Body(go, 0.1f);
			rb.isKinematic = true;
			// The eye's sphere collider is disabled as soon as it is built.
			Build.Sphere(go, 0.3f).enabled = false;
			ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
			joint.connectedBody = head.GetComponent<Rigidbody>();
			Eye eye = go.AddComponent<Eye>();
			eye.mesh = Build.Object("Mesh", go.transform);
			Build.Visual(eye.mesh, "Eye");
			eye.stringer = Build.Object("Stringer", go.transform);
			eye.stringer.SetActive(false);
			return eye;
		}

		static void BuildHeart(SeverableLimb chest) {
			GameObject go = Build.Object("Heart", chest.transform, new Vector3(-0.8f, 0.5f, 0.5f));
			// A separate layer from the limbs, whose layer is Character.
			go.layer = LayerMask.NameToLayer("DontCollideWithCharacter");
			// A trigger sphere, so the heart detects overlaps without pushing the chest.
			Build.Sphere(go, 0.6f).isTrigger = true;
			Heart heart = go.AddComponent<Heart>();
			// The heart has a Grabbable, but it starts out not grabbable.
			go.AddComponent<Grabbable>().isCurrentlyGrabbale = false;
			heart.meshStandard = Build.Object("HeartMesh", go.transform);
			Build.Visual(heart.meshStandard, "Heart");
			heart.meshPinata = Build.Object("HeartPinata", go.transform);
			Build.Visual(heart.meshPinata, "HeartPinata");
			// The pinata heart mesh starts hidden. The standard mesh shows.
			heart.meshPinata.SetActive(false);
			heart.spurtPoints = new[] { Build.Object("Spurt", go.transform, new Vector3(0, 0.6f, 0)).transform };
			heart.removalBloodSpurtParticles = Build.Object("RemovalBloodSpurt", go.transform).AddComponent<ParticleSystem>();
			heart.removalCandySpurtParticles = Build.Object("RemovalCandySpurt", go.transform).AddComponent<ParticleSystem>();
		}

		/// <summary>
		/// The pieces a burst head flies apart into: a few loose bodies that its GibHolder throws.
		/// </summary>
		static GibHolder Gibs(string name, string material) {
			return Engine.Prefab(name, root => {
				root.AddComponent<GibHolder>();
				for (int i = 0; i < 4; i++) {
					// Integer division lays the four gibs out in a 2 by 2 grid 1.2 apart: i=0
					// (-0.6,-0.6), i=1 (0.6,-0.6), i=2 (-0.6,0.6), i=3 (0.6,0.6).
					GameObject piece = Build.Object("Gib" + i, root.transform, new Vector3((i % 2 - 0.5f) * 1.2f, (i / 2 - 0.5f) * 1.2f, 0));
					Build.Sphere(piece, 0.5f);
					Build.Visual(piece, material);
					piece.AddComponent<Gib>().rigidbody = Build.Body(piece, 0.3f);
				}
			}).GetComponent<GibHolder>();
		}

		/// <summary>
		/// side 1 is the right arm, -1 the left one.
		/// </summary>
		static FisticuffFist Arm(Enemy enemy, GameObject root, SeverableLimb chest, float side) {
			bool right = side > 0f;
			string s = right ? "R" : "L";
			// side mirrors x, so the arm hangs at x 3.5 or -3.5. The upper arm, lower arm and fist
			// start at heights 13, 10 and 7.5.
			SeverableLimb upper = Limb<SeverableLimb>("UpperArm" + s, chest.transform, chest, new Vector3(3.5f * side, 13, 0), new Vector3(1.2f, 3, 1.2f), 3f, 0.75f, 3f);
			SeverableLimb lower = Limb<SeverableLimb>("LowerArm" + s, upper.transform, upper, new Vector3(3.5f * side, 10, 0), new Vector3(1.1f, 3, 1.1f), 2f, 0.5f, 3f);
			FisticuffFist fist = Limb<FisticuffFist>("Fist" + s, lower.transform, lower, new Vector3(3.5f * side, 7.5f, 0), new Vector3(1.2f, 1.2f, 1.2f), 1.5f, 0.3f, 3f);
			Children(upper, lower);
			Children(lower, fist);
			fist.isLeftHand = !right;
			fist.upperArm = upper;
			fist.lowerArm = lower;
			// Fists ignore Fist-type damage.
			fist.GetComponent<FistDamageRelay>().immuneToDamageTypes = new[] { DamageType.Fist };
			DamagerRigidbody damager = fist.gameObject.AddComponent<DamagerRigidbody>();
			damager.damageType = DamageType.Punch;
			// A fist deals Punch damage only when moving at 10 or faster.
			damager.minimumDamageVelocity = 10f;
			GrabHand hand = fist.gameObject.AddComponent<GrabHand>();
			hand.anchorPoint = Build.Object("Anchor", fist.transform, new Vector3(0, -0.3f, 0.3f)).transform;
			fist.gameObject.AddComponent<TestGrabJoint>();
			// Guard and weapon targets are parented to the chest, so they move with the torso.
			fist.targetTransform = Build.Object("FistGuard" + s, chest.transform, new Vector3(2.5f * side, -2.5f, 6f)).transform;
			fist.weaponTargetTransForm = Build.Object("FistWeapon" + s, chest.transform, new Vector3(3f * side, -1.5f, 7f)).transform;

			IKMuscleChain chain = upper.gameObject.AddComponent<IKMuscleChain>();
			Transform shoulder = Build.Object("ArmRig" + s, chest.transform, new Vector3(3.5f * side, 1f, 0)).transform;
			Transform elbow = Build.Object("Elbow", shoulder, new Vector3(0, -3, 0)).transform;
			chain.upperFollowTransform = shoulder;
			chain.lowerFollowTransform = elbow;
			chain.ikHand = Build.Object("Hand", elbow, new Vector3(0, -3, 0)).transform;
			// The IK target starts under the root at the fist's built position, so the arm begins
			// at rest.
			chain.targetTransform = Build.Object("ArmTarget" + s, root.transform, fist.transform.position).transform;
			chain.hand = fist.transform;
			chain.upperMuscle = upper.GetComponent<ConfigurableJoint>();
			chain.lowerMuscle = lower.GetComponent<ConfigurableJoint>();
			chain.targetsAreRelativeTo = chest.transform;
			fist.IKchain = chain;
			// Cutting off the upper arm disables its IK chain.
			upper.disableComponentsOnSever = new MonoBehaviour[] { chain };

			if (right) {
				enemy.rightUpperArm = upper;
				enemy.rightLowerArm = lower;
				enemy.rightFist = fist;
				enemy.rightArmMuscle = chain;
			} else {
				enemy.leftUpperArm = upper;
				enemy.leftLowerArm = lower;
				enemy.leftFist = fist;
				enemy.leftArmMuscle = chain;
			}
			return fist;
		}

		/// <summary>
		/// Same pattern as Arm, with side 1 for the right leg and -1 for the left. The thigh, shin
		/// and foot start at heights 6.5, 3 and 0.5.
		/// </summary>
		static void Leg(Enemy enemy, GameObject root, SeverableLimb pelvis, float side) {
			bool right = side > 0f;
			string s = right ? "R" : "L";
			SeverableLimb thigh = Limb<SeverableLimb>("Thigh" + s, pelvis.transform, pelvis, new Vector3(1.2f * side, 6.5f, 0), new Vector3(1.5f, 3.5f, 1.5f), 5f, 0.75f, 3f);
			Shin shin = Limb<Shin>("Shin" + s, thigh.transform, thigh, new Vector3(1.2f * side, 3, 0), new Vector3(1.3f, 3.5f, 1.3f), 4f, 0.5f, 3f);
			SeverableFoot foot = Limb<SeverableFoot>("Foot" + s, shin.transform, shin, new Vector3(1.2f * side, 0.5f, 0.5f), new Vector3(1.2f, 1, 2.5f), 2f, 0.3f, 3f);
			Children(thigh, shin);
			Children(shin, foot);
			// Feet start on the high-friction material. The enemy also holds a no-friction
			// material.
			foot.collider.material = enemy.footHighFriction;
			foot.gameObject.AddComponent<FootCollisionTracker>();
			foot.gameObject.AddComponent<FootStepSound>().soundEffectName = "FootStep";

			IKMuscleChain chain = thigh.gameObject.AddComponent<IKMuscleChain>();
			Transform hip = Build.Object("LegRig" + s, pelvis.transform, new Vector3(1.2f * side, -0.5f, 0)).transform;
			Transform knee = Build.Object("Knee", hip, new Vector3(0, -3.5f, 0)).transform;
			chain.upperFollowTransform = hip;
			chain.lowerFollowTransform = knee;
			chain.ikHand = Build.Object("Ankle", knee, new Vector3(0, -3.5f, 0)).transform;
			// The IK target starts under the root at the foot's built position.
			chain.targetTransform = Build.Object("LegTarget" + s, root.transform, foot.transform.position).transform;
			chain.hand = foot.transform;
			chain.upperMuscle = thigh.GetComponent<ConfigurableJoint>();
			chain.lowerMuscle = shin.GetComponent<ConfigurableJoint>();
			chain.targetsAreRelativeTo = pelvis.transform;
			// Cutting off the thigh disables the leg's IK chain.
			thigh.disableComponentsOnSever = new MonoBehaviour[] { chain };

			if (right) {
				enemy.rightThigh = thigh;
				enemy.rightShin = shin;
				enemy.rightFoot = foot;
				enemy.rightLegMuscle = chain;
			} else {
				enemy.leftThigh = thigh;
				enemy.leftShin = shin;
				enemy.leftFoot = foot;
				enemy.leftLegMuscle = chain;
			}
		}
	}
}
