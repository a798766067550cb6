/*
 * Drives a physics dodge. StartClip picks a normalized direction from the AI move target.
 * FixedUpdate crouches the body until progress reaches impulsePoint, then fires a one-time launch
 * and keeps pushing along that direction. FinishClip clears the launch flag and restores uprights
 * and height.
 */
using UnityEngine;

public class DodgeActionClip : CharacterActionClip {

	public float chestImpulse;
	public float chestForce;
	public float footImpulse;
	public float footForce;
	public float chestUpImpulse;
	public AnimationCurve chestForceCurve;

	public float impulsePoint;

	/// <summary>
	/// Makes the launch fire once per clip; FinishClip resets it for the next dodge.
	/// </summary>
	bool hasDoneImpulse;
	Vector3 direction;

	protected override void FixedUpdate ( ) {
		base.FixedUpdate ( );

		if (IsBusy == false) {
			return;
		}

		if (progress < impulsePoint) {
			PushDownLeftFoot ( );
			PushDownRightFoot ( );
			// A negative bonus height lowers the maintained height, so the body crouches before
			// launch.
			guy.characterMaintainHeight.bonusHeight = (-5);

			// The factor uses impulsePoint, not progress, so the tilt stays fixed during wind-up;
			// with impulsePoint 0.25 the factor is 1 and dir equals direction.
			Vector3 dir = Vector3.SlerpUnclamped (Vector3.up, direction, impulsePoint * 4);
			// Equal, opposite forces above and below the pelvis make a torque that tilts it toward
			// dir with no net push.
			guy.pelvis.AddForceAtPosition (dir * 150, guy.pelvis.transform.position + guy.pelvis.transform.up * 20, ForceMode.Acceleration);
			guy.pelvis.AddForceAtPosition (-dir * 150, guy.pelvis.transform.position - guy.pelvis.transform.up * 20, ForceMode.Acceleration);

		}else{

			if (hasDoneImpulse == false) {
				hasDoneImpulse = true;

				guy.AI.getUpNextThink = true;
				guy.DisableUprights ( );
				guy.AI.clipHolder.getUpClip.boostNextGetup = true;
				guy.pelvis.AddForce (direction * chestImpulse + Vector3.up * chestUpImpulse, ForceMode.VelocityChange);

				guy.leftFoot.AddForce (direction * footImpulse, ForceMode.VelocityChange);
				guy.rightFoot.AddForce (direction * footImpulse, ForceMode.VelocityChange);

				BloodController.CreateDustPuff (guy.leftFoot.transform.position, 1);
				BloodController.CreateDustPuff (guy.rightFoot.transform.position, 1);
			}

			// The lean grows with progress; past a factor of 1 the unclamped slerp turns beyond
			// direction.
			Vector3 dir = Vector3.SlerpUnclamped (Vector3.up, direction, progress * 3);
			guy.pelvis.AddForceAtPosition (dir * 500, guy.chest.transform.position + guy.chest.transform.up * 20, ForceMode.Acceleration);
			guy.pelvis.AddForceAtPosition (-dir * 500, guy.chest.transform.position - guy.chest.transform.up * 20, ForceMode.Acceleration);

			guy.leftFoot.AddForce (direction * footForce, ForceMode.Acceleration);
			guy.rightFoot.AddForce (direction * footForce, ForceMode.Acceleration);
		}

		float curveMul = chestForceCurve.Evaluate (progress);
		guy.pelvis.AddForce (direction * chestForce * curveMul, ForceMode.Acceleration);
	}

	public override void FinishClip ( ) {
		base.FinishClip ( );

		hasDoneImpulse = false;
		guy.EnableUprights ( );

		guy.characterMaintainHeight.bonusHeight = 1.25f;

	}
	public override void StartClip ( ) {
		base.StartClip ( );

		guy.Speak ("Effort", true,  Head.Expression.Neutral);

		direction = guy.AI.inputMoveTarget;
		// A zero target gives no heading, so the dodge goes backward from the chest.
		if (direction == Vector3.zero) {
			direction = -guy.chest.transform.forward;
		}
		direction = direction.normalized;
	}
}
