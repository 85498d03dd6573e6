using System;
using UnityEngine;

namespace Zalnovia.Extensions
{
	public static class ComponentEventExtensions
	{
		/// <summary>
		/// Subscribes the handler to the event for as long as the component lives: the subscription
		/// ends when the component is destroyed.
		/// </summary>
		public static RouterSubscription SubscribeToEvent(this Component component, Action handler, Enum eventCode)
		{
			return EventRouter.Global.Subscribe(eventCode, handler).AddTo(component);
		}
	}
}
