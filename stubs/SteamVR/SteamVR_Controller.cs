// Stand-in for SteamVR's SteamVR_Controller: each device's buttons and axes are set by the host or a test.
using UnityEngine;
using Valve.VR;

public static class SteamVR_Controller {
	static Device[] devices = new Device[16];

	public static Device Input(int deviceIndex) {
		if (devices[deviceIndex] == null)
			devices[deviceIndex] = new Device(deviceIndex);
		return devices[deviceIndex];
	}

	public static void ResetDevices() {
		devices = new Device[16];
	}

	public class Device {
		public readonly int index;
		public int hapticPulseCount;
		ulong pressed, touched, lastPressed, pendingPressed, pendingTouched;
		Vector2[] axes = new Vector2[3];
		int frame = -1;

		public Device(int index) {
			this.index = index;
		}

		public void SetPress(EVRButtonId button, bool down) {
			pendingPressed = With(pendingPressed, button, down);
		}

		public void SetTouch(EVRButtonId button, bool down) {
			pendingTouched = With(pendingTouched, button, down);
		}

		public void SetAxis(EVRButtonId axis, Vector2 value) {
			axes[axis - EVRButtonId.k_EButton_Axis0] = value;
		}

		public bool GetPress(EVRButtonId button) {
			Poll();
			return Has(pressed, button);
		}

		public bool GetPressDown(EVRButtonId button) {
			Poll();
			return Has(pressed, button) && !Has(lastPressed, button);
		}

		public bool GetTouch(EVRButtonId button) {
			Poll();
			return Has(touched, button);
		}

		public Vector2 GetAxis(EVRButtonId axis) {
			return axes[axis - EVRButtonId.k_EButton_Axis0];
		}

		public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId) {
			// Only counts the call; SteamVR's Device sends the pulse to the controller. Duration
			// and button are ignored here.
			hapticPulseCount++;
		}

		// The state set since the last frame is taken once per frame, so a press is "down" for one frame.
		void Poll() {
			if (frame == Time.frameCount)
				return;
			frame = Time.frameCount;
			lastPressed = pressed;
			pressed = pendingPressed;
			touched = pendingTouched;
		}

		static ulong With(ulong mask, EVRButtonId button, bool down) {
			ulong bit = 1ul << (int)button;
			return down ? mask | bit : mask & ~bit;
		}

		static bool Has(ulong mask, EVRButtonId button) {
			return (mask & (1ul << (int)button)) != 0;
		}
	}
}
