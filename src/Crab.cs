using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The giant crab: walks on muscled legs toward moveTarget while turning to face attackTarget,
/// chomps its claws, carries a jockey on its seat (held by reins) and dies when its body's health
/// runs out. CrabAI decides where it goes; CrabDamageRelay parts pass damage on.
/// </summary>
public class Crab : MonoBehaviour, AITargetable
{
	public Rigidbody body;
	public ShoulderSeatArmorPiece seat;
	public SkinnedMeshRenderer meshRenderer;
	public int surprisedBlendshape;

	public List<CrabLegMuscleControl> legs = new List<CrabLegMuscleControl>();
	public CrabClaw leftClaw;
	public CrabClaw rightClaw;
	public CrabReinAnim leftRein;
	public CrabReinAnim rightRein;

	public float maxHealth = 400f;
	public float health;
	public bool dead;

	public Enemy jockey;

	public Vector3 moveTarget;
	public Vector3 attackTarget;
	public bool walking;
	public bool attacking;
	/// <summary>
	/// Lowrider hydraulics: the legs push the body up and down.
	/// </summary>
	public bool bouncing;

	public float walkForce = 20f;
	public float turnForce = 10f;
	public float clawReachForce = 30f;
	public float stopDistance = 3f;
	public float stepTime = 0.3f;
	public float stepLength = 4f;
	public float stepHeight = 2f;
	public float bounceSpeed = 6f;
	public float bounceHeight = 2f;

	float stepProgress;
	int swingGroup;
	float surprisedTime;

	public bool IsDead {
		get { return dead; }
	}

	public bool HasJockey {
		get { return jockey != null; }
	}

	public Vector3 position {
		get { return body.position; }
	}

	public Vector3 leftArmPos {
		get { return leftClaw != null ? leftClaw.transform.position : position; }
	}

	public Vector3 rightArmPos {
		get { return rightClaw != null ? rightClaw.transform.position : position; }
	}

	public Renderer Renderer {
		get { return meshRenderer; }
	}

	public bool IsPlayer() {
		return false;
	}

	public bool HasLeftArm() {
		return leftClaw != null && !leftClaw.severed;
	}

	public bool HasRightArm() {
		return rightClaw != null && !rightClaw.severed;
	}

	void Awake() {
		health = maxHealth;
	}

	// Registered in Start, after every Awake, because registering also hands the CrabAI to the
	// GroupAIController.
	void Start() {
		GameController.RegisterCrab(this);
	}

	public void SetExpressionSurprised() {
		surprisedTime = 1f;
	}

	public void Damage(float damage) {
		if (dead)
			return;
		health -= damage;
		if (health <= 0f)
			Die();
	}

	void Die() {
		dead = true;
		walking = attacking = false;
		foreach (CrabLegMuscleControl leg in legs) {
			if (leg != null)
				leg.enabled = false;
		}
		GameController.NotifyStyleAction(StyleAction.KillEnemy, body.position);
		if (HasJockey) {
			Enemy rider = jockey;
			rider.NotifyMountDied();
			// Dismount takes the reins off and clears jockey.
			rider.Dismount();
		}
	}

	/// <summary>
	/// Called before the severed part is cut loose: a lost leg stops being walked on.
	/// </summary>
	public void NotifyLimbSevered(CrabDamageRelay limb) {
		for (int i = legs.Count - 1; i >= 0; i--) {
			CrabLegMuscleControl leg = legs[i];
			if (leg == null || IsPartOf(leg.transform, limb) || (leg.upperMuscle != null && IsPartOf(leg.upperMuscle.transform, limb)) || (leg.lowerMuscle != null && IsPartOf(leg.lowerMuscle.transform, limb))) {
				if (leg != null)
					leg.enabled = false;
				legs.RemoveAt(i);
			}
		}
		if (!dead)
			GameController.NotifyStyleAction(StyleAction.LimbSevered, limb.transform.position);
		SetExpressionSurprised();
	}

	static bool IsPartOf(Transform t, CrabDamageRelay limb) {
		return t == limb.transform || t.IsChildOf(limb.transform);
	}

