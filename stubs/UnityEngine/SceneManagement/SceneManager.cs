// Stand-in for Unity's UnityEngine.SceneManagement: the scenes registered with Engine.RegisterScene, loaded at the end of the frame.
namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager {
		public static Scene GetActiveScene() { return Engine.ActiveScene; }

		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

		public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
	}
}
