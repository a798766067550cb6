using UnityEngine;

/// <summary>
/// A torch whose flame (emitter, light and glow under one object) is lit or put out.
/// </summary>
public class Torch : MonoBehaviour {
	public GameObject flame;

	public void SwitchOn() {
		flame.SetActive(true);
	}

	public void SwitchOff() {
		flame.SetActive(false);
	}
}
