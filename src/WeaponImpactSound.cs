using UnityEngine;

/// <summary>
/// Marks a weapon body that clangs when struck: damagers treat a hit on it as weapon on weapon.
/// The clang grows with the impact speed.
/// </summary>
public class WeaponImpactSound : MonoBehaviour {
	public string soundName = "WeaponImpact";
	public float minimumVelocity = 5f;
	public float velocityToVolume = 0.02f;

	float lastSoundTime = -1f;

	void OnCollisionEnter(Collision collision) {
		float speed = collision.relativeVelocity.magnitude;
		// One clang per 0.1 s, so a blow touching several colliders sounds once.
		if (speed < minimumVelocity || Time.time - lastSoundTime < 0.1f)
			return;
		lastSoundTime = Time.time;
		Vector3 pos = collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
		LansaTor.SoundController.PlaySoundEffect(soundName, Mathf.Clamp(speed * velocityToVolume, 0.1f, 0.8f), pos, 128);
	}
}
