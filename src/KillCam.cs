using UnityEngine;

/// <summary>
/// A camera that frames a kill for a few seconds: from the side of the line between killer and
/// victim, far enough to hold both; in real time, so the kill's slow motion does not stretch it.
/// </summary>
public class KillCam : MonoBehaviour {
	public Camera cam;
	public float distance = 12f;
	public float height = 4f;
	public float shotDuration = 3f;

	float shotEndTime;

	void Awake() {
		if (cam == null)
			cam = GetComponent<Camera>();
		if (cam != null)
			cam.enabled = false;
	}

	public void TakeKillShot(Renderer victim, Renderer killer) {
		if (victim == null || cam == null)
			return;
		Vector3 target = victim.bounds.center;
		Vector3 side = victim.transform.forward;
		float range = distance;
		if (killer != null) {
			Vector3 between = target - killer.bounds.center;
			target -= between * 0.5f;
			side = Vector3.Cross(between, Vector3.up);
			range = Mathf.Max(distance, between.magnitude);
		}
		side.y = 0f;
		if (side.sqrMagnitude < 0.0001f)
			side = Vector3.forward;
		transform.position = target + side.normalized * range + Vector3.up * height;
		transform.rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
		cam.enabled = true;
		shotEndTime = Time.unscaledTime + shotDuration;
	}

	void Update() {
		if (cam != null && cam.enabled && Time.unscaledTime > shotEndTime)
			cam.enabled = false;
	}
}
