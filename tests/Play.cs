using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valve.VR;

/// <summary>
/// Starts the game the way the host does, in a fresh world with its own save folder, and forgets what the game keeps
/// between scenes (its statics) so that each test plays a new run.
/// </summary>
public class Play : System.IDisposable
{
	public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "play-" + System.Guid.NewGuid().ToString("N"));

	public Play()
	{
		Directory.CreateDirectory(SaveFolder);
		Restart();
	}

	/// <summary>
	/// A new run of the game on the same save folder: the world and everything the game keeps statically start over.
	/// </summary>
	public void Restart()
	{
		Engine.EchoLog = false;
		Engine.Reset(SaveFolder);
		SteamVR_Controller.ResetDevices();
		SetStatic(typeof(Options), "options", null);
		SetStatic(typeof(CellController), "lastElevatorHeight", 0f);
		MetagameController.haveLoadedProgress = false;
		MetagameController.LastPlayedTrial = null;
		MetagameController.LastCompletedTrial = null;
		GameController.currentLevelSetup = null;
		GameController.lastRoundResult = null;
		GameController.roundNumber = 0;
		CaestusSelectPanel.leftCaestusType = CaestusType.None;
		CaestusSelectPanel.rightCaestusType = CaestusType.None;
		GamepadPlayerController.ClearPlayers();
		TutorialController.isFinished = false;
		GameHost.Scenes.RegisterAll();
	}

	public void Dispose()
	{
		Engine.Reset(SaveFolder);
		Directory.Delete(SaveFolder, true);
	}

	static void SetStatic(System.Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
	}

	public static string Scene
	{
		get { return SceneManager.GetActiveScene().name; }
	}

	public void Load(string scene)
	{
		Engine.LoadSceneNow(scene);
	}

	public bool RunUntil(System.Func<bool> condition, float seconds)
	{
		return Engine.RunUntil(condition, seconds);
	}

	public void Run(float seconds)
	{
		Engine.RunSeconds(seconds);
	}

	public static void Trigger(bool down)
	{
		SteamVR_Controller.Device device = SteamVR_Controller.Input(GameHost.PlayerRig.RightDevice);
		device.SetPress(EVRButtonId.k_EButton_Axis1, down);
		device.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(down ? 1f : 0f, 0f));
		Engine.Run(3);
	}

	public static void MoveHandTo(Vector3 point)
	{
		Controller hand = Object.FindObjectOfType<Player>().handRight;
		hand.transform.position += point - hand.fist.grabPointTransform.position;
	}

	public static void GrabAndPull(FlippySwitch lever)
	{
		Player player = Object.FindObjectOfType<Player>();
		Transform grabPoint = player.handLeft.fist.grabPointTransform;
		Transform handle = lever.GetComponentInChildren<BoxCollider>().transform;
		player.handLeft.transform.position += handle.position - grabPoint.position;
		SteamVR_Controller.Device device = SteamVR_Controller.Input(GameHost.PlayerRig.LeftDevice);
		device.SetAxis(EVRButtonId.k_EButton_Axis1, new Vector2(1f, 0f));
		device.SetPress(EVRButtonId.k_EButton_Axis1, true);
		Engine.Run(3);
		// The physics engine's part: the held lever turns on its hinge past upright.
		lever.transform.localRotation = Quaternion.Euler(-20f, 0f, 0f);
		Engine.Run(3);
	}

	/// <summary>
	/// Whether the sound controller has played `name` from its bank (a source it made, with a clip).
	/// </summary>
	public static bool Sounded(string name)
	{
		return Object.FindObjectsOfType<GvrAudioSource>().Any(s => s.name == "Sound " + name && s.clip != null);
	}
}
