/*
 * A physics-driven attack clip that moves a character's limbs by force and IK targets on each
 * physics step. Per-limb curves, sampled at the clip's progress, give target points for each limb.
 * These targets go to the limb's muscle chain and drive acceleration forces on its rigidbody,
 * while RunTorso turns the pelvis toward the AI target. Progress is held at speakPoint for
 * speakPointDelay seconds as a backswing. After that, muscles tense, fists are set damaging and
 * the effort line is spoken. StartClip arms the fists and resets the timers, and FinishClip
 * restores tension, uprights and height control.
 */
using System;
using UnityEngine;

public class ComplexLimbFollowClip : CharacterActionClip
{
	public override string ToString()
	{
		return "Limb Follow Point Clip " + this.name;
	}

	protected override void FixedUpdate()
	{
		// Kept so the waitForMuscle check below can roll progress back to its value from before
		// this step, or double this step's advance.
		float previousProgress = this.progress;
		base.FixedUpdate();
		if (!base.IsBusy)
		{
			return;
		}
		// The first branch applies the main-swing foot flags once progress has passed speakPoint.
		// Before that, the backswing flags apply.
		if (this.haveSpoken || (!this.haveSpoken && this.progress > this.speakPoint))
		{
			if (this.pushDownLeftFoot)
			{
				this.PushDownLeftFoot();
				this.guy.SetFootFriction(this.guy.leftFoot, true);
			}
			else
			{
				this.guy.SetFootFriction(this.guy.leftFoot, false);
			}
			if (this.pushDownRightFoot)
			{
				this.PushDownRightFoot();
				this.guy.SetFootFriction(this.guy.rightFoot, true);
			}
			else
			{
				this.guy.SetFootFriction(this.guy.rightFoot, false);
			}
		}
		else
		{
			if (this.pushDownLeftFootBackSwing)
			{
				this.PushDownLeftFoot();
				this.guy.SetFootFriction(this.guy.leftFoot, true);
			}
			else
			{
				this.guy.SetFootFriction(this.guy.leftFoot, false);
			}
			if (this.pushDownRightFootBackswing)
			{
				this.PushDownRightFoot();
				this.guy.SetFootFriction(this.guy.rightFoot, true);
			}
			else
			{
				this.guy.SetFootFriction(this.guy.rightFoot, false);
			}
		}
		// The speak point is crossed only once, because haveSpoken stays true until StartClip
		// resets it.
		if (!this.haveSpoken && this.progress > this.speakPoint)
		{
			if (this.speakPointDelayLeft > 0f)
			{
				if (this.disableHeighDuringAttack)
				{
					this.guy.characterMaintainHeight.enabled = false;
				}
				this.speakPointDelayLeft -= Time.deltaTime;
				// Pinning progress at speakPoint freezes every limb curve on its backswing pose
				// until the delay runs out.
				this.progress = this.speakPoint;
				foreach (LimbFollowSubClip subClip in this.subClips)
				{
					if (subClip.muscleChain != null)
					{
						subClip.muscleChain.SetMuscleTension(IKMuscleChain.Tension.Backswing);
					}
				}
			}
			else
			{
				this.haveSpoken = true;
				this.progress = this.speakPoint;
				// Refills the 0.3 s budget that the waitForMuscle check uses to stall the clip.
				this.maxWaitTimeLeft = 0.3f;
				this.guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
				if (this.disableUprightsDuringAttack)
				{
					this.guy.DisableUprights();
				}
				foreach (LimbFollowSubClip subClip in this.subClips)
				{
					if (subClip.muscleChain != null)
					{
						subClip.muscleChain.SetMuscleTension(IKMuscleChain.Tension.Tense);
					}
					if (subClip.limb.GetComponent<FisticuffFist>() != null)
					{
						subClip.limb.GetComponent<FisticuffFist>().IsAttacking = true;
						subClip.limb.GetComponent<DamagerRigidbody>().isDamaging = true;
					}
				}
				this.SpeakEffort();
			}
		}
		foreach (LimbFollowSubClip subClip in this.subClips)
		{
			if (!subClip.debugIgnoreClip)
			{
				// Curves are sampled at progress and scaled per axis, then by the character scale
				// floored at 1. For example, with xScale 2 and a curve value of 0.5, x is 1; a
				// scale of 0.8 leaves it at 1, while a scale of 2 makes it 2.
				Vector3 offset = new Vector3(subClip.xScale * subClip.xCurve.Evaluate(this.progress), subClip.yScale * subClip.yCurve.Evaluate(this.progress), subClip.zScale * subClip.zCurve.Evaluate(this.progress)) * Mathf.Max(this.guy.scale, 1f);
				Vector3 targetPos = Vector3.zero;
				Vector3 forceDir = Vector3.zero;
				if (subClip.type == LimbFollowSubClip.SubClipType.RelativePointToTransform)
				{
					targetPos = subClip.relativeTo.TransformPoint(offset);
					forceDir = (targetPos - subClip.limb.transform.position).normalized;
				}
				else if (subClip.type == LimbFollowSubClip.SubClipType.RelativeToTransformFacingTarget)
				{
					Matrix4x4 matrix = new Matrix4x4();
					matrix.SetTRS(subClip.relativeTo.position, Quaternion.LookRotation(this.guy.AI.target.position - subClip.relativeTo.position, Vector3.up), Vector3.one);
					targetPos = matrix.MultiplyPoint(offset);
					forceDir = (targetPos - subClip.limb.transform.position).normalized;
				}
				else if (subClip.type == LimbFollowSubClip.SubClipType.RelativeToTransformFacingTargetNoY)
				{
					Vector3 toTarget = this.guy.AI.target.position - subClip.relativeTo.position;
					toTarget.y = 0f;
					Matrix4x4 matrix = new Matrix4x4();
					matrix.SetTRS(subClip.relativeTo.position, Quaternion.LookRotation(toTarget, Vector3.up), Vector3.one);
					targetPos = matrix.MultiplyPoint(offset);
					forceDir = (targetPos - subClip.limb.transform.position).normalized;
				}
				else if (subClip.type == LimbFollowSubClip.SubClipType.RelativeToTransformWorldSpace)
				{
					targetPos = subClip.relativeTo.position + offset;
					forceDir = (targetPos - subClip.limb.transform.position).normalized;
				}
				else if (subClip.type == LimbFollowSubClip.SubClipType.RelativeToTargetDirectional)
				{
					Matrix4x4 matrix = new Matrix4x4();
					matrix.SetTRS(subClip.relativeTo.position, Quaternion.LookRotation(this.guy.AI.target.position - subClip.relativeTo.position, Vector3.up), Vector3.one);
					// In this mode the offset is a direction, not a point. It is rotated to face
					// the target, so the force does not depend on where the limb is, and targetPos
					// is only the limb plus that direction.
					forceDir = matrix.MultiplyVector(offset);
					targetPos = subClip.limb.transform.position + forceDir;
				}
				if (subClip.debugDrawTargetPosLine)
				{
					// A new random colour is drawn on each step.
					Debug.DrawLine(subClip.limb.transform.position, targetPos, new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));
				}
				float velocityAlignment = 0f;
				if (subClip.muscleChain != null)
				{
					subClip.muscleChain.SetState(IKMuscleChain.State.IKFollow);
					subClip.muscleChain.SetTargetPos(targetPos, Space.World, false);
				}
				if (subClip.limb != null)
				{
					if (subClip.smartFollow)
					{
						Vector3 velocity = subClip.limb.GetComponent<Rigidbody>().velocity;
						// Gives 1 when the limb already moves straight toward the target and -1
						// when it moves directly away. The force factor (1 - alignment) then
						// ranges from 0 to 2, which damps overshoot.
						velocityAlignment = Vector3.Dot(forceDir.normalized, velocity.normalized);
						float distance = Vector3.Distance(subClip.limb.transform.position, targetPos);
						// The force length follows the distance to the target, clamped to the
						// range 0.1 to 4. For example, 0.05 becomes 0.1 and 6 becomes 4.
						forceDir = forceDir.normalized * Mathf.Clamp(distance, 0.1f, 4f);
					}
					if (subClip.addForceAtPosition)
					{
						// Acceleration mode applies the force regardless of the limb's mass. The
						// force acts at an offset given in the limb's local space.
						subClip.limb.AddForceAtPosition(forceDir * subClip.force * subClip.forceCurve.Evaluate(this.progress) * (1f - velocityAlignment) * this.SpeedMod, subClip.limb.transform.TransformPoint(subClip.addForceAtPositionOffset), ForceMode.Acceleration);
					}
					else
					{
						subClip.limb.AddForce(forceDir * subClip.force * subClip.forceCurve.Evaluate(this.progress) * (1f - velocityAlignment) * this.SpeedMod, ForceMode.Acceleration);
					}
				}
			}
		}
		this.RunTorso();
		if (this.waitForMuscle != null)
		{
			// With scale 1, a hand more than 5 units from its actuator rolls progress back to its
			// previous value, stalling the clip. This continues until the 0.3 s budget is used up.
			if (this.waitForMuscle.ActuatorToHandDistance > 5f * this.guy.scale && this.maxWaitTimeLeft > 0f)
			{
				this.maxWaitTimeLeft -= Time.deltaTime;
				this.progress = previousProgress;
			}
			else if (this.waitForMuscle.ActuatorToHandDistance < 2.5f * this.guy.scale && this.speakPointDelayLeft <= 0f)
			{
				// A hand within 2.5 (times scale), once the backswing delay is over, slowly
				// refills the stall budget, capped at 0.3.
				this.maxWaitTimeLeft = Mathf.Clamp(this.maxWaitTimeLeft + Time.deltaTime, 0f, 0.3f);
				if (this.progress < 0.9f)
				{
					// Adds this step's advance again. For example, going from 0.40 to 0.45 ends at
					// 0.50. Only progress below 0.9 is sped up this way.
					this.progress += Mathf.Abs(previousProgress - this.progress);
				}
			}
		}
	}

	/// <summary>
	/// The spine targets and a pelvis turning force follow the same curve-scaled Euler offset used
	/// for the torso.
	/// </summary>
	protected virtual void RunTorso()
	{
		if (this.guy.spineMuscle != null)
		{
			Quaternion torsoRotation = Quaternion.Euler(this.torsoTurnOffset.x * this.torsoTurnOffsetCurve.Evaluate(this.progress), this.torsoTurnOffset.y * this.torsoTurnOffsetCurve.Evaluate(this.progress), this.torsoTurnOffset.z * this.torsoTurnOffsetCurve.Evaluate(this.progress));
			this.guy.spineMuscle.upperTargetRot = torsoRotation;
			this.guy.spineMuscle.lowerTargetRot = torsoRotation;
			// The flattened direction to the AI target is used, so the pelvis yaws without
			// tilting.
			Vector3 facing = this.guy.AI.target.position - this.guy.pelvis.transform.position;
			facing.y = 0f;
			facing.Normalize();
			Matrix4x4 matrix = new Matrix4x4();
			matrix.SetTRS(this.guy.pelvis.transform.position, Quaternion.LookRotation(facing, Vector3.up), Vector3.one);
			matrix.SetTRS(this.guy.pelvis.transform.position, Quaternion.LookRotation(facing, Vector3.up) * torsoRotation, Vector3.one);
			facing = matrix.MultiplyVector(Vector3.forward);
			// Opposite forces at points 20 units ahead of and behind the pelvis form a couple.
			// This turns the pelvis toward the rotated facing with little net push.
			this.guy.pelvis.AddForceAtPosition(facing * this.torsoTurnForce * this.SpeedMod, this.guy.pelvis.transform.position + this.guy.pelvis.transform.forward * 20f, ForceMode.Acceleration);
			this.guy.pelvis.AddForceAtPosition(-facing * this.torsoTurnForce * this.SpeedMod, this.guy.pelvis.transform.position - this.guy.pelvis.transform.forward * 20f, ForceMode.Acceleration);
			if (this.debugDrawChestForce)
			{
				Debug.DrawRay(this.guy.pelvis.transform.position, facing * this.torsoTurnForce * this.SpeedMod);
			}
		}
		else
		{
			Debug.Break();
			Debug.LogError("No spine muscle!?");
		}
	}

	/// <summary>
	/// Finishes only once progress reaches 1. If there is a waitForMuscle, the clip then allows up
	/// to 0.25 s of follow-through, ending early once the hand comes within 1.5 units; this
	/// distance is not scaled.
	/// </summary>
	protected override bool CheckFinishClip()
	{
		if (this.progress < 1f)
		{
			return false;
		}
		if (this.debugDontWaitAtEnd)
		{
			return true;
		}
		if (this.waitForMuscle != null)
		{
			this.followThroughWaitTime -= Time.deltaTime;
			if (this.followThroughWaitTime < 0f)
			{
				return true;
			}
			if (this.waitForMuscle.ActuatorToHandDistance > 1.5f)
			{
				return false;
			}
		}
		return true;
	}

	protected virtual void SpeakEffort()
	{
		this.guy.Speak("Effort", true, Head.Expression.Effort);
	}

	protected virtual void SpeakAnticipation()
	{
		this.guy.Speak("EffortAnticipation", true, Head.Expression.Angry);
	}

	/// <summary>
	/// Resets the per-clip state, so a clip can be started again after it finishes.
	/// </summary>
	public override void StartClip()
	{
		base.StartClip();
		this.haveSpoken = false;
		this.speakPointDelayLeft = this.speakPointDelay;
		this.SpeakAnticipation();
		this.maxWaitTimeLeft = 0.3f;
		this.followThroughWaitTime = 0.25f;
		foreach (LimbFollowSubClip subClip in this.subClips)
		{
			if (subClip.muscleChain != null)
			{
				subClip.muscleChain.SetState(IKMuscleChain.State.IKFollow);
				subClip.muscleChain.SetMuscleTension(IKMuscleChain.Tension.Backswing);
				subClip.muscleChain.LockTargetInWorldSpace(false);
			}
			// Only limbs that carry a FisticuffFist are armed. The damage flag is set later, at
			// the speak point.
			if (!(subClip.limb == null) && subClip.limb.GetComponent<FisticuffFist>() != null)
			{
				subClip.limb.GetComponent<FisticuffFist>().CommenceAttack();
				subClip.limb.GetComponent<FisticuffFist>().keepUpright = false;
			}
		}
	}

	public override void FinishClip()
	{
		base.FinishClip();
		if (this.disableHeighDuringAttack)
		{
			this.guy.characterMaintainHeight.enabled = true;
		}
		if (this.disableUprightsDuringAttack)
		{
			this.guy.EnableUprights();
		}
		// Tells the AI that the attack is over before the limbs are relaxed.
		this.guy.AI.AttackFinished();
		for (int i = 0; i < this.subClips.Length; i++)
		{
			LimbFollowSubClip subClip = this.subClips[i];
			if (subClip.muscleChain != null)
			{
				subClip.muscleChain.SetMuscleTension(IKMuscleChain.Tension.Idle);
			}
			if (!(subClip.limb == null) && subClip.limb.GetComponent<FisticuffFist>() != null)
			{
				subClip.limb.GetComponent<FisticuffFist>().FinishAttack();
				subClip.limb.GetComponent<FisticuffFist>().keepUpright = true;
				subClip.limb.GetComponent<DamagerRigidbody>().isDamaging = false;
				if (guy.type == SpecialEnemyType.BadgerMancer && i == 0) {
					// For that enemy type, the first sub-clip's fist releases whatever its grab
					// hand holds.
					subClip.limb.GetComponent<FisticuffFist>().grabHand.LetGo();
				}
			}
		}
		this.guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
	}

	/// <summary>
	/// The limb targets driven on each step, with per-axis curves, force settings and the
	/// coordinate mode for each.
	/// </summary>
	public LimbFollowSubClip[] subClips;

	public bool pushDownLeftFoot;

	public bool pushDownRightFoot;

	public bool pushDownLeftFootBackSwing;

	public bool pushDownRightFootBackswing;

	public AnimationCurve torsoTurnOffsetCurve;

	public Vector3 torsoTurnOffset;

	public float torsoTurnForce;

	public bool debugDrawChestForce;

	/// <summary>
	/// The progress value at which the backswing ends and the strike begins.
	/// </summary>
	public float speakPoint;

	/// <summary>
	/// The time in seconds that progress is held at speakPoint before the strike.
	/// </summary>
	public float speakPointDelay;

	public bool disableUprightsDuringAttack;

	public bool disableHeighDuringAttack;

	/// <summary>
	/// If set, the distance from this chain's actuator to its hand gates progress and the end of
	/// the clip.
	/// </summary>
	public IKMuscleChain waitForMuscle;

	/// <summary>
	/// The remaining time that a far-off hand may stall progress. It is set to 0.3 s.
	/// </summary>
	private float maxWaitTimeLeft;

	/// <summary>
	/// The remaining follow-through time after progress reaches 1.
	/// </summary>
	private float followThroughWaitTime;

	private float speakPointDelayLeft;

	protected bool haveSpoken;

	public bool debugDontWaitAtEnd;
}
