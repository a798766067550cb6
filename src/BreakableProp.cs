using System;
using LansaTor;
using UnityEngine;

public class BreakableProp : MonoBehaviour
{
	public GameObject brokenPrefab;

	public float health;

	public string soundEffectName;

	private void OnCollisionEnter(Collision col)
	{
		if (!string.IsNullOrEmpty(soundEffectName))
		{
			SoundController.PlaySoundEffect(soundEffectName);
		}
		// Damage scales with impact speed, so a light touch still chips away; health below zero,
		// not at zero, breaks the prop.
		health -= col.relativeVelocity.magnitude * GameController.ForceToDamageMultiplier;
		if (health < 0f && enabled)
		{
			// Destroy is deferred to the end of the frame, so the transform and col are still
			// readable below; disabling keeps a second collision in that frame from breaking it again.
			enabled = false;
			UnityEngine.Object.Destroy(gameObject);
			GameObject brokenProp = UnityEngine.Object.Instantiate(brokenPrefab, transform.position, transform.rotation);
			Rigidbody[] pieces = brokenProp.GetComponentsInChildren<Rigidbody>();
			foreach (Rigidbody rigidbody in pieces)
			{
				// Each piece gets a random share of up to a fifth of the impact speed, pushed out
				// from the first contact point.
				rigidbody.AddExplosionForce(col.relativeVelocity.magnitude * 0.2f * UnityEngine.Random.value, col.contacts[0].point, 100f, 0.2f, ForceMode.VelocityChange);
				UnityEngine.Object.Destroy(rigidbody.gameObject, UnityEngine.Random.Range(10f, 25f));
			}
			// The broken copy is removed after 30 s, after every piece's own 10–25 s timer has run
			// out.
			UnityEngine.Object.Destroy(brokenProp, 30f);
		}
	}
}
