/*
 * Builds every weapon template once through Engine.Prefab and stores each in a PrefabHolder field,
 * so all their parts are assets that get no messages. Most weapons go through the generic Weapon
 * builder. It adds the body, box collider, mesh, grip handle, damager and impact sound, plus blood
 * for cut or stab, then runs an optional extra step inside the same template. TwoHanded, Shield,
 * FlailHead, ThrowingShield and the throwing knife are such steps, and Heavy runs on the finished
 * template. The arrow, bow and pouch are built by hand, and the bow and pouch keep the holder
 * being filled.
 */
using System;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// Weapon templates. A weapon's pivot is its grip: the root holds the WeaponBase, the grip
	/// (WeaponHandle), the body, collider and damager; stabbing weapons a heart stab point 2 units behind
	/// the tip; flails and nunchucks add a jointed head, two-handed weapons a jointed front grip.
	/// </summary>
	public static class WeaponPrefabs {
		public static void Fill(PrefabHolder h) {
			// The two numbers are length and mass: the sword's length 9 gives a 0.6 by 0.6 by 9
			// box centred at z 3.6, and its mass is 2.
			h.swordPrefab = OneHanded("Sword", WeaponType.Sword, DamageType.Cut, 9f, 2f);
			h.kitanaPrefab = OneHanded("Kitana", WeaponType.Kitana, DamageType.Cut, 9f, 1.5f);
			h.gladiusPrefab = OneHanded("Gladius", WeaponType.Gladius, DamageType.Stab, 6f, 1.5f);
			h.axePrefab = OneHanded("Axe", WeaponType.Axe, DamageType.Cut, 7f, 2.5f);
			// Tomahawk, baseball bat and crab mallet reuse the Axe or Mace type, so only name,
			// size, mass and mesh set them apart.
			h.tomahawkPrefab = OneHanded("Tomahawk", WeaponType.Axe, DamageType.Cut, 5f, 1.5f);
			h.glaivePrefab = OneHanded("Glaive", WeaponType.Glaive, DamageType.Stab, 10f, 2f);
			h.macePrefab = OneHanded("Mace", WeaponType.Mace, DamageType.Blunt, 7f, 3f);
			h.baseballBatPrefab = OneHanded("BaseballBat", WeaponType.Mace, DamageType.Blunt, 8f, 2f);
			h.crabMalletPrefab = OneHanded("CrabMallet", WeaponType.Mace, DamageType.Blunt, 8f, 4f);
			// Heavy wraps the template OneHanded has already built and marks its damager heavy.
			h.armorBreakerPrefab = Heavy(OneHanded("ArmorBreaker", WeaponType.ArmorBreaker, DamageType.Blunt, 8f, 5f));
			h.spikedRockPrefab = Weapon<WeaponBase>("SpikedRock", WeaponType.SpikedRock, DamageType.Blunt, 2f, 3f, null);
			// The extra step gives the boulder a BoulderKnock with impulseM 1.
			h.boulderPrefab = Heavy(Weapon<WeaponBase>("Boulder", WeaponType.Boulder, DamageType.Blunt, 5f, 20f, w => w.gameObject.AddComponent<BoulderKnock>().impulseM = 1f));
			// The weapon's length is passed again as the handle tip, so the morningstar's head
			// starts at z 4 + 3 = 7.
			h.morningstarPrefab = Weapon<WeaponBase>("Morningstar", WeaponType.Morningstar, DamageType.Blunt, 4f, 2f, w => FlailHead(w, 4f, DamageType.Blunt));
			h.nunchuckPrefab = Weapon<WeaponBase>("Nunchucks", WeaponType.Nunchucks, DamageType.Blunt, 3f, 1f, w => FlailHead(w, 3f, DamageType.Blunt));
			h.shieldPrefab = Shield("Shield", WeaponType.Shield, 5f);
			h.towerShieldPrefab = Shield("TowerShield", WeaponType.Shield, 9f);
			// Weapon is typed FrisbeeShield here so the ThrowingShield method fits its
			// Action<FrisbeeShield> step.
			h.throwingShieldPrefab = Weapon<FrisbeeShield>("ThrowingShield", WeaponType.ThrowingShield, DamageType.Cut, 4f, 2f, ThrowingShield);

			h.spearPrefab = TwoHanded("Spear", WeaponType.Spear, DamageType.Stab, 18f, 3f, false, null);
			h.warhammerPrefab = TwoHanded("Warhammer", WeaponType.Warhammer, DamageType.Blunt, 14f, 8f, true, null);
			h.quarterStaffPrefab = TwoHanded("QuarterStaff", WeaponType.QuarterStaff, DamageType.Blunt, 16f, 3f, false, null);
			h.halbertPrefab = TwoHanded("Halberd", WeaponType.Halberd, DamageType.Cut, 18f, 6f, true, null);
			h.greatAxePrefab = TwoHanded("GreatAxe", WeaponType.GreatAxe, DamageType.Cut, 14f, 7f, true, null);
			h.greatSwordPrefab = TwoHanded("GreatSword", WeaponType.GreatSword, DamageType.Cut, 15f, 6f, true, null);
			h.chainBladePrefab = TwoHanded("ChainBlade", WeaponType.ChainBlade, DamageType.Cut, 8f, 4f, false, w => FlailHead(w, 8f, DamageType.Cut));
			h.giantFlailPrefab = TwoHanded("GiantFlail", WeaponType.GiantFlail, DamageType.Blunt, 10f, 8f, true, w => FlailHead(w, 10f, DamageType.Blunt));

			h.arrowPrefab = MakeArrow();
			h.bowPrefab = MakeBow(h);
			h.throwingKnifePrefab = MakeThrowingKnife();
			h.knifePouchPrefab = MakeKnifePouch(h).gameObject;
		}

		static WeaponBase OneHanded(string name, WeaponType type, DamageType damage, float length, float mass) {
			return Weapon<WeaponBase>(name, type, damage, length, mass, null);
		}

		/// <summary>
		/// Inactive children are searched too, so the damager on a flail head or knife tip is
		/// marked along with the root's. The same weapon is returned, so the call can wrap a
		/// builder.
		/// </summary>
		static WeaponBase Heavy(WeaponBase weapon) {
			foreach (DamagerRigidbody damager in weapon.GetComponentsInChildren<DamagerRigidbody>(true))
				damager.isHeavy = true;
			return weapon;
		}

		/// <summary>
		/// All parts are built inside the template, so `extra` adds its parts there too.
		/// </summary>
		static T Weapon<T>(string name, WeaponType type, DamageType damage, float length, float mass, Action<T> extra) where T : WeaponBase {
			// Engine.Prefab runs the build lambda before it returns, so weapon is already set when
			// it is returned below.
			T weapon = null;
			Engine.Prefab(name, root => {
				weapon = root.AddComponent<T>();
				weapon.type = type;
				Rigidbody rb = Build.Body(root, mass);
				BoxCollider box = Build.Box(root, new Vector3(0.6f, 0.6f, length));
				// A centre at 0.4 of the length puts the box's far end at 0.9 length and its back
				// at -0.1 length. For length 10 it spans z -1 to 9 around the grip at the origin.
				box.center = new Vector3(0, 0, length * 0.4f);
				Build.Visual(Build.Object("Mesh", root.transform), name);
				WeaponHandle handle = root.AddComponent<WeaponHandle>();
				handle.weaponBase = weapon;
				handle.grabRigidbody = rb;
				handle.setRotationOnGrab = handle.setPositionOnGrab = true;
				handle.grabOrientTransform = Build.Object("Grip", root.transform).transform;
				weapon.grabbable = handle;
				DamagerRigidbody damager = Damager(root, damage);
				// Only stab weapons get a heart stab point, 2 units short of the box's far end at
				// 0.9 length. The gladius, length 6, puts it at 3.4.
				if (damage == DamageType.Stab)
					damager.heartStabPoint = Build.Object("HeartStabPoint", root.transform, new Vector3(0, 0, length * 0.9f - 2f)).transform;
				root.AddComponent<WeaponImpactSound>();
				// Blunt weapons get no WeaponBlood. The throwing knife keeps its WeaponBlood even
				// after its damager is switched to Arrow.
				if (damage == DamageType.Cut || damage == DamageType.Stab)
					root.AddComponent<WeaponBlood>();
				// The extra step runs last, after the body, handle and damager exist, so it can
				// look them up or change them, as MakeThrowingKnife does with the damager.
				if (extra != null)
					extra(weapon);
			});
			return weapon;
		}

		/// <summary>
		/// Shared setup for weapon roots, flail heads and the knife tip. Hits count only from speed
		/// 8, cutting is allowed only for Cut, and sticking on a hit only for Stab.
		/// </summary>
		static DamagerRigidbody Damager(GameObject go, DamageType damage) {
			DamagerRigidbody damager = go.AddComponent<DamagerRigidbody>();
			damager.damageType = damage;
			damager.isDamaging = true;
			damager.minimumDamageVelocity = 8f;
			damager.bonusVelocity = 1f;
			damager.canAlsoCut = damage == DamageType.Cut;
			damager.stickOnDamage = damage == DamageType.Stab;
			damager.impaledBreakForce = 8000f;
			damager.impaledConnectedBodyMassScale = 1f;
			return damager;
		}

		/// <summary>
		/// A head on a chain: enemy swings push it, and it is what hits. Its links lie on a curve from the handle's tip,
		/// or on a two-handed weapon from the back grip through the front grip, to the head; one tinkles as it moves.
		/// </summary>
		static void FlailHead(WeaponBase weapon, float at, DamageType damage) {
			GameObject head = Build.Object("Head", weapon.transform, new Vector3(0, 0, at + 3f));
			Rigidbody rb = Build.Body(head, 2f);
			Build.Sphere(head, 1f);
			ConfigurableJoint chain = head.AddComponent<ConfigurableJoint>();
			chain.connectedBody = weapon.GetComponent<Rigidbody>();
			chain.xMotion = chain.yMotion = chain.zMotion = ConfigurableJointMotion.Limited;
			// Limited motion with limit 3 keeps the head within 3 units of where it starts,
			// measured against the weapon body.
			chain.linearLimit = new SoftJointLimit { limit = 3f };
			Transform[] links = new Transform[4];
			for (int i = 0; i < links.Length; i++) {
				links[i] = Build.Object("ChainLink" + i, weapon.transform).transform;
				Build.Visual(links[i].gameObject, "ChainLink");
			}
			links[1].gameObject.AddComponent<ChainLinkSoundPlayer>().soundDistance = 3f;
			// TwoHanded sets frontGrip before it runs its extra step, so frontGrip is already set
			// here on a two-handed weapon.
			TwoHandedWeaponBase twoHanded = weapon as TwoHandedWeaponBase;
			if (twoHanded == null) {
				BezierConnector curve = weapon.gameObject.AddComponent<BezierConnector>();
				curve.origin = Build.Object("HandleTip", weapon.transform, new Vector3(0, 0, at)).transform;
				curve.end = head.transform;
				curve.midPoints = links;
				curve.clampAngleTo = 60f;
				curve.orientTransforms = curve.alternateOrientation = true;
			} else {
				TwoHandedBezierConnector curve = weapon.gameObject.AddComponent<TwoHandedBezierConnector>();
				// The root serves as the back grip, since TwoHanded marks the root's handle as the
				// back-hand grip.
				curve.backGrip = weapon.transform;
				curve.frontGrip = twoHanded.frontGrip.transform;
				curve.frontGripModel = Build.Object("FrontGripModel", curve.frontGrip).transform;
				Build.Visual(curve.frontGripModel.gameObject, "FrontGrip");
				curve.end = head.transform;
				curve.midPoints = links;
				curve.clampAngleTo = 60f;
			}
			Damager(head, damage);
			weapon.addForceToRigidbodyIfWieldedByEnemy = rb;
			weapon.addForceToRigidbodyFactor = 0.5f;
		}

		static WeaponBase TwoHanded(string name, WeaponType type, DamageType damage, float length, float mass, bool heavy, Action<TwoHandedWeaponBase> extra) {
			TwoHandedWeaponBase weapon = Weapon<TwoHandedWeaponBase>(name, type, damage, length, mass, w => {
				w.grabbable.isBackHandGrip = true;
				// The front grip sits at 0.35 of the length, z 6.3 on the 18-long spear. It has
				// its own 0.5-mass body, locked to the root on all six axes.
				GameObject front = Build.Object("FrontGrip", w.transform, new Vector3(0, 0, length * 0.35f));
				Rigidbody rb = Build.Body(front, 0.5f);
				Build.Sphere(front, 0.6f);
				ConfigurableJoint joint = front.AddComponent<ConfigurableJoint>();
				joint.connectedBody = w.GetComponent<Rigidbody>();
				joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
				joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Locked;
				TwoHandedWeaponFrontGrip grip = front.AddComponent<TwoHandedWeaponFrontGrip>();
				grip.backGrip = w.grabbable;
				grip.weaponJoint = joint;
				WeaponHandle handle = front.AddComponent<WeaponHandle>();
				handle.weaponBase = w;
				handle.grabRigidbody = rb;
				handle.isFrontHandGrip = true;
				w.frontGrip = handle;
				if (extra != null)
					extra(w);
			});
			// Heavy runs after every extra step, so on the giant flail it also marks the head's
			// damager.
			return heavy ? Heavy(weapon) : weapon;
		}

		static WeaponBase Shield(string name, WeaponType type, float size) {
			return Weapon<WeaponBase>(name, type, DamageType.Blunt, 1f, size * 0.5f, w => {
				w.gameObject.AddComponent<DamagableShield>();
				for (int i = 0; i < 2; i++) {
					// Shields are one unit long and weigh half their size. With size 5, the chunks
					// sit at x -1.25 and 1.25, each 2.5 wide and 5 tall, so together they span x
					// -2.5 to 2.5, one unit in front of the grip.
					GameObject chunk = Build.Object("Chunk" + i, w.transform, new Vector3((i - 0.5f) * size * 0.5f, 0, 1f));
					Build.Box(chunk, new Vector3(size * 0.5f, size, 0.4f));
					DamageableShieldChunk c = chunk.AddComponent<DamageableShieldChunk>();
					c.health = 40f;
					c.parentChunks = new DamageableShieldChunk[0];
				}
			});
		}

		static void ThrowingShield(FrisbeeShield shield) {
			shield.damageScaleHeld = 0.5f;
			shield.damageScaleThrown = 1.5f;
			shield.forceMultiplier = 1f;
			shield.forceOffset = 0.5f;
		}

		/// <summary>
		/// Built by hand rather than through Weapon: the Arrow component is its own grabbable. Its
		/// collider is a 7-long box from z 0 to 7, with the nock at z 0 and the front nock at z 1.
		/// </summary>
		static WeaponBase MakeArrow() {
			Arrow arrow = null;
			WeaponBase weapon = null;
			Engine.Prefab("Arrow", root => {
				weapon = root.AddComponent<WeaponBase>();
				weapon.type = WeaponType.Arrow;
				Rigidbody rb = Build.Body(root, 0.2f);
				Build.Box(root, new Vector3(0.2f, 0.2f, 7f)).center = new Vector3(0, 0, 3.5f);
				Build.Visual(Build.Object("Mesh", root.transform), "Arrow");
				arrow = root.AddComponent<Arrow>();
				arrow.weaponBase = weapon;
				arrow.grabRigidbody = rb;
				weapon.grabbable = arrow;
				arrow.nockPoint = Build.Object("Nock", root.transform).transform;
				arrow.nockPoint.gameObject.layer = LayerMask.NameToLayer("ArrowNock");
				Build.Sphere(arrow.nockPoint.gameObject, 0.3f);
				arrow.nockPointFront = Build.Object("NockFront", root.transform, new Vector3(0, 0, 1f)).transform;
				Build.Sphere(arrow.nockPointFront.gameObject, 0.3f);
				// The damage point uses Arrow damage and needs speed 10, above the 8 that Damager
				// sets elsewhere.
				ArrowDamagePoint point = root.AddComponent<ArrowDamagePoint>();
				point.arrow = arrow;
				point.damageType = DamageType.Arrow;
				point.minimumDamageVelocity = 10f;
				point.bonusVelocity = 1f;
				arrow.damagePoint = point;
			});
			return weapon;
		}

		static WeaponBase MakeBow(PrefabHolder holder) {
			WeaponBase weapon = null;
			Engine.Prefab("Bow", root => {
				weapon = root.AddComponent<WeaponBase>();
				weapon.type = WeaponType.Bow;
				Rigidbody rb = Build.Body(root, 1.5f);
				Build.Visual(Build.Object("Mesh", root.transform), "Bow");
				root.AddComponent<LineRenderer>();
				// 22050 samples at 44100 per second make a mono clip half a second long, with no
				// sample data set.
				root.AddComponent<AudioSource>().clip = AudioClip.Create("BowCreak", 22050, 1, 44100, false);
				Bow bow = root.AddComponent<Bow>();
				bow.weaponBase = weapon;
				bow.grabRigidbody = rb;
				bow.prefabHolder = holder;
				weapon.grabbable = bow;
				GameObject limbs = Build.Object("Limbs", root.transform, new Vector3(0, 0, 1f));
				bow.bowCollider = Build.Box(limbs, new Vector3(0.5f, 9f, 0.5f));
				bow.topBones = new[] { Build.Object("TopBone", root.transform, new Vector3(0, 2, 1)).transform };
				bow.botBones = new[] { Build.Object("BotBone", root.transform, new Vector3(0, -2, 1)).transform };
				bow.bowStringAttachPoints = new[] { Build.Object("StringTop", root.transform, new Vector3(0, 4.5f, 0.5f)).transform, Build.Object("StringBottom", root.transform, new Vector3(0, -4.5f, 0.5f)).transform };
				bow.nockPoint = Build.Object("NockPoint", root.transform, new Vector3(0, 0, 0.5f)).transform;
				bow.nockRestPoint = Build.Object("NockRest", root.transform, new Vector3(0, 0, 1.2f)).transform;
				bow.arrowHolders = new Transform[3];
				// The three quiver holders sit 0.5 apart in y, at 0, 0.5 and 1, with x and z both
				// at -1.
				for (int i = 0; i < bow.arrowHolders.Length; i++)
					bow.arrowHolders[i] = Build.Object("Quiver" + i, root.transform, new Vector3(-1f, 0.5f * i, -1f)).transform;
				bow.pullToAnimM = 2f;
			});
			return weapon;
		}

		static WeaponBase MakeThrowingKnife() {
			// Built as a 3-long stab weapon, so Weapon gives it WeaponBlood and a heart stab point
			// at 0.7. Its root damager is then switched to Arrow.
			return Weapon<ThrowingKnife>("ThrowingKnife", WeaponType.ThrowingKnife, DamageType.Stab, 3f, 0.3f, knife => {
				knife.GetComponent<DamagerRigidbody>().damageType = DamageType.Arrow;
				// A small tip body at z 2.5 is fixed to the knife and has its own Arrow damager.
				// The tip and the knife each hold a reference to the other.
				GameObject tip = Build.Object("Tip", knife.transform, new Vector3(0, 0, 2.5f));
				Build.Body(tip, 0.1f);
				Build.Sphere(tip, 0.3f);
				tip.AddComponent<FixedJoint>().connectedBody = knife.GetComponent<Rigidbody>();
				Damager(tip, DamageType.Arrow);
				ThrowingKnifeTip knifeTip = tip.AddComponent<ThrowingKnifeTip>();
				knifeTip.throwingKnife = knife;
				knifeTip.weaponBase = knife;
				knife.knifeTip = knifeTip;
			});
		}

		/// <summary>
		/// Built by hand with a handle but no damager. Its three knife holders sit at x -0.6, 0 and
		/// 0.6.
		/// </summary>
		static KnifePouch MakeKnifePouch(PrefabHolder holder) {
			KnifePouch pouch = null;
			Engine.Prefab("KnifePouch", root => {
				pouch = root.AddComponent<KnifePouch>();
				pouch.type = WeaponType.ThrowingKnife;
				pouch.prefabHolder = holder;
				Rigidbody rb = Build.Body(root, 1f);
				Build.Box(root, new Vector3(2f, 3f, 1f));
				Build.Visual(Build.Object("Mesh", root.transform), "KnifePouch");
				WeaponHandle handle = root.AddComponent<WeaponHandle>();
				handle.weaponBase = pouch;
				handle.grabRigidbody = rb;
				pouch.grabbable = handle;
				pouch.knifeHolders = new Transform[3];
				for (int i = 0; i < pouch.knifeHolders.Length; i++)
					pouch.knifeHolders[i] = Build.Object("Holder" + i, root.transform, new Vector3((i - 1) * 0.6f, 1f, 0)).transform;
			});
			return pouch;
		}
	}
}
