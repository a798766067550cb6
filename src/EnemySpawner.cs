/*
 * Builds a fully equipped enemy from an EnemySetupInfo: an optional crab mount, a scaled body,
 * armor on each flagged limb, and hand weapons held through TestGrabJoint; giants also get a
 * shoulder lackey spawned by a recursive call. The body is first created as a child of a temporary
 * scaled spacer, so its whole hierarchy takes the setup scale. It is then unparented and the
 * spacer is destroyed. Difficulty from Options.Instance raises speed, and endless or party mode
 * adds a DespawnTracker to most weapons. Crab riders and giant lackeys take their setup from
 * shoulderLackeyESIHolder.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour {
	/// <summary>
	/// Source of every body, armor, weapon, seat and crab prefab used here.
	/// </summary>
	public PrefabHolder prefabHolder;
	/// <summary>
	/// Setup infos for riders: element 0 builds the lackey on a giant's shoulder and element 1 the
	/// rider of a crab, so both indices must exist once either case occurs.
	/// </summary>
	public EnemySetupInfoHolder shoulderLackeyESIHolder;

	/// <summary>
	/// Spawns one enemy at pos and rot and returns it. isLackeyFor is the AI of the enemy this one
	/// serves, or null, and here it only affects the helmet choice. The giant case calls this
	/// method again for its lackey, passing the giant's AI.
	/// </summary>
	public Enemy SpawnEnemy(EnemySetupInfo esi, Vector3 pos, Quaternion rot, EnemyAI isLackeyFor) {

		Crab crab = null;
		//setup crab mount
		if (esi.type == SpecialEnemyType.Crab) {
			// The crab goes at the requested spot, then the setup, position and rotation are
			// swapped for the rider's and the crab seat's. Everything below therefore builds the
			// rider, not the caller's setup.
			crab = Instantiate (prefabHolder.crabPrefab, pos, rot);
			esi = shoulderLackeyESIHolder.esis [1];
			pos = crab.seat.spawnPos.position;
			rot = crab.seat.spawnPos.rotation;
		}

		//spawn object to encapsulate guy so that proportions change well
		GameObject spacer = new GameObject ();
		//a little default to make the scaling code easier
		if (esi.scale == 0)
			esi.scale = 1;
		// The spacer carries the scale: with esi.scale 1.5, the body created under it at the same
		// pose ends up 1.5 times normal size. An unset scale of 0 was turned into 1 just above so
		// the body is never collapsed to nothing.
		spacer.transform.position = pos;
		spacer.transform.rotation = rot;
		spacer.transform.localScale = Vector3.one * esi.scale;

		//spawn enemy and move it inside spacer
		Enemy spawned = Instantiate (prefabHolder.enemyPrefab, pos, rot, spacer.transform);
		// speedBonus adds to a base of 1, so 0 keeps normal speed.
		spawned.speedMod = 1 + esi.speedBonus;
		if (esi.scale != 0)
			spawned.scale = esi.scale;
		else
			spawned.scale = 1;
		// Example: speedBonus 0.5 gives 1.5, which Hard makes 2.25 and Nightmare makes 3.0.
		// speedBonus 1 on Hard gives 3, clamped to 2.5.
		if (Options.Instance.difficulty == GameDifficulty.Hard)
			spawned.speedMod = Mathf.Clamp (spawned.speedMod*1.5f, 0.1f, 2.5f);
		if (Options.Instance.difficulty == GameDifficulty.Nightmare)
			spawned.speedMod = Mathf.Clamp (spawned.speedMod*2f, 0.1f, 6f);
		// Each flagged armor piece below follows one pattern. The prefab comes from the piece type
		// plus esi.armorType. It is instantiated under the limb with worldPositionStays false, so
		// it sits at the limb's local origin and follows its pose. It is then linked both ways
		// through armoredTo and the limb's armorPiece.
		spawned.CombatDelay = esi.combatDelay;

		//give it armor
		if (esi.helmet) {
			// This is the default helmet; the switch below replaces it for special types.
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.helmet, esi.armorType);
			//special helmets for specific enemies
			SpecialEnemyType realType = esi.type;
			// A Standard lackey wears the helmet of the enemy it serves. For example, a Standard
			// lackey spawned with isLackeyFor whose guy.type is Berserker gets the berserker
			// helmet.
			if (isLackeyFor != null && realType == SpecialEnemyType.Standard)
				realType = isLackeyFor.guy.type;
			switch (realType) {
			case SpecialEnemyType.Berserker:
				prefab = prefabHolder.berserkerHelmetPrefab;
				break;
			case SpecialEnemyType.Achilles:
				prefab = prefabHolder.achillesHelmetPrefab;
				break;
			case SpecialEnemyType.Fencer:
				prefab = prefabHolder.fencerHelmetPrefab;
				break;
			case SpecialEnemyType.Mountain:
				prefab = prefabHolder.mountainHelmetPrefab;
				break;
			case SpecialEnemyType.Defender:
				prefab = prefabHolder.defenderHelmetPrefab;
				break;
			case SpecialEnemyType.BadgerMancer:
				prefab = prefabHolder.badgermancerHelmetPrefab;
				break;
			case SpecialEnemyType.Giant:
				prefab = prefabHolder.giantHelmetPrefab;
				break;
			case SpecialEnemyType.ShoulderLackey:
				// The crab helmet is chosen only when this same call spawned a crab mount.
				prefab = (crab!=null)?prefabHolder.crabHelmetPrefab:prefabHolder.mitchHelmetPrefab;
				break;
			case SpecialEnemyType.Standard:
			default:
				break;
			}
				
			ArmorPiece helmet = Instantiate (prefab, spawned.head.transform, false);
			// The head's SeverableLimb is fetched by GetComponent, and the helmet is stored on the
			// head so the two refer to each other.
			helmet.armoredTo = spawned.head.GetComponent<SeverableLimb>();
			helmet.transform.parent = spawned.head.transform;
			spawned.head.armorPiece = helmet;
		}
		if (esi.rightLowerBracer) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightLowerBracer, esi.armorType);
			ArmorPiece rightLowerBracer = Instantiate (prefab, spawned.rightLowerArm.transform, false);
			rightLowerBracer.armoredTo = spawned.rightLowerArm;
			spawned.rightLowerArm.armorPiece = rightLowerBracer;
		}
		if (esi.rightUpperBracer) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightUpperBracer, esi.armorType);
			ArmorPiece rightUpperBracer = Instantiate (prefab, spawned.rightUpperArm.transform, false);
			rightUpperBracer.armoredTo = spawned.rightUpperArm;
			spawned.rightUpperArm.armorPiece = rightUpperBracer;
		}
		if (esi.rightThighArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightThighArmor, esi.armorType);
			ArmorPiece rightThighArmor = Instantiate (prefab, spawned.rightThigh.transform, false);
			rightThighArmor.armoredTo = spawned.rightThigh;
			spawned.rightThigh.armorPiece = rightThighArmor;
		}
		if (esi.rightShinArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightShinArmor, esi.armorType);
			ArmorPiece rightShinArmor = Instantiate (prefab, spawned.rightShin.transform, false);
			rightShinArmor.armoredTo = spawned.rightShin;
			spawned.rightShin.armorPiece = rightShinArmor;
		}
		// The pauldron shares the right upper arm with the bracer. Because it is assigned later,
		// the limb's armorPiece refers to the pauldron when both are set, though both pieces stay
		// attached.
		if (esi.rightPauldron) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightPauldron, esi.armorType);
			ArmorPiece rightPauldron = Instantiate (prefab, spawned.rightUpperArm.transform, false);
			rightPauldron.armoredTo = spawned.rightUpperArm;
			spawned.rightUpperArm.armorPiece = rightPauldron;
		}
		if (esi.leftLowerBracer) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftLowerBracer, esi.armorType);
			ArmorPiece leftLowerBracer = Instantiate (prefab, spawned.leftLowerArm.transform, false);
			leftLowerBracer.armoredTo = spawned.leftLowerArm;
			spawned.leftLowerArm.armorPiece = leftLowerBracer;
		}
		if (esi.leftUpperBracer) {
			ArmorPiece prefab;
			//special upper bracer for giant
			if (esi.type == SpecialEnemyType.Giant)
				prefab = prefabHolder.leftUpperBracerGiant;
			else {
				prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftUpperBracer, esi.armorType);
			}
			ArmorPiece leftUpperBracer = Instantiate (prefab, spawned.leftUpperArm.transform, false);
			leftUpperBracer.armoredTo = spawned.leftUpperArm;
			spawned.leftUpperArm.armorPiece = leftUpperBracer;
		}
		if (esi.leftThighArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftThighArmor, esi.armorType);
			ArmorPiece leftThighArmor = Instantiate (prefab, spawned.leftThigh.transform, false);
			leftThighArmor.armoredTo = spawned.leftThigh;
			spawned.leftThigh.armorPiece = leftThighArmor;
		}
		if (esi.leftShinArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftShinArmor, esi.armorType);
			ArmorPiece leftShinArmor = Instantiate (prefab, spawned.leftShin.transform, false);
			leftShinArmor.armoredTo = spawned.leftShin;
			spawned.leftShin.armorPiece = leftShinArmor;
		}
		// As on the right, the pauldron is assigned after the upper bracer, so it becomes the left
		// upper arm's armorPiece when both are set.
		if (esi.leftPauldron) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftPauldron, esi.armorType);
			ArmorPiece leftPauldron = Instantiate (prefab, spawned.leftUpperArm.transform, false);
			leftPauldron.armoredTo = spawned.leftUpperArm;
			spawned.leftUpperArm.armorPiece = leftPauldron;
		}
		if (esi.breastPlate) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.breastPlate, esi.armorType);
			ArmorPiece breastPlate = Instantiate (prefab, spawned.chest.transform, false);
			breastPlate.armoredTo = spawned.chest;
			spawned.chest.armorPiece = breastPlate;
		}
		if (esi.belt) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.belt, esi.armorType);
			ArmorPiece belt = Instantiate (prefab, spawned.pelvis.transform, false);
			// The belt is linked to the pelvis limb but not stored as the pelvis's armorPiece.
			belt.armoredTo = spawned.pelvis.GetComponent<SeverableLimb>();
		}
		if (esi.leftFootArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftFootArmor, esi.armorType);
			ArmorPiece leftFootArmor = Instantiate (prefab, spawned.leftFoot.transform, false);
			leftFootArmor.armoredTo = spawned.leftFoot;
			spawned.leftFoot.armorPiece = leftFootArmor;
		}
		if (esi.leftHandArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftHandArmor, esi.armorType);
			ArmorPiece leftHandArmor = Instantiate (prefab, spawned.leftFist.transform, false);
			leftHandArmor.armoredTo = spawned.leftFist;
			spawned.leftFist.armorPiece = leftHandArmor;
		}
		// The kneepad shares the left thigh with the thigh armor and, being assigned later,
		// becomes its armorPiece when both are set.
		if (esi.leftKneepad) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.leftKneePad, esi.armorType);
			ArmorPiece leftKneepad = Instantiate (prefab, spawned.leftThigh.transform, false);
			leftKneepad.armoredTo = spawned.leftThigh;
			spawned.leftThigh.armorPiece = leftKneepad;
		}
		if (esi.rightFootArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightFootArmor, esi.armorType);
			ArmorPiece rightFootArmor = Instantiate (prefab, spawned.rightFoot.transform, false);
			rightFootArmor.armoredTo = spawned.rightFoot;
			spawned.rightFoot.armorPiece = rightFootArmor;
		}
		if (esi.rightHandArmor) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightHandArmor, esi.armorType);
			ArmorPiece rightHandArmor = Instantiate (prefab, spawned.rightFist.transform, false);
			rightHandArmor.armoredTo = spawned.rightFist;
			spawned.rightFist.armorPiece = rightHandArmor;
		}
		// As on the left, the kneepad overrides the right thigh armor as the thigh's armorPiece.
		if (esi.rightKneepad) {
			ArmorPiece prefab = prefabHolder.GetArmorPiece (EnemyArmorPieceType.rightKneePad, esi.armorType);
			ArmorPiece rightKneepad = Instantiate (prefab, spawned.rightThigh.transform, false);
			rightKneepad.armoredTo = spawned.rightThigh;
			spawned.rightThigh.armorPiece = rightKneepad;
		}

		//Spawn weapons for hands
		if (MetagameController.IsTwoHandedWeapon (esi.rightHandWeapon) || MetagameController.IsTwoHandedWeapon (esi.leftHandWeapon)) {
			// Either hand holding a two-handed weapon takes this branch. The other hand's
			// one-handed weapon is then spawned only for giants.
			if (esi.type == SpecialEnemyType.Giant) {

				//special case for giants, who spawn their polearm weapons in drastically different ways depending on what weapon type they use
				EnemyWeaponType type = esi.rightHandWeapon;

				WeaponBase prefab = prefabHolder.GetWeaponPrefab (type);

				// The weapon is created at the right fist's GrabHand anchor, and that fist's
				// TestGrabJoint is pointed at the grip and told to grab.
				Vector3 spawnPos = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.position;
				Quaternion spawnRot = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.rotation;
				WeaponBase weapon = Instantiate (prefab, spawnPos, spawnRot);
				spawned.rightFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.GetComponent<TwoHandedWeaponBase>().grabbable;
				//grab with joint
				spawned.rightFist.GetComponent<TestGrabJoint> ().grab = true;

				//set up despawn tracker
				if (GameController.IsEndlessMode || GameController.IsPartyMode) {
					// The DespawnTracker is added only in endless or party mode.
					weapon.gameObject.AddComponent<DespawnTracker> ();
				}

				//add its collision to ignore list
				spawned.IgnorAreArmorCollisionsWith (weapon, true);

				//if left hand weapon is a glaive, need to duplicate above actions
				//left hand should just be the spike
				if (esi.leftHandWeapon != EnemyWeaponType.None) {
					// The optional left weapon is gripped through WeaponBase.grabbable. Its armor
					// collisions are ignored only when it is a glaive.
					prefab = prefabHolder.GetWeaponPrefab (esi.leftHandWeapon);

					spawnPos = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.position;
					spawnRot = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.rotation;
					weapon = Instantiate (prefab, spawnPos, spawnRot);
					spawned.leftFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.grabbable;
					//grab with joint
					spawned.leftFist.GetComponent<TestGrabJoint> ().grab = true;

					//set up despawn tracker
					if (GameController.IsEndlessMode || GameController.IsPartyMode) {
						weapon.gameObject.AddComponent<DespawnTracker> ();
					}


					//maintain glaive case

					if (esi.leftHandWeapon == EnemyWeaponType.Glaive) {
						//add its collision to ignore list
						spawned.IgnorAreArmorCollisionsWith (weapon, true);
					}
				}
			}
			else {
				// Takes whichever hand's weapon is two-handed, preferring the right. For example,
				// an empty right hand with a two-handed left weapon uses the left type.
				EnemyWeaponType type = esi.rightHandWeapon;
				if (!MetagameController.IsTwoHandedWeapon (esi.rightHandWeapon))
					type = esi.leftHandWeapon;
				WeaponBase prefab = prefabHolder.GetWeaponPrefab (type);

				// Non-giant two-handers spawn at hammerSpawn rather than at a fist.
				Vector3 spawnPos = spawned.hammerSpawn.position;
				Quaternion spawnRot = spawned.hammerSpawn.rotation;
				WeaponBase weapon = Instantiate (prefab, spawnPos, spawnRot);
				// The left fist takes the main grip and the right fist takes frontGrip, so both
				// hands hold one weapon.
				spawned.leftFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.GetComponent<TwoHandedWeaponBase>().grabbable;
				spawned.rightFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.GetComponent<TwoHandedWeaponBase>().frontGrip;
				spawned.leftFist.GetComponent<TestGrabJoint>().grab = true;
				spawned.rightFist.GetComponent<TestGrabJoint>().grab = true;

				//set up despawn tracker
				if (GameController.IsEndlessMode || GameController.IsPartyMode) {
					weapon.gameObject.AddComponent<DespawnTracker> ();
				}

				//add its collision to ignore list
				spawned.IgnorAreArmorCollisionsWith (weapon, true);
			}
			
		} else {

			//one handed code
			//right hand
			if (esi.rightHandWeapon == EnemyWeaponType.Badger) {
				// A badger uses its own prefab and gets neither a DespawnTracker nor ignored armor
				// collisions.
				BadgerBouncer prefab = prefabHolder.GetBadgerPrefab ();

				Vector3 spawnPos = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.position;
				Quaternion spawnRot = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.rotation;
				BadgerBouncer weapon = Instantiate (prefab, spawnPos, spawnRot);
				spawned.rightFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.grabbable;
				//grab with joint
				spawned.rightFist.GetComponent<TestGrabJoint> ().grab = true;
			} else if (esi.rightHandWeapon != EnemyWeaponType.None) {
				//custom behavior if their weapon is a bow, they must use no left hand weapon
				if (esi.rightHandWeapon == EnemyWeaponType.Bow) {
					// This must run before the left-hand block below reads leftHandWeapon, so a
					// bow user ends up with nothing in the left hand.
					esi.leftHandWeapon = EnemyWeaponType.None;
				}


				WeaponBase prefab = prefabHolder.GetWeaponPrefab (esi.rightHandWeapon);

				Vector3 spawnPos = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.position;
				Quaternion spawnRot = spawned.rightFist.GetComponent<GrabHand>().anchorPoint.rotation;
				WeaponBase weapon = Instantiate (prefab, spawnPos, spawnRot);
				//scale special case for lackeys
				if (esi.type == SpecialEnemyType.ShoulderLackey) {
					// Weapons are instantiated without a parent, so the spacer's scale never
					// reaches them. Lackey weapons are therefore scaled by hand to match the
					// lackey's body.
					weapon.transform.localScale = esi.scale * Vector3.one;
				}

				spawned.rightFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.grabbable;
				//grab with joint
				spawned.rightFist.GetComponent<TestGrabJoint> ().grab = true;

				//set up despawn tracker
				if (GameController.IsEndlessMode || GameController.IsPartyMode) {
					// Added only in endless or party mode, as for two-handed weapons.
					weapon.gameObject.AddComponent<DespawnTracker> ();
				}

				//special case for glaive
				if (esi.rightHandWeapon == EnemyWeaponType.Glaive) {
					//add its collision to ignore list
					spawned.IgnorAreArmorCollisionsWith (weapon, true);
				}
			}

			//left hand
			if (esi.leftHandWeapon == EnemyWeaponType.Badger) {
				// The left badger mirrors the right-hand case: its own prefab, and no tracker or
				// collision ignoring.
				BadgerBouncer prefab = prefabHolder.GetBadgerPrefab ();

				Vector3 spawnPos = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.position;
				Quaternion spawnRot = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.rotation;
				BadgerBouncer weapon = Instantiate (prefab, spawnPos, spawnRot);
				spawned.leftFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.grabbable;
				//grab with joint
				spawned.leftFist.GetComponent<TestGrabJoint> ().grab = true;
			} else if (esi.leftHandWeapon != EnemyWeaponType.None) {
				// The generic left weapon mirrors the right-hand path but skips the lackey
				// scaling.
				WeaponBase prefab = prefabHolder.GetWeaponPrefab (esi.leftHandWeapon);

				Vector3 spawnPos = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.position;
				Quaternion spawnRot = spawned.leftFist.GetComponent<GrabHand>().anchorPoint.rotation;
				WeaponBase weapon = Instantiate (prefab, spawnPos, spawnRot);
				spawned.leftFist.GetComponent<TestGrabJoint>().rigidbodyToGrab = weapon.grabbable;
				//grab with joint
				spawned.leftFist.GetComponent<TestGrabJoint> ().grab = true;

				//set up despawn tracker
				if (GameController.IsEndlessMode || GameController.IsPartyMode) {
					weapon.gameObject.AddComponent<DespawnTracker> ();
				}

				//special case for glaive
				if (esi.leftHandWeapon == EnemyWeaponType.Glaive) {
					//add its collision to ignore list
					spawned.IgnorAreArmorCollisionsWith (weapon, true);
				}

			}
		}
		//save type so we can play relevant battlecries, fanfares, and idle effects later
		spawned.type = esi.type;

		//undo the parent spacing
		spawned.transform.parent = null;
		// Clearing the parent keeps the world scale the spacer gave. The body must leave the
		// spacer before Destroy, or it would be destroyed along with it.
		Destroy (spacer);

		//attach shoulder lackey if its a giant
		//tied to giant for its sizing ease, probably could separate out to some shared code later
		if (esi.type == SpecialEnemyType.Giant) {
			// The seat is mounted on the chest and replaces any breastplate as the chest's
			// armorPiece.
			ShoulderSeatArmorPiece shoulderSeat = Instantiate (prefabHolder.shoulderSeatPrefab, spawned.chest.transform, false) as ShoulderSeatArmorPiece;
			shoulderSeat.armoredTo = spawned.chest;
			spawned.chest.armorPiece = shoulderSeat;

			//spawn the lackey
			Enemy lackey = SpawnEnemy (shoulderLackeyESIHolder.esis [0], shoulderSeat.spawnPos.position, shoulderSeat.spawnPos.rotation, spawned.AI);
			lackey.MountShoulder (spawned, shoulderSeat);
		}

		if (crab != null) {
			// The rider is mounted last, on the crab created at the start, once the rider has left
			// the spacer.
			spawned.MountCrab (crab, crab.seat);
		}


		//return the guy so that it can get hooked up to metagame controller, etc
		return spawned;
	}

	/// <summary>
	/// Convenience overload that reads position and rotation from a spawn Transform.
	/// </summary>
	public Enemy SpawnEnemy(EnemySetupInfo esi, Transform spawn, EnemyAI isLackeyFor) {
		return SpawnEnemy (esi, spawn.position, spawn.rotation, isLackeyFor);
	}
}
