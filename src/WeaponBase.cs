using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon: knows which hand holds it (through its WeaponHandles), who wielded it last, when the
/// player threw it, and can stop or restore collisions with enemies.
/// </summary>
public class WeaponBase : MonoBehaviour {
	public WeaponType type;
	public Grabbable grabbable;
	// Enemy swings also push this body, scaled by the factor (heavy heads of flails and hammers).
	public Rigidbody addForceToRigidbodyIfWieldedByEnemy;
	public float addForceToRigidbodyFactor = 1f;
	// Set when a player hand lets go; far in the past until then so no kill counts as thrown.
	public float thrownTime = -1000f;

	public bool wieldedByPlayer { get; private set; }
	public Enemy wieldedBy { get; private set; }
	public AITargetable lastWieldedBy { get; private set; }
	public GrabHand grabbedByHand { get; private set; }

	List<Enemy> ignoredEnemies = new List<Enemy>();

	public virtual bool IsTwoHanded {
		get { return false; }
	}

	void Awake() {
		if (grabbable == null)
			grabbable = GetComponentInChildren<Grabbable>();
	}

	protected virtual void Start() {
		if (grabbable == null)
			grabbable = GetComponentInChildren<Grabbable>();
	}

	protected virtual void FixedUpdate() {
		// A hand destroyed while holding (a despawned corpse) never lets go, so its hold ends here.
		if (!ReferenceEquals(grabbedByHand, null) && grabbedByHand == null)
			SetWielder(null);
	}

	internal virtual void NotifyGrabbed(WeaponHandle handle, GrabHand hand) {
		// A second hand on a front grip supports the weapon; the hand already wielding it keeps it.
		if (grabbedByHand == null || !handle.isFrontHandGrip)
			SetWielder(hand);
		if (hand.isPlayer)
			thrownTime = -1000f;
	}

	internal virtual void NotifyLetGo(WeaponHandle handle, GrabHand hand) {
		if (grabbedByHand != hand)
			return;
		GrabHand other = null;
		foreach (WeaponHandle h in GetComponentsInChildren<WeaponHandle>()) {
			if (h.weaponBase == this && h.grabbedBy != null && h.grabbedBy != hand)
				other = h.grabbedBy;
		}
		SetWielder(other);
	}

	void SetWielder(GrabHand hand) {
		grabbedByHand = hand;
		wieldedByPlayer = hand != null && hand.isPlayer;
		wieldedBy = hand != null ? hand.owner : null;
		if (wieldedByPlayer && GameController.IsInCombatScene)
			lastWieldedBy = GameController.Player;
		else if (wieldedBy != null)
			lastWieldedBy = wieldedBy;
	}

	public virtual void NotifyEnemyKilled() {
	}

	/// <summary>
	/// Struck by another weapon: an enemy's arm is knocked back and weakened; the player's hand only
	/// feels the hit.
	/// </summary>
	public void RecoilArm(Vector3 force, Vector3 point, bool hitByPlayer, DamagerRigidbody hitBy) {
		if (grabbedByHand == null)
			return;
		if (wieldedByPlayer) {
			grabbedByHand.HitSomething(force, hitBy != null ? hitBy.gameObject : null);
			return;
		}
		FisticuffFist fist = grabbedByHand.GetComponent<FisticuffFist>();
		if (fist == null || fist.IsSevered)
			return;
		fist.rigidbody.AddForceAtPosition(force, point, ForceMode.VelocityChange);
		fist.TemporarilyWeaken(1f);
	}

	/// <summary>
	/// Lets the weapon pass through every enemy but its wielder (impaled, or stored in a pouch).
	/// </summary>
	public void IgnoreEnemyCollisions() {
		foreach (Enemy enemy in FindObjectsOfType<Enemy>()) {
			if (enemy == wieldedBy || ignoredEnemies.Contains(enemy))
				continue;
			enemy.IgnoreAllCollisionsWith(gameObject, true);
			enemy.IgnorAreArmorCollisionsWith(this, true);
			ignoredEnemies.Add(enemy);
		}
	}

	public virtual void EnableEnemyCollision() {
		foreach (Enemy enemy in ignoredEnemies) {
			if (enemy == null || enemy == wieldedBy)
				continue;
			enemy.IgnoreAllCollisionsWith(gameObject, false);
			enemy.IgnorAreArmorCollisionsWith(this, false);
		}
		ignoredEnemies.Clear();
	}
}
