/*
 * Decides whether a physics hit on the player counts. A counted hit starts a countdown that ends
 * in death unless EnemyWasKilled clears it first. Damage checks the source (bite, crab claw,
 * stun-only damager, enemy-held weapon, arrow or knife, attacking fist) and a one-second cooldown,
 * then plays impact feedback, lowers health and starts recovery; it returns false on every path.
 * Update reads the remaining recovery time to drive camera blur, tint and vignette, a heartbeat
 * sound and the death-timer fill, and calls GameController.PlayerDied when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using LansaTor;


public class PlayerDamageRelay : DamageRelay {
	public int totalHits;
	public int totalHitsEasyMode;
	/// <summary>
	/// Difficulty-weighted count of recoveries started: +1 on normal, +2 on Hard, +3 on Nightmare.
	/// Nothing here resets it, so each later recovery window is shorter.
	/// </summary>
	private int hitsTaken;
	public GameObject deathTimer;
	public Image deathTimerFillImage;

	float displayDamageTime;

	public Camera eyeCamera;

	float lastDamageTime;

	public bool invulnerable;

	public bool inDamageRecovery { get; private set; }

	private int TotalHits {
		get => GameController.IsEasyModeActiveAndAllowed ? totalHitsEasyMode : totalHits;
	}

	public bool isDead;

	public Renderer thirdPersonRenderer;

	public override bool Damage (DamageType type, Vector3 relativeVelocity, Vector3 force, Vector3 pos, GameObject sender, Vector3 hitNormal, Collision collision, AITargetable responsibleEntity, bool isFloor = false) 
	{
		// Scaled force is used only for the validity thresholds below; health later drops by the
		// unscaled force magnitude.
		float forceMagnitude = (force.magnitude) * GameController.ForceToDamageMultiplier;
		
		print("Player hit for " + forceMagnitude + " by " + sender.name);

		bool valid = false;
		if (Options.Instance.playerIsInvulnerable || MetagameController.IsDirectorVersion) {
			return false;
		}
		DamagerRigidbody dRB = sender.GetComponent<DamagerRigidbody>();
		Enemy dmgEnemy = null;
		// Bites count only when the sender has no DamagerRigidbody; a crab claw needs scaled force
		// above 7 and an unsevered claw.
		if (type == DamageType.Bite && dRB == null) {
			valid = true;
		} else if (forceMagnitude > 7 && dRB.GetComponent<CrabDamageRelay>() != null && dRB.GetComponent<CrabClaw>() != null && !dRB.GetComponent<CrabClaw>().severed) {
			valid = true;
		} else if (dRB.onlyStunPlayer) {
			valid = true;
		} else if (dRB.weaponBase != null) {
			if (dRB.weaponBase.wieldedBy != null) { // Running with weapon in hand counts as damage (ON: player's own weapon, OFF: NOT player's weapon)
				print("Check damage validity");
				// A held weapon counts only when gripped by an intact fist whose owner is not
				// dazed, stunned or dead and attacked recently, with scaled force above 7.5; that
				// owner is credited.
				if (dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>() != null && !dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().IsSevered && 
					!dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().owner.IsDazed &&
					!dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().owner.IsStunned &&
					!dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().owner.IsDead &&
					dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().RecentlyAttacked && forceMagnitude > 7.5f) {
					print("damage valid");
					valid = true;
					dmgEnemy = dRB.weaponBase.grabbedByHand.GetComponent<FisticuffFist>().owner;
				}
			}
			else if (dRB.GetComponent<Arrow>() != null && dRB.GetComponent<Arrow>().ignoredCollisionsWith != null && !dRB.GetComponent<Arrow>().ignoredCollisionsWith.IsDead) { // Check if arrow touches warrior that wielded it
				valid = true;
				dmgEnemy = dRB.GetComponent<Arrow>().ignoredCollisionsWith;
			}
			else if (dRB.GetComponent<ThrowingKnifeTip>() != null && dRB.GetComponent<ThrowingKnifeTip>().weaponBase.GetComponent<ThrowingKnife>().ignoredCollisionsWith != null) { // Check if knife touches warrior that wielded it
				valid = true;
				dmgEnemy = dRB.GetComponent<ThrowingKnifeTip>().weaponBase.GetComponent<ThrowingKnife>().ignoredCollisionsWith;
			}
		} 
		else if (dRB.GetComponent<FisticuffFist>() != null && dRB.GetComponent<FisticuffFist>().IsAttacking) { // Check if fist attack actually hit player
			valid = true;
			dmgEnemy = dRB.GetComponent<FisticuffFist>().owner;
		}

		// Hits within one second of the last accepted hit are rejected; rejected hits do not
		// restart this window.
		if (Time.time - lastDamageTime < 1.0f) {
			valid = false;
		}


		if (!valid) {
			return false;
		}

		lastDamageTime = Time.time;

		if (dmgEnemy != null && dmgEnemy.AI.controlledBy != null) {
			hitByColor = dmgEnemy.AI.controlledBy.color;
			/* PARTY MODE */
			if (GameController.IsPartyMode) {
				GameController.PlayerLastHitByGamepadPlayer = dmgEnemy.AI.controlledBy;
				// In party mode each hit raises the attacker's power, and speedMod grows 10%
				// within 1.0 to 1.9, so from 1.0 it reaches the cap on the seventh hit (1.1^7 ≈
				// 1.95).
				dmgEnemy.AI.controlledBy.powerLevel += 1;
				dmgEnemy.speedMod = Mathf.Clamp(dmgEnemy.speedMod * 1.1f, 1.0f, 1.9f);
			}
		} else {
			hitByColor = Color.white;
		}

		deathTimerFillImage.color = hitByColor;
		BloodController.CreateImpact(pos, force, 10);

		SoundController.PlaySoundEffect("PunchHard", 0.5f, transform.position, 128);
		// Editor or option invulnerability still shows blood, sound and color and starts the
		// cooldown, but skips health loss and recovery.
		if (Application.isEditor && this.invulnerable || GameController.AreShittyOptionsActiveAndAllowed && Options.Instance.ShittyOptions.invulnerablePlayer) {
			return false;
		}

		if (force.magnitude > 0 && dRB != null && dRB.onlyStunPlayer == false) {
			health -= force.magnitude;
		}

		// A bite stuns movement for 1.5 seconds instead of starting recovery; a hit during an
		// existing recovery does not restart its timer.
		if (type == DamageType.Bite) {
			GameController.Player.StunMovement(1.5f);
			SoundController.PlaySoundEffect("HandKnucklesCrack", 0.85f, transform.position, 128);
		} else if (!inDamageRecovery && dRB.onlyStunPlayer == false) {
			inDamageRecovery = true;
			heartBeatCounter = 0.0f;
			// Window is 10 seconds minus 2 per hit taken, at least 2: hitsTaken 0 gives 10, 2
			// gives 6, 4 or more gives 2. Party and Champion modes cut it to 66%, so 10 becomes
			// 6.6.
			totalDamageRecoveryTime = damageRecoveryTimeLeft = Mathf.Max(10 - hitsTaken * 2, 2);
			if (GameController.IsPartyMode || GameController.currentLevelSetup.gameMode == GameMode.Champion) {
				totalDamageRecoveryTime *= 0.66f;
				damageRecoveryTimeLeft = totalDamageRecoveryTime;
			}
			++hitsTaken;
			if (Options.Instance.difficulty == GameDifficulty.Hard) {
				++hitsTaken;
			} else if (Options.Instance.difficulty == GameDifficulty.Nightmare) {
				hitsTaken += 2;
			}	
			if (Options.Instance.blur) {
				eyeCamera.GetComponent<CameraMotionBlur>().enabled = true;
			} else {
				eyeCamera.GetComponent<GornColorTint>().enabled = true;
			}
			eyeCamera.GetComponent<GornVignette>().enabled = true;
			
			if (dmgEnemy != null) {
				dmgEnemy.NotifyPlayerDamagedByMe();
			}
			GroupAIController.SomeoneSay("HurtPlayer", Head.Expression.Smile);

			//If EASY MODE
			if (GameController.IsEasyModeActiveAndAllowed) {
				GameController.TimeBump(true, true);
			}
			
		}
		return false;
	}


	public void Update () {
		float movementM = GameController.Player.MovementM;
// Slowed movement takes priority, so while MovementM is below 1 the recovery countdown does not
// advance. At MovementM 0.5, blur maxVelocity is 15 and velocityScale 1.5, or tint intensity is
// 0.25.
if (!isDead && movementM < 1.0f) {
			if (Options.Instance.blur) {
				eyeCamera.GetComponent<CameraMotionBlur>().enabled = true;
				eyeCamera.GetComponent<CameraMotionBlur>().maxVelocity = Mathf.Clamp((1 - movementM) * 10 + 10, 10, 100);
				eyeCamera.GetComponent<CameraMotionBlur>().velocityScale = movementM * 3f;
			} else {
				eyeCamera.GetComponent<GornColorTint>().enabled = true;
				eyeCamera.GetComponent<GornColorTint>().intensity = (1 - movementM) * 0.5f;
			}
		} else if (inDamageRecovery && !isDead) {
			damageRecoveryTimeLeft -= Time.deltaTime;
			
			if (Options.Instance.blur) {
				eyeCamera.GetComponent<CameraMotionBlur>().velocityScale = Mathf.Sin(Time.unscaledTime * 6) * 3;
				eyeCamera.GetComponent<CameraMotionBlur>().maxVelocity = Mathf.Clamp(hitsTaken * 10 + 10, 10, 100);
			} else {
				float intensity = eyeCamera.GetComponent<GornColorTint>().intensity;
				intensity = Mathf.Sin(Time.unscaledTime * 2.5f);
				eyeCamera.GetComponent<GornColorTint>().intensity = intensity;
			}

			heartBeatCounter -= Time.deltaTime;
			// In the last two seconds the vignette ramps from 0.6 to 1.0 (1 second left gives 0.8)
			// and the heartbeat counter drains at three times real time.
			if (damageRecoveryTimeLeft < 2.0f) {
				eyeCamera.GetComponent<GornVignette>().intensity = Mathf.Lerp(0.6f, 1.0f, (2.0f - damageRecoveryTimeLeft) * 0.5f);
				heartBeatCounter -= Time.deltaTime * 2.0f;
			} else {
				// Before that, Mfloat rises from 0 at the start to 1 at two seconds left, moving
				// the vignette from 0.2 to 0.6 and the drain rate from 1.6 to 2.6; with 10 total
				// and 6 left, Mfloat is 0.5.
				float Mfloat = 1.0f - (damageRecoveryTimeLeft - 2.0f) / (totalDamageRecoveryTime - 2.0f);
				heartBeatCounter -= Time.deltaTime * (0.6f + Mfloat);
				eyeCamera.GetComponent<GornVignette>().intensity = Mathf.Lerp(0.2f, 0.6f, Mfloat);
			}
			if (heartBeatCounter < 0) {
				heartBeatCounter = 1.0f;
				GvrAudioSource heartBeatSound = SoundController.PlaySoundEffect("HeartBeat", 1.0f, transform.position, 128);
				heartBeatSound.transform.parent = transform;
			}
			// Once isDead is set every branch above is skipped, so this runs once.
			if (damageRecoveryTimeLeft < 0.0f) {
				isDead = true;
				
				GameController.PlayerDied();
			}
		} else if (!isDead) {
			eyeCamera.GetComponent<CameraMotionBlur>().enabled = false;
			eyeCamera.GetComponent<GornColorTint>().enabled = false;
		}


		// The timer hides when DamageRecoveryM is exactly 1, including whenever recovery is off;
		// otherwise its fill grows as time runs out (2.5 of 10 seconds left shows 0.75) and it
		// faces the third-person camera.
		if (DamageRecoveryM == 1.0f && deathTimer != null) {
			deathTimer.gameObject.SetActive(false);
		} else if (deathTimer != null) {
			deathTimer.gameObject.SetActive(true);

			deathTimerFillImage.fillAmount = 1.0f - DamageRecoveryM;

			if (GameController.instance.thirdpersonCamera != null) {
				deathTimer.transform.LookAt(GameController.instance.thirdpersonCamera.transform);
			}

		}
	}

	private float heartBeatCounter = 0.0f;

	float damageRecoveryTimeLeft;
	float totalDamageRecoveryTime;

	public float DamageRecoveryM { get { 
			if (!inDamageRecovery) {
				return 1.0f;
			}
			return damageRecoveryTimeLeft / totalDamageRecoveryTime;
		} 

	}


	private Color hitByColor;

	/// <summary>
	/// Killing an enemy during recovery cancels the countdown and clears the screen effects, but
	/// hitsTaken stays, keeping later windows short.
	/// </summary>
	public void EnemyWasKilled() {
		if (inDamageRecovery &&!isDead) {
			inDamageRecovery = false;
			eyeCamera.GetComponent<CameraMotionBlur>().enabled = false;
			eyeCamera.GetComponent<GornColorTint>().enabled = false;
			eyeCamera.GetComponent<GornColorTint>().intensity = 0.0f;
			eyeCamera.GetComponent<GornVignette>().intensity = 0.0f;
			eyeCamera.GetComponent<GornVignette>().enabled = false;
		}

	}
}
