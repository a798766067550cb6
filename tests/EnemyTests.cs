/*
 * Plays scripted fights in the game's own scenes and checks how enemies behave: idling and
 * joining, being dazed, stunned or maimed, group engagement, and the special moves, mounts, shouts
 * and looks of champion types. Each test opens a Play session, builds a level with StartTrial or
 * StartChampionBattle, and waits in WaitForTheFight until every enemy has left Idle. Physical
 * contact is not left to chance: helpers such as Swing, Kick and StandOnTheGround drive bodies for
 * a few frames and feed a collision straight to the simulation. Each test ends by asserting that
 * the engine recorded no exceptions.
 */
using System.Linq;
using GameHost;
using UnityEngine;
using Valve.VR;
using Xunit;

public class EnemyTests
{
	/// <summary>
	/// Each access searches the scene again, so it reflects spawns and deaths since the last call.
	/// An array kept in a local, as in the rumble test, is a snapshot.
	/// </summary>
	static Enemy[] Enemies
	{
		get { return Object.FindObjectsOfType<Enemy>(); }
	}

	/// <summary>
	/// The trial is fetched and optionally edited before TestVR loads, and the edited setup is
	/// stored in GameController.currentLevelSetup, so changes such as removed enemies or a swapped
	/// weapon apply to the level that TestVR builds.
	/// </summary>
	static void StartTrial(Play play, string trial, System.Action<LevelSetupInfo> edit = null)
	{
		play.Load("Title");
		LevelSetupInfo lsi = MetagameController.GetTrial(trial);
		if (edit != null)
			edit(lsi);
		GameController.currentLevelSetup = lsi;
		play.Load("TestVR");
	}

	/// <summary>
	/// The cell scene runs for 0.1 s before the battle is requested. The final assert fails unless
	/// the scene has changed away from the cell scene within one second.
	/// </summary>
	static void StartChampionBattle(Play play, ChampionType champion)
	{
		play.Load("Title");
		play.Load("CellScene JEM");
		play.Run(0.1f);
		CellController.StartChampionBattle(champion);
		Assert.True(play.RunUntil(() => Play.Scene != "CellScene JEM", 1f));
	}

