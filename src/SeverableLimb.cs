/*
 * Models one physics-driven body part of an Enemy that can be torn off. Awake caches the
 * Rigidbody, the owning Enemy, the joint and the collider, and Start adds child limbs found
 * through the Choppable hierarchy. Each physics step, FixedUpdate measures how far severJoint is
 * stretched and how hard an impale joint pulls, drains a fatigue value while either is high, and
 * rips the limb off through ChopScript.Chop once fatigue drops below zero. Impale, UnImpale and
 * AddBonusJointFatigue set the flags and values that FixedUpdate reads. Sever turns the limb into
 * a loose object that can be grabbed and can deal damage, and it may kill the owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class SeverableLimb : MonoBehaviour
{
	/// <summary>
	/// Cached from this GameObject in Awake; the drag property, defaultDrag and every force method
	/// go through it.
	/// </summary>
	public new Rigidbody rigidbody;

	[SerializeField] public SeverableLimb parentLimb;
	/// <summary>
	/// Knock passes a reduced share of its force to each unsevered entry here; Start appends
	/// Choppable children to whatever the inspector already holds.
	/// </summary>
	[SerializeField] public List<SeverableLimb> childLimbs;



	[SerializeField] public GameObject deadBodyPusher;
	[SerializeField] public GvrAudioSource stretchAudioSource;



	/// <summary>
	/// Only Sever sets this and nothing here clears it. Once true, AddForce, AddForceAtPosition and
	/// AddRelativeTorque do nothing, and Knock moves only this limb.
	/// </summary>
	public bool IsSevered = false;

	/// <summary>
	/// Sever disables each entry and iterates the array without a null check.
	/// </summary>
	public MonoBehaviour[] disableComponentsOnSever;
	/// <summary>
	/// The joint to the parent; if it is left empty, Awake takes the first Joint on this
	/// GameObject.
	/// </summary>
	public Joint severJoint;



	[SerializeField] Color debugColor;


	[SerializeField] public Enemy owner;
	[SerializeField] public ArmorPiece armorPiece;

	[SerializeField] public bool killOwnerOnSever = false;

	public bool isHead = false;



	public bool showDebugForces = false;


	public Collider collider;

	/// <summary>
	/// Overwrites the fatigue pool directly, bypassing the drain and recovery rates in FixedUpdate.
	/// </summary>
	public void SetJointFatigue(float value)
	{
		jointFatigue = value;
	}

	protected virtual void Start()
	{
		// Relies on owner, which Awake has already set from the parents.
		if(deadBodyPusher != null)
        {
			Physics.IgnoreCollision(deadBodyPusher.GetComponent<Collider>(), owner.chestKeepawayCollider);
        }

		// Adds each Choppable child that also carries a SeverableLimb, so Knock reaches limbs
		// wired only through the chop hierarchy.
		if (GetComponent<Choppable>() != null)
		{
			foreach (Choppable c in GetComponent<Choppable>().children)
			{
				if (c.GetComponent<SeverableLimb>() != null)
					childLimbs.Add(c.GetComponent<SeverableLimb>());
			}
		}
	}

	/// <summary>
	/// The offset length at which the joint counts as stretched; zero or less turns stretch fatigue
	/// off. While impaled, or in the step after AddBonusJointFatigue, the threshold drops to 35% of
	/// this value.
	/// </summary>
	public float snapDistance;

	public bool printJointForces = false;


	public float drag
    {
		get { return rigidbody.drag; }
		set { rigidbody.drag = value; }
    }

	Vector3 bloodSpurtDirection;
	Vector3 bloodSpurtPoint;


	/// <summary>
	/// Seconds of spurting left after UnImpale sets 1.5. The counter emits one burst per 0.1 s of
	/// time, so about 15 bursts follow.
	/// </summary>
	float bloodSpurtTimeLeft = 0f;
	float bloodSpurtCounter = 0f;

	bool impaled = false;

	/// <summary>
	/// Set by AddBonusJointFatigue and cleared at the end of each FixedUpdate, so it lowers the
	/// stretch threshold for one physics step only.
	/// </summary>
	bool bonusFatigue = false;

	public float impaledJointBreakForce = 6000;
	public float impaledJointBreakTorque = Mathf.Infinity;
	Joint impaleJoint;
	DamagerRigidbody impaledTo;
	public bool hasCustomDamper = false;

	/// <summary>
	/// Drains while the joint is strained and recovers toward 1.35 at one unit per second
	/// otherwise; below zero the limb is ripped off.
	/// </summary>
	protected float jointFatigue = 1.25f;
	protected virtual void FixedUpdate()
	{
		if (printJointForces)
        {
			Debug.Log(name + " joint force: " + severJoint.currentForce + ", magnitude " + severJoint.currentForce.magnitude);
        }

		if (bloodSpurtTimeLeft > 0f)
        {
			bloodSpurtCounter += Time.deltaTime;


			if(bloodSpurtCounter > 0.1f)
			{
				bloodSpurtCounter -= 0.1f;
				bloodSpurtTimeLeft -= 0.1f;

				// Both the spurt point and the direction are stored in local space, so the blood
				// follows the limb as it moves.
				BloodController.SpawnBlood(transform.TransformPoint(bloodSpurtPoint), transform.TransformDirection(bloodSpurtDirection), 35, 0.1f, 1, 0.95f, GetComponent<Rigidbody>().velocity);

			}
        }

		if(owner.dead && deadBodyPusher != null)
        {
			deadBodyPusher.gameObject.SetActive(false);
        }

		// A severed limb whose parent is still attached bleeds from the stump: the parent's
		// spurter fires on each owner heartbeat. Bleed damage of half the heart rate applies only
		// if the owner has taken no other damage for 7.5 seconds.
		if(IsSevered && !owner.dead && parentLimb != null && !parentLimb.IsSevered && owner.heartBeatThisFrame && GetComponent<Choppable>() != null && GetComponent<Choppable>().parentSpurter != null)
        {
			if(Time.time - owner.lastNonBleedDamageTime > 7.5f)
            {
				owner.Damage(owner.heartRate * 0.5f, 1f, null, DamageType.Bleed, false, null);
            }

			GetComponent<Choppable>().parentSpurter.Spurt();
        }


		bool tiring = false; //joints get tired if they do work, or if they are stretched far away from their destination


		if (snapDistance > 0f && severJoint != null)
		{
			float mag = Vector3.Magnitude(severJoint.CurrentLinearOffset());

			// Example: snapDistance 2 and offset 1 does not count as stretched normally, but it
			// does while impaled or with bonus fatigue, since 1 > 0.7.
			if (mag > (impaled || bonusFatigue ? snapDistance * 0.35f : snapDistance))
            {
				RunStretchAudio();
				tiring = true;
				// Drain grows with the stretch ratio. Offset 3 over snapDistance 2 drains 1.5 ×
				// 0.5 = 0.75 per second unimpaled, so a full 1.25 pool lasts about 1.7 s; impaled,
				// the rate doubles.
				float jointTorque = Vector3.Magnitude(severJoint.CurrentLinearOffset()) / snapDistance;
				jointFatigue -= Time.deltaTime * jointTorque * (impaled ? 1f : 0.5f);
				if (jointFatigue < 0 && GetComponent<Choppable>() != null)
				{
					Vector3 start = severJoint.transform.TransformPoint(severJoint.anchor);
					Vector3 end = severJoint.connectedBody.transform.TransformPoint(severJoint.connectedAnchor);

					// Lays a blood trail from this joint's anchor toward the connected anchor in
					// 1-unit steps, with at most 20 bursts.
					int count = 0;
					while (Vector3.Distance(start, end) > 0.1f && count < 20)
					{
						BloodController.SpawnBlood(start, start - end, 20f, 2f, 1, 1f, Vector3.zero);

						start = Vector3.MoveTowards(start, end, 1f);
						count++;
					}

					if (owner != null)
                    {
						// Only the first rip of a still-attached limb reports to the owner.
						if (!IsSevered)
							owner.NotifyLimbRipped();
                    }

					ChopScript.Chop(GetComponent<Choppable>(), Vector3.zero, Vector3.zero, null);
					LansaTor.SoundController.PlaySoundEffect("RipLimb", 1f, transform.position, 128);
				}
			}
		}

		// While impaled, pull on the impale joint above 5000 also drains fatigue; a force of 10000
		// drains 2 per second.
		if(impaled && severJoint != null && impaleJoint != null)
        {
			float impaleForce = impaleJoint.currentForce.magnitude;



			if(impaleForce > 5000f)
            {
				tiring = true;
				float jointTorque = impaleJoint.currentForce.magnitude / 5000f;
				jointFatigue -= Time.deltaTime * jointTorque;


				if (jointFatigue < 0 && GetComponent<Choppable>() != null)
				{
					Vector3 start = severJoint.transform.TransformPoint(severJoint.anchor);
					Vector3 end = severJoint.connectedBody.transform.TransformPoint(severJoint.connectedAnchor);

					// Spawns bursts every 0.3 units until the two anchors are within 0.1 of each
					// other.
					while (Vector3.Distance(start, end) > 0.1f)
					{
						BloodController.SpawnBlood(start, start - end, 20f, 2f, 2, 1f, Vector3.zero);

						start = Vector3.MoveTowards(start, end, 0.3f);
					}

					ChopScript.Chop(GetComponent<Choppable>(), Vector3.zero, Vector3.zero, null);
					LansaTor.SoundController.PlaySoundEffect("RipLimb", 1f, transform.position, 128);
				}
			}
        }


		if (!tiring)
		{
			// MoveTowards lands exactly on 1.35, so the equality check below does succeed and the
			// stretch sound pauses once the pool is full.
			jointFatigue = Mathf.MoveTowards(jointFatigue, 1.35f, Time.deltaTime);

			if (jointFatigue == 1.35f && stretchAudioSource != null && stretchAudioSource.isPlaying)
			{
				stretchAudioSource.Pause();
			}
		}

		bonusFatigue = false;
	}

	/// <summary>
	/// Takes fatigue off immediately and flags the next FixedUpdate to use the lower stretch
	/// threshold.
	/// </summary>
	public void AddBonusJointFatigue(float amt)
    {
		bonusFatigue = true;
		jointFatigue -= amt;
    }

	/// <summary>
	/// Called on each stretched step. It creates a looping stretch sound on first use, then raises
	/// the pitch as fatigue drains: fatigue 1.25 gives pitch 0.5 because Lerp clamps, fatigue 0.5
	/// gives 1.0, and fatigue 0 gives 1.5.
	/// </summary>
	void RunStretchAudio()
    {
		if (severJoint != null)
		{
			if (stretchAudioSource == null)
			{
				stretchAudioSource = gameObject.AddComponent<GvrAudioSource>();
				stretchAudioSource.dopplerLevel = 0.1f;
				stretchAudioSource.clip = LansaTor.SoundController.GetAudioClip("LimbStretch");
				stretchAudioSource.volume = 0.25f;
				stretchAudioSource.loop = true;
				stretchAudioSource.minDistance = 5f;

				stretchAudioSource.loop = true;


				stretchAudioSource.Play();
			}
		}
		else
        {
			if(stretchAudioSource != null)
				stretchAudioSource.Stop();
        }


		if (stretchAudioSource != null)
		{
			if(!stretchAudioSource.isPlaying)
				stretchAudioSource.Play();

			float percentFatigue = 1 - jointFatigue;

			stretchAudioSource.pitch = Mathf.Lerp(0.5f, 1.5f, percentFatigue);
		}
	}

	/// <summary>
	/// The drag Awake reads before Sever changes it to 1.
	/// </summary>
	public float defaultDrag { get; set; }

	protected virtual void Awake()
	{
		rigidbody = GetComponent<Rigidbody>();

		owner = GetComponentInParent<Enemy>();

		defaultDrag = rigidbody.drag;

		// A random per-limb colour.
		debugColor = new Color(Random.value, Random.value, Random.value);

		if (severJoint == null)
			severJoint = GetComponent<Joint>();

		if (collider == null)
			collider = GetComponentInChildren<Collider>();
	}

	/// <summary>
	/// Runs only on the first call; later calls do nothing.
	/// </summary>
	public virtual void Sever(GameObject weapon)
	{
		if (!IsSevered)
		{
			if (deadBodyPusher != null)
			{
				deadBodyPusher.gameObject.SetActive(false);
			}


			owner.Stun(1f);



			IsSevered = true;


			// Scores only for a non-head limb on a living owner whose parent is still attached, so
			// each cut chain scores once.
			if (!isHead && !owner.dead)
			{
				if (parentLimb == null || !parentLimb.IsSevered)
					GameController.NotifyStyleAction(StyleAction.LimbSevered, transform.position);
			}

			CrowdController.Laugh(0.1f);



			

			rigidbody.drag = 1f;

			
			// Adds a Grabbable if none exists so the loose piece can be picked up; an existing one
			// keeps its own settings but is flagged as a grabbable limb.
			if(GetComponent<Grabbable>() == null)
            {
				var g = gameObject.AddComponent<Grabbable>();

				g.grabRigidbody = rigidbody;
				g.grabWobbly = true;
            }

			GetComponent<Grabbable>().isLimb = true;
			GetComponent<Grabbable>().isCurrentlyGrabbale = true;



			// Makes the loose limb a fist-type damager above speed 5, unless one is already
			// present.
			if(GetComponent<DamagerRigidbody>() == null)
            {
				var d = gameObject.AddComponent<DamagerRigidbody>();

				d.isDamaging = true;
				d.damageType = DamageType.Fist;
				d.minimumDamageVelocity = 5f;

				d.scaleDamage = 1f;
				d.bonusVelocity = 1f;
            }



			if (killOwnerOnSever)
			{
				if (isHead)
				{
					// Checked before Die so the decapitation style point is judged while the owner
					// is still alive.
					owner.CheckCleanDecapitationStylePoint();
				}

				owner.Die(weapon, DamageType.Blunt);
			}

			foreach (MonoBehaviour c in disableComponentsOnSever)
				c.enabled = false;
		}
	}

	public virtual void AddForce(Vector3 force, ForceMode forceMode = ForceMode.Force)
	{
		if (!IsSevered)
		{
			rigidbody.AddForce(force, forceMode);
		}
	}

	public virtual void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode forceMode = ForceMode.Force)
	{
		if (!IsSevered)
		{
			rigidbody.AddForceAtPosition(force, position, forceMode);
		}
	}

	/// <summary>
	/// Unlike AddForce, this moves even a severed limb. Force is divided by owner.scale, and 45%
	/// passes to each attached child in turn, so a grandchild gets about 20% before its own
	/// scaling.
	/// </summary>
	public virtual void Knock(Vector3 force, Vector3 position, ForceMode forceMode = ForceMode.Force)
	{
		if (rigidbody != null)
		{
			rigidbody.AddForceAtPosition(force / owner.scale, position, forceMode);



			if (!IsSevered)
			{
				foreach (SeverableLimb l in childLimbs)
					if (!l.IsSevered)
						l.Knock(force * 0.45f, position, forceMode);
			}
		}
	}

	/// <summary>
	/// Same cascade as the positional overload, but without the scale division or the rigidbody
	/// check.
	/// </summary>
	public virtual void Knock(Vector3 force, ForceMode forceMode = ForceMode.Force)
	{
		rigidbody.AddForce(force, forceMode);


		if (!IsSevered)
		{
			foreach (SeverableLimb l in childLimbs)
				if (!l.IsSevered)
					l.Knock(force * 0.45f, forceMode);
		}
	}


	public void AddRelativeTorque(Vector3 torque)
	{
		if (!IsSevered)
		{
			rigidbody.AddRelativeTorque(torque);
		}
	}

	/// <summary>
	/// Stores the impale joint and weapon for FixedUpdate and OnJointBreak. A choppable limb gets a
	/// finite break force so physics can tear it off; any other limb instead deals 20 stab damage
	/// through its DamageRelay setting. The impale point and the reversed direction are kept in
	/// local space for the later spurt.
	/// </summary>
	public void Impale(Vector3 impalePoint, Vector3 impaleDirection, Joint impaleJoint, DamagerRigidbody impaledTo, AITargetable responsibleEntity)
    {
		impaled = true;

		this.impaleJoint = impaleJoint;
		this.impaledTo = impaledTo;


		if (!IsSevered)
		{
			if (severJoint != null && GetComponent<Choppable>() != null && GetComponent<Choppable>().canBeChopped)
			{

				owner.Stun(1f);

				severJoint.breakForce = impaledJointBreakForce;
				severJoint.breakTorque = impaledJointBreakTorque;
			}
			else
			{
				owner.Damage(20, 1, null, DamageType.Stab, GetComponent<DamageRelay>().dontStunOnDamage, responsibleEntity);
			}
		}



		LansaTor.SoundController.PlaySoundEffect("ImpaleSound", 0.5f, impalePoint, 128);

		bloodSpurtPoint = transform.InverseTransformPoint(impalePoint);
		bloodSpurtDirection = transform.InverseTransformDirection(-impaleDirection);
	}

	/// <summary>
	/// Restores unbreakable joint limits and starts a 1.5 second blood spurt at the stored impale
	/// point.
	/// </summary>
	public void UnImpale()
	{
		impaled = false;


		impaleJoint = null;
		impaledTo = null;

		if (severJoint != null)
		{
			severJoint.breakForce = Mathf.Infinity;
			severJoint.breakTorque = Mathf.Infinity;
		}



		bloodSpurtTimeLeft = 1.5f;
		LansaTor.SoundController.PlaySoundEffect("UnImpaleSound", 0.5f, transform.TransformPoint(bloodSpurtPoint), 128);
		LansaTor.SoundController.PlaySoundEffect("BloodSquirt", 0.5f, transform.TransformPoint(bloodSpurtPoint), 128);

	}

	/// <summary>
	/// Unity calls this when a joint on this object breaks, which the finite limits from Impale
	/// allow; it passes impaledTo's GameObject as the chopping weapon.
	/// </summary>
	void OnJointBreak(float force)
    {
		if (GetComponent<Choppable>() != null && GetComponent<Choppable>().canBeChopped)
		{
			LansaTor.SoundController.PlaySoundEffect("RipLimb", 0.5f, transform.position, 128);
			ChopScript.Chop(GetComponent<Choppable>(), Vector3.zero, Vector3.zero, impaledTo.gameObject);
		}
	}
}
