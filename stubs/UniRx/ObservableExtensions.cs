// Stand-in for UniRx.ObservableExtensions (UniRx): Subscribe with actions; an error that nothing handles is thrown, as UniRx does.
using System;
using System.Runtime.ExceptionServices;

namespace UniRx
{
	public static class ObservableExtensions
	{
		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return source.Subscribe(new ActionObserver<T>(null, null, null));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			return source.Subscribe(new ActionObserver<T>(onNext, onError, onCompleted));
		}

		sealed class ActionObserver<T> : IObserver<T>
		{
			readonly Action<T> m_onNext;
			readonly Action<Exception> m_onError;
			readonly Action m_onCompleted;

			internal ActionObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
			{
				m_onNext = onNext;
				m_onError = onError;
				m_onCompleted = onCompleted;
			}

			/// <summary>
			/// Values that come after an error or completion still reach onNext here, whereas the
			/// observer that UniRx's Subscribe builds drops every call once it has stopped.
			/// </summary>
			public void OnNext(T value)
			{
				m_onNext?.Invoke(value);
			}

			public void OnError(Exception error)
			{
				if (m_onError == null)
				{
					ExceptionDispatchInfo.Capture(error).Throw();
				}
				m_onError(error);
			}

			public void OnCompleted()
			{
				m_onCompleted?.Invoke();
			}
		}
	}
}
