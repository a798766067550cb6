/*
 * This turns hits on one crab body part into damage, effects and sounds, passing them through the
 * part's shell chunks first. Damage converts impact force into a damage figure, drops weak hits
 * and immune damage types, and plays a sound for the type. It then lets each attached shell chunk
 * near the contact take part of the force, and damages the part itself only when the hit missed
 * every shell collider. DamageInternal lowers health, can forward the damage to the Crab, and
 * tears a jointed limb loose at negative health. Damage always returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrabDamageRelay : DamageRelay
{
	public bool damageOwner = false;
	public Crab ownerCrab;

    /// <summary>
    /// These are the shell chunks covering this part; detached ones are skipped.
    /// </summary>
    public List<DamageableShieldChunk> shellPieces;

    protected override void Start()
	{
		ownerCrab = GetComponentInParent<Crab>();
	}

	public override bool Damage (DamageType damageType, Vector3 relativeVelocity, Vector3 force, Vector3 pos, GameObject sender, Vector3 hitNormal, Collision collision, AITargetable responsibleEntity, bool isFloor = false)
	{
		bool isHeavy = false;
		if(sender.GetComponent<DamagerRigidbody>() != null && sender.GetComponent<DamagerRigidbody>().isHeavy)
		{
			isHeavy = true;
		}

		// Stab hits count for at least 25, so even light stabs pass the thresholds below.
		float newDamage = force.magnitude * GameController.ForceToDamageMultiplier;

		if(damageType == DamageType.Stab)
		{
            newDamage = Mathf.Max(25f, newDamage);
		}

		// Hits below 2 do nothing at all, with no effect or sound.
		if(newDamage < 2f)
		{
			return false;
		}

		bool imune = false;
		for(int j = 0; j < immuneToDamageTypes.Length; j++)
		{
			if(damageType == immuneToDamageTypes[j])
			imune = true;
		}
        if (imune)
        {
            return false;
        }

        if (newDamage * healthDamageMod > 5f && damageType != DamageType.Cut)
		{
			BloodController.CreateShieldImpact(pos, force, newDamage * healthDamageMod);
		}
        // Volume is damage divided by 15, then clamped: 6 damage with a modifier of 1 gives 0.4,
        // and anything from 12 up gives 0.8.
        float dmgVolume = Mathf.Clamp(newDamage * healthDamageMod * 0.06666667f, 0.1f, 0.8f);

		if(damageType == DamageType.Blunt)
		{
			LansaTor.SoundController.PlaySoundEffect("BluntBodyHit", dmgVolume, transform.position, 128);
		}
		else if (damageType == DamageType.Punch)
		{
			LansaTor.SoundController.PlaySoundEffect("PunchHard", dmgVolume, transform.position, 128);
		}
		else if(damageType == DamageType.Cut || damageType == DamageType.Arrow)
		{
			LansaTor.SoundController.PlaySoundEffect("SwordBodyHit", dmgVolume, transform.position, 128);
		}
				
		if(newDamage > 5f)
        {
            // A part held by the player takes only two thirds of the damage.
            if (GetComponent<Grabbable>() != null && GetComponent<Grabbable>().IsGrabbed && GetComponent<Grabbable>().grabbedBy.isPlayer)
            {
                newDamage *= 0.66f;
            }
            Collision relevantCollision = collision;
            bool eitherHitShield = false;
            bool shellCracked = false;
            bool defaultBody = true;
            // Chunks whose bounds lie within this distance of the first contact point share the
            // hit.
            float shieldHitMaxDistance = 1f;
            foreach (DamageableShieldChunk chunk in shellPieces)
            {
                if (chunk.detached)
                {
                    continue;
                }

                // A collision on any attached chunk's collider means the shell took the hit, so
                // the part's own health is spared.
                if (relevantCollision.collider == chunk.col)
                {
                    defaultBody = false;
                }

                // Reads the first contact, so this path needs a collision with at least one
                // contact whenever an attached chunk exists.
                float closestDistance = Vector3.Distance(chunk.col.ClosestPointOnBounds(relevantCollision.contacts[0].point), relevantCollision.contacts[0].point);
                if (closestDistance < shieldHitMaxDistance)
                {
                    eitherHitShield = true;
                    // The force passed to a chunk falls off with distance: a contact 0.4 from its
                    // bounds sends (1 - 0.4) x 0.5 = 0.3 of the force.
                    float shellDamMult = (1f - (closestDistance / shieldHitMaxDistance)) * 0.5f;
                    if (chunk.Damage(relevantCollision, relativeVelocity, force * shellDamMult))
                    {
                        //spurt blood
                        shellCracked = true;

                        if (newDamage * healthDamageMod > 10f)
                        {
                            // The spurt direction and point are stored in local space so they
                            // follow the part as it moves.
                            bloodSpurtDirection = transform.InverseTransformDirection(force);
                            bloodSpurtPoint = transform.InverseTransformPoint(pos);
                            bloodSpurtTimeLeft = 3f;
                        }
                    }

                }

            }
            if (eitherHitShield)
            {
                LansaTor.SoundController.PlaySoundEffect("CrabShellCrack", 0.4f, transform.position, 128);
            }
            if (defaultBody)
            {
				
                BloodController.SpawnBlood(pos, -relativeVelocity, relativeVelocity.magnitude * 0.66f, 0.2f, (int)(newDamage * 1.5f), 1f, Vector3.zero);
                BloodController.SpawnBlood(pos, relativeVelocity, relativeVelocity.magnitude * 0.2f, 0.2f, (int)(newDamage / 2f), 1f, Vector3.zero);
                DamageInternal(newDamage, sender);
                ownerCrab.SetExpressionSurprised();
                // Gibs replace any part whose health has dropped below zero, and every shell chunk
                // that is still attached is detached before the part is destroyed.
                if (health < 0f && gibHolderPrefab != null)
                {

					LansaTor.SoundController.PlaySoundEffect("CrabDismember", 0.5f, transform.position, 128);
                    //dismemberment!!!
                    if (gibHolderPrefab != null)
                    {

                        GibHolder holder = Instantiate(gibHolderPrefab, transform.position, transform.rotation);
                        holder.hitPoint = pos;
                        holder.hitForce = force;
                        foreach (DamageableShieldChunk chunk in shellPieces)
                        {
                            if (chunk != null)
                            {
                                if (!chunk.detached)
                                {
                                    chunk.Detach(force, collision, false);
                                }
                            }
                        }
                        Destroy(gameObject);

                    }
                }
            }
        }
		return false;
	}

    protected override void DamageInternal(float damage, GameObject sender)
    {
        Debug.Log(name + " damaged " + damage);
        health -= damage;
        if (damageOwner)
        {
            ownerCrab.Damage(damage);
			LansaTor.SoundController.PlaySoundEffect("CrabDamage", 0.4f, transform.position, 128);
        }
        // Severing needs a ConfigurableJoint; a part without one keeps losing health but stays
        // attached. Marking the child claw as severed stops its animation, and the part is
        // unparented and tracked for despawn.
        if (health < 0f && GetComponent<ConfigurableJoint>() != null)
        {
            ownerCrab.NotifyLimbSevered(this);

            if (GetComponentInChildren<CrabClaw>() != null)
            {
                GetComponentInChildren<CrabClaw>().severed = true;
            }
            Destroy(GetComponent<ConfigurableJoint>());
            transform.parent = null;
            gameObject.AddComponent<DespawnTracker>();
        }

    }
}
