// Stand-in for SteamVR's SteamVR_LoadLevel: Begin loads the scene at once, with no fade or loading screen.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SteamVR_LoadLevel {
	public static void Begin(string levelName, bool showGrid = false, float fadeOutTime = 0.5f, float r = 0f, float g = 0f, float b = 0f, float a = 1f) {
		SceneManager.LoadScene(levelName);
	}
}
