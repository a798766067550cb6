using UnityEngine;

/// <summary>
/// A seat worn like armour: on the Giant's shoulders or the crab's back. spawnPos is where the rider
/// is placed before being jointed to the seat's rigidbody; mount is the rider, set by
/// Enemy.MountShoulder and Enemy.MountCrab.
/// </summary>
public class ShoulderSeatArmorPiece : ArmorPiece
{
	public Transform spawnPos;
	public Enemy mount;

	/// <summary>
	/// A seat knocked off throws its rider off with it.
	/// </summary>
	public override void Detach(Vector3 pos, Vector3 force, Collision collision)
	{
		if (!detached && mount != null)
		{
			mount.Dismount();
			mount = null;
		}
		base.Detach(pos, force, collision);
	}
}
