/*
 * Drives a spectator camera with four modes. Start picks the first mode from the demo and party
 * flags. Space calls the public SwitchMode, which cycles modes or pins one depending on the
 * gamepad player count, and Update runs the matching per-mode movement. Showing or hiding the
 * player works by toggling two culling-mask layer bits, so every mode change that affects
 * visibility goes through HidePlayerOnCamera or ShowPlayerOnCamera.
 */
using UnityEngine;

public class ThirdpersonCamera : MonoBehaviour
{

	/// <summary>
	/// FirstPerson eases onto the player's head with the Player layer hidden, ThirdPerson chases
	/// behind a head, FreeFocused flies by keys while turning toward an averaged target, and
	/// FreeMouseLook flies and turns by mouse.
	/// </summary>
	public enum Mode
	{
		FirstPerson,
		ThirdPerson,
		FreeFocused,
		FreeMouseLook
	}

	private Camera camera;

	public Mode mode = Mode.FirstPerson;

	Vector3 defaultPos;
	Quaternion defaultRot;

	/// <summary>
	/// Set in Awake, so the most recently awakened camera is the one stored.
	/// </summary>
	public static ThirdpersonCamera instance;

	public PartyGameplayUI partyUI;

	/// <summary>
	/// followDistance is also changed at runtime with W/S in third person. followSpeed and
	/// rotationSpeed scale unscaled delta time in the Lerps, so they keep working when time is
	/// slowed.
	/// </summary>
	public float followDistance;
	public float followHeight;
	public float followSpeed;
	public float rotationSpeed;

	public bool forceAerialView = false;

	/// <summary>
	/// A direction in the player head's local space, starting forward and turned by A/D/Q/E. It
	/// sets the look-ahead target only when the gamepad player count is not exactly one.
	/// </summary>
	Vector3 followRotationOffset;

	public Transform followTransform;

	/// <summary>
	/// Awake caches the Camera, which is needed before Start calls SwitchMode and edits the culling
	/// mask.
	/// </summary>
	private void Awake()
	{
		instance = this; 

		defaultPos = transform.position;
		defaultRot = transform.rotation;

		followRotationOffset = Vector3.forward;

		camera = GetComponent<Camera>();
	}

	private void Start()
	{
		// In the demo build, round 4 opens in the focused free view with the player visible. Other
		// rounds use first person, so the camera eases from (0, 80, 70) to the head.
		if( GameController.IsSpecialPaxDemoBuild )
		{
			if( GameController.roundNumber == 4 )
			{
				SwitchMode( Mode.FreeFocused );
				ShowPlayerOnCamera();
			}
			else
			{
				SwitchMode( Mode.FirstPerson );
				transform.position = new Vector3( 0, 80, 70 );
			}
		}
		else if( GameController.IsPartyMode )
		{
			if( partyUI != null )
			{
				partyUI.gameObject.SetActive( true );
			}

			SwitchMode( Mode.FreeFocused );
		}
		else
		{
			SwitchMode( Mode.FirstPerson );
		}
	}

	/// <summary>
	/// Sets the mode and applies only its visibility change; unlike the public overload, it shows
	/// no hint text and does not touch the field of view.
	/// </summary>
	void SwitchMode( Mode mode )
	{
		this.mode = mode;
		switch( mode )
		{
			case Mode.FirstPerson:
				HidePlayerOnCamera();
				break;
			case Mode.ThirdPerson:
				ShowPlayerOnCamera();
				break;
			case Mode.FreeFocused:
				ShowPlayerOnCamera();
				break;
			case Mode.FreeMouseLook:
				ShowPlayerOnCamera();
				// Set z rot to 0
				Vector3 e = transform.rotation.eulerAngles;
				e.z = 0f;
				transform.rotation = Quaternion.Euler( e );
				break;
		}
	}

	void HidePlayerOnCamera()
	{
		// Clears the Player layer bit and sets the OnlyFPCamera bit. If Player were layer 8, the
		// mask would be ANDed with ~256.
		camera.cullingMask = camera.cullingMask & ~( 1 << LayerMask.NameToLayer( "Player" ) );
		camera.cullingMask = camera.cullingMask | ( 1 << LayerMask.NameToLayer( "OnlyFPCamera" ) );
	}

	void ShowPlayerOnCamera()
	{
		camera.cullingMask = camera.cullingMask | ( 1 << LayerMask.NameToLayer( "Player" ) );
		camera.cullingMask = camera.cullingMask & ~( 1 << LayerMask.NameToLayer( "OnlyFPCamera" ) );
	}

