// Stand-in for Unity's UnityEngine.Application: a player build (isEditor false); Quit ends the host's loop.
namespace UnityEngine {
	public static class Application {
		public static bool isEditor { get { return false; } }

		public static string persistentDataPath { get; internal set; } = "";

		public static void Quit() { Engine.IsQuitting = true; }

		public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }

		public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
	}
}
