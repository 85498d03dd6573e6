// Stand-in for UniRx.Triggers.ObservableDestroyTrigger (UniRx): the component that disposes what AddTo handed it when its object is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Triggers
{
	public class ObservableDestroyTrigger : MonoBehaviour
	{
		readonly List<IDisposable> m_disposables = new List<IDisposable>();
		bool m_destroyed;

		public void AddDisposableOnDestroy(IDisposable disposable)
		{
			if (m_destroyed)
			{
				disposable.Dispose();
				return;
			}
			m_disposables.Add(disposable);
		}

		void OnDestroy()
		{
			m_destroyed = true;
			foreach (IDisposable disposable in m_disposables)
			{
				disposable.Dispose();
			}
			m_disposables.Clear();
		}
	}
}
