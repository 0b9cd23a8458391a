// Stand-in for Unity's Time: simulated game time advanced by EngineHost.Step (realtimeSinceStartup is the simulated unscaled time).
namespace UnityEngine {
	public class Time {
		internal static double s_Time;
		internal static double s_UnscaledTime;
		internal static double s_FixedTime;
		internal static bool s_InFixedStep;
		static float s_DeltaTime;

		/// <summary>
		/// Always the frame time, even inside FixedUpdate; Unity returns fixedTime there.
		/// </summary>
		public static float time { get { return (float)s_Time; } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get { return (float)s_UnscaledTime; } }
		public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float dt) {
			frameCount++;
			s_DeltaTime = dt * timeScale;
			s_UnscaledTime += dt;
			s_Time += (double)dt * timeScale;
		}

		internal static void ResetTime() {
			s_Time = 0;
			s_UnscaledTime = 0;
			s_FixedTime = 0;
			s_InFixedStep = false;
			s_DeltaTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
