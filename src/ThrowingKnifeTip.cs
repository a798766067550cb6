using UnityEngine;

/// <summary>
/// The blade end of a throwing knife (the body that deals the damage).
/// </summary>
public class ThrowingKnifeTip : MonoBehaviour {
	public WeaponBase weaponBase;
	public ThrowingKnife throwingKnife;

	void Awake() {
		if (throwingKnife == null)
			throwingKnife = GetComponentInParent<ThrowingKnife>();
		if (weaponBase == null)
			weaponBase = throwingKnife;
	}
}
