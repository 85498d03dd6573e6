// Stand-in for UniRx.Observable (UniRx): the observables that the game makes from coroutines and frames, and the operators it calls on them.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
	public static class Observable
	{
		/// <summary>Runs the coroutine on the engine's frames when subscribed; tells Unit and completes when it ends.</summary>
		public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
		{
			return new CoroutineObservable<Unit>(observer => Emit(coroutine(), observer, Unit.Default));
		}

		/// <summary>Tells Unit and completes on the next frame.</summary>
		public static IObservable<Unit> NextFrame()
		{
			return FromCoroutine(WaitOneFrame);
		}

		/// <summary>Tells 0 and completes once the time is past, timed scaled or unscaled as the scheduler times.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
		{
			return new CoroutineObservable<long>(observer => Emit(Wait((float)dueTime.TotalSeconds, scheduler.IgnoreTimeScale), observer, 0L));
		}

		public static IObservable<Unit> ToObservable(this IEnumerator coroutine)
		{
			return new CoroutineObservable<Unit>(observer => Emit(coroutine, observer, Unit.Default));
		}

		public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
		{
			return new DoObservable<T>(source, null, null, onCancel);
		}

		public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
		{
			return new DoObservable<T>(source, onError, null, null);
		}

		public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
		{
			return new DoObservable<T>(source, null, onCompleted, null);
		}

		static IEnumerator WaitOneFrame()
		{
			yield return null;
		}

		static IEnumerator Wait(float seconds, bool ignoreTimeScale)
		{
			float end = (ignoreTimeScale ? Time.unscaledTime : Time.time) + seconds;
			while ((ignoreTimeScale ? Time.unscaledTime : Time.time) < end)
			{
				yield return null;
			}
		}

		/// <summary>Steps the coroutine as the engine would; an exception in it ends the observable with the error.</summary>
		static IEnumerator Emit<T>(IEnumerator routine, IObserver<T> observer, T value)
		{
			while (true)
			{
				try
				{
					if (!routine.MoveNext())
					{
						break;
					}
				}
				catch (Exception e)
				{
					observer.OnError(e);
					yield break;
				}
				yield return routine.Current;
			}
			observer.OnNext(value);
			observer.OnCompleted();
		}
	}
}