	/// <summary>
	/// With no gamepad players, this cycles FirstPerson, ThirdPerson, FreeFocused, FreeMouseLook
	/// and back to FirstPerson. With one player it fixes ThirdPerson, and with two or more it fixes
	/// FreeFocused at (0, 80, 70) with the player shown. Hint text for the resulting mode follows
	/// unless suppressText is set.
	/// </summary>
	public void SwitchMode( bool suppressText = false )
	{
		if( GamepadPlayerController.ActivePlayerCount == 0 )
		{
			switch( mode )
			{
				case Mode.FirstPerson:
					mode = Mode.ThirdPerson;
					// Entering third person resets the field of view to 71, undoing any Z/X zoom.
					this.GetComponent<Camera>().fieldOfView = 71;
					ShowPlayerOnCamera();
					break;
				case Mode.ThirdPerson:
					// The player is already visible from third person, so the mask is left as is.
					mode = Mode.FreeFocused;
					break;
				case Mode.FreeFocused:
					mode = Mode.FreeMouseLook;
					// Set z rot to 0
					Vector3 e = transform.rotation.eulerAngles;
					e.z = 0f;
					transform.rotation = Quaternion.Euler( e );
					break;
				case Mode.FreeMouseLook:
					mode = Mode.FirstPerson;
					HidePlayerOnCamera();
					break;
			}
		}
		else if( GamepadPlayerController.ActivePlayerCount == 1 )
		{
			// Only the mode is set here. The culling mask keeps its current state.
			mode = Mode.ThirdPerson;
		}
		else
		{
			mode = Mode.FreeFocused;
			transform.position = new Vector3( 0, 80, 70 );
			ShowPlayerOnCamera();
		}

		if( !suppressText )
		{
			switch( mode )
			{
				case Mode.FirstPerson:
					ThirdPersonCameraUI.SetText( "Camera: First Person\nSPACE to change mode", true );
					break;
				case Mode.ThirdPerson:
					ThirdPersonCameraUI.SetText( "Camera: Third Person\nWASDEQ to adjust angle\nSPACE to change mode", true );
					break;
				case Mode.FreeFocused:
					ThirdPersonCameraUI.SetText( "Camera: Focused Free\nWASDEQ to adjust position\nSPACE to change mode", true );
					break;
				case Mode.FreeMouseLook:
					ThirdPersonCameraUI.SetText( "Camera: Free with Mouselook\nWASDEQ to adjust position\nMouse to change angle\nSPACE to change mode", true );
					break;
			}
		}
	}

