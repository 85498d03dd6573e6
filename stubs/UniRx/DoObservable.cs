// Stand-in for UniRx's Do operators (UniRx): passes the source's values on and calls the given actions on error, on completion or when disposed before the end.
using System;

namespace UniRx
{
	internal sealed class DoObservable<T> : IObservable<T>
	{
		readonly IObservable<T> m_source;
		readonly Action<Exception> m_onError;
		readonly Action m_onCompleted;
		readonly Action m_onCancel;

		internal DoObservable(IObservable<T> source, Action<Exception> onError, Action onCompleted, Action onCancel)
		{
			m_source = source;
			m_onError = onError;
			m_onCompleted = onCompleted;
			m_onCancel = onCancel;
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			Subscription subscription = new Subscription(this, observer);
			subscription.m_source = m_source.Subscribe(subscription);
			return subscription;
		}

		sealed class Subscription : IObserver<T>, IDisposable
		{
			readonly DoObservable<T> m_parent;
			readonly IObserver<T> m_observer;
			internal IDisposable m_source;
			bool m_stopped;

			internal Subscription(DoObservable<T> parent, IObserver<T> observer)
			{
				m_parent = parent;
				m_observer = observer;
			}

			public void OnNext(T value)
			{
				m_observer.OnNext(value);
			}

			public void OnError(Exception error)
			{
				m_stopped = true;
				// An exception thrown by this action leaves the method before the observer hears
				// of the error; UniRx's Do operators catch it and pass it to the observer's
				// OnError instead.
				m_parent.m_onError?.Invoke(error);
				m_observer.OnError(error);
			}

			public void OnCompleted()
			{
				m_stopped = true;
				m_parent.m_onCompleted?.Invoke();
				m_observer.OnCompleted();
			}

			public void Dispose()
			{
				if (!m_stopped)
				{
					m_stopped = true;
					m_parent.m_onCancel?.Invoke();
				}
				m_source?.Dispose();
			}
		}
	}
}
