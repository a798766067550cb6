using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// Plays the engine's part: registers the scenes, loads the first scene (third argument, default "Title") and runs
	/// frames until the game quits or the time limit (seconds, first argument) runs out, one frame each 1/60 s. Each line on standard input presses a key (a KeyCode name).
	/// </summary>
	public static class Program {
		public static int Main(string[] args) {
			float limit = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
			string dataPath = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "save");
			string firstScene = args.Length > 2 ? args[2] : "Title";
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line.Trim());
			});
			reader.IsBackground = true;
			reader.Start();

			Engine.Reset(dataPath);
			Scenes.RegisterAll();
			Engine.LoadSceneNow(firstScene);
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while (!Engine.IsQuitting && Time.unscaledTime < limit) {
				string line;
				while (lines.TryDequeue(out line)) {
					KeyCode key;
					if (Enum.TryParse(line, true, out key)) Input.TapKey(key);
					else if (line.Length > 0) Console.WriteLine("Not a key: " + line);
				}
				Engine.Step();
				int ahead = (int)((Time.unscaledTime - clock.Elapsed.TotalSeconds) * 1000);
				if (ahead > 0) Thread.Sleep(ahead);
			}
			Console.WriteLine("Stopped in scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " after " + Time.frameCount + " frames");
			return 0;
		}
	}
}
