// Stand-in for UniRx's coroutine-based observables (UniRx): each subscription runs its own coroutine on the main-thread dispatcher; disposing stops it.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
	internal sealed class CoroutineObservable<T> : IObservable<T>
	{
		readonly Func<IObserver<T>, IEnumerator> m_run;

		internal CoroutineObservable(Func<IObserver<T>, IEnumerator> run)
		{
			m_run = run;
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			Subscription subscription = new Subscription(observer);
			subscription.m_coroutine = MainThreadDispatcher.Run(m_run(subscription));
			return subscription;
		}

		sealed class Subscription : IObserver<T>, IDisposable
		{
			readonly IObserver<T> m_observer;
			internal Coroutine m_coroutine;
			bool m_stopped;

			internal Subscription(IObserver<T> observer)
			{
				m_observer = observer;
			}

			public void OnNext(T value)
			{
				if (!m_stopped)
				{
					m_observer.OnNext(value);
				}
			}

			public void OnError(Exception error)
			{
				if (!m_stopped)
				{
					m_stopped = true;
					m_observer.OnError(error);
				}
			}

			public void OnCompleted()
			{
				if (!m_stopped)
				{
					m_stopped = true;
					m_observer.OnCompleted();
				}
			}

			public void Dispose()
			{
				m_stopped = true;
				MainThreadDispatcher.Stop(m_coroutine);
			}
		}
	}
}
