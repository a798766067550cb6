// Stand-in for SteamVR's SteamVR_LoadLevel: Begin fades out for fadeOutTime seconds of real time (nothing is drawn),
// then loads the scene; a Begin while a load is under way does nothing.
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SteamVR_LoadLevel : MonoBehaviour {
	static SteamVR_LoadLevel active;

	string levelName;
	float fadeOutTime;

	public static void Begin(string levelName, bool showGrid = false, float fadeOutTime = 0.5f, float r = 0f, float g = 0f, float b = 0f, float a = 1f) {
		if (active != null) return;
		active = new GameObject("loader").AddComponent<SteamVR_LoadLevel>();
		active.levelName = levelName;
		active.fadeOutTime = fadeOutTime;
		DontDestroyOnLoad(active.gameObject);
	}

	IEnumerator Start() {
		float endTime = Time.realtimeSinceStartup + fadeOutTime;
		while (Time.realtimeSinceStartup < endTime) yield return null;
		SceneManager.LoadScene(levelName);
		Destroy(gameObject);
	}
}
