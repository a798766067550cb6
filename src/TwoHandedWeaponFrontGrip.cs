using UnityEngine;

/// <summary>
/// The front grip of a two-handed weapon: a body jointed to the weapon (weaponJoint) whose back
/// grip is backGrip; a player's front hand turns the weapon head by headAlignRotationOffset.
/// </summary>
public class TwoHandedWeaponFrontGrip : MonoBehaviour {
	public Grabbable backGrip;
	public Joint weaponJoint;
	public float headAlignRotationOffset;

	void Awake() {
		if (weaponJoint == null)
			weaponJoint = GetComponent<Joint>();
	}
}
