// Stand-in for Google VR's GvrAudioSource: keeps the settings; "playing" for the clip's length (no sound).
using UnityEngine;

public class GvrAudioSource : MonoBehaviour {
	public AudioClip clip;
	public float volume = 1f;
	public float pitch = 1f;
	public bool loop;
	public int priority = 128;
	public float dopplerLevel = 1f;
	public float minDistance = 1f;
	public float maxDistance = 500f;
	AudioPlayback playback;

	public bool isPlaying {
		get { return playback.IsPlaying(clip, pitch, loop); }
	}

	public int timeSamples {
		get { return playback.TimeSamples(clip, pitch, loop); }
	}

	public void Play() { playback.Play(0f); }
	public void PlayDelayed(float delay) { playback.Play(delay); }
	public void Pause() { playback.Pause(); }
	public void Stop() { playback.Stop(); }
}
