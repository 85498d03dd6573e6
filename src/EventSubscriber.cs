using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A script that listens to the global EventRouter while it is enabled. A subclass overrides Subscribe, names its
/// events with SubscribeTo and calls base.Subscribe last, which subscribes them; all are disposed when the script is
/// disabled or destroyed.
/// </summary>
public class EventSubscriber : MonoBehaviour
{
	readonly List<KeyValuePair<Enum, Action<Enum, object>>> m_pending = new List<KeyValuePair<Enum, Action<Enum, object>>>();
	readonly List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

	protected virtual void OnEnable()
	{
		Subscribe();
	}

	protected virtual void OnDisable()
	{
		foreach (RouterSubscription subscription in m_subscriptions)
		{
			subscription.Dispose();
		}
		m_subscriptions.Clear();
	}

	/// <summary>
	/// Subscribes the handlers named by SubscribeTo since the last call.
	/// </summary>
	protected virtual void Subscribe()
	{
		foreach (KeyValuePair<Enum, Action<Enum, object>> pair in m_pending)
		{
			m_subscriptions.Add(EventRouter.Global.Subscribe(pair.Key, pair.Value));
		}
		m_pending.Clear();
	}

	protected void SubscribeTo(Enum eventCode, Action handler)
	{
		m_pending.Add(new KeyValuePair<Enum, Action<Enum, object>>(eventCode, (code, parameter) => handler()));
	}

	protected void SubscribeTo(Enum eventCode, Action<Enum, object> handler)
	{
		m_pending.Add(new KeyValuePair<Enum, Action<Enum, object>>(eventCode, handler));
	}
}
