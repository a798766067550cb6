/*
 * Plays a footstep sound, and on hard landings a dust puff, when a collider first touches the
 * Ground layer; both are sized from impact speed times velocityToSizeM.
 */
using UnityEngine;

public class FootStepSound : MonoBehaviour {
	float lastFootstepTime;
	public float VelocityToSizeM {
		get {
			return velocityToSizeM;
		}
		set {
			velocityToSizeM = value;
		}
	}

	protected float velocityToSizeM = .002f;
	public string soundEffectName;
	public float dustPuffSizeMod = 1.0f;
	public float minVolumeToTrigger = 0.05f;

	protected void OnCollisionEnter (Collision col) {
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("Ground")) {
			// With the default 0.002, impact speed 200 gives 0.4: the sound plays at 0.4 and the
			// puff at size 0.8, since 0.8 exceeds 0.5. Speed 50 gives 0.1, which plays the sound
			// only.
			float volume = col.relativeVelocity.magnitude * velocityToSizeM;
			if (volume > minVolumeToTrigger) {
				float dustPuffSize = Mathf.Clamp (volume, 0, 1.0f);
				volume = Mathf.Clamp (volume, 0f, 0.5f);
				LansaTor.SoundController.PlaySoundEffect (soundEffectName, volume, transform.position, 230);

				if (dustPuffSize * dustPuffSizeMod * 2.0f > 0.5f)
					BloodController.CreateDustPuff (col.contacts [0].point, col.contacts [0].normal, dustPuffSize*2.0f * dustPuffSizeMod);
			}
		}
	}
}
