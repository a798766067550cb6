using UnityEngine;

/// <summary>
/// A throwing knife: leaves its pouch when grabbed. An enemy that takes it stops colliding with
/// it, and stays its owner after the throw so a hit on the player is credited to him.
/// </summary>
public class ThrowingKnife : WeaponBase {
	public ThrowingKnifeTip knifeTip;
	public KnifePouch holsteredTo;
	public Enemy ignoredCollisionsWith;

	protected override void Start() {
		base.Start();
		if (knifeTip == null)
			knifeTip = GetComponentInChildren<ThrowingKnifeTip>();
	}

	internal override void NotifyGrabbed(WeaponHandle handle, GrabHand hand) {
		base.NotifyGrabbed(handle, hand);
		if (hand.isPlayer) {
			if (ignoredCollisionsWith != null) {
				ignoredCollisionsWith.IgnoreAllCollisionsWith(gameObject, false);
				ignoredCollisionsWith.IgnorAreArmorCollisionsWith(this, false);
			}
			ignoredCollisionsWith = null;
		} else if (hand.owner != null) {
			ignoredCollisionsWith = hand.owner;
			hand.owner.IgnoreAllCollisionsWith(gameObject, true);
			hand.owner.IgnorAreArmorCollisionsWith(this, true);
		}
		if (holsteredTo != null)
			holsteredTo.LetGoOfKnife(this);
	}

	public override void EnableEnemyCollision() {
		base.EnableEnemyCollision();
		if (ignoredCollisionsWith != null) {
			ignoredCollisionsWith.IgnoreAllCollisionsWith(gameObject, true);
			ignoredCollisionsWith.IgnorAreArmorCollisionsWith(this, true);
		}
	}
}
