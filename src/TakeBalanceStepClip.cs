/*
 * Action clip that steps one leg to recover balance. Until progress reaches liftTime, the chosen
 * leg loses foot friction and its IK target is placed opposite the standing foot through the head,
 * shifted by the torso's horizontal velocity, while the standing foot is pushed down. After that,
 * both feet regain friction and are pushed down. StartClip picks the matching leg muscles and sets
 * both to backswing tension.
 */
using UnityEngine;

public class TakeBalanceStepClip : CharacterActionClip
{
	public SeverableLimb leg;
	public SeverableLimb otherLeg;

	Rigidbody head;
	SeverableLimb torso;

	IKMuscleChain muscle;
	IKMuscleChain otherMuscle;

	public float liftTime;

	public float forwardForce;
	public float upwardForce;
	public float downwardForce;


	Vector3 target;


	protected override void Awake()
	{
		base.Awake();
		head = guy.head.GetComponent<Rigidbody>();
		torso = guy.chest;
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (!IsBusy)
			return;

		if (progress < liftTime)
		{
			guy.SetFootFriction(leg, false);

			// Adding the head-minus-standing-foot offset to the head mirrors the standing foot
			// through it: head at x 0 and standing foot at x −1 put the target at x 1.
			Vector3 otherLegDif = head.transform.position - otherLeg.transform.position;

			Vector3 footFwdPos = head.transform.position + otherLegDif;

			Vector3 footDif = footFwdPos - leg.transform.position;

			Vector3 torsoVel = torso.rigidbody.velocity;
			torsoVel.y = 0;


			footDif.y = 0;


			float footDifMag = footDif.magnitude;


			// Ends the lift early once the foot is within 5 units horizontally and half the lift
			// time has passed.
			if(footDifMag < 5f && progress > liftTime / 2f)
            {
				progress = liftTime;
            }


			footDif.Normalize();

			footDif *= Mathf.Clamp(footDifMag, 0.1f, 1f);

			Vector3 t = footFwdPos + torsoVel;
			// The target height is fixed at 3 regardless of the ground.
			t.y = 3;
			muscle.SetTargetPos(t);

			Debug.DrawLine(leg.transform.position, leg.transform.position + footDif);





			guy.SetFootFriction(otherLeg, true);
			otherLeg.AddForce(Vector3.down * downwardForce);
		}
		else
		{
			guy.SetFootFriction(leg, true);
			guy.SetFootFriction(otherLeg, true);
			leg.AddForce(Vector3.down * downwardForce);
			otherLeg.AddForce(Vector3.down * downwardForce);
		}
	}

	public override void StartClip()
	{
		base.StartClip();



		if (leg == guy.leftFoot)
		{
			muscle = guy.leftLegMuscle;
			otherMuscle = guy.rightLegMuscle;
		}
		else
		{
			muscle = guy.rightLegMuscle;
			otherMuscle = guy.leftLegMuscle;
		}


		otherMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);


		muscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);

		muscle.LockTargetInWorldSpace(false);
		otherMuscle.LockTargetInWorldSpace(true);
	}

	public override void FinishClip()
	{
		base.FinishClip();
	}

	public override string ToString()
	{
		return "Balance " + leg.name;
	}
}
