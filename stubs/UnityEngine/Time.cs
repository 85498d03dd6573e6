// Stand-in for UnityEngine.Time (Unity engine): the clock that the engine stand-in's frame step advances.
namespace UnityEngine
{
	public static class Time
	{
		static float s_timeScale = 1f;
		internal static bool s_inFixedTimeStep;

		public static float time { get; private set; }
		public static float deltaTime
		{
			get { return s_inFixedTimeStep ? fixedDeltaTime : s_deltaTime; }
		}
		static float s_deltaTime;
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// Answers the frame clock, which stays fixed within a frame; Unity's reads real time and
		/// moves during a frame.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = Mathf.Max(0f, value); }
		}

		internal static void Advance(float realSeconds)
		{
			unscaledDeltaTime = realSeconds;
			unscaledTime += realSeconds;
			s_deltaTime = Mathf.Min(realSeconds, maximumDeltaTime) * s_timeScale;
			time += s_deltaTime;
			++frameCount;
		}
	}
}
