// Stand-in for Unity's UnityEngine.Time: deterministic frames of 1/60 s scaled by timeScale; the Engine advances it.
namespace UnityEngine {
	public static class Time {
		internal const float FrameLength = 1f / 60f;

		internal static float frameDelta, scaledTime, unscaled, levelStart, fixedStepTime;
		internal static bool inFixedStep;
		static float scale = 1f;

		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }

		public static float smoothDeltaTime { get { return frameDelta; } }

		public static float time { get { return inFixedStep ? fixedStepTime : scaledTime; } }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float unscaledDeltaTime { get { return frameCount > 0 ? FrameLength : 0f; } }

		public static float unscaledTime { get { return unscaled; } }

		/// <summary>
		/// In this stub it returns only the summed fixed frame lengths, the same as unscaledTime.
		/// Unity returns real wall-clock seconds since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaled; } }

		public static float timeSinceLevelLoad { get { return scaledTime - levelStart; } }

		public static int frameCount { get; internal set; }

		public static float timeScale {
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void Reset() {
			frameDelta = scaledTime = unscaled = levelStart = fixedStepTime = 0f;
			inFixedStep = false;
			scale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
