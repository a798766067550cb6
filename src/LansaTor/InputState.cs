namespace LansaTor {
	/// <summary>
	/// One gamepad's sticks, triggers and buttons as last read by InputReader.GetInput. Sticks and
	/// triggers run -1 to 1 and 0 to 1, stick up positive; the was* flags hold the previous read, so
	/// "aButton && !wasAButton" is a press this read.
	/// </summary>
	public class InputState {
		public float xAxis;
		public float yAxis;
		public float rightXAxis;
		public float rightYAxis;
		public float leftTrigger;
		public float rightTrigger;

		public bool aButton;
		public bool bButton;
		public bool xButton;
		public bool yButton;
		public bool leftBumper;
		public bool rightBumper;
		public bool start;
		public bool rightJoystickPress;

		public bool wasAButton;
		public bool wasBButton;
		public bool wasXButton;
		public bool wasYButton;
		public bool wasLeftBumper;
		public bool wasRightBumper;
	}
}
