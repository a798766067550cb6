// Stand-in for Unity's UnityEngine.Debug: log lines go to standard output and to Engine.LogLines; drawing does nothing.
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Engine.WriteLog("", message); }

		/// <summary>
		/// The context is ignored here; Unity uses it to link the log entry to that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }

		public static void LogWarning(object message) { Engine.WriteLog("Warning: ", message); }

		public static void LogWarning(object message, Object context) { LogWarning(message); }

		public static void LogError(object message) { Engine.WriteLog("Error: ", message); }

		public static void LogError(object message, Object context) { LogError(message); }

		internal static void LogException(Exception exception) {
			Engine.Exceptions.Add(exception);
			Engine.WriteLog("Exception: ", exception.GetType().Name + ": " + exception.Message + Where(exception));
		}

		static string Where(Exception e) {
			System.Reflection.MethodBase site = e.TargetSite;
			return site == null ? "" : " (in " + (site.DeclaringType != null ? site.DeclaringType.Name + "." : "") + site.Name + ")";
		}

		public static void DrawLine(Vector3 start, Vector3 end) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		public static void DrawRay(Vector3 start, Vector3 dir) { }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

		/// <summary>
		/// Does nothing here; Unity's Debug.Break pauses the editor.
		/// </summary>
		public static void Break() { }
	}
}
