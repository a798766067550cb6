/*
 * Drives a spectator camera in one of two modes, chosen by Options.Instance.directorCamFreeMode.
 * In follow mode it eases toward a point above and beside the followed transform while turning to
 * face the player's head. In free mode the keyboard and right mouse button fly it. F11 toggles an
 * IMGUI panel that edits the shared Options values, and each toggle also saves them and sets the
 * cursor lock. Awake publishes the component in the static instance field.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.XR;

public class CameraSmoothFollow : MonoBehaviour
{
	public Transform transformToFollow;

	private bool showGUI;

	public static CameraSmoothFollow instance;

	private Vector3 lastMousePos;

	private void Start()
	{
		// Stops Unity mirroring the headset view into the desktop window, so the window can show
		// this camera instead.
		XRSettings.showDeviceView = false;
		lastMousePos = Input.mousePosition;
	}

	private void Awake()
	{
		instance = this;
	}

	private void Update()
	{
		if (!Options.Instance.directorCamFreeMode)
		{
			if (transformToFollow != null)
			{
				// Direction from head to camera, so the follow offset keeps the camera on its
				// current side of the player.
				Vector3 awayFromHead = transform.position - GameController.PlayerHead.position;
				awayFromHead.Normalize();
				// The target is 10 units above the followed transform, pushed out along the
				// head-to-camera direction by the follow distance. The blend factor uses unscaled
				// time, so slow motion does not slow the camera. For example, speed 5 at 90 fps
				// gives about 0.056 of the remaining gap each frame.
				transform.position = Vector3.Lerp(transform.position, Vector3.up * 10f + transformToFollow.position + awayFromHead * Options.Instance.directorCamFollowDistance, 1f * Time.unscaledDeltaTime * Options.Instance.directorCamFollowSpeed);
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(GameController.PlayerHead.position - transform.position, Vector3.up), 1f * Time.unscaledDeltaTime * Options.Instance.directorCamRotateSpeed);
				if (Input.GetKey(KeyCode.LeftShift))
				{
					if (Input.GetKey(KeyCode.W))
					{
						// These Shift shortcuts use scaled time, so slow motion also slows the
						// distance and field-of-view changes.
						Options.Instance.directorCamFollowDistance += Time.deltaTime * 3f;
					}
					if (Input.GetKey(KeyCode.S))
					{
						Options.Instance.directorCamFollowDistance -= Time.deltaTime * 3f;
					}
					if (Input.GetKey(KeyCode.D))
					{
						Options.Instance.directorCamFOV += Time.deltaTime * 15f;
						GetComponent<Camera>().fieldOfView = Options.Instance.directorCamFOV;
					}
					if (Input.GetKey(KeyCode.A))
					{
						Options.Instance.directorCamFOV -= Time.deltaTime * 15f;
						GetComponent<Camera>().fieldOfView = Options.Instance.directorCamFOV;
					}
				}
			}
		}
		else
		{
			if (Input.GetKey(KeyCode.LeftControl))
			{
				// Control must be held to fly. Base speed is 20 units per second of unscaled time,
				// and 40 while Shift is held.
				float shiftMultiplier = ((!Input.GetKey(KeyCode.LeftShift)) ? 2 : 4);
				float baseSpeed = 10f;
				if (Input.GetKey(KeyCode.A))
				{
					transform.Translate(Vector3.left * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
				if (Input.GetKey(KeyCode.D))
				{
					transform.Translate(Vector3.right * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
				if (Input.GetKey(KeyCode.W))
				{
					transform.Translate(Vector3.forward * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
				if (Input.GetKey(KeyCode.S))
				{
					transform.Translate(Vector3.back * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
				if (Input.GetKey(KeyCode.Q))
				{
					transform.Translate(Vector3.down * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
				if (Input.GetKey(KeyCode.E))
				{
					transform.Translate(Vector3.up * Time.unscaledDeltaTime * baseSpeed * shiftMultiplier, Space.Self);
				}
			}
			if (Input.GetMouseButton(1))
			{
				// Yaw turns around world up and pitch around the camera's own right axis, which
				// keeps the camera from rolling.
				transform.Rotate(Vector3.up, Input.GetAxis("Mouse X"), Space.World);
				transform.Rotate(Vector3.right, 0f - Input.GetAxis("Mouse Y"), Space.Self);
			}
			lastMousePos = Input.mousePosition;
		}
		if (Input.GetKeyDown(KeyCode.F11))
		{
			showGUI = !showGUI;
			FileIO.SaveOptions();
			// The cursor is locked only when the panel is hidden in free mode, so the sliders stay
			// usable while the panel is open.
			if (!showGUI && Options.Instance.directorCamFreeMode)
			{
				Cursor.lockState = CursorLockMode.Locked;
			}
			else
			{
				Cursor.lockState = CursorLockMode.None;
			}
		}
	}

	private void OnGUI()
	{
		if (showGUI)
		{
			GUILayout.BeginArea(new Rect(0f, 0f, Screen.width, Screen.height));
			// Edits write straight into Options.Instance and take effect on the next Update; they
			// are saved on the next F11 press.
			Options.Instance.directorCamFreeMode = GUILayout.Toggle(Options.Instance.directorCamFreeMode, "Free Camera Mode");
			GUILayout.Label("Follow Speed (" + Options.Instance.directorCamFollowSpeed.ToString("0.00") + ")");
			Options.Instance.directorCamFollowSpeed = GUILayout.HorizontalSlider(Options.Instance.directorCamFollowSpeed, 0f, 50f);
			GUILayout.Label("Rotation Speed: (" + Options.Instance.directorCamRotateSpeed.ToString("0.00") + ")");
			Options.Instance.directorCamRotateSpeed = GUILayout.HorizontalSlider(Options.Instance.directorCamRotateSpeed, 0f, 50f);
			GUILayout.Label("Slowmo: " + Options.Instance.directorSlowmo.ToString("0.000"));
			Options.Instance.directorSlowmo = GUILayout.HorizontalSlider(Options.Instance.directorSlowmo, 0.01f, 2f);
			Options.Instance.instantlyLowerGate = GUILayout.Toggle(Options.Instance.instantlyLowerGate, "Instantly Lower Gate");
			Options.Instance.playerIsInvulnerable = GUILayout.Toggle(Options.Instance.playerIsInvulnerable, "Player is invulnerable");
			GUILayout.EndArea();
		}
	}
}
