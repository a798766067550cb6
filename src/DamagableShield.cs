/*
 * Spreads a hit on a shield over its child chunks and counts how many break. A blunt hit also
 * damages every other attached chunk near the first contact point, scaled down with distance, and
 * the struck chunk then takes the full damage. Damage is cut by a third while a player holds the
 * shield through its Grabbable. Once the broken count exceeds the number of chunks, the holder's
 * owner is notified a single time.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamagableShield : MonoBehaviour {

    List<DamageableShieldChunk> chunks;
    bool haveNotifiedWielderOfMassiveDamage;
    /// <summary>
    /// Radius of blunt splash in world units; heavy hits double it to 7.5.
    /// </summary>
    float bluntAOE = 3.75f;
    int brokenChunks;

    void Awake()
    {
        chunks = new List<DamageableShieldChunk>();
        // Only chunks on active objects at Awake are collected. Detached chunks stay in the list
        // and are skipped through their detached flag.
        DamageableShieldChunk[] allChunks = GetComponentsInChildren<DamageableShieldChunk>();
        foreach(DamageableShieldChunk chunk in allChunks)
        {
            chunks.Add(chunk);
        }
    }

    public void Damage(Collision col, Vector3 velocity, Vector3 damage, DamageType damageType, bool isHeavy)
    {
        if (GetComponent<Grabbable>() != null)
        {
            if (GetComponent<Grabbable>().IsGrabbed)
            {
                if (GetComponent<Grabbable>().grabbedBy.isPlayer)
                {
                    // Scaling the damage vector scales its magnitude, which is what each chunk
                    // subtracts from its health.
                    damage *= 0.66f;
                }
            }
        }

        if (damageType == DamageType.Blunt)
        {
            float currentAOE = isHeavy ? bluntAOE * 2 : bluntAOE;
            foreach (DamageableShieldChunk chunk in chunks)
            {
                if (!chunk.detached && chunk.col != col.collider)
                {
                    // Distance is measured from the first contact point to the nearest point on
                    // the chunk's bounds, so the collision must carry at least one contact.
                    float distance = Vector3.Distance(chunk.col.ClosestPointOnBounds(col.contacts[0].point), col.contacts[0].point);
                    if (distance < currentAOE)
                    {
                        // Linear falloff capped at half damage: a chunk touching the contact takes
                        // 50%, one 1.875 away inside a 3.75 radius takes 25%, and one at the edge
                        // takes 0.
                        float damageScale = (1f - (distance / currentAOE)) * 0.5f;
                        bool broke = chunk.Damage(col, velocity, damage * damageScale);
                        if (broke)
                        {
                            brokenChunks++;
                        }
                    }
                }
            }
        }
        // The chunk that was actually struck takes the full damage for every damage type; the
        // splash loop above skipped it.
        DamageableShieldChunk colChunk = col.collider.GetComponent<DamageableShieldChunk>();
        if(colChunk != null)
        {
            bool broke = colChunk.Damage(col, velocity, damage);
            if (broke)
            {
                brokenChunks++;
            }
        }

        if (!haveNotifiedWielderOfMassiveDamage && brokenChunks > chunks.Count)
        {
            haveNotifiedWielderOfMassiveDamage = true;
            if (GetComponent<Grabbable>() != null)
            {
                if (GetComponent<Grabbable>().IsGrabbed)
                {
                    if (GetComponent<Grabbable>().grabbedBy.owner != null)
                    {
                        GetComponent<Grabbable>().grabbedBy.owner.NotifyMassiveShieldDamage();
                    }
                }
            }
        }
    }
}
