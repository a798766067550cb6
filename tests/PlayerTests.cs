/*
 * Tests the VR player's hands, weapons, gloves (caestus types), locomotion, chaperone and damage
 * feedback by setting SteamVR controller inputs and moving controller transforms directly. Arena
 * loads TestVR from the Trial2 setup after an optional edit to that setup, and Cell loads the cell
 * scene. Trigger, Press, Touchpad and ReachTo set the inputs and poses, and the bow helpers chain
 * grab, nock, draw and release in the order a player would. Each test advances time with play.Run,
 * Engine.Step or RunUntil, asserts on the resulting state, and requires that Engine.Exceptions
 * stayed empty.
 */
using System.Linq;
using UnityEngine;
using Valve.VR;
using Xunit;

public class PlayerTests
{
	/// <summary>
	/// Device indices of the rig's left and right controllers, used as keys for
	/// SteamVR_Controller.Input.
	/// </summary>
	const int Left = GameHost.PlayerRig.LeftDevice;
	const int Right = GameHost.PlayerRig.RightDevice;

	/// <summary>
	/// Loads Title first, takes the Trial2 setup as the current level, lets the caller change it,
	/// and only then loads TestVR. The edit must come before TestVR loads for the arena to use it.
	/// A null setup keeps Trial2 as it is. Returns the first Player found after 0.1 s.
	/// </summary>
	static Player Arena(Play play, System.Action<LevelSetupInfo> setup)
	{
		play.Load("Title");
		GameController.currentLevelSetup = MetagameController.GetTrial("Trial2");
		if (setup != null)
			setup(GameController.currentLevelSetup);
		play.Load("TestVR");
		play.Run(0.1f);
		return Object.FindObjectOfType<Player>();
	}

	static Player Cell(Play play)
	{
		play.Load("CellScene JEM");
		play.Run(0.1f);
		return Object.FindObjectOfType<Player>();
	}

