using UnityEngine;

namespace LansaTor {
	/// <summary>
	/// Reads up to four gamepads through the engine's joystick input. Gamepad n is joystick n; its
	/// axes and buttons are the input settings' "Joy{n} ..." entries, e.g. "Joy1 LeftStickX" or
	/// "Joy2 Start".
	/// </summary>
	public static class InputReader {
		public enum Device { Gamepad1, Gamepad2, Gamepad3, Gamepad4 }

		static bool[] connected;
		static readonly float[] rumble = new float[4];

		/// <summary>
		/// Finds which joysticks are plugged in; a pad that is not reads as released.
		/// </summary>
		public static void CheckControllers() {
			string[] names = Input.GetJoystickNames();
			connected = new bool[4];
			for (int i = 0; i < connected.Length && i < names.Length; i++) {
				connected[i] = !string.IsNullOrEmpty(names[i]);
			}
		}

		/// <summary>
		/// Fills state in place, moving the current buttons to the was* flags first.
		/// </summary>
		public static void GetInput(Device device, InputState state) {
			if (connected == null)
				CheckControllers();

			state.wasAButton = state.aButton;
			state.wasBButton = state.bButton;
			state.wasXButton = state.xButton;
			state.wasYButton = state.yButton;
			state.wasLeftBumper = state.leftBumper;
			state.wasRightBumper = state.rightBumper;

			bool on = connected[(int)device];
			string pad = "Joy" + ((int)device + 1) + " ";
			state.xAxis = on ? Input.GetAxis(pad + "LeftStickX") : 0f;
			state.yAxis = on ? Input.GetAxis(pad + "LeftStickY") : 0f;
			state.rightXAxis = on ? Input.GetAxis(pad + "RightStickX") : 0f;
			state.rightYAxis = on ? Input.GetAxis(pad + "RightStickY") : 0f;
			state.leftTrigger = on ? Input.GetAxis(pad + "LeftTrigger") : 0f;
			state.rightTrigger = on ? Input.GetAxis(pad + "RightTrigger") : 0f;
			state.aButton = on && Input.GetButton(pad + "A");
			state.bButton = on && Input.GetButton(pad + "B");
			state.xButton = on && Input.GetButton(pad + "X");
			state.yButton = on && Input.GetButton(pad + "Y");
			state.leftBumper = on && Input.GetButton(pad + "LeftBumper");
			state.rightBumper = on && Input.GetButton(pad + "RightBumper");
			state.start = on && Input.GetButton(pad + "Start");
			state.rightJoystickPress = on && Input.GetButton(pad + "RightStickPress");
		}

		/// <summary>
		/// Strength 0 to 1; it lasts until the next call for that pad.
		/// </summary>
		public static void RumbleController(Device device, float strength) {
			rumble[(int)device] = Mathf.Clamp01(strength);
		}
	}
}
