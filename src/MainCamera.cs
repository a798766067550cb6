using UnityEngine;

/// <summary>
/// Marks the camera the player sees through, so sprites and effects can face it.
/// </summary>
public class MainCamera : MonoBehaviour
{
	public static MainCamera Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
