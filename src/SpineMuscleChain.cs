/*
 * Spine variant of IKMuscleChain that drives an upper and a lower joint toward target rotations,
 * which are clamped to 25 degrees and eased back toward identity on every follow update. When
 * stunned, both joints use mass scale 1; otherwise they use the configured massScale.
 */
using UnityEngine;


public class SpineMuscleChain : IKMuscleChain
{
	public Quaternion upperTargetRot;
	public Quaternion lowerTargetRot;


	public float massScale;


	protected override void Start()
    {
		base.Start();

		stunnedDriveInfo.damper = 500;
		stunnedDriveInfo.maxForce = 1000;
	}

	public override void SetMuscleTension(Tension tension)
    {
		base.SetMuscleTension(tension);

		if(tension == Tension.Stunned)
        {
			if (upperMuscle != null)
				upperMuscle.massScale = 1;

			if (lowerMuscle != null)
				lowerMuscle.massScale = 1;
        }
		else
        {
			if (upperMuscle != null)
				upperMuscle.massScale = massScale;

			if (lowerMuscle != null)
				lowerMuscle.massScale = massScale;
        }
    }

	protected override void RunIkMuscleFollow()
	{
		// Clamp first, then decay: a 40-degree target becomes 25, and with deltaTime 0.02 the
		// Slerp at 0.04 then brings it to about 24.
		upperTargetRot = Quaternion.RotateTowards(Quaternion.identity, upperTargetRot, 25);
		lowerTargetRot = Quaternion.RotateTowards(Quaternion.identity, lowerTargetRot, 25);


		upperTargetRot = Quaternion.Slerp(upperTargetRot, Quaternion.identity, Time.deltaTime * 2f);
		lowerTargetRot = Quaternion.Slerp(lowerTargetRot, Quaternion.identity, Time.deltaTime * 2f);

		if (upperMuscle != null)
			upperMuscle.targetRotation = Quaternion.Inverse(upperTargetRot);

		if (lowerMuscle != null)
			lowerMuscle.targetRotation = Quaternion.Inverse(lowerTargetRot);
	}
}
