// Stand-in for Prime31.GoogleCloudMessagingManager (Prime31's Google Cloud Messaging plug-in): the events through which the plug-in answers a registration.
using System;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		/// <summary>
		/// The device is registered: the registration id.
		/// </summary>
		public static event Action<string> registrationSucceededEvent;

		/// <summary>
		/// The registration failed: the error.
		/// </summary>
		public static event Action<string> registrationFailedEvent;

		public static event Action unregistrationSucceededEvent;

		public static event Action<string> unregistrationFailedEvent;

		internal static void RaiseRegistrationSucceeded(string registrationId)
		{
			if (registrationSucceededEvent != null)
			{
				registrationSucceededEvent(registrationId);
			}
		}

		internal static void RaiseRegistrationFailed(string error)
		{
			if (registrationFailedEvent != null)
			{
				registrationFailedEvent(error);
			}
		}

		internal static void RaiseUnregistrationSucceeded()
		{
			if (unregistrationSucceededEvent != null)
			{
				unregistrationSucceededEvent();
			}
		}

		internal static void RaiseUnregistrationFailed(string error)
		{
			if (unregistrationFailedEvent != null)
			{
				unregistrationFailedEvent(error);
			}
		}
	}
}
