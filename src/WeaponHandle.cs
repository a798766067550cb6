using UnityEngine;

/// <summary>
/// A grip of a weapon: grabbing or releasing it tells the weapon who wields it.
/// </summary>
public class WeaponHandle : Grabbable {
	public WeaponBase weaponBase;
	// Enemy swings also push this body, before falling back to the weapon's own setting.
	public Rigidbody addForceToRigidbodyIfWieldedByEnemy;
	public float addForceFactor = 1f;

	/// <summary>
	/// Held by a hand that is still attached: a severed hand keeps its grip but wields nothing.
	/// </summary>
	public bool BeingWielded {
		get {
			if (grabbedBy == null)
				return false;
			SeverableLimb limb = grabbedBy.GetComponent<SeverableLimb>();
			return limb == null || !limb.IsSevered;
		}
	}

	protected virtual void Awake() {
		if (grabRigidbody == null)
			grabRigidbody = GetComponent<Rigidbody>();
		if (weaponBase == null)
			weaponBase = GetComponentInParent<WeaponBase>();
	}

	public override WeaponType GetHeldWeaponType() {
		return weaponBase != null ? weaponBase.type : WeaponType.None;
	}

	public override void Grabbed(GrabHand hand) {
		base.Grabbed(hand);
		if (weaponBase != null)
			weaponBase.NotifyGrabbed(this, hand);
	}

	public override void LetGo(GrabHand hand) {
		base.LetGo(hand);
		if (weaponBase != null)
			weaponBase.NotifyLetGo(this, hand);
	}
}
