/*
 * Action clip for a full walking step by one leg. StartClip picks a move target from the AI state,
 * records where both feet start, and assigns the stepping and standing leg parts. Until liftTime,
 * FixedUpdate swings the stepping foot's IK target along curve-driven forward and upward paths,
 * slides the standing foot's target back, pushes the chest toward the move target and twists it
 * toward the turn target. Afterwards both feet are pushed down. FinishClip pins both IK targets
 * where the feet ended and restores friction.
 */
using UnityEngine;

public class TakeStepClip : CharacterActionClip
{
	public AnimationCurve upwardCurve;
	public AnimationCurve forwardCurve;

	public AnimationCurve shinTorqueCurve;
	public AnimationCurve thighTorqueCurve;

	public AnimationCurve maintainHeightBonusCurve;

	SeverableLimb shin;
	SeverableLimb thigh;
	SeverableLimb otherShin;
	SeverableLimb otherThigh;

	SeverableLimb chest;

	SeverableFoot foot;
	SeverableFoot otherFoot;

	IKMuscleChain muscle;
	IKMuscleChain otherMuscle;

	public bool leftLeg;

	CharacterMaintainHeight heightMaintainer;

	public float shinMotorSpringForce;
	public float stepDistance;

	public float stepHeight;

	public float maintainHeightBonus;

    public float liftTime;

	public float forwardForce;
	public float upwardForce;
	public float downwardForce;



	public float torsoForce;
	public float torsoTurnForce;
	public float inputControlledTorsoForce;

	public float moveToPointTorsoForce;



	Vector3 footStartPos;
	Vector3 otherFootStartPos;


	public float thighTorque;


	public Transform debugMoveTarget;
	Vector3 moveTarget;
	Vector3 turnTarget;



	protected override void Awake()
    {
		base.Awake();
		chest = guy.pelvis.GetComponent<SeverableLimb>();
    }


	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (!IsBusy)
			return;

		// Under input control outside MoveToPoint, the move target is re-aimed every step 20 units
		// along the input direction.
		if(guy.AI.respondToInput && guy.AI.state != EnemyAI.State.MoveToPoint)
        {
			moveTarget = guy.chest.transform.position + guy.AI.inputMoveTarget * 20;
        }


		Debug.DrawLine(guy.chest.transform.position, moveTarget, Color.white);

		float maintainHeightBonusMult = maintainHeightBonusCurve.Evaluate(progress);
		heightMaintainer.bonusHeight = maintainHeightBonusMult * maintainHeightBonus;

