using System.Collections.Generic;
using UnityEngine;

namespace LansaTor {
	/// <summary>
	/// Plays named sounds from the game's banks, each on its own GvrAudioSource at the given
	/// position; a source is removed once it has finished.
	/// </summary>
	public static class SoundController {
		/// <summary>
		/// Source settings shared by a group of sounds. Priority runs 0 (most important) to 256.
		/// </summary>
		public class LayerAudioSettings {
			public int priority = 128;
			public float dopplerLevel = 1f;

			// The player's own hand and weapon sounds move with the hand, so they get no Doppler shift.
			public static readonly LayerAudioSettings Weapons = new LayerAudioSettings { priority = 64, dopplerLevel = 0f };
		}

		static readonly LayerAudioSettings Default = new LayerAudioSettings();

		public static readonly SoundHolder EffectSounds = new SoundHolder { name = "EffectSounds" }.Add(
			"ArenaDoorOpen", "ArmorShatter", "ArmorShatterLeather", "ArmorShatterSmall", "ArmorShatterSpecial", "ArrowThrowAlert",
			"BassDrop", "BloodDrop", "BloodGush", "BloodSquirt", "BloodSquirtSmall", "BluntBodyHit", "ButtonClick", "CellFloorOpen",
			"ChainTingle", "ClawExtend", "ClawRetract", "CrabClawClick", "CrabDamage", "CrabDismember", "CrabShellCrack",
			"CrossbowFire", "CrossbowLoad", "CutLimb", "DoorBreak", "DoorLockOpen", "ElevatorOut", "FootStep", "GateLowerFinish", "GongHard",
			"GongMed", "GongSoft", "GrabRigid", "GrabWobbly", "GrappleClick", "GrappleLaunch", "HandCloseSqueeze",
			"HandKnucklesCrack", "HandOpenRelease", "HeartBeat", "HelmetRipPop", "ImpaleSound", "LeverIn", "LimbStretch",
			"PunchHard", "RipLimb", "RockImpact", "SeagullSpeak", "SeagullSplat", "SeverLimb", "ShieldChunkBreak",
			"ShieldImpactHard", "ShieldImpactSoft", "ShootArrow", "SwordBodyHit", "UnImpaleSound", "WeaponDisappearPuff", "WeaponImpact");
		public static readonly SoundHolder CrowdSounds = new SoundHolder { name = "CrowdSounds" }.Add(
			"Boo", "Cheer", "Laugh", "Mumble", "MumbleExcited", "Whisper");
		// The emperor's lines are named by the cutscene parts; whoever writes a part adds its line here.
		public static readonly SoundHolder EmperorSounds = new SoundHolder { name = "EmperorSounds" };
		public static readonly SoundHolder UISounds = new SoundHolder { name = "UISounds" }.Add(
			"FanfareStatCount", "FanfareTitlePopin", "FanfareVictoryPopin", "ScrollUnfurl");
		// The gladiators' voice lines, for Voice.soundHolder.
		public static readonly SoundHolder VoiceSounds = new SoundHolder { name = "VoiceSounds" }.Add(
			"BehindYouWarning", "Death", "Effort", "EffortAnticipation", "FriendDied", "HurtPlayer", "Insult",
			"InsultPlayerCheated", "Pain", "RangedWarningBow", "RangedWarningKnife", "Rap", "Rap2", "Salute",
			"ACHILLES_ARMOR1", "ACHILLES_ARMOR2", "ACHILLES_ARMOR3", "ACHILLES_ARMOR4", "ACHILLES_PARRY", "ACHILLES_SHIELD1",
			"BADGERMANCER_BITE", "BADGERMANCER_INSULT", "BERSERKER_HELMET1", "BERSERKER_HELMET2", "BERSERKER_SALUTE",
			"BERSERKER_WEAPON1", "BERSERKER_WEAPON2", "CRABJOCKEY_CRABDIED", "CRABJOCKEY_GRABBED", "CRABJOCKEY_HELMET",
			"FENCER_DAMAGE1", "FENCER_PARRY1", "FENCER_PARRY2", "FENCER_PARRY3", "FENCER_PARRY4", "FENCER_RIPOSTE1",
			"FENCER_RIPOSTE2", "FENCER_RIPOSTE3", "GENERAL_FRIENDLYFIRE1", "GENERAL_FRIENDLYFIRE2", "GENERAL_STRATEGY",
			"GIANT_MITCHTHROWN", "GOLIATH_HELMET", "GOLIATH_LEAP", "GOLIATH_SPIN", "MITCH_LIMBRIP1", "MITCH_LIMBRIP2",
			"MITCH_LIMBRIP3", "MITCH_THROWN");

