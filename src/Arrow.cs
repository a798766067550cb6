/*
 * Manages one arrow as it moves from a bow's quiver slot to a hand, onto a bow's string, through
 * the air and into a target. Grabbing frees its quiver slot and activates the nock point objects.
 * Releasing it while nocked makes the owning bow fire it. Fire arms the damage point and sets
 * inFlight. The damage point's collision callback then calls HitTarget, which ends the flight and
 * may weld the arrow to what it hit with a FixedJoint. FixedUpdate keeps a nocked arrow at the
 * hand, drags a flying arrow and removes joints whose body is gone.
 */
using System;
using UnityEngine;

public class Arrow : WeaponHandle
{
	public bool IsNocked
	{
		get
		{
			return this.isNocked;
		}
	}

	protected void Start()
	{
	}

	public void Nock(Bow bow)
	{
		this.nockedTo = bow;
		this.isNocked = true;
	}

	public void UnStick()
	{
		if (this.stuckJoint != null)
		{
			UnityEngine.Object.Destroy(this.stuckJoint);
			base.gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}

	public override void Grabbed(GrabHand hand)
	{
		base.Grabbed(hand);
		if (this.stuckJoint != null)
		{
			UnityEngine.Object.Destroy(this.stuckJoint);
			base.gameObject.layer = LayerMask.NameToLayer("Default");
		}
		// A player's hand makes the arrow body and both nock points stop colliding with the
		// player's head, and undoes any ignores left by an earlier enemy holder. Another owner
		// gets its collisions with the arrow and the weapon base ignored and is remembered so
		// those ignores can be reversed later.
		if (hand.isPlayer && GameController.PlayerHead != null && GameController.PlayerHead.GetComponent<Collider>() != null)
		{
			Physics.IgnoreCollision(base.GetComponent<Collider>(), GameController.PlayerHead.GetComponent<Collider>());
			Physics.IgnoreCollision(this.nockPoint.GetComponent<Collider>(), GameController.PlayerHead.GetComponent<Collider>());
			Physics.IgnoreCollision(this.nockPointFront.GetComponent<Collider>(), GameController.PlayerHead.GetComponent<Collider>());
			if (this.ignoredCollisionsWith != null)
			{
				this.ignoredCollisionsWith.IgnoreAllCollisionsWith(base.gameObject, false);
				this.ignoredCollisionsWith.IgnorAreArmorCollisionsWith(this.weaponBase, false);
				this.ignoredCollisionsWith = null;
			}
		}
		else if (hand.owner != null)
		{
			this.ignoredCollisionsWith = hand.owner;
			hand.owner.IgnoreAllCollisionsWith(base.gameObject, true);
			this.ignoredCollisionsWith.IgnorAreArmorCollisionsWith(this.weaponBase, true);
		}
		this.nockPoint.gameObject.SetActive(true);
		this.nockPointFront.gameObject.SetActive(true);
		// Taking an arrow out of a quiver empties its slot there and restores its layer, physics
		// and parent.
		if (this.quiveredTo != null)
		{
			this.quiveredTo.LetGoOfArrow(this);
		}
	}

	public override void LetGo(GrabHand hand)
	{
		base.LetGo(hand);
		this.nockPoint.gameObject.SetActive(false);
		this.nockPointFront.gameObject.SetActive(false);
		// Releasing a nocked arrow is what triggers the shot; the bow sets the launch speed from
		// how far it was drawn.
		if (this.isNocked)
		{
			this.nockedTo.FireArrow();
		}
	}

	/// <summary>
	/// Offers the arrow to every bow reached through a collider within 5 units, once per such
	/// collider.
	/// </summary>
	private void CheckAttachToBow()
	{
		foreach (Collider collider in Physics.OverlapSphere(base.transform.position, 5f))
		{
			if (collider.GetComponentInParent<Bow>() != null)
			{
				collider.GetComponentInParent<Bow>().GrabArrow(this);
			}
		}
	}

	private void FixedUpdate()
	{
		// Recorded before anything moves the arrow, so it holds the position at the start of this
		// physics step.
		this.lastPos = base.transform.position;
		if (base.BeingWielded)
		{
			if (this.isNocked)
			{
				// Only the position is pinned here; the bow's FixedUpdate sets the nocked arrow's
				// rotation.
				base.transform.position = this.grabbedBy.transform.position;
			}
		}
		else if (this.inFlight)
		{
			// A force opposite the velocity, applied 5 units behind the arrow, acts like tail drag
			// and swings the tip toward the direction of travel. For example, a speed of 30 gives
			// a force of 3.
			base.GetComponent<Rigidbody>().AddForceAtPosition(-base.GetComponent<Rigidbody>().velocity * 0.1f, base.transform.position - base.transform.forward * 5f);
			if (base.transform.position.y < -5f)
			{
				// During a fight, a fallen arrow is kept and its FireTime is set 10 seconds into
				// the past; otherwise it is destroyed.
				if (GameController.GameState == GameController.State.Fighting)
				{
					this.FireTime = Time.time - 10f;
				}
				else
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
		else if (this.stuckJoint != null && this.stuckJoint.connectedBody == null)
		{
			UnityEngine.Object.Destroy(this.stuckJoint);
			base.gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}

	public float FireTime { get; set; }

	/// <summary>
	/// Called by Bow.FireArrow after the velocity is set. Damage is active at once with no delay,
	/// and the velocity history is cut to one sample so samples from the draw do not count.
	/// </summary>
	internal void Fire()
	{
		this.damagePoint.enabled = true;
		this.damagePoint.isDamaging = true;
		this.damagePoint.SetCanDamageDelay(0f);
		this.FireTime = Time.time;
		this.inFlight = true;
		this.isNocked = false;
		this.damagePoint.ClearAverageVelocity();
	}

	internal void HitTarget(Collision collision)
	{
		// Sticks only during flight, and only into a kinematic body that is not armor, a severable
		// limb or a shield chunk. The joint starts unbreakable, and a break force is added half a
		// second later so the impact itself cannot tear it loose. Any collision ends the flight
		// and damage, so only the first contact is armed.
		if (collision.rigidbody != null && this.inFlight && ((collision.rigidbody.GetComponent<ArmorPiece>() == null && collision.rigidbody.isKinematic) || collision.rigidbody.GetComponent<SeverableLimb>() != null || collision.rigidbody.GetComponent<DamageableShieldChunk>() != null))
		{
			base.GetComponent<Rigidbody>().velocity = Vector3.zero;
			this.stuckJoint = base.gameObject.AddComponent<FixedJoint>();
			this.stuckJoint.connectedBody = collision.rigidbody;
			base.gameObject.layer = LayerMask.NameToLayer("DontCollideWithCharacter");
			base.Invoke("SetBreakForce", 0.5f);
		}
		this.inFlight = false;
		this.damagePoint.isDamaging = false;
	}

	private void SetBreakForce()
	{
		if (this.stuckJoint != null)
		{
			this.stuckJoint.breakForce = 20000f;
		}
	}

	/// <summary>
	/// Unity calls this when the joint exceeds its break force; the arrow can then collide with
	/// characters again.
	/// </summary>
	private void OnJointBreak(float breakForce)
	{
		base.gameObject.layer = LayerMask.NameToLayer("Default");
	}

	private bool isNocked;

	public Transform nockPoint;

	public Transform nockPointFront;

	public ArrowDamagePoint damagePoint;

	private Bow nockedTo;

	private bool inFlight;

	private FixedJoint stuckJoint;

	public Vector3 lastPos;

	public Bow quiveredTo;

	public Enemy ignoredCollisionsWith;

	public bool isCrossbowBolt;
}
