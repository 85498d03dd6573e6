using System;
using UniRx;
using UnityEngine;

/// <summary>
/// A handler subscribed to one or more event codes of an EventRouter. Dispose removes it, after which it
/// receives nothing.
/// </summary>
public class RouterSubscription : IDisposable
{
	EventRouter m_router;
	readonly object[] m_eventCodes;
	readonly Action<object, object> m_handler;

	internal RouterSubscription(EventRouter router, object[] eventCodes, Action<object, object> handler)
	{
		m_router = router;
		m_eventCodes = eventCodes;
		m_handler = handler;
	}

	public bool IsDisposed
	{
		get { return m_router == null; }
	}

	internal object[] EventCodes
	{
		get { return m_eventCodes; }
	}

	internal void Invoke(object eventCode, object parameter)
	{
		m_handler(eventCode, parameter);
	}

	/// <summary>
	/// Disposes the subscription when the component's object is destroyed.
	/// </summary>
	public RouterSubscription AddTo(Component component)
	{
		return DisposableExtensions.AddTo(this, component);
	}

	public void Dispose()
	{
		if (m_router != null)
		{
			m_router.Remove(this);
			m_router = null;
		}
	}
}
