// Stand-in for UniRx.IScheduler and UniRx.Scheduler (UniRx): the main-thread schedulers, which time on the engine's frames, scaled or unscaled.
namespace UniRx
{
	public interface IScheduler
	{
		/// <summary>Whether the scheduler times with unscaled time.</summary>
		bool IgnoreTimeScale { get; }
	}

	public static class Scheduler
	{
		sealed class MainThreadScheduler : IScheduler
		{
			readonly bool m_ignoreTimeScale;

			public MainThreadScheduler(bool ignoreTimeScale)
			{
				m_ignoreTimeScale = ignoreTimeScale;
			}

			public bool IgnoreTimeScale
			{
				get { return m_ignoreTimeScale; }
			}
		}

		public static readonly IScheduler MainThreadIgnoreTimeScale = new MainThreadScheduler(true);
	}
}
