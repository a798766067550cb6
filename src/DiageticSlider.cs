using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A handle on a straight track between two ends. While a hand holds it, the handle follows the hand
/// along the track and notifyOnChange gets SliderGrabbed every frame; letting go sends
/// SliderReleased. Both messages carry this slider.
/// </summary>
public class DiageticSlider : MonoBehaviour {
	public GameObject notifyOnChange;
	public Grabbable handle;
	public Transform minEnd;
	public Transform maxEnd;
	public Text text;

	bool wasGrabbed;

	public string Text {
		get { return text.text; }
		set { text.text = value; }
	}

	/// <summary>
	/// 0 at minEnd, 1 at maxEnd.
	/// </summary>
	public float NormalizedValue {
		get { return TrackPosition(handle.transform.position); }
		set { handle.transform.position = Vector3.Lerp(minEnd.position, maxEnd.position, Mathf.Clamp01(value)); }
	}

	float TrackPosition(Vector3 point) {
		Vector3 track = maxEnd.position - minEnd.position;
		return Mathf.Clamp01(Vector3.Dot(point - minEnd.position, track) / track.sqrMagnitude);
	}

	void Update() {
		if (handle.IsGrabbed) {
			NormalizedValue = TrackPosition(handle.grabbedBy.transform.position);
			wasGrabbed = true;
			Notify("SliderGrabbed");
		} else if (wasGrabbed) {
			wasGrabbed = false;
			Notify("SliderReleased");
		}
	}

	void Notify(string message) {
		if (notifyOnChange != null) {
			notifyOnChange.SendMessage(message, this);
		}
	}
}
