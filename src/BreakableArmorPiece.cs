/*
 * Armor made of shield chunks. Damage is shared with the chunks near the contact point. On detach
 * the armor leaves its wearer, drops all remaining chunks, plays a sound for its shatter type and
 * destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BreakableArmorPiece : ArmorPiece
{
	protected override void Start()
	{
		base.Start();
		// Collects the chunks present at start; chunks added later are not included.
		this.chunks = new List<DamageableShieldChunk>();
		foreach (DamageableShieldChunk damageableShieldChunk in base.GetComponentsInChildren<DamageableShieldChunk>())
		{
			this.chunks.Add(damageableShieldChunk);
		}
	}

	protected override bool DamageInternal(Vector3 pos, Vector3 force, float amount, Collision collision, DamageType damageType)
	{
		// Chunks within 1.5 units of the first contact point get (1 - d/1.5) × 0.5 of the force.
		// At d = 0 that is 0.5, at 0.75 it is 0.25, and at 1.5 or more there is none. A collision
		// with at least one contact is required.
		float shareRadius = 1.5f;
		foreach (DamageableShieldChunk damageableShieldChunk in this.chunks)
		{
			if (!damageableShieldChunk.detached)
			{
				float distance = Vector3.Distance(damageableShieldChunk.col.ClosestPoint(collision.contacts[0].point), collision.contacts[0].point);
				if (distance < shareRadius)
				{
					float share = (1f - distance / shareRadius) * 0.5f;
					damageableShieldChunk.Damage(collision, force, force * share);
				}
			}
		}
		return base.DamageInternal(pos, force, amount, collision, damageType);
	}

	public override void Detach(Vector3 pos, Vector3 force, Collision collision)
	{
		// Guards the detach so it happens only once.
		if (!this.detached)
		{
			base.transform.parent = null;
			this.detached = true;
			if (this.armoredTo != null)
			{
				// The style action is reported only if the wearer is still alive; the wearer then
				// loses its reference to this piece.
				if (!this.armoredTo.owner.dead)
				{
					GameController.NotifyStyleAction(StyleAction.UndressOpponent, base.transform.position);
				}
				this.armoredTo.armorPiece = null;
			}
			this.armoredTo = null;
			foreach (DamageableShieldChunk damageableShieldChunk in this.chunks)
			{
				// Chunks are checked for null because any of them may have been destroyed already.
				if (damageableShieldChunk != null && !damageableShieldChunk.detached)
				{
					damageableShieldChunk.Detach(force, collision, false);
				}
			}
			if (this.shatterSound == ArmorPiece.ShatterSound.Special)
			{
				LansaTor.SoundController.PlaySoundEffect("ArmorShatterSpecial", 0.85f, base.transform.position, 128);
			}
			else if (this.shatterSound == ArmorPiece.ShatterSound.Small)
			{
				LansaTor.SoundController.PlaySoundEffect("ArmorShatterSmall", 0.65f, base.transform.position, 128);
			}
			else if (this.shatterSound == ArmorPiece.ShatterSound.Normal)
			{
				LansaTor.SoundController.PlaySoundEffect("ArmorShatter", 0.75f, base.transform.position, 128);
			}
			else if (this.shatterSound == ArmorPiece.ShatterSound.Leather)
			{
				LansaTor.SoundController.PlaySoundEffect("ArmorShatterLeather", 0.65f, base.transform.position, 128);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private List<DamageableShieldChunk> chunks;
}
