/*
 * Builds the arena's PrefabHolder in code and fills it with templates made through Engine.Prefab.
 * The enemy, weapons and armour come from their own builders, while a crab, a badger, a coin and a
 * crowd person are assembled here. Several builders declare a local, assign it inside the builder
 * lambda and return it, which needs Engine.Prefab to run the lambda before it returns. Jointed
 * limbs share JointedPart, which locks a body's travel to its parent while leaving rotation free.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// The arena's PrefabHolder and the templates it holds: enemy, weapons, armour, crab, badger,
	/// knife pouch, crowd person and coin.
	/// </summary>
	public static class Prefabs {
		/// <summary>
		/// A scene object "PrefabHolder" with every field filled.
		/// </summary>
		public static PrefabHolder CreatePrefabHolder() {
			return Fill(new GameObject("PrefabHolder").AddComponent<PrefabHolder>());
		}

		/// <summary>
		/// Fills an existing holder in place and returns the same instance; the crowd person keeps
		/// a reference back to this holder.
		/// </summary>
		public static PrefabHolder Fill(PrefabHolder holder) {
			holder.enemyPrefab = EnemyPrefab.Create();
			WeaponPrefabs.Fill(holder);
			ArmorPrefabs.Fill(holder);
			holder.crabPrefab = MakeCrab();
			holder.badgerPrefab = MakeBadger();
			holder.coin = Coin();
			holder.crowdPerson = CrowdPerson(holder);
			return holder;
		}

		static GameObject Coin() {
			return Engine.Prefab("Coin", root => {
				// The coin is a light 0.1-mass body with a flat 0.6 by 0.1 by 0.6 box.
				Build.Body(root, 0.1f);
				Build.Box(root, new Vector3(0.6f, 0.1f, 0.6f));
				Build.Visual(root, "Coin");
			});
		}

		static NaziTalkingHead CrowdPerson(PrefabHolder holder) {
			// This stays null unless the builder below has run by the time Engine.Prefab returns.
			NaziTalkingHead person = null;
			Engine.Prefab("CrowdPerson", root => {
				person = root.AddComponent<NaziTalkingHead>();
				root.AddComponent<GvrAudioSource>();
				person.prefabHolder = holder;
				person.hairMaterial = Build.Material("Hair");
				// Three hair colours are listed: black, a brown of (0.5, 0.3, 0.1) and yellow.
				person.hairColors = new[] { Color.black, new Color(0.5f, 0.3f, 0.1f), Color.yellow };
				Transform head = Build.Object("Head", root.transform, new Vector3(0, 6, 0)).transform;
				Build.Visual(head.gameObject, "CrowdFace");
				person.head = head;
				person.jaw = Build.Object("Jaw", head, new Vector3(0, -1, 0.5f)).transform;
				person.jawBoneScaling = Build.Object("JawScale", head).transform;
				person.leftEye = Build.Object("EyeL", head, new Vector3(-0.5f, 0.3f, 1f)).transform;
				person.rightEye = Build.Object("EyeR", head, new Vector3(0.5f, 0.3f, 1f)).transform;
				person.leftEyelidBone = Build.Object("EyelidL", head, new Vector3(-0.5f, 0.5f, 1f)).transform;
				person.rightEyelidBone = Build.Object("EyelidR", head, new Vector3(0.5f, 0.5f, 1f)).transform;
				// Hair and beard start hidden through Hidden, while the eyebrows stay visible;
				// each array holds a single renderer.
				person.hairs = new Renderer[] { Hidden(head, "Hair", new Vector3(0, 1.2f, 0)) };
				person.eyebrows = new Renderer[] { Build.Visual(Build.Object("Eyebrows", head, new Vector3(0, 0.7f, 1f)), "Eyebrows") };
				person.beards = new Renderer[] { Hidden(head, "Beard", new Vector3(0, -1.2f, 0.8f)) };
				person.teeths = new[] { Build.Object("Teeth", person.jaw) };
				person.rightShoulderTransform = Build.Object("ShoulderR", root.transform, new Vector3(1.5f, 4, 0)).transform;
				// The throw spawn point hangs off the right shoulder, 1 up, 1 out and 0.5 forward
				// of it.
				person.throwSpawnTransform = Build.Object("ThrowSpawn", person.rightShoulderTransform, new Vector3(1, 1, 0.5f)).transform;
			});
			return person;
		}

		/// <summary>
		/// The object name doubles as the material name, so Hair and Beard get the visuals of the
		/// same name.
		/// </summary>
		static Renderer Hidden(Transform parent, string name, Vector3 pos) {
			GameObject go = Build.Object(name, parent, pos);
			Renderer r = Build.Visual(go, name);
			go.SetActive(false);
			return r;
		}

		static BadgerBouncer MakeBadger() {
			BadgerBouncer badger = null;
			Engine.Prefab("Badger", root => {
				badger = root.AddComponent<BadgerBouncer>();
				badger.straightenForce = 20f;
				badger.leapForce = 50f;
				badger.leapImpulseForce = 20f;
				badger.leapDistance = 25f;
				GameObject body = Build.Object("Body", root.transform);
				Rigidbody rb = Build.Body(body, 3f);
				Build.Box(body, new Vector3(2, 1.5f, 4));
				body.AddComponent<BadgerBody>();
				Grabbable grab = body.AddComponent<Grabbable>();
				grab.grabRigidbody = rb;
				// Grabbing goes through the body's own rigidbody, marked wobbly like the crossbow
				// crank.
				grab.grabWobbly = true;
				badger.body = rb;
				badger.grabbable = grab;
				GameObject mesh = Build.Object("Mesh", root.transform);
				badger.skinnedMesh = mesh.AddComponent<SkinnedMeshRenderer>();
				badger.skinnedMesh.sharedMesh = new Mesh();
				badger.blendShapeCount = 1;

				GameObject headGo = Build.Object("Head", body.transform, new Vector3(0, 0.3f, 2.5f));
				Build.Body(headGo, 1f);
				Build.Sphere(headGo, 0.8f);
				// The neck locks the head's travel to the body but leaves its rotation free.
				ConfigurableJoint neck = headGo.AddComponent<ConfigurableJoint>();
				neck.connectedBody = rb;
				neck.xMotion = neck.yMotion = neck.zMotion = ConfigurableJointMotion.Locked;
				headGo.AddComponent<GvrAudioSource>();
				BadgerHead head = headGo.AddComponent<BadgerHead>();
				head.jawTransform = Build.Object("Jaw", headGo.transform, new Vector3(0, -0.3f, 0.4f)).transform;
				head.biteTransform = Build.Object("Bite", headGo.transform, new Vector3(0, 0, 0.8f)).transform;
				head.speed = 200f;
				head.jointSpeed = 0.3f;
				head.biteRange = 1f;
				head.damageDelay = 0.5f;
				head.detachDelay = 4f;
				head.idleGrowlPitch = 1f;
				head.bitingGrowlPitch = 1.2f;
				head.growlIdle = Growls("GrowlIdle", 2);
				head.growlBiting = Growls("GrowlBiting", 2);
				head.growlAnticipate = Growls("GrowlAnticipate", 2);
				badger.head = head;
				GameObject eye = Build.Object("Eye", headGo.transform, new Vector3(0.3f, 0.3f, 0.6f));
				BadgerEyeTwitch twitch = eye.AddComponent<BadgerEyeTwitch>();
				twitch.twitchDelayMax = 1f;
				twitch.eyeRollSpeed = 360f;

				BadgerLegAnim walk = ScriptableObject.CreateInstance<BadgerLegAnim>();
				walk.name = "BadgerWalk";
				// One curve instance, rising from 0 at the start to 1 halfway and back to 0 at the
				// end, is shared by the upper and lower legs.
				walk.upperLegRotationM = walk.lowerLegRotationM = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
				walk.upperLegRotation0 = Quaternion.Euler(-30, 0, 0);
				walk.upperLegRotation1 = Quaternion.Euler(30, 0, 0);
				walk.lowerLegRotation0 = Quaternion.Euler(0, 0, 0);
				walk.lowerLegRotation1 = Quaternion.Euler(40, 0, 0);
				// The front leg sits at z 1.5 with phase 0 and the back leg at z -1.5 with phase
				// 0.5, both using the same BadgerWalk asset.
				badger.legs = new[] { BadgerLeg(root, rb, walk, new Vector3(0, -1, 1.5f), 0f), BadgerLeg(root, rb, walk, new Vector3(0, -1, -1.5f), 0.5f) };
			});
			return badger;
		}

		/// <summary>
		/// Clips are named name plus index, for example GrowlIdle0 and GrowlIdle1. 22050 samples at
		/// 44100 Hz make each one 0.5 s long, and no data is written.
		/// </summary>
		static AudioClip[] Growls(string name, int count) {
			AudioClip[] clips = new AudioClip[count];
			for (int i = 0; i < count; i++)
				clips[i] = AudioClip.Create(name + i, 22050, 1, 44100, false);
			return clips;
		}

		static BadgerLegWalker BadgerLeg(GameObject root, Rigidbody body, BadgerLegAnim anim, Vector3 pos, float phase) {
			// The upper segment hangs off the body at pos and the lower one 1 below the upper,
			// each jointed to the segment above it.
			Rigidbody upper = JointedPart("LegUpper", body.transform, body, pos, new Vector3(0.4f, 1, 0.4f), 0.3f);
			Rigidbody lower = JointedPart("LegLower", upper.transform, upper, new Vector3(0, -1, 0), new Vector3(0.3f, 1, 0.3f), 0.2f);
			BadgerLegWalker walker = upper.gameObject.AddComponent<BadgerLegWalker>();
			walker.anim = anim;
			walker.upperLeg = upper;
			walker.lowerLeg = lower;
			walker.phase = phase;
			walker.speed = 2f;
			walker.positionSpringActivated = 500f;
			walker.positionSpringDeactivated = 0f;
			return walker;
		}

		/// <summary>
		/// Only travel is locked, so the part can swing until a drive is set. The caller gets the
		/// body back, and CrabLeg reads its ConfigurableJoint later with GetComponent.
		/// </summary>
		static Rigidbody JointedPart(string name, Transform parent, Rigidbody to, Vector3 localPos, Vector3 size, float mass) {
			GameObject go = Build.Object(name, parent, localPos);
			Rigidbody rb = Build.Body(go, mass);
			Build.Box(go, size);
			ConfigurableJoint joint = go.AddComponent<ConfigurableJoint>();
			joint.connectedBody = to;
			joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
			joint.rotationDriveMode = RotationDriveMode.Slerp;
			return rb;
		}

		public static Crab MakeCrab() {
			Crab crab = null;
			Engine.Prefab("Crab", root => {
				crab = root.AddComponent<Crab>();
				root.AddComponent<CrabAI>().owner = crab;
				GameObject body = Build.Object("Body", root.transform, new Vector3(0, 6, 0));
				// The crab body is a 40-mass box, 10 by 3 by 8, centred 6 above the root. Its
				// relay is the one flagged damageOwner, with health 400 at modifier 1; claws get
				// 80 and legs 60, both at 0.5.
				Rigidbody rb = Build.Body(body, 40f);
				Build.Box(body, new Vector3(10, 3, 8));
				CrabDamageRelay shell = body.AddComponent<CrabDamageRelay>();
				shell.damageOwner = true;
				shell.health = 400f;
				shell.healthDamageMod = 1f;
				shell.shellPieces = new List<DamageableShieldChunk>();
				crab.body = rb;
				GameObject mesh = Build.Object("Mesh", root.transform);
				crab.meshRenderer = mesh.AddComponent<SkinnedMeshRenderer>();
				crab.meshRenderer.sharedMesh = new Mesh();

				GameObject seatGo = Build.Object("Seat", body.transform, new Vector3(0, 2, 0));
				Rigidbody seatBody = Build.Body(seatGo, 2f);
				Build.Box(seatGo, new Vector3(4, 1, 3));
				// The seat is fixed to the body and stays a dynamic body; its spawn point is 1
				// above it.
				seatGo.AddComponent<FixedJoint>().connectedBody = rb;
				ShoulderSeatArmorPiece seat = seatGo.AddComponent<ShoulderSeatArmorPiece>();
				seat.health = 1000f;
				seat.colliders = new List<Collider>();
				seat.spawnPos = Build.Object("SpawnPos", seatGo.transform, new Vector3(0, 1, 0)).transform;
				seatBody.isKinematic = false;
				crab.seat = seat;

				// side -1 puts the left claw at x -4 and side 1 the right claw at x 4, both 5
				// forward. Each rein is parented to its claw.
				crab.leftClaw = Claw(body.transform, rb, -1f);
				crab.rightClaw = Claw(body.transform, rb, 1f);
				crab.leftRein = Rein(crab.leftClaw.transform);
				crab.rightRein = Rein(crab.rightClaw.transform);
				// Only two legs are built, one per side.
				crab.legs = new List<CrabLegMuscleControl> { CrabLeg(root, body.transform, rb, -1f), CrabLeg(root, body.transform, rb, 1f) };
			});
			return crab;
		}

		static CrabClaw Claw(Transform body, Rigidbody bodyRb, float side) {
			// Each claw is a 4-mass box, 2 by 2 by 4, with a cut damager whose
			// minimumDamageVelocity is 8.
			Rigidbody arm = JointedPart(side < 0 ? "ClawL" : "ClawR", body, bodyRb, new Vector3(4 * side, 0, 5), new Vector3(2, 2, 4), 4f);
			CrabDamageRelay relay = arm.gameObject.AddComponent<CrabDamageRelay>();
			relay.health = 80f;
			relay.healthDamageMod = 0.5f;
			relay.shellPieces = new List<DamageableShieldChunk>();
			CrabClaw claw = arm.gameObject.AddComponent<CrabClaw>();
			claw.clawBottom = Build.Object("ClawBottom", arm.transform, new Vector3(0, -0.5f, 1.5f)).transform;
			claw.clawRotOpen = 40f;
			claw.clawRotClosed = 0f;
			claw.insides = Build.Visual(Build.Object("Insides", arm.transform), "CrabInsides");
			DamagerRigidbody damager = arm.gameObject.AddComponent<DamagerRigidbody>();
			damager.damageType = DamageType.Cut;
			damager.isDamaging = true;
			damager.minimumDamageVelocity = 8f;
			return claw;
		}

		static CrabReinAnim Rein(Transform claw) {
			GameObject go = Build.Object("Rein", claw);
			CrabReinAnim rein = go.AddComponent<CrabReinAnim>();
			rein.mesh = new Mesh();
			rein.material = Build.Material("Rein");
			rein.midPoints = 4;
			rein.reinAnchor = Build.Object("ReinAnchor", go.transform).transform;
			return rein;
		}

		static CrabLegMuscleControl CrabLeg(GameObject root, Transform body, Rigidbody bodyRb, float side) {
			Rigidbody upper = JointedPart("LegUpper", body, bodyRb, new Vector3(5 * side, 0, -1), new Vector3(3, 1, 1), 3f);
			Rigidbody lower = JointedPart("LegLower", upper.transform, upper, new Vector3(2 * side, -3, 0), new Vector3(1, 4, 1), 2f);
			CrabDamageRelay relay = upper.gameObject.AddComponent<CrabDamageRelay>();
			relay.health = 60f;
			relay.healthDamageMod = 0.5f;
			relay.shellPieces = new List<DamageableShieldChunk>();
			CrabLegMuscleControl leg = upper.gameObject.AddComponent<CrabLegMuscleControl>();
			// The follow rig mirrors the physical leg: the hip sits where the upper segment does,
			// the knee 2 out to the side, and the foot 6 below the knee.
			Transform hip = Build.Object("LegRig", body, new Vector3(5 * side, 0, -1)).transform;
			leg.upperFollowTransform = hip;
			leg.lowerFollowTransform = Build.Object("Knee", hip, new Vector3(2 * side, 0, 0)).transform;
			leg.ikHand = Build.Object("Foot", leg.lowerFollowTransform, new Vector3(0, -6, 0)).transform;
			leg.upperMuscle = upper.GetComponent<ConfigurableJoint>();
			leg.lowerMuscle = lower.GetComponent<ConfigurableJoint>();
			leg.targetsAreRelativeTo = body;
			leg.neutralPos = new Vector3(7 * side, -6, -1);
			// The target is placed at body.TransformPoint(neutralPos), given as a position under
			// root. For the right leg, (7, -6, -1) from a body 6 above an unmoved root works out
			// to (7, 0, -1).
			leg.targetTransform = Build.Object("LegTarget", root.transform, body.TransformPoint(leg.neutralPos)).transform;
			// The sticky foot sits on the lower segment with a down force of 200.
			leg.floorSticky = lower.gameObject.AddComponent<FloorSticky>();
			leg.floorSticky.downForce = 200f;
			return leg;
		}
	}
}
