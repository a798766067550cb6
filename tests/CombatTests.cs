/*
 * xUnit tests that drive the game scene by scene through a Play harness and then check combat
 * outcomes. A test first calls Trial, which loads the title scene and installs a named level
 * setup. It may then edit that setup's weapons, enemies or objectives before EnterArena loads the
 * test arena. The test grips a weapon through simulated SteamVR controller input and waits for
 * enemies to fight. It then sets weapon velocities and simulates collisions, and checks enemy
 * state, style action counts, sounds, crowd audio and that Engine.Exceptions stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valve.VR;
using Xunit;

public class CombatTests
{
	/// <summary>
	/// Loads the title scene before looking up the trial, then stores it as the current level setup
	/// and returns that same setup so callers can change its fields before EnterArena loads the
	/// arena.
	/// </summary>
	static LevelSetupInfo Trial(Play play, string name)
	{
		play.Load("Title");
		LevelSetupInfo trial = MetagameController.GetTrial(name);
		GameController.currentLevelSetup = trial;
		return trial;
	}

	/// <summary>
	/// Must follow Trial. Runs 0.2 s so the scene settles, picks the first unwielded grabbable
	/// weapon and grips it with the right hand. Then waits up to 30 s for enemies; the Count &gt; 0
	/// guard matters because All on an empty list is true.
	/// </summary>
	static WeaponBase EnterArena(Play play)
	{
		play.Load("TestVR");
		play.Run(0.2f);
		WeaponBase weapon = Object.FindObjectsOfType<WeaponBase>().First(w => w.wieldedBy == null && w.grabbable.isCurrentlyGrabbale);
		Assert.True(Grip(play, GameController.Player.handRight, weapon.grabbable, GameHost.PlayerRig.RightDevice));
		Assert.True(play.RunUntil(() => GameController.GetEnemies().Count > 0 && GameController.GetEnemies().All(e => e.AI.state == EnemyAI.State.Fighting), 30f));
		return weapon;
	}

	static WeaponBase ArmPlayer(Play play, string trial)
	{
		Trial(play, trial);
		return EnterArena(play);
	}

	/// <summary>
	/// Moves the hand by the offset from its fist grab point to the grabbable, so the two coincide,
	/// then pulls the trigger axis fully. The axis stays pressed afterwards, and a test must set it
	/// back to zero to let go. Returns false if no player hand holds the object within 1 s.
	/// </summary>
	static bool Grip(Play play, Controller hand, Grabbable grabbable, int device)
	{
		hand.transform.position += grabbable.transform.position - hand.fist.grabPointTransform.position;
		SteamVR_Controller.Input(device).SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(1f, 0f));
		return play.RunUntil(() => grabbable.grabbedBy != null && grabbable.grabbedBy.isPlayer, 1f);
	}

	/// <summary>
	/// Every child rigidbody gets the same velocity so a multi-part weapon moves as one. It is set
	/// once and not held, and physics runs 0.1 s from there.
	/// </summary>
	static void Swing(Play play, Component weapon, Vector3 velocity)
	{
		foreach (Rigidbody body in weapon.GetComponentsInChildren<Rigidbody>())
			body.velocity = velocity;
		play.Run(0.1f);
	}

	/// <summary>
	/// Reports a contact between the body part's collider and the weapon's collider at the given
	/// relative velocity, placed at the centre of the part's bounds. Callers assert the returned
	/// bool.
	/// </summary>
	static bool Hit(Component part, Component weapon, Vector3 velocity)
	{
		Collider partCollider = part.GetComponent<Collider>();
		return Physics.SimulateCollision(partCollider, weapon.GetComponent<Collider>(), velocity, partCollider.bounds.center);
	}

	/// <summary>
	/// Swinging first gives the weapon's own bodies the velocity at the moment of contact. The
	/// trailing 0.2 s lets deaths, blood and sounds play out, so one call advances about 0.3 s of
	/// game time.
	/// </summary>
	static void SwingAndHit(Play play, Component part, Component weapon, Vector3 velocity)
	{
		Swing(play, weapon, velocity);
		Assert.True(Hit(part, weapon, velocity));
		play.Run(0.2f);
	}

	/// <summary>
	/// Reads GameController's private styleActions list through reflection and counts entries equal
	/// to the action. A renamed field makes GetField return null, and the next line then throws.
	/// </summary>
	static int Counted(StyleAction action)
	{
		FieldInfo field = typeof(GameController).GetField("styleActions", BindingFlags.NonPublic | BindingFlags.Instance);
		List<StyleAction> actions = (List<StyleAction>)field.GetValue(Object.FindObjectOfType<GameController>());
		return actions.Count(a => a == action);
	}

	/// <summary>
	/// A sideways velocity of 200 along x. Tests scale it, e.g. Across * 0.05 is (10, 0, 0) for a
	/// slow swing and Across * 0.5 is (100, 0, 0).
	/// </summary>
	static readonly Vector3 Across = new Vector3(200f, 0f, 0f);

	/// <summary>
	/// Same setup as ArmPlayer on "Champion2", but it waits at most 10 s for every enemy to be
	/// Saluting instead of Fighting. There is no Count &gt; 0 guard here, so an empty enemy list
	/// passes at once.
	/// </summary>
	static WeaponBase EnterAchillesIntro(Play play)
	{
		Trial(play, "Champion2");
		play.Load("TestVR");
		play.Run(0.2f);
		WeaponBase sword = Object.FindObjectsOfType<WeaponBase>().First(w => w.wieldedBy == null && w.grabbable.isCurrentlyGrabbale);
		Assert.True(Grip(play, GameController.Player.handRight, sword.grabbable, GameHost.PlayerRig.RightDevice));
		Assert.True(play.RunUntil(() => GameController.GetEnemies().All(e => e.AI.state == EnemyAI.State.Saluting), 10f));
		return sword;
	}

	/// <summary>
	/// Tests take this count before and after an event and compare the two.
	/// </summary>
	static int Rocks()
	{
		return Object.FindObjectsOfType<WeaponBase>().Count(w => w.type == WeaponType.SpikedRock);
	}

	static IEnumerable<NaziTalkingHead> Crowd
	{
		// Every talking head except the main one.
		get { return Object.FindObjectsOfType<NaziTalkingHead>().Where(h => !h.isMainHead); }
	}

	static bool CrowdSounds(params string[] clips)
	{
		// Heads with no clip are skipped, so a silent crowd gives false.
		return Crowd.Any(h => h.GetComponent<GvrAudioSource>().clip != null && clips.Contains(h.GetComponent<GvrAudioSource>().clip.name));
	}

	static bool Says(Enemy enemy, string line)
	{
		// Checks the clip currently assigned to the head's audio source, not whether it is
		// playing.
		AudioClip clip = enemy.head.GetComponent<GvrAudioSource>().clip;
		return clip != null && clip.name == line;
	}

	/// <summary>
	/// Counts the coins in the arena at the end of each frame, before a scene load of that frame takes them away.
	/// </summary>
	class CoinCounter : MonoBehaviour
	{
		/// <summary>
		/// Highest coin count seen in any frame. It only grows, starting at 0, so a scene load that
		/// clears the coins does not lose the peak.
		/// </summary>
		public int most;

		void LateUpdate()
		{
			most = Mathf.Max(most, Object.FindObjectsOfType<Rigidbody>().Count(b => b.name == "Coin(Clone)"));
		}
	}

	static string ObjectiveText
	{
		// Trimmed, so exact comparisons ignore leading and trailing whitespace. Inner line breaks
		// such as " \n " remain.
		get { return GameController.instance.text.text.Trim(); }
	}

	/// <summary>
	/// Uses "Trial2" with its objective list replaced by just the given objective, so only that
	/// objective drives the round.
	/// </summary>
	static LevelSetupInfo TrialWithObjective(Play play, ObjectiveInfo objective)
	{
		LevelSetupInfo trial = Trial(play, "Trial2");
		trial.objectives = new List<ObjectiveInfo> { objective };
		return trial;
	}

	/// <summary>
	/// At most 8 rounds, stopping early once the round is finished. Each round snapshots the
	/// enemies with ToList because a killed enemy leaves GetEnemies during the loop. The 0.5 s
	/// pause gives later enemies time to appear before the next round.
	/// </summary>
	static void KillTheRest(Play play, WeaponBase sword)
	{
		for (int i = 0; i < 8 && !GameController.IsFinished; i++)
		{
			foreach (Enemy enemy in GameController.GetEnemies().ToList())
				SwingAndHit(play, enemy.head, sword, Across);
			play.Run(0.5f);
		}
	}

	[Fact]
	public void SwordCutToTheChestHurtsBleedsAndKnocksButDoesNotStun()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];

			SwingAndHit(play, enemy.chest, sword, Across);

			// 75 is the starting health that other tests compare against exactly, so any damage
			// shows as a value below it.
			Assert.True(enemy.health < 75f);
			Assert.False(enemy.IsStunned);
			Assert.True(enemy.chest.rigidbody.velocity.x > 0f);
			Assert.NotEmpty(Object.FindObjectsOfType<BloodDrop>());
			Assert.True(Play.Sounded("SwordBodyHit"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void MaceBlowStunsWhileASlowSwingDoesNothing()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2").playerWeapons = new List<PlayerInventoryItem> { PlayerInventoryItem.Mace };
			WeaponBase mace = EnterArena(play);
			Enemy enemy = GameController.GetEnemies()[0];

			// At Across * 0.05 = (10, 0, 0) health must stay exactly 75 with no stun, while the
			// full 200 below must both hurt and stun.
			SwingAndHit(play, enemy.chest, mace, Across * 0.05f);
			Assert.Equal(75f, enemy.health);
			Assert.False(enemy.IsStunned);

			SwingAndHit(play, enemy.chest, mace, Across);
			Assert.True(enemy.health < 75f);
			Assert.True(enemy.IsStunned);
			Assert.True(Play.Sounded("BluntBodyHit"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void BlowToTheFaceKnocksOutTeeth()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2").playerWeapons = new List<PlayerInventoryItem> { PlayerInventoryItem.Mace };
			WeaponBase mace = EnterArena(play);
			Enemy enemy = GameController.GetEnemies()[0];
			// The tooth count is taken before the blow because the test only checks that it
			// dropped, not by how much.
			int teeth = enemy.head.teeth.Count;

			SwingAndHit(play, enemy.head, mace, Across * 0.5f);

			Assert.True(enemy.head.teeth.Count < teeth);
			Assert.Contains(Object.FindObjectsOfType<Rigidbody>(), body => body.name == "KnockedOutTooth(Clone)");
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CuttingOffAnArmSeversItOpensTheStumpAndCounts()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];

			SwingAndHit(play, enemy.leftUpperArm, sword, Across);

			// Cutting the upper arm must also sever the fist below it, unparent the arm and turn
			// on the stump's spurter, and it must count exactly one LimbSevered.
			Assert.True(enemy.leftUpperArm.IsSevered);
			Assert.True(enemy.leftFist.IsSevered);
			Assert.Null(enemy.leftUpperArm.transform.parent);
			Assert.True(enemy.leftUpperArm.GetComponent<Choppable>().parentSpurter.gameObject.activeSelf);
			Assert.Equal(1, Counted(StyleAction.LimbSevered));
			Assert.True(Play.Sounded("CutLimb"));
			Assert.False(enemy.IsDead);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CutOffArmBleedsTheEnemyOnceLeftAlone()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];
			SwingAndHit(play, enemy.leftUpperArm, sword, Across);
			float health = enemy.health;

			// Health must stay exactly unchanged for the first 6 s after the cut and then fall
			// within the following 6 s.
			play.Run(6f);
			Assert.Equal(health, enemy.health);
			Assert.True(play.RunUntil(() => enemy.health < health, 6f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DecapitationWithTheSwordKillsAndCountsTheKill()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];

			SwingAndHit(play, enemy.head, sword, Across);

			Assert.True(enemy.head.IsSevered);
			Assert.True(enemy.IsDead);
			Assert.Equal(1, Counted(StyleAction.SwordKill));
			Assert.Equal(1, Counted(StyleAction.KillEnemy));
			Assert.DoesNotContain(enemy, GameController.GetEnemies());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void MaceBlowsBurstTheHeadIntoGibs()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2").playerWeapons = new List<PlayerInventoryItem> { PlayerInventoryItem.Mace };
			WeaponBase mace = EnterArena(play);
			Enemy enemy = GameController.GetEnemies()[0];
			Head head = enemy.head;

			// Up to 6 blows. `head != null` uses Unity's overloaded equality, which turns true
			// once the head object is destroyed, so the loop ends at the burst.
			for (int i = 0; i < 6 && head != null; i++)
				SwingAndHit(play, head, mace, Across);

			// Assert.True(head == null) rather than Assert.Null, because after Destroy the C#
			// reference itself is still non-null and only Unity's == reports it as null.
			Assert.True(head == null);
			Assert.True(enemy.IsDead);
			Assert.Equal(1, Counted(StyleAction.MaceKill));
			Gib[] gibs = Object.FindObjectsOfType<Gib>();
			Assert.NotEmpty(gibs);
			Assert.All(gibs, gib => Assert.NotEqual(Vector3.zero, gib.rigidbody.velocity));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TwoKillsInQuickSuccessionAreADoubleKillAndExciteTheCrowd()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy first = GameController.GetEnemies()[0];
			Enemy second = GameController.GetEnemies()[1];

			// Each SwingAndHit takes about 0.3 s, so the two kills land close together.
			SwingAndHit(play, first.head, sword, Across);
			SwingAndHit(play, second.head, sword, Across);

			Assert.True(first.IsDead && second.IsDead);
			Assert.Equal(1, Counted(StyleAction.DoubleKill));
			Assert.Equal(CrowdController.MoodState.Excited, CrowdController.GetCurrentMood());
			Assert.Equal(1, Counted(StyleAction.CrowdPleaser));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ArmourTakesTheCutAndComesOffTheHelmetIsRippedOff()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial3");
			Enemy enemy = GameController.GetEnemies()[0];
			ArmorPiece plate = enemy.chest.armorPiece;
			ArmorPiece helmet = enemy.head.armorPiece;
			Assert.NotNull(plate);
			Assert.NotNull(helmet);

			// Up to 6 cuts at the plate itself. Health must still be exactly 75 afterwards, so the
			// armour took the blows.
			for (int i = 0; i < 6 && !plate.detached; i++)
				SwingAndHit(play, plate, sword, Across);
			Assert.True(plate.detached);
			Assert.Null(enemy.chest.armorPiece);
			Assert.Equal(75f, enemy.health);
			Assert.Equal(1, Counted(StyleAction.UndressOpponent));
			Assert.True(Play.Sounded("ArmorShatterLeather"));

			Assert.True(Grip(play, GameController.Player.handLeft, helmet.GetComponent<Grabbable>(), GameHost.PlayerRig.LeftDevice));
			// A -40000 load along z on the left hand's grab joint stands in for yanking the
			// gripped helmet away from the head.
			helmet.GetComponent<Grabbable>().grabbedBy.GrabJoint.SimulateLoad(new Vector3(0f, 0f, -40000f), Vector3.zero);
			play.Run(0.1f);
			Assert.True(helmet.detached);
			Assert.Null(enemy.head.armorPiece);
			Assert.True(Play.Sounded("HelmetRipPop"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ShieldChunkBreaksOffUnderBlows()
	{
		using (Play play = new Play())
		{
			// The first enemy's left hand gets a shield. The enemy is then found by what its left
			// fist holds instead of by index.
			Trial(play, "Trial2").enemies[0].leftHandWeapon = EnemyWeaponType.Shield;
			WeaponBase sword = EnterArena(play);
			Enemy enemy = GameController.GetEnemies().First(e => e.leftFist.GetComponent<GrabHand>().GrabbedObject != null);
			DamageableShieldChunk chunk = enemy.leftFist.GetComponent<GrabHand>().GrabbedObject.GetComponentInChildren<DamageableShieldChunk>();

			for (int i = 0; i < 6 && !chunk.detached; i++)
				SwingAndHit(play, chunk, sword, Across);

			Assert.True(chunk.detached);
			Assert.NotNull(chunk.GetComponent<Rigidbody>());
			Assert.True(Play.Sounded("ShieldChunkBreak"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpearThrustImpalesAThighAndPullingItOutReleases()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2").playerWeapons = new List<PlayerInventoryItem> { PlayerInventoryItem.Spear };
			WeaponBase spear = EnterArena(play);
			Enemy enemy = GameController.GetEnemies()[0];
			Vector3 thrust = spear.transform.forward * 200f;

			Swing(play, spear, thrust);
			Collider thigh = enemy.leftThigh.collider;
			// The extra argument passes the spear's forward axis along with the contact, for a
			// thrust along the shaft.
			Assert.True(Physics.SimulateCollision(thigh, spear.GetComponent<Collider>(), thrust, thigh.bounds.center, spear.transform.forward));
			play.Run(0.05f);
			// The impaling joint is recognised as a ConfigurableJoint on the spear's own object
			// whose z motion is Limited. FirstOrDefault gives null if none was made.
			ConfigurableJoint impale = spear.GetComponentsInChildren<ConfigurableJoint>().FirstOrDefault(j => j.gameObject == spear.gameObject && j.zMotion == ConfigurableJointMotion.Limited);
			Assert.NotNull(impale);
			Assert.Equal(enemy.leftThigh.rigidbody, impale.connectedBody);
			Assert.True(enemy.IsStunned);
			Assert.True(Play.Sounded("ImpaleSound"));

			// A -9000 load along z pulls the spear back out. The destroyed joint then compares
			// equal to null through Unity's ==.
			impale.SimulateLoad(new Vector3(0f, 0f, -9000f), Vector3.zero);
			play.Run(0.1f);
			Assert.True(impale == null);
			Assert.True(Play.Sounded("UnImpaleSound"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpearDrivenIntoTheHeartRipsItOutWhenPulledBack()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2").playerWeapons = new List<PlayerInventoryItem> { PlayerInventoryItem.Spear };
			WeaponBase spear = EnterArena(play);
			Enemy enemy = GameController.GetEnemies()[0];
			Heart heart = enemy.chest.GetComponentInChildren<Heart>();
			// inward points into the chest, and entry lies one unit in front of the heart along
			// it. Facing the spear along inward and moving it back by center.z + size.z / 2 puts
			// the front face of its box collider exactly at entry.
			Vector3 inward = -enemy.chest.transform.forward;
			Vector3 entry = heart.transform.position - inward;
			BoxCollider shaft = spear.GetComponent<BoxCollider>();
			spear.transform.rotation = Quaternion.LookRotation(inward);
			spear.transform.position = entry - inward * (shaft.center.z + shaft.size.z / 2f);
			play.Run(0.1f);
			Vector3 thrust = inward * 60f;

			Swing(play, spear, thrust);
			Assert.True(Physics.SimulateCollision(enemy.chest.collider, shaft, thrust, entry, inward));
			// Single, unlike FirstOrDefault in the thigh test, so exactly one impaling joint must
			// exist.
			ConfigurableJoint impale = spear.GetComponentsInChildren<ConfigurableJoint>().Single(j => j.gameObject == spear.gameObject && j.zMotion == ConfigurableJointMotion.Limited);
			// Snaps the spear so its joint anchor meets the connected anchor in world space, so
			// the joint starts at rest before the heart is checked.
			spear.transform.position += impale.connectedBody.transform.TransformPoint(impale.connectedAnchor) - spear.transform.TransformPoint(impale.anchor);
			play.Run(0.1f);
			Assert.Equal(spear.transform, heart.transform.parent);
			Assert.Equal(1, Counted(StyleAction.HeartRemoval));
			Assert.False(enemy.IsDead);

			// Pulling the spear 3 units back out of the chest must break the joint, tear the heart
			// out and only then kill the enemy.
			spear.transform.position -= inward * 3f;
			play.Run(0.3f);
			Assert.True(impale == null);
			Assert.True(heart.hasBeenRemoved);
			Assert.True(heart.removalBloodSpurtParticles.isPlaying);
			Assert.True(enemy.IsDead);
			Assert.Equal(1, Counted(StyleAction.SpearKill));
			Assert.True(play.RunUntil(() => heart.transform.parent == null, 1f));
			// Once unparented, the heart must hang from the spear by a FixedJoint and still be
			// grabbable.
			Assert.Equal(spear.GetComponent<Rigidbody>(), heart.GetComponent<FixedJoint>().connectedBody);
			Assert.True(heart.GetComponent<Grabbable>().isCurrentlyGrabbale);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EnemyIsNotHurtBySwordItsCutOffHandStillGrips()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];
			WeaponBase own = enemy.rightFist.GetComponent<GrabHand>().GrabbedObject.GetComponent<WeaponHandle>().weaponBase;
			SwingAndHit(play, enemy.rightLowerArm, sword, Across);
			Assert.True(enemy.rightFist.IsSevered);
			Assert.Equal(own, enemy.rightFist.GetComponent<GrabHand>().GrabbedObject.GetComponent<WeaponHandle>().weaponBase);
			// Waits 3.5 s before the hit with the enemy's own weapon, which must leave health
			// exactly unchanged.
			play.Run(3.5f);
			float health = enemy.health;

			SwingAndHit(play, enemy.pelvis, own, Across);

			Assert.Equal(health, enemy.health);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void InAchillesIntroHisSideSalutesAndTheFightStartsOnlyOnThePlayersSalute()
	{
		using (Play play = new Play())
		{
			EnterAchillesIntro(play);
			Assert.Contains("Salute your Emperor!", Object.FindObjectOfType<TutorialController>().text.text);
			// After 5 s with no salute the game must still be in Tutorial and every enemy still
			// saluting.
			play.Run(5f);
			Assert.Equal(GameController.State.Tutorial, GameController.GameState);
			Assert.All(GameController.GetEnemies(), e => Assert.Equal(EnemyAI.State.Saluting, e.AI.state));

			Player player = GameController.Player;
			// Lifting the left hand 4 up and 3 to the side of the head counts as the player's
			// salute.
			player.handLeft.transform.position = player.head.position + new Vector3(-3f, 4f, 0f);
			Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 3f));
			Assert.True(play.RunUntil(() => GameController.GetEnemies().All(e => e.AI.state == EnemyAI.State.Fighting), 10f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SwordThrownAtASalutingEnemyInTheIntroIsBooedAndPunishedWithRocks()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = EnterAchillesIntro(play);
			Enemy achilles = GameController.GetEnemies()[0];
			int rocks = Rocks();
			// Releases the trigger so the sword drops, then throws it at Achilles' chest at 120
			// along z.
			SteamVR_Controller.Input(GameHost.PlayerRig.RightDevice).SetAxis(EVRButtonId.k_EButton_Axis1, Vector2.zero);
			Assert.True(play.RunUntil(() => sword.grabbable.grabbedBy == null, 1f));

			SwingAndHit(play, achilles.chest, sword, new Vector3(0f, 0f, 120f));

			Assert.Equal(GameController.State.Fighting, GameController.GameState);
			// Exactly two more rocks than before the throw.
			Assert.Equal(rocks + 2, Rocks());
			Assert.True(play.RunUntil(() => Object.FindObjectsOfType<NaziTalkingHead>().Any(h => !h.isMainHead && h.GetComponent<GvrAudioSource>().clip != null && h.GetComponent<GvrAudioSource>().clip.name == "Boo"), 3f));
			Assert.Equal(EnemyAI.State.Fighting, achilles.AI.state);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ASeveredArmPopsUpItsStyleBubbleThereUnlessPopupsAreHidden()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];

			// The arm's position is recorded after the swing and the hit is not followed by a run.
			// This way the bubble is checked in the same frame it appears, within 0.5 of the arm.
			Swing(play, sword, Across);
			Vector3 at = enemy.leftUpperArm.transform.position;
			Assert.True(Hit(enemy.leftUpperArm, sword, Across));
			StyleActionBubble bubble = Object.FindObjectsOfType<StyleActionBubble>().Single();
			Assert.Equal("LimbSevered", bubble.text.text);
			Assert.True(Vector3.Distance(at, bubble.transform.position) < 0.5f);

			play.Run(0.1f);
			Options.Instance.hideStylePopups = true;
			SwingAndHit(play, enemy.rightUpperArm, sword, Across);
			Assert.Equal(2, Counted(StyleAction.LimbSevered));
			// With popups hidden the second cut still counts, and the only bubble left is the
			// first one.
			Assert.Equal(new[] { bubble }, Object.FindObjectsOfType<StyleActionBubble>());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void KillSoonAfterParryingAnOrdinaryEnemysAttackingFistIsAParryKill()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy enemy = GameController.GetEnemies()[0];
			// Puts the player 12 * HalfScale in front of the enemy's pelvis along the enemy's
			// forward axis. The pelvis height is subtracted so the player stands at y = 0 when
			// forward is level.
			GameController.Player.transform.position = enemy.pelvis.transform.position + enemy.transform.forward * 12f * enemy.HalfScale - Vector3.up * enemy.pelvis.transform.position.y;
			Assert.True(play.RunUntil(() => enemy.rightFist.IsAttacking || enemy.leftFist.IsAttacking, 20f));
			FisticuffFist fist = enemy.rightFist.IsAttacking ? enemy.rightFist : enemy.leftFist;
			// A unit x vector times 2 * 11.5 / ForceToDamageMultiplier. For example, a multiplier
			// of 2 gives a speed of 11.5.
			Vector3 block = Across.normalized * 2f * 11.5f / GameController.ForceToDamageMultiplier;

			Swing(play, sword, block);
			// No run follows the hit, so the Parry count is checked at the moment of contact.
			Assert.True(Hit(fist, sword, block));
			Assert.Equal(1, Counted(StyleAction.Parry));
			play.Run(0.1f);
			SwingAndHit(play, enemy.head, sword, Across);

			Assert.True(enemy.IsDead);
			Assert.Equal(1, Counted(StyleAction.ParryKill));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheCrowdMumblesLaughsAtAKillAndTwelveAndAHalfSecondsLaterAnEnemyInsultsThePlayer()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Trial2");
			Enemy first = GameController.GetEnemies()[0];
			Enemy second = GameController.GetEnemies()[1];
			Assert.True(play.RunUntil(() => CrowdSounds("Mumble", "Whisper"), 5f));
			Assert.False(CrowdSounds("Laugh"));

			Swing(play, sword, Across);
			Assert.True(Hit(first.head, sword, Across));
			// Kill time is taken straight after the hit, with no run in between, so the insult
			// delay is measured from the kill frame.
			float laughedAt = Time.time;
			Assert.True(play.RunUntil(() => CrowdSounds("Laugh"), 1.5f));
			Assert.True(play.RunUntil(() => Says(second, "Insult"), 20f));
			// The insult must come 12.5 to 13 s after the kill.
			Assert.InRange(Time.time - laughedAt, 12.5f, 13f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ZappingTheEmperorMakesTheCrowdThrowRocksButZappingTheSkyDoesNot()
	{
		using (Play play = new Play())
		{
			Trial(play, "Trial2");
			play.Load("TestVR");
			play.Run(0.2f);
			Controller hand = GameController.Player.handRight;
			int rocks = Rocks();

			// No weapon is gripped here. Pitching the hand -90 about x points its forward axis
			// straight up, and holding grip for 3 s must zap without any rocks.
			hand.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
			SteamVR_Controller.Input(GameHost.PlayerRig.RightDevice).SetPress(EVRButtonId.k_EButton_Grip, true);
			play.Run(3f);
			Assert.True(hand.fist.IsZapping);
			Assert.Equal(rocks, Rocks());

			Transform emperor = Object.FindObjectOfType<TutorialController>().naziHead.transform;
			// Aims the hand from its model at the emperor's head. Rocks must then appear within 2
			// s.
			hand.transform.rotation = Quaternion.LookRotation(emperor.position - hand.fist.handModelGameobject.transform.position);
			Assert.True(play.RunUntil(() => Rocks() > rocks, 2f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void WinningTheLastRoundMakesTheCrowdShowerThePlayerWithCoins()
	{
		using (Play play = new Play())
		{
			WeaponBase sword = ArmPlayer(play, "Champion1");
			Enemy champion = GameController.GetEnemies().Single();
			// At most 3 head blows, stopping early once the single champion is dead.
			for (int i = 0; i < 3 && !champion.IsDead; i++)
				SwingAndHit(play, champion.head, sword, Across);
			Assert.True(play.RunUntil(() => GameController.IsFinished, 10f));
			CoinCounter coins = new GameObject("CoinCounter").AddComponent<CoinCounter>();
			// Kept across scene loads so the counter still holds its peak after the cell scene
			// replaces the arena.
			Object.DontDestroyOnLoad(coins);
			// Waits up to 20 s for the tutorial text to match exactly, including its trailing
			// markup.
			Assert.True(play.RunUntil(() => Object.FindObjectOfType<TutorialController>().text.text == "Well fought! Raise your arms for the crowd!<color=#00000000></color>", 20f));
			Player player = GameController.Player;
			player.handLeft.transform.position = player.head.position + new Vector3(-3f, 4f, 0f);
			player.handRight.transform.position = player.head.position + new Vector3(3f, 4f, 0f);
			// No coins yet, so any coins counted later come from raising the arms.
			Assert.Equal(0, coins.most);

			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 5f));
			Assert.True(coins.most > 1, "coins " + coins.most);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AComboLostToItsTimeOutStartsOverAndOnceDoneTheRestMustBeKilled()
	{
		using (Play play = new Play())
		{
			TrialWithObjective(play, new ObjectiveInfo { type = ObjectiveInfo.Type.Combo, styleAction = StyleAction.LimbSevered, amount = 2, timeOut = 3f });
			WeaponBase sword = EnterArena(play);
			Enemy first = GameController.GetEnemies()[0];
			Enemy second = GameController.GetEnemies()[1];
			Assert.True(play.RunUntil(() => GameController.GateIsDown, 20f));
			// One extra frame so the objective text has refreshed before it is read.
			Engine.Step();
			Assert.StartsWith("Combo: (LimbSevered) \n 0/2", ObjectiveText);

			Swing(play, sword, Across);
			Assert.True(Hit(first.leftUpperArm, sword, Across));
			float cutAt = Time.time;
			Assert.StartsWith("Combo: (LimbSevered) \n 1/2", ObjectiveText);
			// With a 3 s time-out, one cut alone must fall back to 0/2 between 3 and 3.1 s after
			// it.
			Assert.True(play.RunUntil(() => ObjectiveText.Contains(" 0/2"), 5f));
			Assert.InRange(Time.time - cutAt, 3f, 3.1f);

			SwingAndHit(play, first.rightUpperArm, sword, Across);
			// Two cuts in a row complete the combo, and the objective switches to defeating the
			// rest.
			SwingAndHit(play, second.leftUpperArm, sword, Across);
			Assert.Equal("Defeat all enemies", ObjectiveText);
			play.Run(1f);
			Assert.False(GameController.IsFinished);
			KillTheRest(play, sword);
			Assert.True(GameController.IsFinished);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ASurviveObjectiveCountsDownAndTheRoundIsNotWonBeforeItRunsOut()
	{
		using (Play play = new Play())
		{
			TrialWithObjective(play, new ObjectiveInfo { type = ObjectiveInfo.Type.Survive, amount = 12 });
			WeaponBase sword = EnterArena(play);
			Assert.True(play.RunUntil(() => GameController.GateIsDown, 20f));
			Engine.Step();
			Assert.StartsWith("Survive: ", ObjectiveText);
			// Parses the whole seconds shown after "Survive: ". With amount 12 the check below
			// expects the switch 11.5 to 12.5 s after shownAt if it shows 12.
			int left = int.Parse(ObjectiveText.Substring("Survive: ".Length));
			float shownAt = Time.time;

			List<Enemy> first = GameController.GetEnemies().ToList();
			foreach (Enemy enemy in first)
				SwingAndHit(play, enemy.head, sword, Across);
			Assert.All(first, enemy => Assert.True(enemy.IsDead));
			play.Run(0.5f);
			// Killing the first wave must not finish the round while the countdown is still
			// running.
			Assert.False(GameController.IsFinished);
			Assert.True(play.RunUntil(() => ObjectiveText == "Defeat all enemies", 15f));
			Assert.InRange(Time.time - shownAt, left - 0.5f, left + 0.5f);

			KillTheRest(play, sword);
			Assert.True(GameController.IsFinished);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
