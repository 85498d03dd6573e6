// Stand-in for UniRx.MainThreadDispatcher (UniRx): the hidden object whose coroutines run the observables on the engine's frames.
using System.Collections;
using UnityEngine;

namespace UniRx
{
	public sealed class MainThreadDispatcher : MonoBehaviour
	{
		static MainThreadDispatcher s_instance;

		internal static Coroutine Run(IEnumerator routine)
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("MainThreadDispatcher");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<MainThreadDispatcher>();
			}
			return s_instance.StartCoroutine(routine);
		}

		internal static void Stop(Coroutine coroutine)
		{
			if (s_instance != null && coroutine != null)
			{
				s_instance.StopCoroutine(coroutine);
			}
		}
	}
}
