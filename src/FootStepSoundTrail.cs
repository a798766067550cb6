/*
 * Adds dust puffs while ground contact continues, at most one each puffDelay seconds.
 */
using UnityEngine;

public class FootStepSoundTrail : FootStepSound {

	public float puffDelay;

	float lastPuffTime;

	void OnCollisionStay(Collision col) {

		if (Time.time - lastPuffTime > puffDelay) {

			// The timer resets even when the contact is not ground.
			lastPuffTime = Time.time;

			if (col.collider.gameObject.layer == LayerMask.NameToLayer ("Ground")) {
				float velocity = col.relativeVelocity.magnitude;
				float dustPuffSize = Mathf.Clamp (velocity * velocityToSizeM, 0, 1.0f);
				velocity = Mathf.Clamp (velocity * velocityToSizeM, 0f, 0.5f);

				if (dustPuffSize * dustPuffSizeMod * 3.0f > 0.25f) {
					// Picking a random contact spreads puffs across the surface.
					int selectedContact = Random.Range (0, col.contacts.Length);
					BloodController.CreateDustPuff (col.contacts [selectedContact].point, col.contacts [selectedContact].normal, dustPuffSize * 2.0f * dustPuffSizeMod);
				}
			}
		}
	}
}