	void Update()
	{
		// Space is checked before the mode dispatch, so the new mode moves the camera in the same
		// frame.
		if( Input.GetKeyDown( KeyCode.Space ) )
		{
			SwitchMode();
		}

		if( mode == Mode.FreeMouseLook )
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = false;
		}
		else
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = false;
		}

		switch( mode )
		{
			case Mode.FirstPerson:
				RunFirstPersonMode();
				break;
			case Mode.ThirdPerson:
				RunThirdPersonMode();
				break;
			case Mode.FreeFocused:
				RunFreeMode();
				break;
			case Mode.FreeMouseLook:
				RunFreeMode();
				break;
		}

		// Z and X narrow or widen the field of view by 10 degrees per second of scaled time.
		if( Input.GetKey( KeyCode.Z ) )
		{
			this.GetComponent<Camera>().fieldOfView -= Time.deltaTime * 10f;
		}
		if( Input.GetKey( KeyCode.X ) )
		{
			this.GetComponent<Camera>().fieldOfView += Time.deltaTime * 10f;
		}
	}

	void RunFirstPersonMode()
	{
		Transform head = GameController.Player.head;
		// A factor of unscaledDeltaTime*5 closes about 8% of the gap per frame at 60 fps, even
		// when the game is paused.
		transform.position = Vector3.Lerp( transform.position, head.position, Time.unscaledDeltaTime * 5 );
		transform.rotation = Quaternion.Lerp( transform.rotation, head.rotation, Time.unscaledDeltaTime * 5 );
	}

	void RunThirdPersonMode()
	{
		// By default the camera anchors on the player's head. With exactly one gamepad player
		// steering an AI, it anchors on that AI's head and looks at the AI's target instead. With
		// one player and no AI, it looks at the player's head itself.
		Vector3 target = GameController.PlayerHead.position;
		followTransform = GameController.PlayerHead;

		if( GamepadPlayerController.ActivePlayerCount == 1 )
		{
			if( GamepadPlayerController.ActiveGamepadPlayers[ 0 ].controllingAI != null )
			{
				followTransform = GamepadPlayerController.ActiveGamepadPlayers[ 0 ].controllingAI.guy.head.transform;
				target = GamepadPlayerController.ActiveGamepadPlayers[ 0 ].controllingAI.guy.AI.target.position;
			}
		}
		else
		{
			// The target is a point followDistance ahead of the head along the rotated offset.
			target = GameController.PlayerHead.position + GameController.PlayerHead.TransformDirection( followRotationOffset ) * followDistance;
		}

		Vector3 dir = target - transform.position;
		dir.Normalize();
		// The goal sits followDistance behind the anchor, away from the target, and followHeight
		// above it. Anchor (0,0,0), target along +z, distance 5 and height 2 give (0,2,-5).
		Vector3 pos = ( Vector3.up * followHeight ) + followTransform.position - ( dir * followDistance );

		RaycastHit hit;
		// If Ground or PlayerTerrain lies between the anchor and the goal, the goal is pulled in
		// to the hit point so terrain does not block the view.
		if( Physics.Linecast( followTransform.position, pos, out hit, ( 1 << LayerMask.NameToLayer( "Ground" ) ) | ( 1 << LayerMask.NameToLayer( "PlayerTerrain" ) ) ) )
		{
			pos = hit.point;
		}

		transform.position = Vector3.Lerp( transform.position, pos, Time.unscaledDeltaTime * followSpeed );
		transform.rotation = Quaternion.Lerp( transform.rotation, Quaternion.LookRotation( target - transform.position, Vector3.up ), Time.unscaledDeltaTime * rotationSpeed );

		// A/D yaw the offset and Q/E pitch it at 90 degrees per second of scaled time.
		if( Input.GetKey( KeyCode.A ) )
		{
			followRotationOffset = Quaternion.Euler( 0, 90 * Time.deltaTime, 0 ) * followRotationOffset;
		}

		if( Input.GetKey( KeyCode.D ) )
		{
			followRotationOffset = Quaternion.Euler( 0, -90 * Time.deltaTime, 0 ) * followRotationOffset;
		}

		if( Input.GetKey( KeyCode.Q ) )
		{
			followRotationOffset = Quaternion.Euler( 90 * Time.deltaTime, 0, 0 ) * followRotationOffset;
		}

		if( Input.GetKey( KeyCode.E ) )
		{
			followRotationOffset = Quaternion.Euler( -90 * Time.deltaTime, 0, 0 ) * followRotationOffset;
		}

		// S and W move the camera out or in by 15 units per second.
		if( Input.GetKey( KeyCode.S ) )
		{
			followDistance += Time.deltaTime * 15;
		}

		if( Input.GetKey( KeyCode.W ) )
		{
			followDistance -= Time.deltaTime * 15;
		}
	}

	void RunFreeMode()
	{
		// The target starts at the world origin in party mode, or at the player's head otherwise,
		// and counts as the first sample.
		Vector3 target = GameController.IsPartyMode ? Vector3.zero : GameController.PlayerHead.position;
		int targetCount = 1;

		if( mode == Mode.FreeFocused )
		{
			if( GamepadPlayerController.ActiveGamepadPlayers != null )
			{
				// Each controlled AI's position is added in. The origin plus AIs at (4,0,0) and
				// (8,0,0) averages to (4,0,0).
				foreach( GamepadPlayer p in GamepadPlayerController.ActiveGamepadPlayers )
				{
					if( p.controllingAI != null )
					{
						target += p.controllingAI.guy.position;
						targetCount++;
					}
				}
			}

			target /= targetCount;

			// Turning is skipped when the target equals the camera position, where the look
			// direction would be zero.
			if( target != transform.position )
			{
				transform.rotation = Quaternion.Lerp( transform.rotation, Quaternion.LookRotation( target - transform.position, Vector3.up ), Time.unscaledDeltaTime * 2 );
			}
		}
		else
		{
			// Mouse movement yaws about world up and pitches about the camera's own right axis, at
			// 1.5 degrees per axis unit.
			Vector3 mouseDelta = new Vector3( Input.GetAxis( "Mouse X" ), Input.GetAxis( "Mouse Y" ), 0f );

			transform.Rotate( Vector3.up, mouseDelta.x * 1.5f, Space.World );
			transform.Rotate( Vector3.right, -mouseDelta.y * 1.5f, Space.Self );

			lastMousePos = Input.mousePosition;
		}

		// Movement runs at 20 units per second, or 40 with LeftShift held, along the camera's
		// local axes in unscaled time.
		float m = ( Input.GetKey( KeyCode.LeftShift ) ) ? 4 : 2;
		float s = 10f;
		if( Input.GetKey( KeyCode.A ) )
		{
			transform.Translate( Vector3.left * Time.unscaledDeltaTime * s * m, Space.Self );
		}
		if( Input.GetKey( KeyCode.D ) )
		{
			transform.Translate( Vector3.right * Time.unscaledDeltaTime * s * m, Space.Self );
		}

		if( Input.GetKey( KeyCode.W ) )
		{
			transform.Translate( Vector3.forward * Time.unscaledDeltaTime * s * m, Space.Self );
		}
		if( Input.GetKey( KeyCode.S ) )
		{
			transform.Translate( Vector3.back * Time.unscaledDeltaTime * s * m, Space.Self );
		}

		if( Input.GetKey( KeyCode.Q ) )
		{
			transform.Translate( Vector3.down * Time.unscaledDeltaTime * s * m, Space.Self );
		}
		if( Input.GetKey( KeyCode.E ) )
		{
			transform.Translate( Vector3.up * Time.unscaledDeltaTime * s * m, Space.Self );
		}
	}

	Vector3 lastMousePos;
}
