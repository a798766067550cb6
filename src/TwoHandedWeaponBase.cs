using UnityEngine;

/// <summary>
/// A weapon held with both hands: the back grip (grabbable) and the front grip.
/// </summary>
public class TwoHandedWeaponBase : WeaponBase {
	public Grabbable frontGrip;

	public override bool IsTwoHanded {
		get { return true; }
	}
}
