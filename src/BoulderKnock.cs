/*
 * Pushes a boulder when it is struck by a heavy damager or by a blunt weapon a player is wielding,
 * adding an impact effect and sound for hard hits.
 */
using UnityEngine;

public class BoulderKnock : MonoBehaviour
{
	private void OnCollisionEnter(Collision col)
	{
		if (col.collider.GetComponent<DamagerRigidbody>() != null)
		{
			DamagerRigidbody damager = col.collider.GetComponent<DamagerRigidbody>();
			if (damager.isHeavy || (damager.damageType == DamageType.Blunt && damager.weaponBase != null && damager.weaponBase.wieldedByPlayer))
			{
				// Only impulses above 100 produce the effect and sound; weaker hits still push the
				// boulder.
				if (col.impulse.magnitude > 100f)
				{
					BloodController.CreateShieldImpact(col.contacts[0].point, col.relativeVelocity, 30f);
					LansaTor.SoundController.PlaySoundEffect("RockImpact", 0.5f, base.transform.position, 128);
				}
				// The push is the impulse magnitude times impulseM along the relative velocity; an
				// impulse of 150 with impulseM 0.5 gives 75.
				base.GetComponent<Rigidbody>().AddForce(col.impulse.magnitude * col.relativeVelocity.normalized * this.impulseM, ForceMode.Impulse);
			}
		}
	}

	public float impulseM;
}