	public void AddReins() {
		if (jockey == null)
			return;
		if (leftRein != null) {
			leftRein.connectedTo = jockey.leftFist;
			leftRein.Show();
		}
		if (rightRein != null) {
			rightRein.connectedTo = jockey.rightFist;
			rightRein.Show();
		}
	}

	public void RemoveLeftRein() {
		if (leftRein != null) {
			leftRein.Hide();
			leftRein.connectedTo = null;
		}
	}

	public void RemoveRightRein() {
		if (rightRein != null) {
			rightRein.Hide();
			rightRein.connectedTo = null;
		}
	}

	void Update() {
		surprisedTime -= Time.deltaTime;
		if (meshRenderer != null) {
			float weight = meshRenderer.GetBlendShapeWeight(surprisedBlendshape);
			meshRenderer.SetBlendShapeWeight(surprisedBlendshape, Mathf.MoveTowards(weight, surprisedTime > 0f ? 100f : 0f, 500f * Time.deltaTime));
		}
		if (dead)
			return;
		CrabClaw.ClawAnimState clawState = attacking ? CrabClaw.ClawAnimState.AnimatingAttack : CrabClaw.ClawAnimState.AnimatingIdle;
		if (leftClaw != null)
			leftClaw.state = clawState;
		if (rightClaw != null)
			rightClaw.state = clawState;
	}

	void FixedUpdate() {
		if (dead)
			return;
		// Crabs walk sideways, so facing the attack target and walking to the move target are
		// independent. The opposite forces 10 units ahead and behind turn the body without
		// pushing it.
		Vector3 face = attackTarget - body.position;
		face.y = 0f;
		if (face.sqrMagnitude > 0.01f) {
			face.Normalize();
			body.AddForceAtPosition(face * turnForce, body.position + body.transform.forward * 10f, ForceMode.Acceleration);
			body.AddForceAtPosition(-face * turnForce, body.position - body.transform.forward * 10f, ForceMode.Acceleration);
		}
		Vector3 toMove = moveTarget - body.position;
		toMove.y = 0f;
		Vector3 walkDir = Vector3.zero;
		if (walking && toMove.magnitude > stopDistance) {
			walkDir = toMove.normalized;
			body.AddForce(walkDir * walkForce, ForceMode.Acceleration);
		}
		if (attacking) {
			ReachClaw(leftClaw);
			ReachClaw(rightClaw);
		}
		RunLegs(walkDir);
	}

	void ReachClaw(CrabClaw claw) {
		if (claw == null || claw.severed)
			return;
		Rigidbody rb = claw.GetComponentInParent<Rigidbody>();
		if (rb != null)
			rb.AddForce((attackTarget - claw.transform.position).normalized * clawReachForce, ForceMode.Acceleration);
	}

	/// <summary>
	/// Legs step in two alternating groups (even and odd indices). A swinging leg lifts and reaches
	/// forward along the walk direction; a planted leg slides back as the body passes over it.
	/// Targets are in each leg's own space, around its neutralPos.
	/// </summary>
	void RunLegs(Vector3 walkDir) {
		bool moving = walkDir != Vector3.zero;
		if (moving) {
			stepProgress += Time.deltaTime / stepTime;
			if (stepProgress >= 1f) {
				stepProgress -= 1f;
				swingGroup = 1 - swingGroup;
			}
		}
		float bounce = bouncing ? Mathf.Sin(Time.time * bounceSpeed) * bounceHeight : 0f;
		for (int i = 0; i < legs.Count; i++) {
			CrabLegMuscleControl leg = legs[i];
			if (leg == null)
				continue;
			Transform space = leg.targetsAreRelativeTo != null ? leg.targetsAreRelativeTo : leg.transform;
			Vector3 up = space.InverseTransformVector(Vector3.up);
			// The feet go down to push the body up.
			Vector3 target = leg.neutralPos - up * bounce;
			bool swinging = moving && i % 2 == swingGroup;
			if (moving) {
				float t = swinging ? stepProgress : 1f - stepProgress;
				target += space.InverseTransformVector(walkDir * stepLength) * (t - 0.5f);
				if (swinging)
					target += up * Mathf.Sin(t * Mathf.PI) * stepHeight;
			}
			leg.SetTargetPos(target, Space.Self);
			if (leg.floorSticky != null)
				leg.floorSticky.sticking = !swinging;
		}
	}
}
