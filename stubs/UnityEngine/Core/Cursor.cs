// Stand-in for Unity's UnityEngine.Cursor: keeps the lock state and visibility the game sets.
namespace UnityEngine {
	public enum CursorLockMode { None, Locked }

	public static class Cursor {
		public static CursorLockMode lockState { get; set; }

		public static bool visible { get; set; } = true;
	}
}
