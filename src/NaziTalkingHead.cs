/*
 * Animates a crowd head procedurally. The eyes track a focus transform with random twitch and
 * skew, and a coroutine blinks the eyelids. Each frame, Update moves the head and jaw in one of
 * three modes: talking, laughing or idle. Mumble, Cheer, Boo, Laugh and AnimateTalk set the
 * isTalking and isLaughing flags, and most of them play a crowd clip on the GvrAudioSource and set
 * talkTime or laughTime. Update counts those timers down and then calls Idle, which clears both
 * flags and picks a new focus. The throw methods run coroutines that swing the right shoulder and
 * launch a spawned coin or weapon.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// Used to animate the face of a talking head.
/// </summary>
public class NaziTalkingHead : MonoBehaviour
{
	public Transform jaw;
	public Transform head;
	/// <summary>
	/// Up vector passed to every head LookRotation in Update.
	/// </summary>
	public Vector3 lookRotationAxis = Vector3.up;
	/// <summary>
	/// Euler angles in degrees added to the head's computed look rotation in all three Update
	/// branches.
	/// </summary>
	public Vector3 lookRotationFix;
	public Transform leftEye;
	public Transform rightEye;
	public Transform leftEyelidBone;
	public Transform rightEyelidBone;

	/// <summary>
	/// Offset shared by both eyes' look targets. Update re-rolls it each time eyeTwitchDelay drops
	/// below zero.
	/// </summary>
	Vector3 eyeTwitchOffset;
	/// <summary>
	/// Per-eye offsets that grow sideways each frame while the matching twitch flag is set, and
	/// reset to zero at each re-roll.
	/// </summary>
	Vector3 leftEyeTwitchOffset;
	Vector3 rightEyeTwitchOffset;
	float eyeTwitchDelay;
	bool leftEyeTwitch;
	bool rightEyeTwitch;
	/// <summary>
	/// Fixed per-head eye offsets. Start sets each one with a 10% chance, otherwise they stay zero.
	/// </summary>
	Vector3 rightEyeSkew;
	Vector3 leftEyeSkew;
	/// <summary>
	/// Idle jaw wander: time until the next random target, the lerp speed, and the target offset
	/// from defaultJawLocalPos.
	/// </summary>
	float jawMoveDelay;
	float jawMoveSpeed;
	Vector3 jawMoveOffset;

	//Headsize
	public Transform jawBoneScaling;

	//Appearance
	public Renderer[] hairs;
	public Renderer[] eyebrows;
	public GameObject[] teeths;
	public Renderer[] beards;
	public Material hairMaterial;

	//Test
	public bool testThrow;

	//Full states
	public bool wasHit;
	public bool isMainHead;
	public bool isTalking;
	public bool isLaughing;
	/// <summary>
	/// Seconds until the talking branch of Update calls Idle. At zero or below, no countdown runs.
	/// </summary>
	public float talkTime;
	float laughTime;
	public float jawMovementMultiplier = 1;

	/// <summary>
	/// Amplitude of the vertical head bob while laughing.
	/// </summary>
	public float laughOffset = 3;

	public Color[] hairColors;

	GvrAudioSource audioSource;

	float focusSwitchDelay = 0.2f;
	Transform focusTransform;

	/// <summary>
	/// Random phase added to Time.time, so heads using noise or sine motion don't move in step.
	/// </summary>
	float timeOffset;

	/// <summary>
	/// Negative value, so multiplying it by Vector3.up lowers the jaw. Every jaw formula scales it
	/// by a 0–1 amount.
	/// </summary>
	public float maxJawOffset = -0.08f;

	/// <summary>
	/// Talk
	/// </summary>
	public void AnimateTalk ()
	{
		
		// Sets no timer, so talking lasts until Idle runs or a talkTime left from an earlier call
		// runs out.
		isLaughing = false;
		isTalking = true;
	}

	/// <summary>
	/// Laughing and stuffs.
	/// </summary>
	public void Laugh ()
	{
		if (isLaughing == false) {
			
			isLaughing = true;
			isTalking = false;
			// The main head gets no clip. Its laughTime is whatever the caller set, for example 1
			// from Laugh(bool).
			if (audioSource != null && isMainHead == false) {
				audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "Laugh");
				audioSource.pitch = UnityEngine.Random.Range (1.05f, 1.45f);
				audioSource.Play ();
				audioSource.volume = 0.65f;
				// Duration scaled by pitch, for example a 2 s clip at pitch 1.25 gives laughTime
				// 1.6 s.
				laughTime = audioSource.clip.length *(1 / audioSource.pitch);
			}
		}
		
	}

	/// <summary>
	/// Cheering.
	/// </summary>
	public void Cheer ()
	{
		// Ignored while laughing. Otherwise this enters talk mode, timed through talkTime rather
		// than laughTime.
		if (isLaughing == false) {
			
			isLaughing = false;
			isTalking = true;
			if (audioSource != null) {
				audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "Cheer");
				audioSource.pitch = UnityEngine.Random.Range (0.95f, 1.1f);
				audioSource.Play ();
				audioSource.volume = 0.45f;
				talkTime = audioSource.clip.length *(1 / audioSource.pitch);
			}
		}
		
	}

	/// <summary>
	/// Started only for non-main heads in Start. The first blink comes within 1 s. Each blink
	/// rotates both lids to 30° and back at a per-head speed of 100–1000 degrees per second, so at
	/// 500 a full blink takes about 0.12 s. Blinks then repeat every 1–7.5 s.
	/// </summary>
	IEnumerator BlinkCoroutine ()
	{
		float blinkDelay = UnityEngine.Random.value;
		float blinkRotationAmount = 30;
		float blinkSpeed = UnityEngine.Random.Range (100f, 1000f);
		while (true) {
			
			while (blinkDelay > 0) {
				blinkDelay -= Time.deltaTime;
				yield return null;
			}

			float blinkAmount = 0;

			while (blinkAmount < blinkRotationAmount) {
				leftEyelidBone.localRotation = Quaternion.Euler (0, 0, blinkAmount);
				rightEyelidBone.localRotation = Quaternion.Euler (0, 0, blinkAmount);
				blinkAmount += Time.deltaTime * blinkSpeed;
				yield return null;
			}

			while (blinkAmount > 0) {
				leftEyelidBone.localRotation = Quaternion.Euler (0, 0, blinkAmount);
				rightEyelidBone.localRotation = Quaternion.Euler (0, 0, blinkAmount);
				blinkAmount -= Time.deltaTime * blinkSpeed;
				yield return null;
			}
			// The reopening loop can overshoot below zero, so both lids are snapped back to rest.
			leftEyelidBone.localRotation = rightEyelidBone.localRotation = Quaternion.identity;
			blinkDelay = UnityEngine.Random.Range (1f, 7.5f);
		}
	}

	public void Boo ()
	{
		if (isLaughing == false) {
			
			isLaughing = false;
			isTalking = true;
			if (audioSource != null) {
				audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "Boo");
				audioSource.pitch = UnityEngine.Random.Range (0.95f, 1.1f);
				audioSource.Play ();
				audioSource.volume = 0.45f;
				talkTime = audioSource.clip.length * (1 / audioSource.pitch);
			}
		}
	}

	/// <summary>
	/// Points the head at the player and presets laughTime to 1, which Laugh() overwrites only when
	/// it plays a clip. With delay set, Laugh is invoked by name after 0.05–1 s.
	/// </summary>
	public void Laugh (bool delay)
	{
		focusTransform = GameController.PlayerHead;
		laughTime = 1;
		if (delay) {
			Invoke ("Laugh", UnityEngine.Random.Range (0.05f, 1f));
		} else {
			Laugh ();
		}
	}

	public void ThrowCoinAt (Transform target)
	{
		// isThrowing allows one throw at a time. The coroutine clears it after the arm returns.
		if (isThrowing == false) {
			isThrowing = true;
			StartCoroutine (ThrowCoin (target));
		}
	}

	public void ThrowArrowAt (Transform target)
	{
		if (isThrowing == false) {
			isThrowing = true;
			StartCoroutine (ThrowWeapon (target,WeaponType.Arrow));
			LansaTor.SoundController.PlaySoundEffect ("ArrowThrowAlert", 0.6f, transform.position);
		}
	}

	/// <summary>
	/// Unlike the arrow and knife variants, this plays no alert sound.
	/// </summary>
	public void ThrowWeaponAt (Transform target, WeaponType type,bool boo = false)
	{
		if (isThrowing == false) {
			isThrowing = true;
			StartCoroutine (ThrowWeapon (target,type));
		}
	}

	public void ThrowKnifeAt (Transform target)
	{
		if (isThrowing == false) {
			isThrowing = true;
			StartCoroutine (ThrowWeapon (target,WeaponType.ThrowingKnife));
			LansaTor.SoundController.PlaySoundEffect ("ArrowThrowAlert", 0.6f, transform.position);
		}
	}

	/// <summary>
	/// Spawns the weapon held kinematically at the throw point. The shoulder winds back to -90°,
	/// swings forward at double speed to 0, then releases, follows through to +90° and returns to
	/// 0. On release each body gets the offset to the target times aimMod, plus upward speed of
	/// 0.55 times the distance. For example, a target 10 m away with aimMod 1 gives 10 m/s toward
	/// it and 5.5 m/s up.
	/// </summary>
	IEnumerator ThrowWeapon (Transform throwAt , WeaponType weaponType)
	{
		var weapon = Instantiate (prefabHolder.GetWeaponPrefab (weaponType), throwSpawnTransform.position, Quaternion.identity);
		var grabRigidbody = weapon.GetComponent<WeaponBase> ().grabbable.grabRigidbody;
		var originalParent = grabRigidbody.transform.parent;
		grabRigidbody.isKinematic = true;
		// Parenting to the spawn point makes the weapon follow the swinging arm.
		grabRigidbody.transform.parent = throwSpawnTransform;
		float rot = 0;
		var speedMod = UnityEngine.Random.Range (2.8f, 5f);
		do {
			rightShoulderTransform.Rotate (Vector3.up, -90 * Time.deltaTime * speedMod, Space.World);
			rot -= 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot > -90);
		do {
			rightShoulderTransform.Rotate (Vector3.up, 90 * Time.deltaTime * 2 * speedMod, Space.World);
			rot += 90 * Time.deltaTime * 2 * speedMod;
			yield return null;
		} while (rot < 0);
		// The original parent is restored before physics is re-enabled, so the weapon flies free.
		grabRigidbody.transform.parent = originalParent;
		grabRigidbody.isKinematic = false;
		var aimMod = UnityEngine.Random.Range (0.8f, 1.75f);
		// Every child rigidbody gets the same launch formula, so a multi-body weapon leaves
		// together. Spin is applied only to the grab body.
		foreach (var body in weapon.GetComponentsInChildren<Rigidbody>()) {
			body.velocity = (throwAt.position - body.transform.position) * aimMod + Vector3.up * (throwAt.position - body.transform.position).magnitude * 0.55f;
		}
		grabRigidbody.angularVelocity = UnityEngine.Random.insideUnitSphere * 180;
		do {
			rightShoulderTransform.Rotate (Vector3.up, 90 * Time.deltaTime * speedMod, Space.World);
			rot += 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot < 90);
		do {
			rightShoulderTransform.Rotate (Vector3.up, -90 * Time.deltaTime * speedMod, Space.World);
			rot -= 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot > 0);
		isThrowing = false;
		yield return null;
	}


	/// <summary>
	/// Same arm motion as ThrowWeapon, but the coin's velocity aims 15 units ahead along the
	/// target's forward direction, with upward speed of 0.35 times the distance.
	/// </summary>
	IEnumerator ThrowCoin (Transform throwAt)
	{
		if (throwSpawnTransform == null) {
			yield break;
		}
		var coin = Instantiate (prefabHolder.coin, throwSpawnTransform.position, Quaternion.identity);
		coin.GetComponent<Rigidbody> ().isKinematic = true;
		coin.transform.parent = throwSpawnTransform;
		float rot = 0;
		var speedMod = UnityEngine.Random.Range (2.8f, 5f);
		do {
			rightShoulderTransform.Rotate (Vector3.up, -90 * Time.deltaTime * speedMod, Space.World);
			rot -= 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot > -90);
		do {
			rightShoulderTransform.Rotate (Vector3.up, 90 * Time.deltaTime * 2 * speedMod, Space.World);
			rot += 90 * Time.deltaTime * 2 * speedMod;
			yield return null;
		} while (rot < 0);
		coin.transform.parent = null;
		coin.GetComponent<Rigidbody> ().isKinematic = false;
		coin.GetComponent<Rigidbody> ().velocity = throwAt.position + throwAt.forward * 15 - coin.transform.position + Vector3.up * (throwAt.position - coin.transform.position).magnitude * 0.35f;
		coin.GetComponent<Rigidbody> ().angularVelocity = UnityEngine.Random.insideUnitSphere * 180;
		do {
			rightShoulderTransform.Rotate (Vector3.up, 90 * Time.deltaTime * speedMod, Space.World);
			rot += 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot < 90);
		do {
			rightShoulderTransform.Rotate (Vector3.up, -90 * Time.deltaTime * speedMod, Space.World);
			rot -= 90 * Time.deltaTime * speedMod;
			yield return null;
		} while (rot > 0);
		isThrowing = false; 
		yield return null;
	}

	/// <summary>
	/// Ignored while talking or laughing. The head does not turn to face itself. An excited mumble
	/// uses its own clip. Otherwise there is a 90% plain mumble and a 10% whisper at very low
	/// volume. talkTime is set to the clip length divided by pitch.
	/// </summary>
	public void Mumble (Transform mumbleAt, bool excited = false)
	{
		if (isLaughing == false && isTalking == false) {
			if (mumbleAt != transform) {
				focusTransform = mumbleAt;
			}

			isTalking = true;
			if (audioSource != null) {
				if (excited) {
					audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "MumbleExcited");
					audioSource.volume = 0.3f;
				} else {
					if (UnityEngine.Random.value < 0.9f) {
						audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "Mumble");
						audioSource.volume = 0.25f;
					} else {
						audioSource.clip = LansaTor.SoundController.GetAudioClip (LansaTor.SoundController.CrowdSounds, "Whisper");
						audioSource.volume = 0.003f;
					}
				}
				audioSource.pitch = UnityEngine.Random.Range (0.8f, 1.4f);
				audioSource.Play ();
				talkTime = audioSource.clip.length *(1 / audioSource.pitch);
			}
		}
	}

	/// <summary>
	/// The main head returns to watching the player, and other heads pick a random head.
	/// </summary>
	public void Idle ()
	{
		isLaughing = isTalking = false;
		if (isMainHead) {
			focusTransform = GameController.PlayerHead;
		} else {
			focusTransform = GameController.RandomHeadTransform;
		}
	}

	/// <summary>
	/// Captured in Start, so the head and jaw are pulled back toward their starting placement.
	/// </summary>
	Vector3 basePos;
	Vector3 defaultJawPos;
	Vector3 defaultJawLocalPos;

	//Weapon Shit

	public PrefabHolder prefabHolder;

	public Transform throwSpawnTransform;
	public bool isThrowing;

	public Transform rightShoulderTransform;

	void Start ()
	{
		// Jaw rest positions are recorded before any animation moves the jaw.
		defaultJawPos = jaw.transform.position;
		defaultJawLocalPos = jaw.transform.localPosition;
		if (isMainHead == false) {
			// The range is -1 to hairs.Length-1, where -1 leaves every hair off. Each hair style
			// has the same chance as having none.
			int hairLot = UnityEngine.Random.Range (-1, hairs.Length);
			// One material instance per head, shared by its hair, eyebrows and beards, so they all
			// get the same color.
			Material material = new Material (hairMaterial);
			StartCoroutine (BlinkCoroutine ());
			if (hairColors.Length > 0) {
				Color color1 = hairColors [UnityEngine.Random.Range (0, hairColors.Length)];
				Color color2 = hairColors [UnityEngine.Random.Range (0, hairColors.Length)];
				// The color is a random blend between two random palette entries.
				material.color = Color.Lerp (color1, color2, UnityEngine.Random.value);
			}
			if (hairLot >= 0) {
				hairs [hairLot].gameObject.SetActive (true);
				hairs [hairLot].sharedMaterial = material;
			}
			jawBoneScaling.transform.localScale = new Vector3 (UnityEngine.Random.Range (0.65f, 1.35f), UnityEngine.Random.Range (0.65f, 1.35f), UnityEngine.Random.Range (0.65f, 1.35f));

			foreach (var item in eyebrows) {
				item.sharedMaterial = material;
			}

			// One random threshold per head, so some heads get most beards and others almost none.
			var beardChance = UnityEngine.Random.value;
			foreach (var item in beards) {
				if (UnityEngine.Random.value < beardChance) {
					item.gameObject.SetActive (true);
					item.sharedMaterial = material;
				}
			}

			foreach (var item in teeths) {
				// Each tooth object is hidden with a 20% chance.
				if (UnityEngine.Random.value < 0.2f) {
					item.gameObject.SetActive (false);
				}
			}

			if (UnityEngine.Random.value < 0.1f) {
				leftEyeTwitch = true;
			}

			if (UnityEngine.Random.value < 0.1f) {
				rightEyeTwitch = true;
			}

			if (UnityEngine.Random.value < 0.1f) {
				rightEyeSkew = UnityEngine.Random.insideUnitSphere * 50f;
			}

			if (UnityEngine.Random.value < 0.1f) {
				leftEyeSkew = UnityEngine.Random.insideUnitSphere * 50f;
			}
		}

		focusTransform = GameController.PlayerHead;

		basePos = head.position;

		timeOffset = UnityEngine.Random.Range (0f, 360f);

		audioSource = GetComponent<GvrAudioSource> ();
	}

	/// <summary>
	/// Window of 250 samples, read from the clip at the current playback position to measure
	/// loudness.
	/// </summary>
	float[] samples = new float[250];

	void Update ()
	{
		// Inspector toggle that fires a single test coin throw at the main camera.
		if (testThrow) {
			testThrow = false;
			ThrowCoinAt (Camera.main.transform);
		}

		// Falls back to the player head, or to the parent when there is no game controller or
		// player head.
		if (focusTransform == null) {
			if (GameController.instance != null && GameController.PlayerHead != null) {
				focusTransform = GameController.PlayerHead;
			} else {
				focusTransform = transform.parent;
			}
		}

		// Both eyes turn only when leftEye is assigned. The lerp factor deltaTime × 20 gives fast
		// but smoothed tracking.
		if (leftEye != null && focusTransform != null) {
			leftEye.transform.rotation = Quaternion.Lerp (leftEye.transform.rotation, Quaternion.LookRotation (focusTransform.position - leftEye.transform.position + eyeTwitchOffset + leftEyeTwitchOffset + leftEyeSkew), Time.deltaTime * 20);
		
			rightEye.transform.rotation = Quaternion.Lerp (rightEye.transform.rotation, Quaternion.LookRotation (focusTransform.position + eyeTwitchOffset + rightEyeTwitchOffset + rightEyeSkew - rightEye.transform.position), Time.deltaTime * 20);

			if (leftEyeTwitch) {
				leftEyeTwitchOffset += Time.deltaTime * transform.right * 20;
			}

			if (rightEyeTwitch) {
				rightEyeTwitchOffset += Time.deltaTime * transform.right * 20;
			}

			eyeTwitchDelay -= Time.deltaTime;
			if (eyeTwitchDelay < 0) {
				leftEyeTwitchOffset = rightEyeTwitchOffset = Vector3.zero;
				eyeTwitchDelay = UnityEngine.Random.Range (0.1f, 2.5f);
				// The shared twitch offset scales with distance to the focus, at up to half of it,
				// so the gaze error stays proportional.
				eyeTwitchOffset = UnityEngine.Random.insideUnitSphere * Vector3.Distance (transform.position, focusTransform.position) * 0.5f;
			}
		
		}
			
		// Checked first, so any playing clip, including a laugh clip, animates through this
		// branch.
		if (isTalking || (audioSource != null && audioSource.isPlaying)) {
			var rot = Quaternion.LookRotation (focusTransform.position - head.position, lookRotationAxis);
			rot = Quaternion.Euler (rot.eulerAngles + lookRotationFix);
			head.rotation = Quaternion.Lerp (head.rotation, rot, Time.deltaTime * 15f);

			float jawOffset = 0;

			// With no clip playing, Perlin noise drives the jaw. Squaring and doubling it keeps
			// the mouth mostly closed, with occasional wider openings.
			if (audioSource == null || audioSource.isPlaying == false) {
				float noise = Mathf.PerlinNoise ((Time.time + timeOffset) * 5, 0);
				jawOffset = noise * (noise * 2) * maxJawOffset;
			} else {
				audioSource.clip.GetData (samples, audioSource.timeSamples);
				float sum = 0;
				for (int i = 0; i < samples.Length; i++) {
					sum += samples [i] * samples [i];
				}

				float rmsValue = Mathf.Sqrt (sum / samples.Length);

				// RMS is converted to decibels relative to amplitude 0.1. For RMS 0.1 that gives 0
				// dB, normalized (0+30)/50 = 0.6, and a jaw offset of 0.36 × maxJawOffset. Silence
				// gives log10(0), which the clamp below lifts to -160 and so to zero opening.
				float dbValue = 20 * Mathf.Log10 (rmsValue / 0.1f);

				if (dbValue < -160) {
					dbValue = -160;
				}
			
				//Normalized Dumbshit
				float normalizedValue = Mathf.Clamp01 ((dbValue + 30) / 50f);
			
				jawOffset = normalizedValue * normalizedValue * maxJawOffset;
			}

			jaw.position = Vector3.Lerp (jaw.position, defaultJawPos + Vector3.up * jawOffset, Time.deltaTime * 10f);

			head.position = Vector3.Lerp (head.position, basePos, Time.deltaTime * 5);
			if (talkTime > 0) {
				talkTime -= Time.deltaTime;
				if (talkTime <= 0) {
					Idle ();
				}
			}
		} else if (isLaughing) {
			// The look target is raised 100 units, so the head tilts back while laughing.
			var rot = (Quaternion.LookRotation (focusTransform.position - head.position + Vector3.up * 100, lookRotationAxis));
			rot = Quaternion.Euler (rot.eulerAngles + lookRotationFix);
			head.rotation = Quaternion.Lerp (head.rotation, rot, Time.deltaTime * 5f);

			float jawOffset = 0;

			if (isMainHead || audioSource == null || audioSource.isPlaying == false) {
				// Without audio, the jaw flaps with |sin| at phase rate 20, opening fully twice
				// per cycle.
				jawOffset = Mathf.Abs (Mathf.Sin ((Time.time + timeOffset) * 20)) * maxJawOffset;
			} else	{
				audioSource.clip.GetData (samples, audioSource.timeSamples);
				float sum = 0;
				for (int i = 0; i < samples.Length; i++) {
					sum += samples [i] * samples [i];
				}

				float rmsValue = Mathf.Sqrt (sum / samples.Length);

				float dbValue = 20 * Mathf.Log10 (rmsValue / 0.1f);

				if (dbValue < -160) {
					dbValue = -160;
				}

				//Normalized Dumbshit
				float normalizedValue = Mathf.Clamp01 ((dbValue + 30) / 20f);

				jawOffset = normalizedValue * maxJawOffset;
			}
			jaw.position = Vector3.Lerp (jaw.position, defaultJawPos + Vector3.up * jawOffset, Time.deltaTime * 10);

			// The head bobs vertically around basePos by up to laughOffset.
			head.position = Vector3.Lerp (head.position, basePos + Vector3.up * (Mathf.Sin ((Time.time + timeOffset) * 9) * laughOffset), Time.deltaTime * 5);
			if (laughTime > 0) {
				laughTime -= Time.deltaTime;
				if (laughTime <= 0) {
					Idle ();

					// The two rolls are independent: 5% laughs again, and otherwise a 40% roll
					// starts an excited mumble at a random crowd member, about 38% in all.
					if (UnityEngine.Random.value < 0.05f) {
						Laugh (false);
					} else if (UnityEngine.Random.value < 0.4f) {
						Mumble (CrowdController.GetRandomCrowdTransform (), true);
					}
				}
			}
		} else {
			//Idle shining

			var rot = Quaternion.LookRotation (focusTransform.position - head.position, lookRotationAxis);
			rot = Quaternion.Euler (rot.eulerAngles + lookRotationFix);
			head.rotation = Quaternion.Lerp (head.rotation, rot, Time.deltaTime * 5f);

			jawMoveDelay -= Time.deltaTime;
			if (jawMoveDelay < 0) {
				jawMoveDelay = UnityEngine.Random.Range (0.1f, 2f);
				// The idle jaw drifts in local space toward a random target every 0.1–2 s. The
				// speed can be near zero, leaving the jaw almost still.
				jawMoveOffset = new Vector3 (UnityEngine.Random.Range (-0.2f, 0.25f), UnityEngine.Random.Range (-0.1f, 0.1f), UnityEngine.Random.Range (-0.1f, 0.1f)) * jawMovementMultiplier;
				jawMoveSpeed = UnityEngine.Random.Range (0f, 5f);
			}
			jaw.localPosition = Vector3.Lerp (jaw.localPosition, defaultJawLocalPos + jawMoveOffset, Time.deltaTime * jawMoveSpeed);

			head.position = Vector3.Lerp (head.position, basePos, Time.deltaTime * 5);

			focusSwitchDelay -= Time.deltaTime;
			// Non-main heads look at a new random head every 2–5 s while idle.
			if (focusSwitchDelay < 0 && isMainHead == false) {
				focusTransform = GameController.RandomHeadTransform; 
				focusSwitchDelay = UnityEngine.Random.Range (2f, 5f);
			 }
		}
	}

	void OnCollisionEnter (Collision col)
	{
		// Only arrow hits count. An impact effect spawns at the first contact point, and wasHit is
		// set, which nothing in this class clears.
		if (col.gameObject.GetComponent<Arrow> () != null) {
			BloodController.CreateShieldImpact(col.contacts[0].point,Vector3.zero, 15f);
			wasHit = true;
		}
	}

	public bool IsAudioPlaying {
		get {
			return audioSource.isPlaying;
		}
	}
}