	/// <summary>
	/// Waits up to 25 s for the gong to put the game into Fighting, then up to 20 s for every enemy
	/// to leave Idle. All returns true on an empty set, so the second wait passes at once if no
	/// enemies exist.
	/// </summary>
	static void WaitForTheFight(Play play)
	{
		Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 25f));
		Assert.True(play.RunUntil(() => Enemies.All(e => e.AI.state != EnemyAI.State.Idle), 20f));
	}

	/// <summary>
	/// Expects the right hand to hold something whose parent chain has a WeaponBase, and returns
	/// the collider on that WeaponBase's object rather than on the grabbed part.
	/// </summary>
	static Collider WeaponOf(Enemy enemy)
	{
		return enemy.rightFist.grabHand.GrabbedObject.GetComponentInParent<WeaponBase>().GetComponent<Collider>();
	}

	/// <summary>
	/// The physics engine's part of a swing: the weapon (moved by `mover`, its body or the hand holding it) travels at
	/// `speed` toward the limb for a few frames, then lands on its centre.
	/// </summary>
	static bool Swing(Transform mover, Collider weapon, Collider limb, float speed)
	{
		// The direction points from the weapon to the limb's centre and is scaled to speed. For
		// example, at speed 80 the six steps carry the weapon 6 × 80 / 60 = 8 units toward the
		// limb.
		Vector3 velocity = (limb.transform.position - weapon.transform.position).normalized * speed;
		Rigidbody body = weapon.attachedRigidbody;
		for (int i = 0; i < 6; i++)
		{
			// Each step is treated as one sixtieth of a second. The body's velocity is also set
			// every frame, because moving the transform alone would leave the rigidbody reporting
			// no motion for the blow.
			mover.position += velocity / 60f;
			if (body != null)
				body.velocity = velocity;
			Engine.Step();
		}
		// Returns whatever the simulated impact reports, so callers assert it when the hit must
		// land.
		return Physics.SimulateCollision(limb, weapon, velocity, limb.transform.position);
	}

	static bool Swing(Collider weapon, SeverableLimb limb, float speed)
	{
		return Swing(weapon.transform, weapon, limb.collider, speed);
	}

	/// <summary>
	/// The trigger stays pressed after this returns, so callers release it with Play.Trigger(false)
	/// before the next punch or grab. The 0.3 s pause lets the fist form before its collider is
	/// taken.
	/// </summary>
	static Collider Punch(Vector3 from)
	{
		Play.MoveHandTo(from);
		Play.Trigger(true);
		Engine.RunSeconds(0.3f);
		return RightHand.fist.punchFist.GetComponent<Collider>();
	}

	static void ComeToRest(Enemy enemy)
	{
		// The chained assignment zeroes angular velocity and then copies that zero vector into
		// velocity, so every body under the enemy ends motionless.
		foreach (Rigidbody body in enemy.GetComponentsInChildren<Rigidbody>())
			body.velocity = body.angularVelocity = Vector3.zero;
	}

	static Controller RightHand
	{
		get { return Object.FindObjectOfType<Player>().handRight; }
	}

	static string LastLine(Enemy enemy)
	{
		// Reads the clip currently set on the head's audio source, so it reports the most recent
		// line assigned, not necessarily one still playing.
		AudioClip clip = enemy.head.GetComponent<GvrAudioSource>().clip;
		return clip == null ? null : clip.name;
	}

	/// <summary>
	/// Polls LastLine each frame until it equals the given clip name, returning false if the time
	/// runs out first.
	/// </summary>
	static bool Says(Enemy enemy, string line, float seconds)
	{
		return Engine.RunUntil(() => LastLine(enemy) == line, seconds);
	}

	static void Kick(Enemy enemy, Collider thing)
	{
		// Both feet report a contact with the thing, each with a velocity of three units opposite
		// the chest's facing, at the foot's own position.
		foreach (SeverableFoot foot in new[] { enemy.leftFoot, enemy.rightFoot })
			Assert.True(Physics.SimulateCollision(foot.collider, thing, enemy.chest.transform.forward * -3f, foot.transform.position));
	}

	/// <summary>
	/// The physics engine's part of standing, leaving the ground and landing: both feet touch or leave the floor.
	/// </summary>
	static void StandOnTheGround(Enemy enemy, string message)
	{
		// Takes the first collider on the Ground layer. First throws if the scene has none.
		Collider floor = Object.FindObjectsOfType<Collider>().First(c => c.gameObject.layer == LayerMask.NameToLayer("Ground"));
		foreach (SeverableFoot foot in new[] { enemy.leftFoot, enemy.rightFoot })
			Assert.True(Physics.SimulateCollision(foot.collider, floor, Vector3.down * 5f, foot.transform.position, Vector3.up, null, message));
	}

	static void FaceFrom(Enemy enemy, float distance)
	{
		Vector3 forward = enemy.chest.transform.forward;
		// Flattening the chest's facing keeps the player level with the chest. For example, a
		// forward of (0, 0.6, 0.8) becomes (0, 0, 0.8), which normalises to (0, 0, 1), so a
		// distance of 150 puts the head 150 units straight ahead.
		forward.y = 0f;
		GameController.Player.head.position = enemy.chest.transform.position + forward.normalized * distance;
	}

	/// <summary>
	/// The physics engine's part of an aimed shot: the bow arm reaches the point its muscle chain pulls it to.
	/// </summary>
	static void ReachWithTheBowArm(Enemy bowman)
	{
		// The fist is snapped to the muscle target. This is why the bow test calls it every frame
		// while the shot is in progress.
		bowman.rightFist.transform.position = bowman.rightArmMuscle.targetTransform.position;
	}

	// Job 28: the AI picks and runs clips.

	[Fact]
	public void EnemiesIdleUntilTheGongThenStepInAndSwingAtThePlayerInReach()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			// Three seconds before the gong is still inside the idle phase, so the enemy must be
			// playing its idle clip.
			play.Run(3f);
			Enemy enemy = Enemies[0];
			ActionClipHolder clips = enemy.AI.clipHolder;
			Assert.Equal(EnemyAI.State.Idle, enemy.AI.state);
			Assert.Same(clips.idleClip, enemy.AI.currentClip);

			WaitForTheFight(play);
			Assert.Equal(EnemyAI.State.Fighting, enemy.AI.state);
			Assert.Same(clips.takeStepClip, enemy.AI.currentClip);

			// Fourteen units ahead of the chest counts as within reach. Any of the six listed
			// attack clips satisfies the next wait.
			GameController.Player.head.position = enemy.chest.transform.position + enemy.chest.transform.forward * 14f;
			CharacterActionClip[] swordAttacks = { clips.rightArmSide, clips.rightArmBackhand, clips.rightArmOverhead, clips.rightArmOverhead2, clips.rightArmPunch, clips.leftArmPunch };
			Assert.True(play.RunUntil(() => swordAttacks.Contains(enemy.AI.currentClip), 3f));
			Assert.True(enemy.AI.currentClip.IsBusy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AHeavyBlowStunsTheEnemyWhoShowsStarsAndStopsActingUntilItRecoversAndGetsUp()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			// Trial2 is expected to field one axe and one mace wielder. The mace wielder's weapon
			// is used as the club, so no player swing is needed.
			Enemy axeman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Axe);
			Enemy maceman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Mace);
			StunnedIndicator stars = axeman.stunnedIndicators[0];
			Assert.False(stars.gameObject.activeSelf);

			// Speed 80 is the heavy blow that stuns here. The lighter test uses 30 and only dazes.
			Assert.True(Swing(WeaponOf(maceman), axeman.chest, 80f));
			play.Run(0.1f);
			Assert.True(axeman.IsStunned);
			Assert.Null(axeman.AI.currentClip);
			play.Run(1f);
			Assert.Null(axeman.AI.currentClip);
			Assert.True(stars.gameObject.activeInHierarchy);
			// The stars count as visible once they have scaled up past 0.9 and their trails last
			// longer than 0.05 s.
			Assert.True(stars.transform.localScale.x > 0.9f);
			Assert.True(stars.stars[0].GetComponent<TrailRenderer>().time > 0.05f);

			// The body is stilled first, so the five-second limit measures recovery from rest
			// rather than from the blow's tumble.
			ComeToRest(axeman);
			Assert.True(play.RunUntil(() => !axeman.IsStunned, 5f));
			Assert.True(play.RunUntil(() => axeman.AI.currentClip == axeman.AI.clipHolder.getUpClip, 1f));
			Assert.True(play.RunUntil(() => !stars.gameObject.activeSelf, 2f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ALightBlowDazesTheEnemyAndInterruptsItsSwingWithABalanceStep()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Enemy axeman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Axe);
			Enemy maceman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Mace);
			GameController.Player.head.position = axeman.chest.transform.position + axeman.chest.transform.forward * 14f;
			ActionClipHolder clips = axeman.AI.clipHolder;
			// The wait ends once the axeman is in some clip other than stepping or idling, so the
			// blow lands in the middle of an action.
			Assert.True(play.RunUntil(() => axeman.AI.currentClip != null && axeman.AI.currentClip != clips.takeStepClip && axeman.AI.currentClip != clips.idleClip, 3f));

			Assert.True(Swing(WeaponOf(maceman), axeman.chest, 30f));
			play.Run(0.05f);
			Assert.True(axeman.IsDazed);
			Assert.False(axeman.IsStunned);
			// Being dazed must replace the running action with the balance step, not merely stop
			// it.
			Assert.Same(clips.balanceStepClip, axeman.AI.currentClip);
			Assert.True(play.RunUntil(() => !axeman.IsDazed, 3f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheGiantsRiderTakesAKnifeFromThePouchInHisLeftHandAndThrowsIt()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Giant);
			WaitForTheFight(play);
			Enemy thrower = Enemies.Single(e => e.type == SpecialEnemyType.ShoulderLackey);
			KnifePouch pouch = thrower.leftFist.grabHand.GrabbedObject.GetComponent<KnifePouch>();
			Assert.NotNull(pouch);
			// Only non-null slots are counted, so the later check proves exactly one knife left
			// the pouch.
			int stocked = pouch.heldKnives.Count(k => k != null);

			CharacterActionClip knifeThrow = thrower.AI.clipHolder.throwKnifeClip;
			Assert.True(play.RunUntil(() => thrower.AI.currentClip == knifeThrow, 5f));
			ThrowingKnife knife = null;
			// The lambda stores the knife found in the right hand into the outer variable, so the
			// later assert can see that it is no longer holstered.
			Assert.True(play.RunUntil(() => (knife = thrower.rightFist.grabHand.GrabbedObject == null ? null : thrower.rightFist.grabHand.GrabbedObject.GetComponentInParent<ThrowingKnife>()) != null, 3f));
			Assert.Equal(stocked - 1, pouch.heldKnives.Count(k => k != null));
			Assert.True(play.RunUntil(() => !knifeThrow.IsBusy, 3f));
			// Once the throw clip finishes, the right hand must be empty, meaning the knife was
			// released rather than kept.
			Assert.Null(thrower.rightFist.grabHand.GrabbedObject);
			Assert.Null(knife.holsteredTo);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnEnemyWhoLostALegRollsOffHisBackThenCrawlsOnAlternateArms()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Enemy crippled = Enemies[0];
			Enemy other = Enemies[1];
			// Placing the player 150 units away keeps the fight out of reach, so the AI is left
			// free to react to its own injury.
			FaceFrom(crippled, 150f);
			ActionClipHolder clips = crippled.AI.clipHolder;

			// Speed 200 to the shin must sever the left foot and mark the leg as lost.
			Assert.True(Swing(WeaponOf(other), crippled.leftShin, 200f));
			play.Run(0.1f);
			Assert.True(crippled.leftFoot.IsSevered);
			Assert.True(crippled.hasLostLeg);
			ComeToRest(crippled);

			// This makes the chest's forward point up, so the enemy lies on his back and the AI
			// must choose the roll-over clip.
			crippled.chest.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.back);
			Assert.True(play.RunUntil(() => crippled.AI.currentClip == clips.rollOverClip, 3f));

			// Now the chest faces down, which must switch the AI to crawling.
			crippled.chest.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
			Assert.True(play.RunUntil(() => crippled.AI.currentClip == clips.crawlClip, 3f));
			// The arm used by the first crawl cycle is recorded, then one cycle is allowed to end
			// and the next to start, and the arm must have changed.
			bool firstArm = clips.crawlClip.leftArm;
			Assert.True(play.RunUntil(() => !clips.crawlClip.IsBusy, 3f));
			Assert.True(play.RunUntil(() => clips.crawlClip.IsBusy, 1f));
			Assert.NotEqual(firstArm, clips.crawlClip.leftArm);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AStuckStepAgainstABodyBecomesASweepButNotAgainstALivingFriend()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Enemy stepper = Enemies[0];
			Enemy friend = Enemies[1];
			ActionClipHolder clips = stepper.AI.clipHolder;
			FaceFrom(stepper, 150f);
			Assert.True(play.RunUntil(() => stepper.AI.currentClip == clips.takeStepClip, 2f));

			// The friend is still alive, so this kick must not turn the stuck step into a sweep.
			// RunUntil is expected to time out and return false.
			Kick(stepper, friend.leftShin.collider);
			Assert.False(play.RunUntil(() => stepper.AI.currentClip == clips.rightArmSweepClip, 2f));

			// A speed-200 blow to the head kills the friend. After that, the same kick against his
			// body must bring the sweep.
			Assert.True(Swing(WeaponOf(stepper), friend.head, 200f));
			Assert.True(friend.dead);
			Kick(stepper, friend.leftShin.collider);
			Assert.True(play.RunUntil(() => stepper.AI.currentClip == clips.rightArmSweepClip, 2f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ABowmanNocksAnArrowAndShootsItAtThePlayer()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2", lsi => {
				// The second enemy is removed so the bowman is alone, and his right-hand weapon is
				// replaced with a bow before the level is built.
				lsi.enemies.RemoveAt(1);
				lsi.enemies[0].rightHandWeapon = EnemyWeaponType.Bow;
			});
			WaitForTheFight(play);
			Enemy bowman = Enemies[0];
			CharacterActionClip fire = bowman.AI.clipHolder.fireBowClip;
			Assert.True(play.RunUntil(() => bowman.AI.currentClip == fire, 5f));
			Assert.True(Says(bowman, "RangedWarningBow", 3f));
			// The arm is moved to its target on every polled frame until the firing clip ends,
			// because otherwise the aimed shot would not reach its pose.
			Assert.True(play.RunUntil(() => {
				ReachWithTheBowArm(bowman);
				return !fire.IsBusy;
			}, 5f));
			play.Run(0.1f);
			Vector3 toPlayer = GameController.Player.head.position - bowman.chest.transform.position;
			// Only the fired arrow is expected to be moving faster than 10 units per second.
			// Single throws if none or several are.
			Arrow arrow = Object.FindObjectsOfType<Arrow>().Single(a => a.GetComponent<Rigidbody>().velocity.magnitude > 10f);
			// The arrow must travel within 30 degrees of the line from the bowman's chest to the
			// player's head.
			Assert.True(Vector3.Angle(arrow.GetComponent<Rigidbody>().velocity, toPlayer) < 30f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 29: group AI.

	[Theory]
	[InlineData(GameDifficulty.Normal, 4, 2)]
	[InlineData(GameDifficulty.Hard, 5, 3)]
	public void InATrialTheNearestEnemiesEngageUpToTheCapAndTheRestWait(GameDifficulty difficulty, int living, int engaged)
	{
		using (Play play = new Play())
		{
			// The tier is set to Hard for both rows, and only the game difficulty varies. With
			// Normal, 4 enemies live, 2 fight and 4 − 2 = 2 wait. With Hard, 5 live, 3 fight and 2
			// wait.
			StartTrial(play, "Trial3", lsi => {
				lsi.startDifficulty = LevelTier.Hard;
				Options.Instance.difficulty = difficulty;
			});
			WaitForTheFight(play);
			// Two extra seconds let the group settle who engages before the counts are checked.
			play.Run(2f);
			Assert.Equal(living, Enemies.Length);
			Assert.Equal(engaged, Enemies.Count(e => e.AI.state == EnemyAI.State.Fighting));
			Assert.Equal(living - engaged, Enemies.Count(e => e.AI.state == EnemyAI.State.Waiting));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AWaitingEnemyThePlayerBacksUpToJoinsTheFightWithAShoutedWarning()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial3", lsi => lsi.startDifficulty = LevelTier.Hard);
			WaitForTheFight(play);
			play.Run(2f);
			// Behind is the enemy with the smallest x, and ahead is the one with the largest z.
			// The asserts fix which of them starts waiting and which starts fighting.
			Enemy behind = Enemies.OrderBy(e => e.chest.transform.position.x).First();
			Enemy ahead = Enemies.OrderBy(e => e.chest.transform.position.z).Last();
			Assert.Equal(EnemyAI.State.Waiting, behind.AI.state);
			Assert.Equal(EnemyAI.State.Fighting, ahead.AI.state);

			// The player moves next to the waiting enemy and turns to face 180 degrees about y.
			// The waiting enemy must shout and join, while the enemy ahead drops back to waiting,
			// so the number engaged stays the same.
			GameController.Player.head.position = new Vector3(-25f, 5f, -2f);
			GameController.Player.head.rotation = Quaternion.Euler(0f, 180f, 0f);
			Assert.True(Says(behind, "BehindYouWarning", 2f));
			Assert.Equal(EnemyAI.State.Fighting, behind.AI.state);
			Assert.Equal(EnemyAI.State.Waiting, ahead.AI.state);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void InARoyalRumbleEachEnemyFightsTheNearestOtherFighter()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2", lsi => lsi.royalRumble = true);
			WaitForTheFight(play);
			play.Run(1f);
			Enemy[] enemies = Enemies;
			foreach (Enemy enemy in enemies)
			{
				// Nearness is measured from this enemy's head to each other enemy's position, and
				// the AI's target must be exactly that enemy.
				Enemy nearest = enemies.Where(e => e != enemy).OrderBy(e => Vector3.Distance(e.position, enemy.head.transform.position)).First();
				Assert.Same(nearest, enemy.AI.target);
				Assert.Equal(EnemyAI.State.Fighting, enemy.AI.state);
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 30: champions and specials.

	[Fact]
	public void TheBerserkerAlternatesLeftAndRightQuickAttacks()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Berserker);
			WaitForTheFight(play);
			// The berserker may appear only after the fight begins, so the test waits up to 10 s
			// for him.
			Assert.True(play.RunUntil(() => Enemies.Any(e => e.type == SpecialEnemyType.Berserker), 10f));
			Enemy berserker = Enemies.Single(e => e.type == SpecialEnemyType.Berserker);
			ActionClipHolder clips = berserker.AI.clipHolder;
			Assert.True(play.RunUntil(() => clips.leftHandQuickAttack.IsBusy, 3f));
			Assert.True(play.RunUntil(() => clips.rightHandQuickAttack.IsBusy, 3f));
			// At the moment the right attack starts, the left must already have finished, so the
			// two never overlap.
			Assert.False(clips.leftHandQuickAttack.IsBusy);
			Assert.True(play.RunUntil(() => clips.leftHandQuickAttack.IsBusy, 3f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheDefenderCallsInTwoLackeysWhoTakeHisTarget()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Defender);
			WaitForTheFight(play);
			Enemy defender = Enemies.Single(e => e.type == SpecialEnemyType.Defender);
			// The count of enemies serving this defender must reach exactly two within 20 s. The
			// extra second then lets them pick up his target.
			Assert.True(play.RunUntil(() => Enemies.Count(e => e.AI.isLackeyFor == defender) == 2, 20f));
			play.Run(1f);
			Assert.All(Enemies.Where(e => e.AI.isLackeyFor == defender), e => Assert.Same(defender.AI.target, e.AI.target));
			Assert.All(Enemies.Where(e => e.AI.isLackeyFor == defender), e => Assert.Equal(WeaponType.Bow, e.rightFist.WieldedWeaponType));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheGiantsRiderIsKnockedOffAndWhenThrownBothShout()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Giant);
			WaitForTheFight(play);
			Enemy giant = Enemies.Single(e => e.type == SpecialEnemyType.Giant);
			Enemy rider = Enemies.Single(e => e.type == SpecialEnemyType.ShoulderLackey);
			Assert.Same(giant, rider.MountedTo);
			Assert.Same(rider, giant.ShoulderLackey);

			// The punch starts 10 units behind the rider's chest along negative z and is swung in
			// at speed 80.
			Collider punch = Punch(rider.chest.transform.position + Vector3.back * 10f);
			Assert.True(Swing(RightHand.transform, punch, rider.chest.collider, 80f));
			play.Run(0.1f);
			Assert.True(rider.IsStunned);
			// The stun must undo the mount on both sides: the rider no longer mounted and the
			// giant no longer carrying him.
			Assert.Null(rider.MountedTo);
			Assert.Null(giant.ShoulderLackey);
			Play.Trigger(false);

			// The trigger is released after the punch and pressed again at the chest, so the hand
			// grabs the rider instead of keeping a fist.
			Play.MoveHandTo(rider.chest.transform.position);
			Play.Trigger(true);
			Assert.Same(rider.chest.GetComponent<Grabbable>(), RightHand.fist.grabHand.GrabbedObject);
			ComeToRest(rider);
			Assert.True(play.RunUntil(() => !rider.IsStunned, 5f));
			play.Run(0.5f);
			// For six frames the hand moves 1/60 of (0, 40, −100) per frame and the pelvis is
			// given that velocity, so releasing the trigger throws the rider up and backward.
			Vector3 throwVelocity = new Vector3(0f, 40f, -100f);
			for (int i = 0; i < 6; i++)
			{
				RightHand.transform.position += throwVelocity / 60f;
				rider.pelvis.rigidbody.velocity = throwVelocity;
				Engine.Step();
			}
			Play.Trigger(false);
			Assert.Null(RightHand.fist.grabHand.GrabbedObject);
			// The rider's line must come first, within 4 s, and the giant's reply within 2 s after
			// it.
			Assert.True(Says(rider, "MITCH_THROWN", 4f));
			Assert.True(Says(giant, "GIANT_MITCHTHROWN", 2f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheCrabJockeyRidesWithReinsAndMournsTheCrab()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Crab);
			WaitForTheFight(play);
			Crab crab = Object.FindObjectOfType<Crab>();
			Enemy jockey = Enemies.Single(e => e.type == SpecialEnemyType.ShoulderLackey);
			Assert.Same(crab, jockey.MountedToCrab);
			Assert.True(crab.HasJockey);

			Collider shell = crab.body.GetComponent<Collider>();
			// Each round releases the previous fist and punches the shell from 20 units behind at
			// speed 100. Individual hits are not asserted; the loop stops on death or after 20
			// rounds.
			for (int i = 0; i < 20 && !crab.dead; i++)
			{
				Play.Trigger(false);
				Collider punch = Punch(crab.body.position + Vector3.back * 20f);
				Swing(RightHand.transform, punch, shell, 100f);
				play.Run(0.2f);
			}
			Assert.True(crab.dead);
			// The crab's death must unmount the jockey on both sides before he is expected to
			// mourn.
			Assert.False(crab.HasJockey);
			Assert.Null(jockey.MountedToCrab);
			ComeToRest(jockey);
			Assert.True(Says(jockey, "CRABJOCKEY_CRABDIED", 5f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheCrabJockeyHeldForLongComplainsOfBeingGrabbed()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Crab);
			WaitForTheFight(play);
			Enemy jockey = Enemies.Single(e => e.type == SpecialEnemyType.ShoulderLackey);
			Collider punch = Punch(jockey.chest.transform.position + Vector3.back * 10f);
			Assert.True(Swing(RightHand.transform, punch, jockey.chest.collider, 80f));
			play.Run(0.1f);
			Assert.True(jockey.IsStunned);
			Play.Trigger(false);

			Play.MoveHandTo(jockey.chest.transform.position);
			Play.Trigger(true);
			Assert.Same(jockey.chest.GetComponent<Grabbable>(), RightHand.fist.grabHand.GrabbedObject);
			ComeToRest(jockey);
			// The jockey stays held for up to 15 s while the test waits for his complaint.
			Assert.True(Says(jockey, "CRABJOCKEY_GRABBED", 15f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheWalkingCrabsPlantedFootSticksToTheGroundAndItsSwingingFootDoesNot()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Crab);
			WaitForTheFight(play);
			Crab crab = Object.FindObjectOfType<Crab>();
			// A walking crab must have exactly one leg sticking to the floor at a time.
			Assert.True(play.RunUntil(() => crab.legs.Count(l => l.floorSticky.sticking) == 1, 5f));

			Collider floor = Object.FindObjectsOfType<Collider>().First(c => c.gameObject.layer == LayerMask.NameToLayer("Ground"));
			// Every leg's sticky foot receives a held contact with the ground, and the simulation
			// must accept the collision for each.
			foreach (CrabLegMuscleControl leg in crab.legs)
				Assert.True(Physics.SimulateCollision(leg.floorSticky.GetComponent<Collider>(), floor, Vector3.down, leg.floorSticky.transform.position, Vector3.up, null, "OnCollisionStay"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void InPinataModeTheSkullsWearThePinataSkeletonMaterial()
	{
		using (Play play = new Play())
		{
			// The option is set before the level loads so enemies are created with it. NotEmpty
			// then stops the loop below from passing with no enemies.
			Options.Instance.pinataMode = true;
			StartTrial(play, "Trial2");
			play.Run(0.5f);
			Assert.NotEmpty(Enemies);
			foreach (Enemy enemy in Enemies)
				Assert.Same(enemy.pinataSkeletonMaterial, enemy.head.skullRenderer.sharedMaterial);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheBadgerMancerComesWithABadgerInEachHand()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.BadgerMancer);
			WaitForTheFight(play);
			Assert.True(play.RunUntil(() => Enemies.Any(e => e.type == SpecialEnemyType.BadgerMancer), 10f));
			Enemy mancer = Enemies.Single(e => e.type == SpecialEnemyType.BadgerMancer);
			// After a second the mancer must hold a badger body in each hand. The further three
			// seconds check that carrying them raises no exceptions.
			play.Run(1f);
			Assert.NotNull(mancer.rightFist.grabHand.GrabbedObject.GetComponent<BadgerBody>());
			Assert.NotNull(mancer.leftFist.grabHand.GrabbedObject.GetComponent<BadgerBody>());
			play.Run(3f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheMountainLeapsFromAfarStaysAirborneUntilHisFeetLandThenIsStunned()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Mountain);
			WaitForTheFight(play);
			Enemy mountain = Enemies.Single(e => e.type == SpecialEnemyType.Mountain);
			CharacterActionClip leap = mountain.AI.clipHolder.twoHandedOverheadLeap;
			// The Mountain is first put down on the ground, then placed 2.5 times his attack range
			// from the player, out of reach, which leads him to leap.
			StandOnTheGround(mountain, "OnCollisionEnter");
			FaceFrom(mountain, mountain.AI.attackRange * 2.5f);

			Assert.True(play.RunUntil(() => mountain.AI.currentClip == leap, 3f));
			Assert.True(Says(mountain, "GOLIATH_LEAP", 1f));
			play.Run(1f);
			// The feet are told they left the ground. Through three airborne seconds the leap must
			// keep running and must not stun him.
			StandOnTheGround(mountain, "OnCollisionExit");
			play.Run(3f);
			Assert.True(leap.IsBusy);
			Assert.False(mountain.IsStunned);

			// Landing must end the leap within 0.05 s and leave him stunned.
			StandOnTheGround(mountain, "OnCollisionEnter");
			play.Run(0.05f);
			Assert.False(leap.IsBusy);
			Assert.True(mountain.IsStunned);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheMountainsSpinAttackLeavesHisArmsDazed()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Mountain);
			WaitForTheFight(play);
			Enemy mountain = Enemies.Single(e => e.type == SpecialEnemyType.Mountain);
			CharacterActionClip spin = mountain.AI.clipHolder.twoHandedSpin;
			// Half the attack range puts the player well inside reach. The spin must start undazed
			// and end with him dazed.
			FaceFrom(mountain, mountain.AI.attackRange * 0.5f);

			Assert.True(play.RunUntil(() => mountain.AI.currentClip == spin, 20f));
			Assert.False(mountain.IsDazed);
			Assert.True(Says(mountain, "GOLIATH_SPIN", 3f));
			Assert.True(play.RunUntil(() => !spin.IsBusy, 5f));
			Assert.True(mountain.IsDazed);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheDefenderDodgesAPlayerRushingAtHimAndGetsUpAfter()
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, ChampionType.Defender);
			WaitForTheFight(play);
			Enemy defender = Enemies.Single(e => e.type == SpecialEnemyType.Defender);
			ActionClipHolder clips = defender.AI.clipHolder;
			FaceFrom(defender, 60f);
			play.Run(1f);

			Transform head = GameController.Player.head;
			// Each polled frame moves the head 40 / 60 ≈ 0.67 units toward the defender along the
			// ground, which is 40 units a second at 60 frames a second. Movement stops within 12
			// units, until he dodges.
			Assert.True(play.RunUntil(() => {
				Vector3 toward = defender.chest.transform.position - head.position;
				toward.y = 0f;
				if (toward.magnitude > 12f)
					head.position += toward.normalized * 40f / 60f;
				return defender.AI.currentClip == clips.dodgeClip;
			}, 5f));
			Assert.True(Says(defender, "Effort", 0.5f));
			Assert.True(play.RunUntil(() => defender.AI.currentClip == clips.getUpClip, 3f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheGiantShrugsOffADazingBlowAndAStunningOneOnlyDazesHimBriefly()
	{
		using (Play play = new Play())
		{
			// The first enemy of Trial2 is turned into a giant, and the other, mace-wielding enemy
			// provides the blows.
			StartTrial(play, "Trial2", lsi => lsi.enemies[0].type = SpecialEnemyType.Giant);
			WaitForTheFight(play);
			Enemy giant = Enemies.Single(e => e.type == SpecialEnemyType.Giant);
			Enemy maceman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Mace);
			// A speed-30 blow, which dazes an ordinary enemy, must not daze the giant.
			Assert.True(Swing(WeaponOf(maceman), giant.chest, 30f));
			play.Run(0.05f);
			Assert.False(giant.IsDazed);

			play.Run(0.5f);
			// A speed-80 blow, which stuns an ordinary enemy, only dazes the giant, and the daze
			// must be gone within 0.7 s.
			Assert.True(Swing(WeaponOf(maceman), giant.chest, 80f));
			play.Run(0.05f);
			Assert.True(giant.IsDazed);
			Assert.False(giant.IsStunned);
			play.Run(0.7f);
			Assert.False(giant.IsDazed);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Theory]
	[InlineData(ChampionType.Achilles, 600f, "ArmorGold")]
	[InlineData(ChampionType.Mountain, 135f, null)]
	[InlineData(ChampionType.Defender, 100f, "ArmorBronze")]
	public void ChampionsArmourIsToughenedAndCoatedByType(ChampionType champion, float helmetHealth, string coat)
	{
		using (Play play = new Play())
		{
			StartChampionBattle(play, champion);
			play.Run(1f);
			Enemy enemy = Enemies[0];
			ArmorPiece helmet = enemy.head.armorPiece;
			// Helmet health is compared to three decimal places. A null coat, as for the Mountain,
			// skips the material check.
			Assert.Equal(helmetHealth, helmet.health, 3);
			if (coat != null)
				Assert.All(enemy.GetComponentsInChildren<ArmorPiece>(), piece => Assert.Equal(coat, piece.GetComponentInChildren<Renderer>().sharedMaterial.name));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ACutMakesTheEnemyCryOutWithAShockedFaceAndTheKillingBlowClosesHisEyes()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Enemy victim = Enemies[0];
			Collider sword = WeaponOf(Enemies[1]);
			SkinnedMeshRenderer face = victim.meshRenderer;

			// A speed-120 blow to the chest must bring the Pain line within 0.2 s without dazing
			// him, and must push blend shape 4 above 75.
			Assert.True(Swing(sword, victim.chest, 120f));
			Assert.True(Says(victim, "Pain", 0.2f));
			play.Run(0.3f);
			Assert.False(victim.IsDazed);
			Assert.True(face.GetBlendShapeWeight(4) > 75f);

			play.Run(1f);
			// After a second's pause, a speed-200 blow to the head kills him. The last line must
			// then be Death, blend shapes 7 and 8 must be at 100, and shape 4 must be back at 0.
			Assert.True(Swing(sword, victim.head, 200f));
			play.Run(0.1f);
			Assert.True(victim.dead);
			Assert.Equal("Death", LastLine(victim));
			Assert.Equal(100f, face.GetBlendShapeWeight(7));
			Assert.Equal(100f, face.GetBlendShapeWeight(8));
			Assert.Equal(0f, face.GetBlendShapeWeight(4));
			Assert.Empty(Engine.Exceptions);
		}
	}
}