	/// <summary>
	/// Writes the trigger amount to the x value of Axis1. 1 is fully squeezed and 0 is released.
	/// The punch test shows that 0.5 keeps a fist closed and 0.1 opens it.
	/// </summary>
	static void Trigger(int device, float amount)
	{
		SteamVR_Controller.Input(device).SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(amount, 0f));
	}

	static void Press(int device, EVRButtonId button, bool down)
	{
		SteamVR_Controller.Input(device).SetPress(button, down);
	}

	/// <summary>
	/// Tracking: puts the controller where its fist's grab point is at the given spot.
	/// </summary>
	static void ReachTo(Controller hand, Vector3 point)
	{
		// Moves the controller by the offset from its fist's grab point to the target, leaving its
		// rotation alone. For example, a grab point at (0, 1, 0.2) and a target of (1, 1, 0) move
		// the controller by (1, 0, -0.2).
		hand.transform.position += point - hand.fist.grabPointTransform.position;
	}

	/// <summary>
	/// Clears the list before adding the items, so the player starts with exactly the listed
	/// weapons.
	/// </summary>
	static System.Action<LevelSetupInfo> Weapons(params PlayerInventoryItem[] items)
	{
		return l => {
			l.playerWeapons.Clear();
			l.playerWeapons.AddRange(items);
		};
	}

	/// <summary>
	/// Reads GameController's private instance field styleActions by reflection and counts the
	/// entries equal to the given action. If the field were renamed, GetField would return null and
	/// this would throw.
	/// </summary>
	static int StyleActions(StyleAction action)
	{
		System.Collections.Generic.List<StyleAction> actions = (System.Collections.Generic.List<StyleAction>)typeof(GameController)
			.GetField("styleActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameController.instance);
		return actions.Count(a => a == action);
	}

	/// <summary>
	/// The left hand grabs a bow that nobody holds, and the engine runs 0.05 s so the grab
	/// completes.
	/// </summary>
	static Bow TakeTheBow(Player player)
	{
		Bow bow = PlayerWeapon(WeaponType.Bow).GetComponent<Bow>();
		ReachTo(player.handLeft, bow.transform.position);
		Trigger(Left, 1f);
		Engine.RunSeconds(0.05f);
		return bow;
	}

	/// <summary>
	/// The right hand takes the arrow, brings its nock to the string and draws it back; returns the draw distance
	/// (nock to the arrow rest) the shot will use.
	/// </summary>
	static float NockAndDraw(Player player, Bow bow, Arrow arrow, float pull)
	{
		// The right hand grabs the arrow. The left hand, which holds the bow, is then moved so the
		// bow's nock point meets the arrow, and IsNocked is asserted.
		ReachTo(player.handRight, arrow.transform.position);
		Trigger(Right, 1f);
		Engine.RunSeconds(0.05f);
		player.handLeft.transform.position += arrow.transform.position - bow.nockPoint.position;
		Engine.RunSeconds(0.1f);
		Assert.True(arrow.IsNocked);
		// Draws the right hand back along the bow's forward axis by the given pull distance. This
		// distance is not always the returned draw length, which is measured after the engine has
		// run.
		player.handRight.transform.position -= bow.transform.forward * pull;
		Engine.RunSeconds(0.1f);
		return Vector3.Distance(arrow.transform.position, bow.nockRestPoint.position);
	}

	/// <summary>
	/// Releases the right trigger and runs one physics step, then returns the arrow's speed.
	/// </summary>
	static float Loose(Arrow arrow)
	{
		Trigger(Right, 0f);
		Engine.Step();
		return arrow.GetComponent<Rigidbody>().velocity.magnitude;
	}

	static WeaponBase PlayerWeapon(WeaponType type)
	{
		// Uses First, so it throws when no free, grabbable weapon of that type exists.
		return Object.FindObjectsOfType<WeaponBase>().First(w => w.type == type && w.grabbable != null && !w.grabbable.IsGrabbed);
	}

	[Fact]
	public void GrabTheSwordSwingItAndThrowIt()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, null);
			Fist fist = player.handRight.fist;
			WeaponBase sword = PlayerWeapon(WeaponType.Sword);
			// Hovering near the sword highlights it and puts the hand in the GrabAnticipate pose
			// before the trigger is pressed.
			ReachTo(player.handRight, sword.transform.position);
			play.Run(0.05f);
			Assert.Equal(sword.grabbable, fist.highlightedObject);
			Assert.Equal(HandAnimator.HandPose.GrabAnticipate, fist.handModelGameobject.currentPose);

			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Grabbing, fist.state);
			Assert.Equal(fist.grabHand, sword.grabbable.grabbedBy);
			Assert.True(sword.wieldedByPlayer);
			Assert.Equal(sword.grabbable.grabRigidbody, fist.grabHand.GrabJoint.connectedBody);

			int pulses = SteamVR_Controller.Input(Right).hapticPulseCount;
			// Twenty steps of 0.5 units to the right swing the held sword and must raise the
			// haptic pulse count.
			for (int i = 0; i < 20; i++)
			{
				player.handRight.transform.position += Vector3.right * 0.5f;
				Engine.Step();
			}
			Assert.True(SteamVR_Controller.Input(Right).hapticPulseCount > pulses);

			// Releasing while moving throws the sword: it keeps more than 5 units/s of x velocity
			// and records a throw time.
			Trigger(Right, 0f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Open, fist.state);
			Assert.Null(sword.grabbable.grabbedBy);
			Assert.False(sword.wieldedByPlayer);
			Assert.True(sword.grabbable.grabRigidbody.velocity.x > 5f);
			Assert.True(sword.thrownTime > 0f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ClosingTheEmptyHandMakesAFistThatHitsAfterAMoment()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, null);
			Fist fist = player.handRight.fist;
			DamagerRigidbody punch = fist.punchFist.GetComponent<DamagerRigidbody>();
			// Closing an empty hand makes a punching fist straight away, but the fist only starts
			// damaging after a further 0.15 s.
			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Punching, fist.state);
			Assert.True(fist.punchFist.activeSelf);
			Assert.Equal(HandAnimator.HandPose.Fist, fist.handModelGameobject.currentPose);
			Assert.False(punch.isDamaging);

			play.Run(0.15f);
			Assert.True(punch.isDamaging);
			Enemy enemy = Object.FindObjectOfType<Enemy>();
			float health = enemy.health;
			for (int i = 0; i < 10; i++)
			{
				player.handRight.transform.position += Vector3.forward * 0.5f;
				Engine.Step();
			}
			// The collision is simulated after ten steps of forward motion at 20 units/s into the
			// enemy's head, and the enemy's health must drop.
			Physics.SimulateCollision(enemy.head.GetComponent<Collider>(), fist.punchFist.GetComponent<Collider>(), new Vector3(0f, 0f, 20f), enemy.head.transform.position);
			play.Run(0.05f);
			Assert.True(enemy.health < health);

			// A half-pressed trigger (0.5) keeps the fist closed, while 0.1 opens it and hides the
			// punch fist.
			Trigger(Right, 0.5f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Punching, fist.state);
			Trigger(Right, 0.1f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Open, fist.state);
			Assert.False(fist.punchFist.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void GestureButtonShowsThePoseTheHandIsHeldIn()
	{
		using (Play play = new Play())
		{
			Player player = Cell(play);
			Fist fist = player.handRight.fist;
			Animator animator = fist.handModelGameobject.GetComponent<Animator>();
			// With the hand pitched -90 degrees, pressing grip gives the Zap pose. Turning the
			// hand while grip stays held keeps Zap.
			player.handRight.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
			Press(Right, EVRButtonId.k_EButton_Grip, true);
			play.Run(0.05f);
			Assert.Equal(HandAnimator.HandPose.Zap, fist.handModelGameobject.currentPose);
			Assert.Equal("Zap", animator.playedState);

			player.handRight.transform.rotation = Quaternion.Euler(-90f, 90f, 0f);
			play.Run(0.05f);
			Assert.Equal(HandAnimator.HandPose.Zap, fist.handModelGameobject.currentPose);

			Press(Right, EVRButtonId.k_EButton_Grip, false);
			play.Run(0.05f);
			Assert.Equal("Open", animator.playedState);
			// After grip is released and pressed again with the hand at (-90, 90, 0), the pose
			// played is Peace.
			Press(Right, EVRButtonId.k_EButton_Grip, true);
			play.Run(0.05f);
			Assert.Equal("Peace", animator.playedState);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void PointingAtATrialSignShowsItsLabelUntilTheHandLeavesThePointZone()
	{
		using (Play play = new Play())
		{
			Player player = Cell(play);
			Fist fist = player.handRight.fist;
			PointLabelDisplay sign = Object.FindObjectsOfType<PointLabelDisplay>().First(p => p.GetComponentInParent<TrialDoor>().trialName == "Trial2");
			Assert.False(sign.label.activeSelf);
			Collider zone = Object.FindObjectOfType<PointTrigger>().GetComponent<Collider>();
			// The fist is placed in the point zone and aimed at the Trial2 sign, which gives the
			// Point pose and shows the sign's label.
			Physics.SimulateTrigger(zone, fist.GetComponent<Collider>());
			player.handRight.transform.rotation = Quaternion.LookRotation(sign.transform.position - fist.pointTransform.position);
			play.Run(0.05f);
			Assert.Equal(HandAnimator.HandPose.Point, fist.handModelGameobject.currentPose);
			Assert.True(sign.label.activeSelf);

			play.Run(0.5f);
			Assert.True(sign.label.activeSelf);
			// The label stays up while the hand remains in the zone. It must be hidden within 0.2
			// s of the trigger exit, and the hand returns to Open.
			Physics.SimulateTrigger(zone, fist.GetComponent<Collider>(), "OnTriggerExit");
			play.Run(0.2f);
			Assert.False(sign.label.activeSelf);
			Assert.Equal(HandAnimator.HandPose.Open, fist.handModelGameobject.currentPose);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void GrappleFiresAttachesReelsInAndGrabsTheSword()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Grapple);
			Grapple grapple = player.handRight.fist.grappleFist.GetComponent<Grapple>();
			WeaponBase sword = PlayerWeapon(WeaponType.Sword);
			Rigidbody swordBody = sword.grabbable.grabRigidbody;
			// The left hand picks up the sword and drops it so that it is a free, non-kinematic
			// body. Its velocity is then zeroed so it sits still as a target.
			ReachTo(player.handLeft, sword.transform.position);
			Trigger(Left, 1f);
			play.Run(0.05f);
			Trigger(Left, 0f);
			play.Run(0.05f);
			Assert.False(swordBody.isKinematic);
			swordBody.velocity = Vector3.zero;

			player.handRight.transform.rotation = Quaternion.LookRotation(sword.transform.position - grapple.transform.position);
			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Firing, grapple.state);
			GrappleHead head = grapple.currentGrappleHead;
			// A positive dot product means the fired head is moving toward the sword.
			Assert.True(Vector3.Dot(head.GetComponent<Rigidbody>().velocity, sword.transform.position - grapple.transform.position) > 0f);

			Physics.SimulateCollision(head.GetComponent<Collider>(), sword.GetComponent<Collider>(), -head.GetComponent<Rigidbody>().velocity, sword.transform.position);
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Attached, grapple.state);
			Assert.Equal(swordBody, grapple.grappleJoint.connectedBody);
			float line = grapple.grappleJoint.linearLimit.limit;

			// Moving the sword halfway to the glove must shorten the line limit to below 0.6 of
			// its length at attachment, which shows the line reels in.
			sword.transform.position = Vector3.Lerp(sword.transform.position, grapple.transform.position, 0.5f);
			play.Run(0.05f);
			Assert.True(grapple.grappleJoint.linearLimit.limit < line * 0.6f);

			// Once the sword is 3 units from the glove, the grapple switches to Grabbing, holds
			// the sword with its own GrabHand and removes the head.
			sword.transform.position = grapple.transform.position + Vector3.forward * 3f;
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Grabbing, grapple.state);
			Assert.Equal(grapple.GetComponent<GrabHand>(), sword.grabbable.grabbedBy);
			Assert.True(grapple.currentGrappleHead == null);

			// Releasing the trigger returns the grapple to Idle and drops the sword.
			Trigger(Right, 0f);
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Idle, grapple.state);
			Assert.Null(sword.grabbable.grabbedBy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void GrappleReelsInAnEnemysAxeAndTakesItFromHisHand()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Grapple);
			Grapple grapple = player.handRight.fist.grappleFist.GetComponent<Grapple>();
			WeaponBase axe = Object.FindObjectsOfType<WeaponBase>().First(w => w.type == WeaponType.Axe);
			// The axe starts in an enemy's hand, and that hand is kept to check that it loses the
			// axe.
			GrabHand enemyHand = axe.grabbable.grabbedBy;
			Assert.False(enemyHand.isPlayer);

			player.handRight.transform.rotation = Quaternion.LookRotation(axe.transform.position - grapple.transform.position);
			Trigger(Right, 1f);
			play.Run(0.05f);
			GrappleHead head = grapple.currentGrappleHead;
			Physics.SimulateCollision(head.GetComponent<Collider>(), axe.GetComponent<Collider>(), -head.GetComponent<Rigidbody>().velocity, axe.transform.position);
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Attached, grapple.state);
			// When the grapple grabs the reeled-in axe, its joint connects to the axe, the enemy
			// hand lets go and the axe counts as wielded by the player.
			axe.transform.position = grapple.transform.position + Vector3.forward * 3f;
			play.Run(0.05f);
			Assert.Equal(Grapple.State.Grabbing, grapple.state);
			Assert.Equal(axe.grabbable.grabRigidbody, grapple.GetComponent<GrabHand>().GrabJoint.connectedBody);
			Assert.Null(enemyHand.GrabbedObject);
			Assert.True(axe.wieldedByPlayer);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void FiredAndReeledGrappleTurnsItsWinchGears()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Grapple);
			GrappleAnimator winch = player.handRight.fist.grappleFist.GetComponent<GrappleAnimator>();
			Transform gear = winch.turnTransforms[0];
			Transform inverseGear = winch.inverseTurnTransforms[0];
			Trigger(Right, 1f);
			play.Run(0.05f);
			// The physics engine's part: the head flies out, then is reeled back in to the glove.
			Transform head = winch.grapple.currentGrappleHead.transform;
			// With the head 20 units out, the winch gear reads 240 degrees about z and the inverse
			// gear reads 180.
			head.position = winch.grapple.transform.position + Vector3.forward * 20f;
			play.Run(0.05f);
			Assert.Equal(240f, gear.localRotation.eulerAngles.z, 1);
			Assert.Equal(180f, inverseGear.localRotation.eulerAngles.z, 1);
			Trigger(Right, 0f);
			// Releasing the trigger and moving the head back to 15 units sets the gear to 90
			// degrees. At 5 units the head is gone and the gear is back at identity.
			head.position = winch.grapple.transform.position + Vector3.forward * 15f;
			play.Run(0.05f);
			Assert.Equal(90f, gear.localRotation.eulerAngles.z, 1);
			head.position = winch.grapple.transform.position + Vector3.forward * 5f;
			play.Run(0.05f);
			Assert.True(winch.grapple.currentGrappleHead == null);
			Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, gear.localRotation), 1);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CrankingTheCrossbowTwiceRoundLoadsItAndTheGestureButtonShootsABolt()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Crossbow);
			CrossbowCaestus crossbow = player.handRight.fist.crossbow;
			Assert.True(crossbow.gameObject.activeInHierarchy);
			ReachTo(player.handLeft, crossbow.crank.transform.position);
			Trigger(Left, 1f);
			play.Run(0.05f);
			Assert.Equal(player.handLeft.fist.grabHand, crossbow.crank.grabbedBy);

			float turned = 0f;
			// Turns the crank 6 degrees per physics step until it is fully loaded. The loop stops
			// at 1440 degrees so that a crank that never loads cannot spin forever.
			while (crossbow.crankedM < 1f && turned < 1440f)
			{
				turned += 6f;
				crossbow.crank.transform.localRotation = Quaternion.Euler(turned, 0f, 0f);
				Engine.Step();
			}
			Assert.Equal(1f, crossbow.crankedM);
			// A full load needs more than 600 degrees of crank turn.
			Assert.True(turned > 600f);
			Trigger(Left, 0f);
			play.Run(0.05f);

			int arrows = Object.FindObjectsOfType<Arrow>().Length;
			// In GornTouchpadPress mode the grip button does not fire. In Gorn mode the same press
			// fires one bolt.
			Options.Instance.movementMode = MovementMode.GornTouchpadPress;
			Press(Right, EVRButtonId.k_EButton_Grip, true);
			play.Run(0.05f);
			Assert.Equal(arrows, Object.FindObjectsOfType<Arrow>().Length);
			Press(Right, EVRButtonId.k_EButton_Grip, false);
			Options.Instance.movementMode = MovementMode.Gorn;
			play.Run(0.05f);
			Press(Right, EVRButtonId.k_EButton_Grip, true);
			play.Run(0.05f);
			Arrow bolt = Object.FindObjectsOfType<Arrow>().Last();
			Assert.Equal(arrows + 1, Object.FindObjectsOfType<Arrow>().Length);
			// Firing leaves the crank load near zero, and the bolt's speed along
			// fireTransform.forward equals fireVelocity to one decimal.
			Assert.InRange(crossbow.crankedM, 0f, 0.05f);
			Assert.Equal(crossbow.fireVelocity, Vector3.Dot(bolt.GetComponent<Rigidbody>().velocity, crossbow.fireTransform.forward), 1);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CrabClawGripsALimbAndAHardSqueezeChopsIt()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.CrabClaw);
			CrabCaestus crab = player.handRight.fist.crabFist;
			Assert.True(crab.gameObject.activeInHierarchy);
			SeverableLimb arm = Object.FindObjectOfType<Enemy>().rightLowerArm;
			Collider armCollider = arm.GetComponent<Collider>();
			// Each claw is given a contact with the lower arm, from above and from below, before
			// the squeeze.
			Physics.SimulateCollision(crab.topClaw.GetComponent<Collider>(), armCollider, Vector3.down, arm.transform.position);
			Physics.SimulateCollision(crab.botClaw.GetComponent<Collider>(), armCollider, Vector3.up, arm.transform.position);

			// A half squeeze grips the limb. Held at that level for 2 s it does not chop, and a
			// full squeeze must chop within 2 s.
			Trigger(Right, 0.5f);
			play.Run(0.1f);
			Assert.Equal(arm.GetComponent<Rigidbody>(), crab.grippedObject);
			Assert.Equal(crab, arm.GetComponent<Grabbable>().grabbedBy);

			play.Run(2f);
			Assert.False(arm.GetComponent<Choppable>().hasBeenChopped);
			Trigger(Right, 1f);
			Assert.True(play.RunUntil(() => arm.GetComponent<Choppable>().hasBeenChopped, 2f));

			Trigger(Right, 0f);
			play.Run(0.1f);
			Assert.Null(crab.grippedObject);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ThePouchHandPunchesAndAKnifeTheOtherHandTakesIsRestocked()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.leftCaestus = CaestusType.ThrowingKnife);
			KnifePouch pouch = player.handLeft.fist.knifePouch.GetComponent<KnifePouch>();
			// With the pouch glove closed, the left fist still counts as punching, and all of the
			// pouch's knife slots start filled.
			Trigger(Left, 1f);
			play.Run(0.05f);
			Assert.Equal(Fist.State.Punching, player.handLeft.fist.state);
			Assert.True(pouch.heldKnives.All(k => k != null));
			ThrowingKnife knife = pouch.heldKnives[1];
			// Taking the knife in slot 1 empties that slot and unparents the knife.
			ReachTo(player.handRight, knife.transform.position);
			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(player.handRight.fist.grabHand, knife.grabbable.grabbedBy);
			Assert.Null(pouch.heldKnives[1]);
			Assert.Null(knife.transform.parent);

			Trigger(Right, 0f);
			// After the knife is released, slot 1 is refilled within 5.5 s with a different knife.
			Assert.True(play.RunUntil(() => pouch.heldKnives[1] != null, 5.5f));
			Assert.NotEqual(knife, pouch.heldKnives[1]);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void MobilityGloveLiftsThePlayerWhenPullingDownAndHeFallsBack()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Mobility);
			Options.Instance.movementMode = MovementMode.Gorn;
			Fist fist = player.handRight.fist;
			Assert.Equal("MobilityGlove", fist.glovedHandRenderer.sharedMaterial.name);
			// Holding the touchpad pressed and moving the hand down 0.05 units per step for ten
			// steps lifts the player above a height of 3.
			Press(Right, EVRButtonId.k_EButton_Axis0, true);
			for (int i = 0; i < 10; i++)
			{
				player.handRight.transform.localPosition += Vector3.down * 0.05f;
				Engine.Step();
			}
			Assert.True(player.transform.position.y > 3f);
			// While the player falls after release, the mobility mesh animator runs. It stops once
			// the player is back on the ground.
			Press(Right, EVRButtonId.k_EButton_Axis0, false);
			play.Run(0.1f);
			Assert.True(fist.mobilityMesh.GetComponent<Animator>().speed > 0f);
			Assert.True(play.RunUntil(() => player.transform.position.y <= 0f, 5f));
			play.Run(0.1f);
			Assert.Equal(0f, fist.mobilityMesh.GetComponent<Animator>().speed);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ClawsExtendWithTheFistAndRetractWhenOpened()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, l => l.rightCaestus = CaestusType.Wolverine);
			Fist fist = player.handRight.fist;
			SkinnedMeshRenderer claws = fist.wolverineMesh.GetComponent<SkinnedMeshRenderer>();
			// At rest the claw blend shape weight is 100. Only the right-hand claw collider is
			// active on the right glove.
			Assert.Equal(100f, claws.GetBlendShapeWeight(0));
			Assert.True(fist.wolverineColliderRight.gameObject.activeSelf);
			Assert.False(fist.wolverineColliderLeft.gameObject.activeSelf);

			// After 0.3 s of a closed fist, the claws are fully extended and the fist damages.
			// Opening the fist for 0.3 s hides the claw fist and returns the weight to 100.
			Trigger(Right, 1f);
			play.Run(0.3f);
			Assert.True(fist.wolverineFist.activeSelf);
			Assert.True(fist.clawVisual.IsFullyExtended());
			Assert.True(fist.wolverineFist.GetComponent<DamagerRigidbody>().isDamaging);

			Trigger(Right, 0f);
			play.Run(0.3f);
			Assert.False(fist.wolverineFist.activeSelf);
			Assert.Equal(100f, claws.GetBlendShapeWeight(0));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void BowShootsANockedArrowThatSticksInTheEnemy()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, Weapons(PlayerInventoryItem.Bow));
			Bow bow = TakeTheBow(player);
			// Every arrow in the quiver is grabbable, and nocking the first one empties its quiver
			// slot.
			Assert.True(bow.heldArrows.All(a => a.isCurrentlyGrabbale));
			Arrow arrow = bow.heldArrows[0];
			NockAndDraw(player, bow, arrow, 3f);
			Assert.Null(bow.heldArrows[0]);
			Assert.True(Loose(arrow) > 20f);
			Assert.False(arrow.GetComponent<Rigidbody>().isKinematic);
			play.Run(0.1f);

			Enemy enemy = Object.FindObjectOfType<Enemy>();
			float health = enemy.health;
			Physics.SimulateCollision(enemy.chest.GetComponent<Collider>(), arrow.GetComponent<Collider>(), arrow.GetComponent<Rigidbody>().velocity, enemy.chest.transform.position);
			play.Run(0.05f);
			Assert.True(enemy.health < health);
			// A hit arrow sticks: a FixedJoint ties it to the chest, and it moves to the
			// DontCollideWithCharacter layer.
			Assert.Equal(enemy.chest.GetComponent<Rigidbody>(), arrow.GetComponent<FixedJoint>().connectedBody);
			Assert.Equal(LayerMask.NameToLayer("DontCollideWithCharacter"), arrow.gameObject.layer);

			Vector3 stuck = arrow.transform.position;
			// Grabbing the stuck arrow removes the joint without moving the arrow.
			ReachTo(player.handRight, stuck);
			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(player.handRight.fist.grabHand, arrow.grabbedBy);
			Assert.Null(arrow.GetComponent<FixedJoint>());
			Assert.Equal(stuck, arrow.transform.position);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ArrowSpeedFollowsHowFarTheStringIsDrawn()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, Weapons(PlayerInventoryItem.Bow));
			Bow bow = TakeTheBow(player);
			Arrow first = bow.heldArrows[0];
			// The same bow shoots a 1-unit pull and a 5-unit pull. Each speed must equal
			// velocityMultiplier times that shot's measured draw length, to two decimals.
			float shortDraw = NockAndDraw(player, bow, first, 1f);
			float shortBend = Quaternion.Angle(Quaternion.identity, bow.topBones[0].localRotation);
			float slow = Loose(first);
			Arrow second = bow.heldArrows[1];
			float longDraw = NockAndDraw(player, bow, second, 5f);
			float longBend = Quaternion.Angle(Quaternion.identity, bow.topBones[0].localRotation);
			float fast = Loose(second);
			Assert.Equal(bow.velocityMultiplier * shortDraw, slow, 2);
			Assert.Equal(bow.velocityMultiplier * longDraw, fast, 2);
			Assert.True(fast > slow + 30f);
			// A longer draw bends the top limb bone more. After the loose, the bone is back at
			// identity.
			Assert.True(longBend > shortBend + 1f);
			Assert.Equal(Quaternion.identity, bow.topBones[0].localRotation);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OneArrowShotIntoTwoEnemiesCountsArrowEfficiency()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, Weapons(PlayerInventoryItem.Bow));
			Enemy[] enemies = Object.FindObjectsOfType<Enemy>();
			Assert.Equal(2, enemies.Length);
			Bow bow = TakeTheBow(player);
			Arrow arrow = bow.heldArrows[0];
			// The one arrow is picked back up and shot again for the second enemy. Exactly one
			// ArrowEfficiency style action must be recorded.
			foreach (Enemy enemy in enemies)
			{
				NockAndDraw(player, bow, arrow, 4f);
				Loose(arrow);
				play.Run(0.1f);
				Physics.SimulateCollision(enemy.chest.GetComponent<Collider>(), arrow.GetComponent<Collider>(), arrow.GetComponent<Rigidbody>().velocity, enemy.chest.transform.position);
				play.Run(0.05f);
			}
			Assert.Equal(1, StyleActions(StyleAction.ArrowEfficiency));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ThrownShieldGainsDamageInFlightAndBouncesOnce()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, Weapons(PlayerInventoryItem.ThrowingShield));
			FrisbeeShield shield = (FrisbeeShield)PlayerWeapon(WeaponType.ThrowingShield);
			DamagerRigidbody damager = shield.GetComponent<DamagerRigidbody>();
			Rigidbody body = shield.GetComponent<Rigidbody>();
			ReachTo(player.handRight, shield.transform.position);
			Trigger(Right, 1f);
			play.Run(0.05f);
			// While held, the shield's damage scale is damageScaleHeld.
			Assert.Equal(shield.damageScaleHeld, damager.scaleDamage);
			// Ten steps of 1 unit to the right, then a release, throw the shield. After 0.5 s of
			// flight its damage scale exceeds damageScaleThrown and its armour bonus exceeds 1.
			for (int i = 0; i < 10; i++)
			{
				player.handRight.transform.position += Vector3.right;
				Engine.Step();
			}
			Trigger(Right, 0f);
			play.Run(0.5f);
			Assert.True(body.velocity.x > 5f);
			Assert.True(damager.scaleDamage > shield.damageScaleThrown);
			Assert.True(damager.armorBonusDamage > 1f);

			Vector3 before = body.velocity;
			Collider floor = Object.FindObjectsOfType<BoxCollider>().First(c => c.gameObject.layer == LayerMask.NameToLayer("Ground"));
			// The first floor contact, with a normal pointing left, turns the x velocity negative.
			// A second contact, with a normal pointing right, leaves it negative, so the shield
			// bounces only once.
			Physics.SimulateCollision(shield.GetComponent<Collider>(), floor, -before, shield.transform.position, Vector3.left);
			play.Run(0.05f);
			Assert.True(body.velocity.x < 0f);
			Vector3 bounced = body.velocity;
			Physics.SimulateCollision(shield.GetComponent<Collider>(), floor, -bounced, shield.transform.position, Vector3.right);
			play.Run(0.05f);
			Assert.True(body.velocity.x < 0f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SecondHandOnTheSpearsFrontGripSteersItAndKeepsItWhenTheBackHandLetsGo()
	{
		using (Play play = new Play())
		{
			Player player = Arena(play, Weapons(PlayerInventoryItem.Spear));
			TwoHandedWeaponBase spear = (TwoHandedWeaponBase)PlayerWeapon(WeaponType.Spear);
			ReachTo(player.handRight, spear.transform.position);
			Trigger(Right, 1f);
			play.Run(0.05f);
			Assert.Equal(player.handRight.fist.grabHand, spear.grabbedByHand);

			// The left hand hovers over the front grip and highlights it, then grabs it while the
			// right hand keeps the main grip.
			ReachTo(player.handLeft, spear.frontGrip.transform.position);
			play.Run(0.05f);
			Assert.Equal(spear.frontGrip, player.handLeft.fist.highlightedObject);
			Trigger(Left, 1f);
			play.Run(0.05f);
			GrabHand front = player.handLeft.fist.grabHand;
			Assert.Equal(front, spear.frontGrip.grabbedBy);
			Assert.Equal(player.handRight.fist.grabHand, spear.grabbedByHand);
			// The front grip's joint drives all rotation axes. Turning the left hand 60 degrees
			// changes its target rotation, so the front hand steers the spear.
			Assert.Equal(RotationDriveMode.XYAndZ, front.GrabJoint.rotationDriveMode);
			Quaternion aim = front.GrabJoint.targetRotation;
			player.handLeft.transform.rotation = Quaternion.Euler(0f, 60f, 0f);
			play.Run(0.05f);
			Assert.NotEqual(aim, front.GrabJoint.targetRotation);

			// When the back hand lets go, the front hand becomes the spear's holder and the player
			// still wields it.
			Trigger(Right, 0f);
			play.Run(0.05f);
			Assert.Equal(front, spear.grabbedByHand);
			Assert.True(spear.wieldedByPlayer);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// The cell is loaded before the movement and rotation options are set, so each test starts
	/// from the cell's spawn.
	/// </summary>
	static Player MovingInTheCell(Play play, MovementMode mode, RotationHand rotation)
	{
		Player player = Cell(play);
		Options.Instance.movementMode = mode;
		Options.Instance.rotationHand = rotation;
		return player;
	}

	static void Touchpad(int device, bool touched, float x, float y)
	{
		SteamVR_Controller.Input(device).SetTouch(EVRButtonId.k_EButton_Axis0, touched);
		SteamVR_Controller.Input(device).SetAxis(EVRButtonId.k_EButton_Axis0, new Vector2(x, y));
	}

	[Fact]
	public void PullingTheAirBackMovesThePlayerForwardAndHeCoastsToAStop()
	{
		using (Play play = new Play())
		{
			Player player = MovingInTheCell(play, MovementMode.Gorn, RotationHand.None);
			Vector3 start = player.transform.position;
			Press(Right, EVRButtonId.k_EButton_Axis0, true);
			for (int i = 0; i < 10; i++)
			{
				// Ten steps of 0.05 units back and 0.02 units down, 0.5 units back in total, move
				// the player 4.4 to 5.6 units forward, and his height does not change.
				player.handRight.transform.localPosition += new Vector3(0f, -0.02f, -0.05f);
				Engine.Step();
			}
			Assert.InRange(player.transform.position.z, start.z + 4.4f, start.z + 5.6f);
			Assert.Equal(start.y, player.transform.position.y);
			Press(Right, EVRButtonId.k_EButton_Axis0, false);
			float released = player.transform.position.z;
			// After release he coasts more than 1 unit in 1 s, then stays put to one decimal over
			// the next 0.5 s.
			play.Run(1f);
			float coasted = player.transform.position.z;
			Assert.True(coasted > released + 1f);
			play.Run(0.5f);
			Assert.Equal(coasted, player.transform.position.z, 1);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TouchpadWalksTheWayTheHeadOrTheHandFacesUntilTheCellWall()
	{
		using (Play play = new Play())
		{
			Player player = MovingInTheCell(play, MovementMode.InferiorTouchpad, RotationHand.None);
			Touchpad(Right, true, 0f, 1f);
			play.Run(0.5f);
			// Pushing the touchpad forward walks the player more than 8 units along z in 0.5 s,
			// with no drift in x.
			Assert.True(player.transform.position.z > 8f);
			Assert.Equal(0f, player.transform.position.x, 2);
			play.Run(2f);
			// Walking stops with the head at the wall: 25 minus the keepaway collider's z extent.
			float wall = 25f - player.keepawayCollider.bounds.extents.z;
			Assert.Equal(wall, player.head.position.z, 1);

			// In controller-oriented mode, a hand turned -90 degrees about y walks the player
			// toward -x while z stays where it was.
			Options.Instance.movementMode = MovementMode.InferiorTouchpadControllerOriented;
			player.handRight.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
			float z = player.transform.position.z;
			play.Run(0.5f);
			Assert.True(player.transform.position.x < -8f);
			Assert.Equal(z, player.transform.position.z, 1);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SwipingTheTouchpadSnapsNinetyDegreesAndHoldingItTurnsSmoothly()
	{
		using (Play play = new Play())
		{
			Player player = MovingInTheCell(play, MovementMode.Gorn, RotationHand.RightHand);
			Vector3 head = player.head.position;
			// Swiping from -0.5 to 0.5 does not turn the player while the pad is still touched.
			// Lifting the finger snaps 90 degrees, and the head keeps its world position.
			Touchpad(Right, true, -0.5f, 0f);
			Engine.Step();
			Touchpad(Right, true, 0.5f, 0f);
			play.Run(0.05f);
			Assert.Equal(0f, player.transform.eulerAngles.y, 1);
			Touchpad(Right, false, 0.5f, 0f);
			play.Run(0.3f);
			Assert.Equal(90f, player.transform.eulerAngles.y, 1);
			Assert.Equal(head, player.head.position);

			// In smooth mode, holding 0.75 for 1 s turns the player 160 to 200 degrees, and the
			// turn stops when the pad is released.
			Options.Instance.rotationHand = RotationHand.RightHandSmooth;
			Touchpad(Right, true, 0f, 0f);
			Engine.Step();
			Touchpad(Right, true, 0.75f, 0f);
			play.Run(1f);
			Assert.InRange(player.transform.eulerAngles.y, 160f, 200f);
			Touchpad(Right, false, 0f, 0f);
			play.Run(0.2f);
			float stopped = player.transform.eulerAngles.y;
			play.Run(0.2f);
			Assert.Equal(stopped, player.transform.eulerAngles.y);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ComfortVignetteClosesWhileMovingAndFadesWhenStill()
	{
		using (Play play = new Play())
		{
			Player player = MovingInTheCell(play, MovementMode.InferiorTouchpad, RotationHand.None);
			Options.Instance.comfortVignette = true;
			GornVignette vignette = player.eyeCamera.GetComponent<GornVignette>();
			Touchpad(Right, true, 0f, 1f);
			// After 0.3 s of walking the vignette is on at intensity 0.75 or more. It is still at
			// least 0.5 after 0.2 s still, and 0 after a further 0.6 s.
			play.Run(0.3f);
			Assert.True(vignette.enabled);
			Assert.True(vignette.intensity >= 0.75f);
			Touchpad(Right, false, 0f, 0f);
			play.Run(0.2f);
			Assert.True(vignette.intensity >= 0.5f);
			play.Run(0.6f);
			Assert.Equal(0f, vignette.intensity);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void StrictChaperonePausesWhileAHandIsOutsideThePlayAreaThenCountsDown()
	{
		using (Play play = new Play())
		{
			Options.Instance.strictChaperone = true;
			Player player = Cell(play);
			Assert.Equal(1f, Time.timeScale);
			Vector3 inside = player.handRight.transform.localPosition;
			// Moving the right hand to local (1.5, 1.2, 0.3) takes it out of bounds. Time stops,
			// the view turns grey and a warning shows.
			player.handRight.transform.localPosition = new Vector3(1.5f, 1.2f, 0.3f);
			play.Run(0.1f);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(player.chaperoneGrayScale.enabled);
			Assert.StartsWith("RETURN TO CHAPERONE BOUNDS", player.chaperoneText.text);

			// After the hand comes back, time stays stopped and a countdown shows "RESUMING IN 2"
			// 1 s later. Time must restart within another 2.2 s, and the text is then cleared.
			player.handRight.transform.localPosition = inside;
			play.Run(1f);
			Assert.Equal(0f, Time.timeScale);
			Assert.StartsWith("RESUMING IN 2", player.chaperoneText.text);
			Assert.True(play.RunUntil(() => Time.timeScale == 1f, 2.2f));
			Assert.False(player.chaperoneGrayScale.enabled);
			play.Run(0.1f);
			Assert.Equal("", player.chaperoneText.text);
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// Simulates the collider striking the player's head, at the head's position, with the given
	/// velocity.
	/// </summary>
	static void HitTheHead(Collider by, Vector3 velocity)
	{
		Collider head = GameController.Player.head.GetComponent<Collider>();
		Physics.SimulateCollision(head, by, velocity, head.transform.position);
	}

	static FisticuffFist AttackingFist(Play play, Enemy enemy)
	{
		// Waits up to 20 s for the gate, places the enemy's pelvis at (0, 9, 9), and then waits up
		// to 10 s for either fist to attack. If both are attacking, the right fist is returned.
		Assert.True(play.RunUntil(() => GameController.GateIsDown, 20f));
		enemy.pelvis.transform.position = new Vector3(0f, 9f, 9f);
		Assert.True(play.RunUntil(() => enemy.rightFist.IsAttacking || enemy.leftFist.IsAttacking, 10f));
		return enemy.rightFist.IsAttacking ? enemy.rightFist : enemy.leftFist;
	}

	static void PunchToDeath(Enemy enemy)
	{
		Transform hand = GameController.Player.handRight.transform;
		// Makes at most 12 punches and stops early once the enemy is dead.
		for (int n = 0; n < 12 && !enemy.dead; n++)
		{
			Vector3 target = enemy.head.transform.position;
			Vector3 towards = target - GameController.PlayerHead.position;
			towards.y = 0f;
			towards.Normalize();
			// The hand starts 12 units back from the head along the flat direction from the
			// player's head toward it. Six steps of 2 units then carry it the full 12 units to the
			// target.
			hand.position = target - towards * 12f;
			Trigger(Right, 1f);
			// Waiting 0.25 s after closing the fist gives it time to start damaging before it
			// arrives.
			Engine.RunSeconds(0.25f);
			for (int i = 0; i < 6; i++)
			{
				hand.position += towards * 2f;
				Engine.Step();
			}
			Physics.SimulateCollision(enemy.head.GetComponent<Collider>(), GameController.Player.handRight.fist.punchFist.GetComponent<Collider>(), towards * 120f, target);
			Trigger(Right, 0f);
			Engine.RunSeconds(0.1f);
		}
	}

	[Fact]
	public void AnEnemyPunchStartsTheRecoveryWindowAndKillingHimEndsIt()
	{
		using (Play play = new Play())
		{
			// With blur off, recovery shows a colour tint and a vignette. The next test turns blur
			// on and checks that motion blur shows instead of the tint.
			Options.Instance.blur = false;
			Player player = Arena(play, null);
			PlayerDamageRelay relay = player.damageRelay;
			Enemy enemy = GameController.GetEnemies()[0];
			FisticuffFist fist = AttackingFist(play, enemy);
			HitTheHead(fist.GetComponent<Collider>(), new Vector3(0f, 0f, -60f));
			play.Run(0.5f);
			Assert.True(relay.inDamageRecovery);
			Assert.True(player.eyeCamera.GetComponent<GornColorTint>().enabled);
			Assert.True(player.eyeCamera.GetComponent<GornVignette>().enabled);
			Assert.True(relay.deathTimer.activeSelf);
			Assert.Equal(Color.white, relay.deathTimerFillImage.color);
			// The death timer fill is above zero 0.5 s after the hit and higher again 0.5 s later.
			float filled = relay.deathTimerFillImage.fillAmount;
			Assert.True(filled > 0f);
			Assert.InRange(player.eyeCamera.GetComponent<GornVignette>().intensity, 0.2f, 0.6f);
			play.Run(0.5f);
			Assert.True(relay.deathTimerFillImage.fillAmount > filled);

			// Killing the attacker with punches records one PunchKill and clears recovery, its
			// camera effects and the timer, without killing the player.
			PunchToDeath(enemy);
			Assert.True(enemy.dead);
			Assert.Equal(1, StyleActions(StyleAction.PunchKill));
			play.Run(0.1f);
			Assert.False(relay.inDamageRecovery);
			Assert.False(player.eyeCamera.GetComponent<GornColorTint>().enabled);
			Assert.False(player.eyeCamera.GetComponent<GornVignette>().enabled);
			Assert.False(relay.deathTimer.activeSelf);
			Assert.False(relay.isDead);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OnlyASwingingEnemyHurtsAndASecondContactWithinASecondDoesNot()
	{
		using (Play play = new Play())
		{
			Options.Instance.blur = true;
			Player player = Arena(play, null);
			PlayerDamageRelay relay = player.damageRelay;
			WeaponBase sword = PlayerWeapon(WeaponType.Sword);
			// A loose sword and a fist that is not attacking touch the head without starting
			// recovery.
			HitTheHead(sword.GetComponent<Collider>(), new Vector3(0f, 0f, -60f));
			Enemy enemy = GameController.GetEnemies()[0];
			HitTheHead(enemy.leftFist.GetComponent<Collider>(), new Vector3(0f, 0f, -60f));
			play.Run(0.1f);
			Assert.False(relay.inDamageRecovery);

			FisticuffFist fist = AttackingFist(play, enemy);
			HitTheHead(fist.GetComponent<Collider>(), new Vector3(0f, 0f, -60f));
			play.Run(0.1f);
			Assert.True(relay.inDamageRecovery);
			Assert.True(player.eyeCamera.GetComponent<CameraMotionBlur>().enabled);
			Assert.False(player.eyeCamera.GetComponent<GornColorTint>().enabled);
			float left = relay.DamageRecoveryM;
			// A second hit from the same fist 0.1 s later must leave DamageRecoveryM below the
			// value read before it.
			HitTheHead(fist.GetComponent<Collider>(), new Vector3(0f, 0f, -60f));
			play.Run(0.1f);
			Assert.True(relay.DamageRecoveryM < left);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
