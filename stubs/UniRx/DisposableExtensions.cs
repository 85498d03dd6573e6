// Stand-in for UniRx.DisposableExtensions.AddTo (UniRx): disposes the subscription when the component's object is destroyed.
using System;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
	public static class DisposableExtensions
	{
		public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
		{
			if (gameObjectComponent == null)
			{
				disposable.Dispose();
				return disposable;
			}
			GameObject go = gameObjectComponent.gameObject;
			ObservableDestroyTrigger trigger = go.GetComponent<ObservableDestroyTrigger>();
			if (trigger == null)
			{
				trigger = go.AddComponent<ObservableDestroyTrigger>();
			}
			trigger.AddDisposableOnDestroy(disposable);
			return disposable;
		}
	}
}
