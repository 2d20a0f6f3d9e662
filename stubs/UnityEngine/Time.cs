// Stand-in for the Unity engine (UnityEngine): Time; the clock advances by a fixed step each frame of
// UnityEngine.StandIn.PlayerLoop.
namespace UnityEngine
{
	public static class Time
	{
		static float s_DeltaTime;
		static float s_FixedDeltaTime = 0.02f;
		// True while FixedUpdate runs: deltaTime then gives fixedDeltaTime, as in Unity.
		internal static bool s_InFixedStep;

		// Summed in double, so that the frames' times stay exact multiples of the step as long as floats allow.
		static double s_Time, s_UnscaledTime;

		public static float time => (float)s_Time;
		public static float unscaledTime => (float)s_UnscaledTime;
		public static float unscaledDeltaTime { get; internal set; }
		public static float smoothDeltaTime => deltaTime;
		public static float timeSinceLevelLoad => time - levelLoadTime;
		public static int frameCount { get; internal set; }
		internal static float levelLoadTime;
		internal static double fixedTime;
		internal static double exactTime => s_Time;

		public static float deltaTime
		{
			get => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
		}

		public static float fixedDeltaTime
		{
			get => s_FixedDeltaTime;
			set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f;
		}

		internal static void Advance(float unscaledStep)
		{
			frameCount++;
			unscaledDeltaTime = unscaledStep;
			// Through decimal, the float step counts as its decimal value (0.02f as 0.02).
			double step = (double)(decimal)unscaledStep;
			s_UnscaledTime += step;
			s_DeltaTime = unscaledStep;
			s_Time += step;
		}

		internal static void Reset(float frameStep)
		{
			s_Time = 0;
			s_UnscaledTime = 0;
			unscaledDeltaTime = frameStep;
			s_DeltaTime = frameStep;
			s_FixedDeltaTime = 0.02f;
			s_InFixedStep = false;
			frameCount = 0;
			levelLoadTime = 0f;
			fixedTime = 0f;
		}
	}
}
