using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zalnovia.Extensions
{
	public static class ComponentEventExtensions
	{
		private static readonly ConditionalWeakTable<Component, Dictionary<KeyValuePair<Enum, Action>, RouterSubscription>> s_subscriptions = new ConditionalWeakTable<Component, Dictionary<KeyValuePair<Enum, Action>, RouterSubscription>>();

		/// <summary>
		/// Subscribes the handler to the event for as long as the component lives: the subscription
		/// ends when the component is destroyed, or when it is disposed. The same handler subscribed
		/// again to the same event for the component replaces its earlier subscription, so that a
		/// component that subscribes in OnEnable hears each event once.
		/// </summary>
		public static RouterSubscription SubscribeToEvent(this Component component, Action handler, Enum eventCode)
		{
			Dictionary<KeyValuePair<Enum, Action>, RouterSubscription> subscriptions = s_subscriptions.GetOrCreateValue(component);
			KeyValuePair<Enum, Action> key = new KeyValuePair<Enum, Action>(eventCode, handler);
			RouterSubscription earlier;
			if (subscriptions.TryGetValue(key, out earlier))
			{
				earlier.Dispose();
			}
			return subscriptions[key] = EventRouter.Global.Subscribe(eventCode, handler).AddTo(component);
		}
	}
}
