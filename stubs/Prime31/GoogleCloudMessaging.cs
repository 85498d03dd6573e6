// Stand-in for Prime31.GoogleCloudMessaging (Prime31's Google Cloud Messaging plug-in): a device without push; registration fails through the manager's events unless a test gives the registration id.
namespace Prime31
{
	/// <summary>
	/// Registers the device with Google Cloud Messaging. Answers come through
	/// <see cref="GoogleCloudMessagingManager"/>'s events.
	/// </summary>
	public static class GoogleCloudMessaging
	{
		/// <summary>
		/// The error of a device without the push service.
		/// </summary>
		public const string k_serviceNotAvailable = "SERVICE_NOT_AVAILABLE";

		private static bool s_registered;

		/// <summary>
		/// The registration id that the push service gives this device; null (the default): the device
		/// has no push service and every registration fails.
		/// </summary>
		public static string RegistrationId;

		public static void register(string senderId)
		{
			if (RegistrationId == null)
			{
				GoogleCloudMessagingManager.RaiseRegistrationFailed(k_serviceNotAvailable);
				return;
			}
			s_registered = true;
			GoogleCloudMessagingManager.RaiseRegistrationSucceeded(RegistrationId);
		}

		public static void unRegister()
		{
			if (!s_registered)
			{
				GoogleCloudMessagingManager.RaiseUnregistrationFailed(k_serviceNotAvailable);
				return;
			}
			s_registered = false;
			GoogleCloudMessagingManager.RaiseUnregistrationSucceeded();
		}

		// No notification is waiting: none came while the game was closed.
		public static void checkForNotifications()
		{
		}
	}
}
