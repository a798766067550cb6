// Stand-in for Unity's audio (AudioClip, AudioSource, AudioLowPassFilter): a silent clip of a given length; a source is "playing" for that long.
namespace UnityEngine {
	public class AudioClip : Object {
		public int samples;
		public int frequency = 44100;

		public float length {
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		/// <summary>
		/// channels and stream are dropped and the clip keeps no channel count, unlike Unity's
		/// AudioClip.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.frequency = frequency;
			return clip;
		}

		public bool GetData(float[] data, int offsetSamples) {
			System.Array.Clear(data, 0, data.Length);
			return true;
		}
	}

	// Playback clock shared by the audio sources: unscaled time, as audio ignores Time.timeScale.
	internal struct AudioPlayback {
		float startTime;
		float pausedAt;
		bool paused;
		bool playing;

		public bool IsPlaying(AudioClip clip, float pitch, bool loop) {
			if (!playing || paused)
				return false;
			if (loop || clip == null || pitch == 0f)
				return playing && clip != null;
			if (Elapsed(pitch) < clip.length)
				return true;
			playing = false;
			return false;
		}

		public float Elapsed(float pitch) {
			float now = paused ? pausedAt : Time.unscaledTime;
			return System.Math.Max(0f, now - startTime) * System.Math.Abs(pitch);
		}

		public int TimeSamples(AudioClip clip, float pitch, bool loop) {
			if (clip == null || !playing)
				return 0;
			int position = (int)(Elapsed(pitch) * clip.frequency);
			return loop && clip.samples > 0 ? position % clip.samples : System.Math.Min(position, System.Math.Max(0, clip.samples - 1));
		}

		public void Play(float delay) {
			startTime = Time.unscaledTime + delay;
			paused = false;
			playing = true;
		}

		public void Pause() {
			if (playing && !paused) {
				pausedAt = Time.unscaledTime;
				paused = true;
			}
		}

		public void Stop() {
			playing = false;
			paused = false;
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		internal AudioPlayback playback;

		public bool isPlaying {
			get { return playback.IsPlaying(clip, pitch, loop); }
		}

		public void Play() { playback.Play(0f); }
		public void Stop() { playback.Stop(); }
	}

	public class AudioLowPassFilter : Behaviour {
		public float cutoffFrequency = 5000f;
	}
}
