/*
 * Plays the attached GvrAudioSource while the rigidbody moves fast above height zero, with pitch
 * and volume following speed, and fades it out otherwise.
 */
using UnityEngine;
using LansaTor;

public class VelocityBasedSound : MonoBehaviour {
	
	private GvrAudioSource audio;
	private Rigidbody rigidbody;
	
	public float velocityCutoff;
	public float velocityPitchScale;
	public float velocityVolumeScale;
	
	public Vector2 pitchRange;
	
	void Awake () {
		
		audio = GetComponent<GvrAudioSource>();
		rigidbody = GetComponent<Rigidbody>();
		
		audio.dopplerLevel = 0.05f;
		
		audio.minDistance = 5;
		audio.maxDistance = 250;
		
	}
	
	void Update () {
		
		// The cutoff is subtracted and then compared again, so with a cutoff of 2 the sound starts
		// above a speed of 4.
		float velocity = rigidbody.velocity.magnitude - velocityCutoff;
		
		if (velocity > velocityCutoff && transform.position.y > 0) {
			
			if (!audio.isPlaying) {
				
				audio.Play();
				
			}
			
			audio.pitch = Mathf.Clamp(Mathf.Lerp(audio.pitch, 0.5f + velocity * velocityPitchScale, Time.deltaTime * 5), 0f, 2.5f);
			
			audio.volume = Mathf.Clamp(velocity * velocityVolumeScale, 0, 0.5f);
			
		} else {
			
			if (audio.isPlaying) {
				
				// Volume falls by one per second, and the source stops once it reaches zero.
				audio.volume -= Time.deltaTime;
				
				audio.pitch = Mathf.Clamp(Mathf.Lerp(audio.pitch, 0.5f + velocity * velocityPitchScale, Time.deltaTime * 5), 0.2f, 2.5f);
				
				if (audio.volume <= 0) {
					
					audio.Stop();
					
				}
				
			}
			
		}
	}
}