		static readonly List<GvrAudioSource> playing = new List<GvrAudioSource>();

		/// <summary>
		/// Without a position the sound plays at the listener, at full volume.
		/// </summary>
		public static GvrAudioSource PlaySoundEffect(string name) {
			Camera listener = Camera.main;
			return PlaySoundEffect(name, 1f, listener != null ? listener.transform.position : Vector3.zero);
		}

		public static GvrAudioSource PlaySoundEffect(string name, float volume, Vector3 position, int priority = 128) {
			return Play(EffectSounds, name, volume, position, 1f, priority, Default.dopplerLevel, 0f);
		}

		public static GvrAudioSource PlaySoundEffect(string name, float volume, Vector3 position, LayerAudioSettings settings) {
			return Play(EffectSounds, name, volume, position, 1f, settings.priority, settings.dopplerLevel, 0f);
		}

		public static GvrAudioSource PlaySoundEffect(SoundHolder holder, string name, float volume, Vector3 position, float pitch = 1f) {
			return Play(holder, name, volume, position, pitch, Default.priority, Default.dopplerLevel, 0f);
		}

		public static GvrAudioSource PlaySoundEffectDelayed(string name, float volume, Vector3 position, float delay) {
			return Play(EffectSounds, name, volume, position, 1f, Default.priority, Default.dopplerLevel, delay);
		}

		public static AudioClip GetAudioClip(string name) {
			return GetAudioClip(EffectSounds, name);
		}

		/// <summary>
		/// Null when the bank has no such sound.
		/// </summary>
		public static AudioClip GetAudioClip(SoundHolder holder, string name) {
			SoundInfo info = GetSoundInfo(holder, name);
			if (info == null || info.clips == null || info.clips.Length == 0)
				return null;
			return info.clips[Random.Range(0, info.clips.Length)];
		}

		public static SoundInfo GetSoundInfo(SoundHolder holder, string name) {
			return holder == null ? null : holder.Find(name);
		}

		/// <summary>
		/// A sound missing from its bank is logged and comes back as a silent source, so callers can
		/// always use the result.
		/// </summary>
		static GvrAudioSource Play(SoundHolder holder, string name, float volume, Vector3 position, float pitch, int priority, float dopplerLevel, float delay) {
			RemoveFinished();
			GameObject go = new GameObject("Sound " + name);
			go.transform.position = position;
			GvrAudioSource source = go.AddComponent<GvrAudioSource>();
			source.clip = GetAudioClip(holder, name);
			source.volume = volume;
			source.pitch = pitch;
			source.priority = priority;
			source.dopplerLevel = dopplerLevel;
			if (source.clip == null) {
				Debug.LogWarning("No sound named " + name + " in " + (holder == null ? "no bank" : holder.name));
			} else if (delay > 0f) {
				source.PlayDelayed(delay);
			} else {
				source.Play();
			}
			playing.Add(source);
			return source;
		}

		static void RemoveFinished() {
			for (int i = playing.Count - 1; i >= 0; i--) {
				if (playing[i] == null) {
					playing.RemoveAt(i);
				} else if (!playing[i].isPlaying) {
					Object.Destroy(playing[i].gameObject);
					playing.RemoveAt(i);
				}
			}
		}
	}
}