		if (progress < liftTime)
		{
			Vector3 difDir = moveTarget - chest.transform.position;

			// A zero move target gives no direction, so the chest gets no push and the foot swings
			// toward the point under the pelvis.
			if (moveTarget == Vector3.zero)
            {
				difDir = Vector3.zero;
            }

			difDir.y = 0;
			difDir.Normalize();


			// Normalises lift progress to 0–1 for the curves.
			float t = progress / liftTime;

			float upwardCurveT = upwardCurve.Evaluate(t);
			float forwardCurveT = forwardCurve.Evaluate(t);

			float shinTorqueCurveT = shinTorqueCurve.Evaluate(t) * SpeedMod;
			float thighTorqueCurveT = thighTorqueCurve.Evaluate(t) * SpeedMod;



			if (muscle != null)
			{
				// The swinging foot lerps from its start to a ground point stepDistance ahead of
				// the pelvis, and its height is upwardCurve × stepHeight × scale. Example:
				// stepDistance 2 and a forward curve of 0.5 put it halfway from its start to 2
				// units ahead.
				Vector3 beginningPos = guy.pelvis.transform.position;

				beginningPos.y = 0;

				Vector3 endPos = beginningPos + difDir * stepDistance;

				endPos = Vector3.Lerp(footStartPos, endPos, forwardCurveT);


				endPos.y = upwardCurveT * stepHeight * guy.scale;

				muscle.targetTransform.position = endPos;


				// The standing foot's target slides backward by the same curve share, so the body
				// travels over it.
				endPos = otherFootStartPos;

				endPos -= difDir * stepDistance * forwardCurveT;

				endPos.y = 0;

				otherMuscle.targetTransform.position = endPos;

				otherFoot.PushDown(downwardForce * SpeedMod);
			}



            // MoveToPoint overrides input control, which overrides the plain torsoForce;
            // MoveToPoint also tenses both arms.
            float tForce = torsoForce;

            if (guy.AI.respondToInput)
            {
				tForce = inputControlledTorsoForce;
            }

			if(guy.AI.state == EnemyAI.State.MoveToPoint)
            {
				tForce = moveToPointTorsoForce;

				guy.leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
				guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
			}


			// Applied as acceleration, ramped by the forward curve, so mass does not change the
			// push.
			chest.AddForce(difDir * tForce * forwardCurveT, ForceMode.Acceleration);


			Vector3 turnDir = turnTarget - chest.transform.position;
			turnDir.y = 0;
			turnDir.Normalize();


			// A force pair 20 units ahead of and behind the chest turns it without moving it; this
			// is skipped while the player-controlled clip runs under input.
			if(!guy.AI.respondToInput || guy.AI.currentClip != guy.AI.clipHolder.playerControlledClip)
            {
				chest.AddForceAtPosition(turnDir * torsoTurnForce, chest.transform.position + chest.transform.forward * 20);
				chest.AddForceAtPosition(-turnDir * torsoTurnForce, chest.transform.position - chest.transform.forward * 20);
			}
		}
		else
		{
			foot.PushDown(downwardForce * SpeedMod);
			otherFoot.PushDown(downwardForce * SpeedMod);
		}
	}

	public override string ToString()
	{
        if (foot != null)
            return "Take Step " + foot.name;

		return "Take Step";
	}

	public override void FinishClip()
	{
		// Clears the shin spring that StartClip may have set.
		var c = shin.GetComponent<ConfigurableJoint>();

		if (c != null)
		{
			JointDrive drive = c.angularXDrive;

			drive.positionSpring = 0;

			c.angularXDrive = drive;
		}

		if (muscle != null)
		{
			// Pins each IK target to where its foot actually landed, in world space, so the idle
			// pose holds that stance.
			muscle.targetTransform.position = foot.transform.position;
			muscle.LockTargetInWorldSpace(true);
			muscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
			
		}

		if (otherMuscle != null)
		{
			otherMuscle.targetTransform.position = otherFoot.transform.position;
			otherMuscle.LockTargetInWorldSpace(true);
			otherMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
		}

		guy.SetFootFriction(foot, true);
		guy.SetFootFriction(otherFoot, true);

		base.FinishClip();
	}

	/// <summary>
	/// Limits distance from the world origin: with ArenaSize 30, a point 40 units out is pulled to
	/// 30 along the same direction.
	/// </summary>
	Vector3 ClampMoveTarget(Vector3 moveTarget)
	{
		return Vector3.ClampMagnitude(moveTarget, GameController.ArenaSize);
	}

	public override void StartClip()
	{
		base.StartClip();



		heightMaintainer = guy.characterMaintainHeight;

		// The turn target stays at the AI target's position from clip start.
		turnTarget = guy.AI.target.position;

		// Defenders aim their offset from the target toward the world origin, so they stand on the
		// target's side facing the arena centre.
		if(guy.type == SpecialEnemyType.Defender)
        {
			if(guy.AI.target != null)
            {
				Vector3 centerDirection = -guy.AI.target.position.normalized;

				centerDirection.y = 0;

				guy.AI.moveTargetOffset = centerDirection;
            }
            
        }

		// Horizontal direction from the target to this chest; Fighting and the default case keep
		// this side at the default distance.
		Vector3 targetDirection = guy.chest.transform.position - guy.AI.target.position;

		targetDirection.y = 0;

		float targetDistance = targetDirection.magnitude;
		targetDirection.Normalize();


		// Priority: MoveToPoint, then input, then Fighting, then Idle, which stays in place, then
		// everything else.
		if (guy.AI.state == EnemyAI.State.MoveToPoint)
		{
			moveTarget = guy.AI.moveTarget.position;
		}
		else if(guy.AI.respondToInput)
        {
			moveTarget = guy.chest.transform.position + guy.AI.inputMoveTarget * 20;
		}
		else if (guy.AI.state == EnemyAI.State.Fighting)
		{
			if (guy.AI.moveTargetOffset != Vector3.zero)
				moveTarget = ClampMoveTarget(guy.AI.target.position + guy.AI.moveTargetOffset * guy.AI.defaultDistanceFromOpponent);
			else
				moveTarget = ClampMoveTarget(guy.AI.target.position + targetDirection * guy.AI.defaultDistanceFromOpponent);
		}
		else if (guy.AI.state == EnemyAI.State.Idle)
		{
			moveTarget = ClampMoveTarget(guy.chest.transform.position);
		}
		else
		{
			moveTarget = ClampMoveTarget(guy.AI.target.position + targetDirection * guy.AI.defaultDistanceFromOpponent);
		}


		if (leftLeg)
		{
			foot = guy.leftFoot;
			shin = guy.leftShin;
			thigh = guy.leftThigh;

			otherFoot = guy.rightFoot;
			otherShin = guy.rightShin;
			otherThigh = guy.rightThigh;


			muscle = guy.leftLegMuscle;
			otherMuscle = guy.rightLegMuscle;
		}
		else
		{
			foot = guy.rightFoot;
			shin = guy.rightShin;
			thigh = guy.rightThigh;

			otherFoot = guy.leftFoot;
			otherShin = guy.leftShin;
			otherThigh = guy.leftThigh;


			muscle = guy.rightLegMuscle;
			otherMuscle = guy.leftLegMuscle;
		}

		// Start positions anchor the forward lerp and the backward slide for the whole step.
		footStartPos = foot.transform.position;
		otherFootStartPos = otherFoot.transform.position;



		if (muscle != null)
		{
			muscle.LockTargetInWorldSpace(false);
			muscle.targetTransform.position = foot.transform.position;

			muscle.LockTargetInWorldSpace(false);
			muscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
		}

		guy.SetFootFriction(foot, false);
		guy.SetFootFriction(otherFoot, true);

		if (otherMuscle != null)
		{
			otherMuscle.LockTargetInWorldSpace(false);
			otherMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
		}




		// Without an IK muscle, the shin's angular X spring is set to shinMotorSpringForce to hold
		// the leg; FinishClip zeroes it again.
		var c = shin.GetComponent<ConfigurableJoint>();

		if (c != null && muscle == null)
		{
			JointDrive drive = c.angularXDrive;

			drive.positionSpring = shinMotorSpringForce;

			c.angularXDrive = drive;
		}
	}
}
