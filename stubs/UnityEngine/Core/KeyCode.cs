// Stand-in for Unity's UnityEngine.KeyCode: the keys the game names, with Unity's numbers (letters and digits contiguous).
namespace UnityEngine {
	public enum KeyCode {
		None = 0,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Comma = 44,
		Period = 46,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift = 304,
		LeftControl = 306,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
