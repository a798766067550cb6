using System.Linq;
using GameHost;
using UnityEngine;
using Valve.VR;
using Xunit;

public class EnemyTests
{
	static Enemy[] Enemies
	{
		get { return Object.FindObjectsOfType<Enemy>(); }
	}

	static void StartTrial(Play play, string trial, System.Action<LevelSetupInfo> edit = null)
	{
		play.Load("Title");
		LevelSetupInfo lsi = MetagameController.GetTrial(trial);
		if (edit != null)
			edit(lsi);
		GameController.currentLevelSetup = lsi;
		play.Load("TestVR");
	}

	static void StartChampionBattle(Play play, ChampionType champion)
	{
		play.Load("Title");
		play.Load("CellScene JEM");
		play.Run(0.1f);
		CellController.StartChampionBattle(champion);
		Assert.True(play.RunUntil(() => Play.Scene != "CellScene JEM", 1f));
	}

	static void WaitForTheFight(Play play)
	{
		Assert.True(play.RunUntil(() => GameController.GameState == GameController.State.Fighting, 25f));
		Assert.True(play.RunUntil(() => Enemies.All(e => e.AI.state != EnemyAI.State.Idle), 20f));
	}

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
		Vector3 velocity = (limb.transform.position - weapon.transform.position).normalized * speed;
		Rigidbody body = weapon.attachedRigidbody;
		for (int i = 0; i < 6; i++)
		{
			mover.position += velocity / 60f;
			if (body != null)
				body.velocity = velocity;
			Engine.Step();
		}
		return Physics.SimulateCollision(limb, weapon, velocity, limb.transform.position);
	}

	static bool Swing(Collider weapon, SeverableLimb limb, float speed)
	{
		return Swing(weapon.transform, weapon, limb.collider, speed);
	}

	static Collider Punch(Vector3 from)
	{
		MoveHandTo(from);
		Trigger(true);
		Engine.RunSeconds(0.3f);
		return RightHand.fist.punchFist.GetComponent<Collider>();
	}

	static void ComeToRest(Enemy enemy)
	{
		foreach (Rigidbody body in enemy.GetComponentsInChildren<Rigidbody>())
			body.velocity = body.angularVelocity = Vector3.zero;
	}

	static Controller RightHand
	{
		get { return Object.FindObjectOfType<Player>().handRight; }
	}

	static void Trigger(bool down)
	{
		SteamVR_Controller.Device device = SteamVR_Controller.Input(PlayerRig.RightDevice);
		device.SetPress(EVRButtonId.k_EButton_Axis1, down);
		device.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(down ? 1f : 0f, 0f));
		Engine.Run(3);
	}

	static void MoveHandTo(Vector3 point)
	{
		Controller hand = RightHand;
		hand.transform.position += point - hand.fist.grabPointTransform.position;
	}

	static string LastLine(Enemy enemy)
	{
		AudioClip clip = enemy.head.GetComponent<GvrAudioSource>().clip;
		return clip == null ? null : clip.name;
	}

	static bool Says(Enemy enemy, string line, float seconds)
	{
		return Engine.RunUntil(() => LastLine(enemy) == line, seconds);
	}

	// Job 28: the AI picks and runs clips.

	[Fact]
	public void EnemiesIdleUntilTheGongThenStepInAndSwingAtThePlayerInReach()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial1");
			play.Run(3f);
			Enemy enemy = Enemies[0];
			ActionClipHolder clips = enemy.AI.clipHolder;
			Assert.Equal(EnemyAI.State.Idle, enemy.AI.state);
			Assert.Same(clips.idleClip, enemy.AI.currentClip);

			WaitForTheFight(play);
			Assert.Equal(EnemyAI.State.Fighting, enemy.AI.state);
			Assert.Same(clips.takeStepClip, enemy.AI.currentClip);

			GameController.Player.head.position = enemy.chest.transform.position + enemy.chest.transform.forward * 14f;
			CharacterActionClip[] swordAttacks = { clips.rightArmSide, clips.rightArmBackhand, clips.rightArmOverhead, clips.rightArmOverhead2, clips.rightArmPunch, clips.leftArmPunch };
			Assert.True(play.RunUntil(() => swordAttacks.Contains(enemy.AI.currentClip), 3f));
			Assert.True(enemy.AI.currentClip.IsBusy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AHeavyBlowStunsTheEnemyWhoStopsActingUntilItRecoversAndGetsUp()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial2");
			WaitForTheFight(play);
			Enemy axeman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Axe);
			Enemy maceman = Enemies.First(e => e.rightFist.WieldedWeaponType == WeaponType.Mace);

			Assert.True(Swing(WeaponOf(maceman), axeman.chest, 80f));
			play.Run(0.1f);
			Assert.True(axeman.IsStunned);
			Assert.Null(axeman.AI.currentClip);
			play.Run(1f);
			Assert.Null(axeman.AI.currentClip);

			ComeToRest(axeman);
			Assert.True(play.RunUntil(() => !axeman.IsStunned, 5f));
			Assert.True(play.RunUntil(() => axeman.AI.currentClip == axeman.AI.clipHolder.getUpClip, 1f));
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
			Assert.True(play.RunUntil(() => axeman.AI.currentClip != null && axeman.AI.currentClip != clips.takeStepClip && axeman.AI.currentClip != clips.idleClip, 3f));

			Assert.True(Swing(WeaponOf(maceman), axeman.chest, 30f));
			play.Run(0.05f);
			Assert.True(axeman.IsDazed);
			Assert.False(axeman.IsStunned);
			Assert.Same(clips.balanceStepClip, axeman.AI.currentClip);
			Assert.True(play.RunUntil(() => !axeman.IsDazed, 3f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnEnemyWithAKnifePouchTakesAKnifeAndThrowsIt()
	{
		using (Play play = new Play())
		{
			StartTrial(play, "Trial1", lsi => {
				lsi.enemies.RemoveAt(1);
				lsi.enemies[0].rightHandWeapon = EnemyWeaponType.None;
				lsi.enemies[0].leftHandWeapon = EnemyWeaponType.ThrowingKnife;
			});
			WaitForTheFight(play);
			Enemy thrower = Enemies[0];
			KnifePouch pouch = thrower.leftFist.grabHand.GrabbedObject.GetComponent<KnifePouch>();
			Assert.NotNull(pouch);
			int stocked = pouch.heldKnives.Count(k => k != null);

			CharacterActionClip knifeThrow = thrower.AI.clipHolder.throwKnifeClip;
			thrower.AI.currentClip = knifeThrow;
			knifeThrow.StartClip();
			ThrowingKnife knife = null;
			Assert.True(play.RunUntil(() => (knife = thrower.rightFist.grabHand.GrabbedObject == null ? null : thrower.rightFist.grabHand.GrabbedObject.GetComponentInParent<ThrowingKnife>()) != null, 3f));
			Assert.Equal(stocked - 1, pouch.heldKnives.Count(k => k != null));
			Assert.True(play.RunUntil(() => !knifeThrow.IsBusy, 3f));
			Assert.Null(thrower.rightFist.grabHand.GrabbedObject);
			Assert.Null(knife.holsteredTo);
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
			StartTrial(play, "Trial3", lsi => {
				lsi.startDifficulty = LevelTier.Hard;
				Options.Instance.difficulty = difficulty;
			});
			WaitForTheFight(play);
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
			Enemy behind = Enemies.OrderBy(e => e.chest.transform.position.x).First();
			Enemy ahead = Enemies.OrderBy(e => e.chest.transform.position.z).Last();
			Assert.Equal(EnemyAI.State.Waiting, behind.AI.state);
			Assert.Equal(EnemyAI.State.Fighting, ahead.AI.state);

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
			StartTrial(play, "Trial1", lsi => lsi.royalRumble = true);
			WaitForTheFight(play);
			play.Run(1f);
			Enemy[] enemies = Enemies;
			foreach (Enemy enemy in enemies)
			{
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
			Assert.True(play.RunUntil(() => Enemies.Any(e => e.type == SpecialEnemyType.Berserker), 10f));
			Enemy berserker = Enemies.Single(e => e.type == SpecialEnemyType.Berserker);
			ActionClipHolder clips = berserker.AI.clipHolder;
			Assert.True(play.RunUntil(() => clips.leftHandQuickAttack.IsBusy, 3f));
			Assert.True(play.RunUntil(() => clips.rightHandQuickAttack.IsBusy, 3f));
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
			Assert.True(play.RunUntil(() => Enemies.Count(e => e.AI.isLackeyFor == defender) == 2, 20f));
			play.Run(1f);
			Assert.All(Enemies.Where(e => e.AI.isLackeyFor == defender), e => Assert.Same(defender.AI.target, e.AI.target));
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

			Collider punch = Punch(rider.chest.transform.position + Vector3.back * 10f);
			Assert.True(Swing(RightHand.transform, punch, rider.chest.collider, 80f));
			play.Run(0.1f);
			Assert.True(rider.IsStunned);
			Assert.Null(rider.MountedTo);
			Assert.Null(giant.ShoulderLackey);
			Trigger(false);

			MoveHandTo(rider.pelvis.transform.position);
			Trigger(true);
			Assert.Same(rider.pelvis.GetComponent<Grabbable>(), RightHand.fist.grabHand.GrabbedObject);
			ComeToRest(rider);
			Assert.True(play.RunUntil(() => !rider.IsStunned, 5f));
			play.Run(0.5f);
			Vector3 throwVelocity = new Vector3(0f, 40f, -100f);
			for (int i = 0; i < 6; i++)
			{
				RightHand.transform.position += throwVelocity / 60f;
				rider.pelvis.rigidbody.velocity = throwVelocity;
				Engine.Step();
			}
			Trigger(false);
			Assert.Null(RightHand.fist.grabHand.GrabbedObject);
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
			for (int i = 0; i < 20 && !crab.dead; i++)
			{
				Trigger(false);
				Collider punch = Punch(crab.body.position + Vector3.back * 20f);
				Swing(RightHand.transform, punch, shell, 100f);
				play.Run(0.2f);
			}
			Assert.True(crab.dead);
			Assert.False(crab.HasJockey);
			Assert.Null(jockey.MountedToCrab);
			ComeToRest(jockey);
			Assert.True(Says(jockey, "CRABJOCKEY_CRABDIED", 5f));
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
			play.Run(1f);
			Assert.NotNull(mancer.rightFist.grabHand.GrabbedObject.GetComponent<BadgerBody>());
			Assert.NotNull(mancer.leftFist.grabHand.GrabbedObject.GetComponent<BadgerBody>());
			play.Run(3f);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
