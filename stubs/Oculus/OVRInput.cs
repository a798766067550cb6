// Stand-in for Oculus's OVRInput: reached only from branches that never run (InputReader.IsUsingOvr is false); reports nothing pressed.
using UnityEngine;

public static class OVRInput {
	public enum Controller { LTouch, RTouch, Active }
	public enum Axis1D { PrimaryHandTrigger, SecondaryHandTrigger }
	public enum Axis2D { PrimaryThumbstick }
	public enum RawAxis1D { LIndexTrigger, RIndexTrigger }
	public enum RawButton { A, B, X, Y, Start, LIndexTrigger, RIndexTrigger }

	public static bool Get(RawButton button, Controller controller) { return false; }
	public static bool GetDown(RawButton button, Controller controller) { return false; }
	public static float Get(Axis1D axis, Controller controller) { return 0f; }
	public static float Get(RawAxis1D axis, Controller controller) { return 0f; }
	public static Vector2 Get(Axis2D axis, Controller controller) { return Vector2.zero; }
	/// <summary>
	/// Vibration is dropped here; the real OVRInput sets the controller's vibration.
	/// </summary>
	public static void SetControllerVibration(float frequency, float amplitude, Controller controller) { }
}
