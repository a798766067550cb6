/*
 * Builds every armour template into a PrefabHolder. Fill loads three materials and the shared
 * shattered template into static fields, then has Holder build each quality's full set of slots
 * and Helmet, Piece and ShoulderSeat build the special pieces. Every template goes through Piece,
 * which makes a root on the BloodSurfaceArmor layer with a kinematic body, a box and a visual,
 * then runs an optional action to add the rest. Make chooses between breakable pieces, which get
 * chunks, and plain pieces, which get the shattered template.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// Armour templates: the four qualities' holders (every slot the spawner asks for), the champion
	/// helmets, the Giant's bracer and shoulder seat. A piece sits at its limb's origin; the spawner
	/// parents it to the limb and the piece joints itself to the limb's body on Start.
	/// </summary>
	public static class ArmorPrefabs {
		/// <summary>
		/// Every piece built in one Fill call shares these; Piece and Make read them, so Fill must
		/// assign them before building any piece.
		/// </summary>
		static Material gold, black, bronze;
		static GameObject shattered;

		public static void Fill(PrefabHolder h) {
			gold = Build.Material("ArmorGold");
			black = Build.Material("ArmorBlack");
			bronze = Build.Material("ArmorBronze");
			shattered = Shattered();
			// Only wood is breakable, so only wood pieces get chunks; leather pieces get no
			// shattered template because Make skips it for the Leather sound.
			h.steelArmorHolder = Holder("Steel", 60f, ArmorPiece.ShatterSound.Normal, false);
			h.heavyArmorHolder = Holder("Heavy", 100f, ArmorPiece.ShatterSound.Special, false);
			h.leatherArmorHolder = Holder("Leather", 25f, ArmorPiece.ShatterSound.Leather, false);
			h.woodArmorHolder = Holder("Wood", 40f, ArmorPiece.ShatterSound.Small, true);
			// Champion helmets all use the Special sound and a grip but no shattered template, and
			// they differ only in health.
			h.achillesHelmetPrefab = Helmet("AchillesHelmet", 80f);
			h.fencerHelmetPrefab = Helmet("FencerHelmet", 60f);
			h.berserkerHelmetPrefab = Helmet("BerserkerHelmet", 60f);
			h.mountainHelmetPrefab = Helmet("MountainHelmet", 100f);
			h.defenderHelmetPrefab = Helmet("DefenderHelmet", 80f);
			h.badgermancerHelmetPrefab = Helmet("BadgermancerHelmet", 60f);
			h.giantHelmetPrefab = Helmet("GiantHelmet", 120f);
			h.mitchHelmetPrefab = Helmet("MitchHelmet", 40f);
			h.crabHelmetPrefab = Helmet("CrabHelmet", 40f);
			// The Giant's bracer has no extra action, so it gets neither a grip nor a shattered
			// template.
			h.leftUpperBracerGiant = Piece<ArmorPiece>("GiantBracerL", new Vector3(2f, 4f, 2f), 100f, ArmorPiece.ShatterSound.Special, null);
			// The seat template is moved 2.5 up, and its spawn point sits 1 above that.
			h.shoulderSeatPrefab = ShoulderSeat("ShoulderSeat", new Vector3(0, 2.5f, 0));
		}

		static ArmorPrefabHolder Holder(string quality, float health, ArmorPiece.ShatterSound sound, bool breakable) {
			ArmorPrefabHolder holder = new ArmorPrefabHolder();
			// Every slot gets the quality's health except the breastplate, which gets 1.5 times it
			// (steel's 60 becomes 90); only the helmet is grabbable.
			holder.helmetPrefab = Make(quality + "Helmet", new Vector3(3.4f, 3.4f, 3.4f), health, sound, breakable, true);
			holder.breastPlatePrefab = Make(quality + "BreastPlate", new Vector3(5.4f, 3.4f, 3.4f), health * 1.5f, sound, breakable, false);
			holder.beltPrefab = Make(quality + "Belt", new Vector3(4.4f, 1.2f, 2.9f), health, sound, breakable, false);
			Vector3 pauldron = new Vector3(2f, 1.2f, 2f), upper = new Vector3(1.5f, 2.5f, 1.5f), lower = new Vector3(1.4f, 2.5f, 1.4f), hand = new Vector3(1.5f, 1.5f, 1.5f);
			Vector3 thigh = new Vector3(1.8f, 3f, 1.8f), knee = new Vector3(1.6f, 1.2f, 1.6f), shin = new Vector3(1.6f, 3f, 1.6f), foot = new Vector3(1.5f, 1.2f, 2.8f);
			holder.leftPauldronPrefab = Make(quality + "PauldronL", pauldron, health, sound, breakable, false);
			holder.rightPauldronPrefab = Make(quality + "PauldronR", pauldron, health, sound, breakable, false);
			holder.leftUpperBracerPrefab = Make(quality + "UpperBracerL", upper, health, sound, breakable, false);
			holder.rightUpperBracerPrefab = Make(quality + "UpperBracerR", upper, health, sound, breakable, false);
			holder.leftLowerBracerPrefab = Make(quality + "LowerBracerL", lower, health, sound, breakable, false);
			holder.rightLowerBracerPrefab = Make(quality + "LowerBracerR", lower, health, sound, breakable, false);
			holder.leftHandArmorPrefab = Make(quality + "GauntletL", hand, health, sound, breakable, false);
			holder.rightHandArmorPrefab = Make(quality + "GauntletR", hand, health, sound, breakable, false);
			holder.leftThighArmorPrefab = Make(quality + "ThighL", thigh, health, sound, breakable, false);
			holder.rightThighArmorPrefab = Make(quality + "ThighR", thigh, health, sound, breakable, false);
			holder.leftKneepadPrefab = Make(quality + "KneepadL", knee, health, sound, breakable, false);
			holder.rightKneepadPrefab = Make(quality + "KneepadR", knee, health, sound, breakable, false);
			holder.leftShinArmorPrefab = Make(quality + "ShinL", shin, health, sound, breakable, false);
			holder.rightShinArmorPrefab = Make(quality + "ShinR", shin, health, sound, breakable, false);
			holder.leftFootArmorPrefab = Make(quality + "FootL", foot, health, sound, breakable, false);
			holder.rightFootArmorPrefab = Make(quality + "FootR", foot, health, sound, breakable, false);
			return holder;
		}

		static ArmorPiece Make(string name, Vector3 size, float health, ArmorPiece.ShatterSound sound, bool breakable, bool grabbable) {
			// Breakable pieces become a BreakableArmorPiece with two chunks; the rest become an
			// ArmorPiece that gets the shared shattered template unless its sound is Leather.
			if (breakable)
				return Piece<BreakableArmorPiece>(name, size, health, sound, p => Chunks(p, size, grabbable));
			return Piece<ArmorPiece>(name, size, health, sound, p => {
				if (sound != ArmorPiece.ShatterSound.Leather)
					p.shatteredPrefab = shattered;
				if (grabbable)
					Grip(p);
			});
		}

		static ArmorPiece Helmet(string name, float health) {
			return Piece<ArmorPiece>(name, new Vector3(3.5f, 3.5f, 3.5f), health, ArmorPiece.ShatterSound.Special, Grip);
		}

		static ArmorPiece ShoulderSeat(string name, Vector3 pos) {
			return Piece<ShoulderSeatArmorPiece>(name, new Vector3(5f, 1f, 3f), 150f, ArmorPiece.ShatterSound.Special, seat => {
				seat.transform.position = pos;
				seat.spawnPos = Build.Object("SpawnPos", seat.transform, new Vector3(0, 1f, 0)).transform;
			});
		}

		static T Piece<T>(string name, Vector3 size, float health, ArmorPiece.ShatterSound sound, System.Action<T> extra) where T : ArmorPiece {
			// piece is set only inside the callback, so Piece returns the component only if
			// Engine.Prefab runs the callback before it returns; otherwise it returns null.
			T piece = null;
			Engine.Prefab(name, root => {
				root.layer = LayerMask.NameToLayer("BloodSurfaceArmor");
				// The body is kinematic, so physics does not move the piece; the mesh goes on a
				// child Mesh object while the box collider stays on the root.
				Build.Body(root, 1f).isKinematic = true;
				Build.Box(root, size);
				Build.Visual(Build.Object("Mesh", root.transform), name);
				piece = root.AddComponent<T>();
				piece.health = health;
				// Every piece starts with healthDamageMod at zero and an empty colliders list.
				piece.healthDamageMod = 0f;
				piece.shatterSound = sound;
				piece.colliders = new List<Collider>();
				piece.goldMaterial = gold;
				piece.blackMaterial = black;
				piece.bronzeMaterial = bronze;
				if (extra != null)
					extra(piece);
			});
			return piece;
		}

		/// <summary>
		/// Grip uses the Rigidbody that Piece created as the grab body and turns wobbly grabbing
		/// on.
		/// </summary>
		static void Grip(ArmorPiece piece) {
			Grabbable grab = piece.gameObject.AddComponent<Grabbable>();
			grab.grabRigidbody = piece.GetComponent<Rigidbody>();
			grab.grabWobbly = true;
		}

		static void Chunks(ArmorPiece piece, Vector3 size, bool grabbable) {
			for (int i = 0; i < 2; i++) {
				// Two chunks split the piece along x, each half its width and centred a quarter of
				// the width either side; a 5.4-wide breastplate gives 2.7-wide chunks at x = -1.35
				// and 1.35, each with 20 health and no parent chunks.
				GameObject chunk = Build.Object("Chunk" + i, piece.transform, new Vector3((i - 0.5f) * size.x * 0.5f, 0, 0));
				Build.Box(chunk, new Vector3(size.x * 0.5f, size.y, size.z));
				DamageableShieldChunk c = chunk.AddComponent<DamageableShieldChunk>();
				c.health = 20f;
				c.parentChunks = new DamageableShieldChunk[0];
			}
			if (grabbable)
				Grip(piece);
		}

		/// <summary>
		/// The pieces a shattering metal piece leaves: they fly apart and vanish.
		/// </summary>
		static GameObject Shattered() {
			return Engine.Prefab("ShatteredArmor", root => {
				root.AddComponent<ShatteredArmor>();
				for (int i = 0; i < 3; i++) {
					// Three shards 1 apart at x = -1, 0 and 1, each a body of mass 0.3 with its
					// mesh on a child object.
					GameObject shard = Build.Object("Shard" + i, root.transform, new Vector3(i - 1f, 0, 0));
					Build.Body(shard, 0.3f);
					Build.Box(shard, new Vector3(0.8f, 0.8f, 0.3f));
					Build.Visual(Build.Object("Mesh", shard.transform), "ArmorShard");
				}
			});
		}
	}
}
