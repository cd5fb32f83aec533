// Stand-in for the Unity engine: Time. Frames are a fixed 1/30 s of unscaled time so runs repeat;
// deltaTime is that times timeScale, and inside FixedUpdate time and deltaTime are the fixed step's.
namespace UnityEngine
{
	public static class Time
	{
		internal const float k_fFrameTime = 1f / 30f;
		internal static double ms_dTime, ms_dFixedTime, ms_dRealtime, ms_dLevelLoadTime;
		internal static float ms_fDeltaTime, ms_fUnscaledDeltaTime;
		internal static bool ms_bInFixedStep;
		internal static int ms_nFrameCount;
		static float ms_fTimeScale = 1f;
		static float ms_fFixedDeltaTime = 0.02f;

		public static float time { get { return (float)(ms_bInFixedStep ? ms_dFixedTime : ms_dTime); } }
		public static float deltaTime { get { return ms_bInFixedStep ? ms_fFixedDeltaTime : ms_fDeltaTime; } }
		public static float unscaledDeltaTime { get { return ms_fUnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)ms_dRealtime; } }
		public static float timeSinceLevelLoad { get { return (float)(ms_dTime - ms_dLevelLoadTime); } }
		public static int frameCount { get { return ms_nFrameCount; } }
		public static float fixedDeltaTime { get { return ms_fFixedDeltaTime; } set { ms_fFixedDeltaTime = value > 0.0001f ? value : 0.0001f; } }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get { return ms_fTimeScale; } set { ms_fTimeScale = value < 0f ? 0f : value; } }

		internal static void Reset()
		{
			ms_dTime = ms_dFixedTime = ms_dRealtime = ms_dLevelLoadTime = 0.0;
			ms_fDeltaTime = ms_fUnscaledDeltaTime = 0f;
			ms_bInFixedStep = false;
			ms_nFrameCount = 0;
			ms_fTimeScale = 1f;
			ms_fFixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
		}

		internal static void BeginFrame()
		{
			ms_nFrameCount++;
			ms_fUnscaledDeltaTime = k_fFrameTime;
			ms_fDeltaTime = k_fFrameTime * ms_fTimeScale;
			ms_dTime += ms_fDeltaTime;
			// Advances by the fixed frame time, not by the wall clock that Unity's
			// realtimeSinceStartup reads.
			ms_dRealtime += k_fFrameTime;
		}
	}
}
