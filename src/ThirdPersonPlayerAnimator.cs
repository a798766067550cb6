/*
 * Poses a third-person body from a tracked head and procedurally steps its feet. Each frame the
 * head and body copy their follow transforms, clamped to a height band scaled by the player's
 * size, and the body eases its yaw toward the head. One foot at a time moves toward its rest spot,
 * shifted by averaged body velocity and lifted on a sine arc, and the feet swap when the step
 * timer runs out. Start must run first to capture the rest spots and initial body position.
 */
using UnityEngine;

public class ThirdPersonPlayerAnimator : MonoBehaviour {
	public Transform leftFootTargetTransform;
	public Transform rightFootTargetTransform;

	public Transform headFollowTransform;

	public Transform head;
	public Transform body;

	public Transform bodyAttach;

	public Transform leftFoot;
	public Transform rightFoot;

	public Vector3 leftFootTarget;
	public Vector3 rightFootTarget;

	public Transform rightLowerArmBone;
	public Transform rightHandBone;
	public float maxArmLength;

	public float defaultMaxHeight;
	public float defaultMinHeight;

	Vector3 leftFootDefaultTarget;
	Vector3 rightFootDefaultTarget;

	public Transform center;
	// Use this for initialization
	void Start () {
		leftFootTarget = leftFoot.position;
		rightFootTarget = rightFoot.position;
		// Rest spots are kept in body space so they move and turn with the body when converted
		// back each frame.
		leftFootDefaultTarget = body.InverseTransformPoint(leftFootTarget);
		rightFootDefaultTarget = body.InverseTransformPoint(rightFootTarget);
		lastPos = body.position;
	}

	Vector3 lastPos;
	Vector3 avgVelocity;

	public float speedToStepM;

	public float stepTime;
	public float stepHeight;

	public float avgSpeedLerpFactor;

	public float bodyVelocityToFootOffsetFactor;

	bool steppingLeftFoot = false;
	float stepTimeLeft = 0;

	float avgSpeed = 0;

	void Update () {
		// Paused frames are skipped; a zero deltaTime would also divide by zero in the speed
		// below.
		if (Time.timeScale == 0) {
			return;
		}
		Vector3 headPosition = headFollowTransform.position;
		Vector3 bodyPosition = bodyAttach.position;

		// Heights scale with the player: localScale.x 23 doubles them, 11.5 leaves them unchanged.
		float defaultMaxHeight = GameController.Player.transform.localScale.x / 11.5f * this.defaultMaxHeight;
		float defaultMinHeight = GameController.Player.transform.localScale.x / 11.5f * this.defaultMinHeight;

		float playerY = GameController.Player.transform.position.y;

		if ((!GameController.AreShittyOptionsActiveAndAllowed || !Options.Instance.ShittyOptions.sortofFlightMode)) {
			bodyPosition.y = Mathf.Clamp(bodyPosition.y, defaultMinHeight + playerY, defaultMaxHeight + playerY);
			headPosition.y = Mathf.Clamp(headPosition.y, defaultMinHeight + playerY, defaultMaxHeight + playerY);
		}
		head.transform.position = headPosition;
		head.transform.rotation = headFollowTransform.rotation;

		body.transform.position = bodyPosition;
		Quaternion headY = Quaternion.Euler(0, head.transform.rotation.eulerAngles.y, 0);
		// The body takes the head's yaw plus at most 20 degrees of its pitch and roll.
		headY = Quaternion.RotateTowards(headY, head.transform.rotation, 20);
		body.transform.rotation = Quaternion.Slerp(body.transform.rotation, headY, Time.deltaTime * 5.0f);

		Vector3 velocity = body.position - lastPos;
		float speed = velocity.magnitude / Time.deltaTime;

		avgVelocity = Vector3.Lerp(avgVelocity, (velocity) / Time.deltaTime, Time.deltaTime * avgSpeedLerpFactor);
		avgSpeed = Mathf.Lerp(avgSpeed, speed, Time.deltaTime * avgSpeedLerpFactor);

		lastPos = body.position;

		Transform otherFootTarget = leftFoot;

		Vector3 targetLocalPosition = steppingLeftFoot ? leftFootDefaultTarget : rightFootDefaultTarget;

		Transform footToMove = (steppingLeftFoot) ? leftFoot : rightFoot;

		if (steppingLeftFoot) {
			otherFootTarget = rightFoot;
		}

		// The timer drains by 0.5 per second plus speed times speedToStepM; standing still with
		// stepTime 0.5, a step lasts one second.
		stepTimeLeft -= speed * Time.deltaTime * speedToStepM + Time.deltaTime * 0.5f;
		float m = 1.0f - stepTimeLeft / stepTime;

		Vector3 offsetCenter = (otherFootTarget.position - center.position);
		Vector3 target = body.TransformPoint(targetLocalPosition) + avgVelocity * bodyVelocityToFootOffsetFactor;
		Vector3 placementOffset = footToMove.position - target;
		placementOffset.y = 0;
		// Lift peaks at stepHeight mid-step (m 0.5) and is capped by average speed plus horizontal
		// distance to the target, so a standing, placed foot barely rises.
		float placementDistanceOffset = Mathf.Clamp(Mathf.Sin(m * Mathf.PI) * stepHeight, 0.0f, avgSpeed + placementOffset.magnitude);
		target.y = placementDistanceOffset;

		if (steppingLeftFoot) {
			leftFootTarget = Vector3.MoveTowards(leftFootTarget, target, Time.deltaTime * 100 + velocity.magnitude);
		} else {
			rightFootTarget = Vector3.MoveTowards(rightFootTarget, target, Time.deltaTime * 100 + velocity.magnitude);
		}

		if (stepTimeLeft <= 0) {
			stepTimeLeft = stepTime;
			steppingLeftFoot = !steppingLeftFoot;
		}

		// Skips writing NaN positions to the target transforms.
		if (!float.IsNaN(leftFootTarget.x)) {
			leftFootTargetTransform.position = leftFootTarget;
		}

		if (!float.IsNaN(rightFootTarget.x)) {
			rightFootTargetTransform.position = rightFootTarget;
		}

	}
}
