using System;
using System.Collections.Generic;

/// <summary>
/// Routes events, named by an enum value or by a string, to the handlers subscribed to them. An event routed with
/// parameters hands its handlers no parameter (none given), the parameter itself (one given) or the array of
/// parameters (more than one). A persistent event also reaches every handler that subscribes to it later.
/// </summary>
public class EventRouter
{
	public delegate void Handler0();

	public delegate void Handler2(Enum eventCode, object parameter);

	static EventRouter s_global;

	readonly Dictionary<object, List<RouterSubscription>> m_subscriptions = new Dictionary<object, List<RouterSubscription>>();
	readonly HashSet<object> m_persistentEvents = new HashSet<object>();

	/// <summary>
	/// The router that the whole game shares.
	/// </summary>
	public static EventRouter Global
	{
		get
		{
			if (s_global == null)
			{
				s_global = new EventRouter();
			}
			return s_global;
		}
	}

	#region Subscribe

	public RouterSubscription Subscribe(Handler0 handler, params Enum[] eventCodes)
	{
		return Add(eventCodes, (code, parameter) => handler());
	}

	public RouterSubscription Subscribe(Handler2 handler, params Enum[] eventCodes)
	{
		return Add(eventCodes, (code, parameter) => handler((Enum)code, parameter));
	}

	public RouterSubscription Subscribe(Enum eventCode, Action handler)
	{
		return Add(new object[] { eventCode }, (code, parameter) => handler());
	}

	public RouterSubscription Subscribe(Enum eventCode, Action<Enum, object> handler)
	{
		return Add(new object[] { eventCode }, (code, parameter) => handler((Enum)code, parameter));
	}

	public RouterSubscription Subscribe(Action<string, object> handler, params string[] eventCodes)
	{
		return Add(eventCodes, (code, parameter) => handler((string)code, parameter));
	}

	RouterSubscription Add(object[] eventCodes, Action<object, object> handler)
	{
		RouterSubscription subscription = new RouterSubscription(this, (object[])eventCodes.Clone(), handler);
		foreach (object eventCode in subscription.EventCodes)
		{
			List<RouterSubscription> list;
			if (!m_subscriptions.TryGetValue(eventCode, out list))
			{
				list = new List<RouterSubscription>();
				m_subscriptions.Add(eventCode, list);
			}
			list.Add(subscription);
		}
		// A persistent event that was already routed reaches the new handler at once.
		foreach (object eventCode in subscription.EventCodes)
		{
			if (m_persistentEvents.Contains(eventCode) && !subscription.IsDisposed)
			{
				subscription.Invoke(eventCode, null);
			}
		}
		return subscription;
	}

	internal void Remove(RouterSubscription subscription)
	{
		foreach (object eventCode in subscription.EventCodes)
		{
			List<RouterSubscription> list;
			if (m_subscriptions.TryGetValue(eventCode, out list))
			{
				list.Remove(subscription);
			}
		}
	}

	#endregion

	#region Route

	public void RouteEvent(Enum eventCode, params object[] parameters)
	{
		Route(eventCode, parameters);
	}

	public void RouteEvent(string eventCode, params object[] parameters)
	{
		Route(eventCode, parameters);
	}

	/// <summary>
	/// Routes the event now and keeps it, so that a handler subscribing later still receives it.
	/// </summary>
	public void RoutePersistentEvent(Enum eventCode)
	{
		m_persistentEvents.Add(eventCode);
		Route(eventCode, null);
	}

	void Route(object eventCode, object[] parameters)
	{
		List<RouterSubscription> list;
		if (!m_subscriptions.TryGetValue(eventCode, out list) || list.Count == 0)
		{
			return;
		}
		object parameter = null;
		if (parameters != null && parameters.Length == 1)
		{
			parameter = parameters[0];
		}
		else if (parameters != null && parameters.Length > 1)
		{
			parameter = parameters;
		}
		// A handler may subscribe or dispose while the event is routed: the handlers subscribed now are called,
		// less those disposed on the way.
		foreach (RouterSubscription subscription in list.ToArray())
		{
			if (!subscription.IsDisposed)
			{
				subscription.Invoke(eventCode, parameter);
			}
		}
	}

	#endregion
}
