/*
 * Builds every action clip an enemy uses as a child of one Clips object, sets each clip's tuning
 * numbers, and wires the clips into an ActionClipHolder. It also makes weapon bindings that pick
 * four attacks per weapon type. Build first stores the enemy and the holder's transform in static
 * fields: Clip parents every clip under that transform and SwingSetup reads the enemy's chest, so
 * the helpers only work during a Build call. Swing attacks start from a from/to offset per fist,
 * which Path turns into per-axis curves, while the flail swipe uses two key frames instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// The enemy's ActionClipHolder: one child object a clip, each clip disabled until the AI starts
	/// it. The children's order is the number-key order of the debug input.
	/// </summary>
	public static class EnemyClips {
		/// <summary>
		/// Set at the start of each Build and read by Clip and SwingSetup; a later Build for
		/// another enemy replaces both.
		/// </summary>
		static Transform holderTransform;
		static Enemy guy;

		public static ActionClipHolder Build(Enemy enemy, Transform root) {
			guy = enemy;
			GameObject go = GameHost.Build.Object("Clips", root);
			holderTransform = go.transform;
			ActionClipHolder h = go.AddComponent<ActionClipHolder>();

			// The order of the Clip calls from here on fixes the order of the holder's children.
			TakeStepClip step = Clip<TakeStepClip>("TakeStep", 0.6f);
			step.upwardCurve = Hump();
			step.forwardCurve = AnimationCurve.Linear(0, 0, 1, 1);
			step.shinTorqueCurve = Flat(0f);
			step.thighTorqueCurve = Flat(0f);
			step.maintainHeightBonusCurve = Flat(0f);
			step.stepDistance = 6f;
			step.stepHeight = 2f;
			step.liftTime = 0.8f;
			step.downwardForce = 500f;
			// Chained assignment: both torso forces are 150.
			step.torsoForce = step.inputControlledTorsoForce = 150f;
			step.moveToPointTorsoForce = 200f;
			step.torsoTurnForce = 100f;
			step.shinMotorSpringForce = 2000f;
			h.takeStepClip = step;

			TakeBalanceStepClip balance = Clip<TakeBalanceStepClip>("BalanceStep", 0.5f);
			balance.liftTime = 0.6f;
			balance.downwardForce = 300f;
			// The balance step lifts the right foot, with the left as the other leg.
			balance.leg = guy.rightFoot;
			balance.otherLeg = guy.leftFoot;
			h.balanceStepClip = balance;

			CrawlClip crawl = Clip<CrawlClip>("Crawl", 1f);
			crawl.upwardCurve = Hump();
			crawl.forwardCurve = AnimationCurve.Linear(0, 0, 1, 1);
			crawl.liftTime = 0.6f;
			// Forward and upward forces are both 100.
			crawl.forwardForce = crawl.upwardForce = 100f;
			crawl.downwardForce = 100f;
			crawl.torsoForce = crawl.shoulderForce = 50f;
			h.crawlClip = crawl;

			RollOverClip roll = Clip<RollOverClip>("RollOver", 1f);
			roll.chestForce = 50f;
			h.rollOverClip = roll;

			GetUpClip getUp = Clip<GetUpClip>("GetUp", 1.5f);
			getUp.chestLiftForce = 200f;
			getUp.forceCurve = Hump();
			h.getUpClip = getUp;

			h.idleClip = Clip<IdleAction>("Idle", 1f);
			h.saluteClip = Clip<SaluteClip>("Salute", 2f);
			// Each punch takes its upper arm from the fist it is given.
			h.rightArmPunch = Punch("PunchR", guy.rightFist);
			h.leftArmPunch = Punch("PunchL", guy.leftFist);

			// Per axis, Path turns these offsets into curves: OverheadR's y is 0 at the start, 10
			// at 0.4, -4 at 0.6 and -2 at the end.
			h.rightArmOverhead = Swing("OverheadR", 1f, new Vector3(2, 10, 2), new Vector3(2, -4, 12), guy.rightFist);
			h.rightArmOverhead2 = Swing("Overhead2R", 0.9f, new Vector3(6, 9, -2), new Vector3(-2, -2, 12), guy.rightFist);
			h.rightArmSide = Swing("SideR", 0.9f, new Vector3(12, 2, 0), new Vector3(-8, 0, 10), guy.rightFist);
			h.rightArmBackhand = Swing("BackhandR", 0.9f, new Vector3(-8, 3, 4), new Vector3(10, 1, 10), guy.rightFist);
			h.rightArmSweepClip = Swing("SweepR", 1f, new Vector3(10, -3, 2), new Vector3(-6, -8, 12), guy.rightFist);
			h.rightArmStabQuick = Swing("StabQuickR", 0.5f, new Vector3(3, 0, -2), new Vector3(1, 0, 16), guy.rightFist);
			h.leftArmStabQuick = Swing("StabQuickL", 0.5f, new Vector3(-3, 0, -2), new Vector3(-1, 0, 16), guy.leftFist);
			h.rightHandQuickAttack = Swing("QuickR", 0.5f, new Vector3(8, 4, 2), new Vector3(-4, 0, 12), guy.rightFist);
			h.leftHandQuickAttack = Swing("QuickL", 0.5f, new Vector3(-8, 4, 2), new Vector3(4, 0, 12), guy.leftFist);
			// With both fists passed, each fist gets a subclip on the same path; the right fist's
			// chain, being first, is the one waited on.
			h.hammerOverhead = Swing("HammerOverhead", 1.2f, new Vector3(0, 12, -2), new Vector3(0, -6, 14), guy.rightFist, guy.leftFist);
			h.hammerSideSwipe = Swing("HammerSide", 1.2f, new Vector3(12, 3, 0), new Vector3(-10, 0, 10), guy.rightFist, guy.leftFist);
			h.twoHandedStab = Swing("TwoHandedStab", 0.8f, new Vector3(3, 1, -4), new Vector3(1, 0, 18), guy.rightFist, guy.leftFist);

			TwoHandedLeapAttack leap = Clip<TwoHandedLeapAttack>("Leap", 1.5f);
			// The leap reuses SwingSetup with HammerOverhead's offsets, then adds its own leap
			// settings.
			SwingSetup(leap, new Vector3(0, 12, -2), new Vector3(0, -6, 14), guy.rightFist, guy.leftFist);
			leap.leapForce = 300f;
			leap.targetLeapSpeed = 40f;
			leap.dipDepth = -3f;
			leap.straightenForce = 50f;
			h.twoHandedOverheadLeap = leap;

			TwoHandedSpinAttack spin = Clip<TwoHandedSpinAttack>("Spin", 2f);
			// The spin's path runs from x 12 to -12 at the same height and depth.
			SwingSetup(spin, new Vector3(12, 3, 0), new Vector3(-12, 3, 0), guy.rightFist, guy.leftFist);
			spin.spinSpeed = 400f;
			spin.spinAccel = 300f;
			spin.speedDamping = 20f;
			spin.footSwitchDelay = 0.3f;
			h.twoHandedSpin = spin;

			KeyFrameActionClip flail = Clip<KeyFrameActionClip>("FlailSwipe", 1f);
			flail.info = FlailKeyFrames();
			h.twoHandedFlailSwipe = flail;

			FireBowClip bow = Clip<FireBowClip>("FireBow", 4f);
			bow.fistForce = 200f;
			bow.grabRange = 5f;
			h.fireBowClip = bow;

			ThrowKnifeClip knife = Clip<ThrowKnifeClip>("ThrowKnife", 2f);
			knife.fistForce = 200f;
			knife.grabRange = 5f;
			h.throwKnifeClip = knife;

			DodgeActionClip dodge = Clip<DodgeActionClip>("Dodge", 0.8f);
			dodge.chestImpulse = 20f;
			dodge.chestForce = 50f;
			dodge.footImpulse = 10f;
			dodge.footForce = 30f;
			dodge.chestUpImpulse = 5f;
			dodge.chestForceCurve = Hump();
			dodge.impulsePoint = 0.3f;
			h.dodgeClip = dodge;

			PlayerControllerActionClip manual = Clip<PlayerControllerActionClip>("PlayerControlled", 1f);
			manual.fistForceCharge = 100f;
			manual.fistForceAttack = 300f;
			manual.minChargeTime = 0.2f;
			manual.maxChargeTime = 1f;
			h.playerControlledClip = manual;

			// Unarmed uses both punches, then the overhead and side swings.
			h.defaultBinding = Binding(WeaponType.None, h.rightArmPunch, h.leftArmPunch, h.rightArmOverhead, h.rightArmSide);
			h.bindings = new List<ActionClipBinding>();
			// Each weapon type gets its own binding object, but all one-handed bindings share the
			// same four clip instances, as do the two-handed ones.
			foreach (WeaponType one in new[] { WeaponType.Sword, WeaponType.Axe, WeaponType.Mace, WeaponType.Gladius, WeaponType.Kitana, WeaponType.Morningstar, WeaponType.Nunchucks })
				h.bindings.Add(Binding(one, h.rightArmOverhead, h.rightArmSide, h.rightArmBackhand, h.rightArmStabQuick));
			foreach (WeaponType two in new[] { WeaponType.Warhammer, WeaponType.Spear, WeaponType.Halberd, WeaponType.GreatSword, WeaponType.GreatAxe, WeaponType.QuarterStaff, WeaponType.ChainBlade, WeaponType.GiantFlail })
				h.bindings.Add(Binding(two, h.hammerOverhead, h.hammerSideSwipe, h.twoHandedStab, h.twoHandedSpin));
			return h;
		}

		static T Clip<T>(string name, float duration) where T : CharacterActionClip {
			// holderTransform must already be set, so Clip only works inside Build.
			GameObject go = GameHost.Build.Object(name, holderTransform);
			T clip = go.AddComponent<T>();
			clip.duration = duration;
			clip.enabled = false;
			return clip;
		}

		static AnimationCurve Hump() {
			// Rises from 0 to 1 at the midpoint and falls back to 0.
			return new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
		}

		static AnimationCurve Flat(float value) {
			return new AnimationCurve(new Keyframe(0, value), new Keyframe(1, value));
		}

		static PunchClip Punch(string name, FisticuffFist fist) {
			// Every punch has duration 0.8 and the same pull-back and punch settings; only the
			// fist differs.
			PunchClip punch = Clip<PunchClip>(name, 0.8f);
			punch.fist = fist;
			punch.upperArm = fist.upperArm;
			punch.pullBackTime = 0.3f;
			punch.pullBackForce = 20f;
			punch.punchForce = 60f;
			punch.torsoTurnForce = 50f;
			return punch;
		}

		/// <summary>
		/// A limb attack: the fists move, relative to the chest turned to the target, from the
		/// backswing point to the strike point and on.
		/// </summary>
		static ComplexLimbFollowClip Swing(string name, float duration, Vector3 from, Vector3 to, params FisticuffFist[] fists) {
			ComplexLimbFollowClip clip = Clip<ComplexLimbFollowClip>(name, duration);
			SwingSetup(clip, from, to, fists);
			return clip;
		}

		static void SwingSetup(ComplexLimbFollowClip clip, Vector3 from, Vector3 to, params FisticuffFist[] fists) {
			// One subclip per fist, all on the same path relative to the enemy's chest. fists must
			// be non-empty, since waitForMuscle below reads fists[0].
			List<LimbFollowSubClip> subs = new List<LimbFollowSubClip>();
			foreach (FisticuffFist fist in fists) {
				LimbFollowSubClip sub = new LimbFollowSubClip();
				sub.type = LimbFollowSubClip.SubClipType.RelativeToTransformFacingTarget;
				sub.limb = fist;
				sub.muscleChain = fist.IKchain;
				sub.relativeTo = guy.chest.transform;
				sub.xScale = sub.yScale = sub.zScale = 1f;
				sub.xCurve = Path(from.x, to.x);
				sub.yCurve = Path(from.y, to.y);
				sub.zCurve = Path(from.z, to.z);
				// The force scale holds at 0.3 until 0.4, peaks at 1 at 0.5 and eases to 0.2 by
				// the end, alongside a force of 150.
				sub.forceCurve = new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(0.4f, 0.3f), new Keyframe(0.5f, 1), new Keyframe(1, 0.2f));
				sub.force = 150f;
				sub.smartFollow = true;
				subs.Add(sub);
			}
			clip.subClips = subs.ToArray();
			// The speak point of 0.4 matches the time at which Path reaches the from offset.
			clip.speakPoint = 0.4f;
			clip.speakPointDelay = 0.1f;
			clip.torsoTurnOffsetCurve = Hump();
			clip.torsoTurnOffset = new Vector3(0, 30, 0);
			clip.torsoTurnForce = 100f;
			clip.pushDownLeftFoot = clip.pushDownRightFoot = true;
			clip.pushDownLeftFootBackSwing = clip.pushDownRightFootBackswing = true;
			clip.waitForMuscle = fists[0].IKchain;
		}

		/// <summary>
		/// Rest at the guard, back to `from` by the speak point (0.4), through `to` at 0.6, then back.
		/// </summary>
		static AnimationCurve Path(float from, float to) {
			// Example with to = 12: the curve passes 12 at 0.6 and ends at 6, half the strike
			// value.
			return new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.4f, from), new Keyframe(0.6f, to), new Keyframe(1, to * 0.5f));
		}

		static ActionClipBinding Binding(WeaponType type, params CharacterActionClip[] clips) {
			ActionClipBinding binding = new ActionClipBinding();
			binding.weaponType = type;
			binding.clips = clips;
			return binding;
		}

		static KeyFrameActionClipInfo FlailKeyFrames() {
			// A ScriptableObject instance made at runtime, not loaded from an asset.
			KeyFrameActionClipInfo info = ScriptableObject.CreateInstance<KeyFrameActionClipInfo>();
			info.name = "FlailSwipe";
			info.KeyFrames = new List<ActionClipKeyFrame>();
			// The first frame turns the chest +60 about y with Backswing tension; the second turns
			// it -60, Tense, with both arms' x moved to the other side.
			info.KeyFrames.Add(KeyFrame(new Vector3(0, 60, 0), IKMuscleChain.Tension.Backswing, new Vector3(1, 0.5f, -0.3f), new Vector3(0.6f, 0.4f, -0.3f)));
			info.KeyFrames.Add(KeyFrame(new Vector3(0, -60, 0), IKMuscleChain.Tension.Tense, new Vector3(-0.6f, 0.1f, 1), new Vector3(-0.9f, 0.1f, 0.8f)));
			return info;
		}

		static ActionClipKeyFrame KeyFrame(Vector3 chest, IKMuscleChain.Tension tension, Vector3 right, Vector3 left) {
			ActionClipKeyFrame frame = new ActionClipKeyFrame();
			frame.chestRotation = chest;
			frame.muscleTensions = tension;
			frame.pushDownLeftFoot = frame.pushDownRightFoot = true;
			// Each frame is bounded between 0.2 and 0.6 and pushes both feet down.
			frame.minTime = 0.2f;
			frame.maxTime = 0.6f;
			frame.limbs = new List<KeyFrameLimbPos>();
			frame.limbs.Add(LimbPos(KeyFrameLimbPos.Limb.RightArm, right));
			frame.limbs.Add(LimbPos(KeyFrameLimbPos.Limb.LeftArm, left));
			return frame;
		}

		static KeyFrameLimbPos LimbPos(KeyFrameLimbPos.Limb limb, Vector3 pos) {
			KeyFrameLimbPos p = new KeyFrameLimbPos();
			p.limb = limb;
			p.relativePos = pos;
			p.waitForThisLimb = true;
			return p;
		}
	}
}
