/*
 * Severs the shin as usual, then zeroes its ConfigurableJoint angular X position spring so it
 * stops holding its bend.
 */
using UnityEngine;

public class Shin : SeverableLimb
{
	public override void Sever(GameObject weapon)
	{
		base.Sever(weapon);


		if(GetComponent<ConfigurableJoint>() != null)
		{
			JointDrive drive = GetComponent<ConfigurableJoint>().angularXDrive;

			drive.positionSpring = 0;

			GetComponent<ConfigurableJoint>().angularXDrive = drive;
		}

	}
}
