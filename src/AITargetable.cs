/*
 * Exposes a target's positions and state to code that doesn't know its class.
 */
using UnityEngine;

public interface AITargetable {
	Vector3 position { get; }
	Vector3 leftArmPos { get; }
	Vector3 rightArmPos { get; }
	bool IsDead { get; }
	Renderer Renderer { get; }
	bool IsPlayer();
	bool HasLeftArm();
	bool HasRightArm();
}
