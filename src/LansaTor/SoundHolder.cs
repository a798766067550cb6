using System.Collections.Generic;
using UnityEngine;

namespace LansaTor {
	/// <summary>
	/// A named bank of sounds, looked up by sound name.
	/// </summary>
	[System.Serializable]
	public class SoundHolder {
		public string name;
		public List<SoundInfo> sounds = new List<SoundInfo>();

		/// <summary>
		/// Adds each name with half a second of silence at 44.1 kHz in place of its recording.
		/// </summary>
		public SoundHolder Add(params string[] soundNames) {
			foreach (string soundName in soundNames) {
				sounds.Add(new SoundInfo { name = soundName, clips = new[] { AudioClip.Create(soundName, 22050, 1, 44100, false) } });
			}
			return this;
		}

		public SoundInfo Find(string soundName) {
			return sounds.Find(s => s.name == soundName);
		}
	}
}
