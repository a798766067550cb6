/*
 * Tracks the damage dealt by an arrow in flight. It counts each enemy it hurts once and reports a
 * style action when a second distinct enemy is hit. It also passes every collision on to its Arrow
 * so the flight can end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArrowDamagePoint : DamagerRigidbody
{
	public void ClearAverageVelocity()
	{
		// Removes samples from the front until one remains; with four samples, three are dropped.
		while (this.velocitySamples.Count > 1)
		{
			this.velocitySamples.RemoveAt(0);
		}
	}

	protected override void DoDamage(DamageRelay dr)
	{
		base.DoDamage(dr);
		if (dr != null && dr.owner != null && !this.enemiesDamaged.Contains(dr.owner))
		{
			this.enemiesDamaged.Add(dr.owner);
			this.damageCount++;
			// Fires exactly once, when the second distinct enemy is damaged; a third enemy does
			// not trigger it again.
			if (this.damageCount == 2)
			{
				GameController.NotifyStyleAction(StyleAction.ArrowEfficiency, base.transform.position);
			}
		}
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);
		// Runs after the base handling, so damage is still enabled during it; HitTarget then turns
		// damage off.
		this.arrow.HitTarget(collision);
	}

	public Arrow arrow;

	private int damageCount;

	private List<Enemy> enemiesDamaged = new List<Enemy>();
}
