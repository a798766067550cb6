using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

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
}
