using UnityEngine;

/// <summary>
/// A piece of a burst body part; its GibHolder throws it and destroys it unless told not to.
/// </summary>
public class Gib : MonoBehaviour {
	public new Rigidbody rigidbody;
	public bool doNotAutodestruct;

	void Awake() {
		if (rigidbody == null)
			rigidbody = GetComponent<Rigidbody>();
	}
}
