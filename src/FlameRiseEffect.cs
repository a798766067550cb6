using UnityEngine;

/// <summary>
/// One tongue of a torch's flame: rises, shrinks to nothing over its lifetime, then removes itself.
/// </summary>
public class FlameRiseEffect : MonoBehaviour {
	public float riseSpeed = 3f;
	public float lifetime = 0.5f;

	float age;
	Vector3 startScale;

	void Start() {
		startScale = transform.localScale;
	}

	void Update() {
		age += Time.deltaTime;
		transform.position += Vector3.up * riseSpeed * Time.deltaTime;
		transform.localScale = startScale * Mathf.Clamp01(1f - age / lifetime);
		if (age >= lifetime) {
			Destroy(gameObject);
		}
	}
}
