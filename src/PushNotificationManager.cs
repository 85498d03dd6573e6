using UnityEngine;
using System;
using System.Collections;
using UniRx;

/// <summary>
/// Bridges the GCM plugin's static callbacks to instance events. m_deviceToken is non-null only
/// between a successful device registration and a later registration failure.
/// </summary>
public class PushNotificationManager : MonoBehaviour
{
	//
	// Public events
	//

	public event Action<string, byte[]> DeviceRegistrationSucceeded;
	public event Action DeviceRegistrationFailed;
	public event Action DeviceUnregistrationSucceeded;
	public event Action DeviceUnregistrationFailed;
	public event Action BackendRegistrationSucceeded;
	public event Action BackendRegistrationFailed;
	public event Action BackendUnregistrationSucceeded;
	public event Action BackendUnregistrationFailed;

	//
	// Private/protected members
	//

	// Google Cloud Messaging sender id
	[SerializeField]
	private string m_gcmSenderId;

	// Device token
	private	string m_deviceToken;

	// Device token last sent to the backend
	private string m_backendToken;

	// Subscribe to boot events
	void Awake()
	{
		// AddTo(this) disposes the subscription when this component is destroyed, so the boot
		// callback cannot reach a dead manager.
		EventRouter.Global.Subscribe(OnGameInitialized, BootCodes.BOOT_GameInitialized).AddTo(this);
		EventRouter.Global.Subscribe(GameEventCode.Network_BootSyncComplete, RegisterTokenWithBackend).AddTo(this);
	}

	// Initialize push platform and register device
	private void OnGameInitialized()
	{
		// Must run before RegisterDevice, because Platform.Register reads the sender id through
		// ms_mgr, which is null until Init sets it.
		Platform.Init(this);

		if (Game.Settings.EnableNotifications)
		{
			RegisterDevice();
		}

		// Runs whether or not notifications are enabled, so support registration does not depend
		// on that setting.
		RegisterForSupportNotifications();
	}

	// Detach from push platform
	private void OnDestroy()
	{
		Platform.Shutdown(this);
	}

	//
	// Device methods
	//

	// Register device for push
	public void RegisterDevice()
	{
		Platform.Register();
	}

	// Unregister device for push
	public void UnregisterDevice()
	{
		UnregisterWithBackend();
		m_backendToken = null;
		Platform.Unregister();
	}

	//
	// Backend methods
	//

	// Register device with backend
	public bool RegisterWithBackend()
	{
		// Returns false without starting a coroutine until the player is logged in and a device
		// token has arrived; RegisterTokenWithBackend calls it when the token arrives and at each sign-in.
		if (!ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn || m_deviceToken == null)
		{
			return false;
		}

		ZalnoviaCore.Log("Push: Register with backend");

		StartCoroutine(BackendRegistrationCoroutine());

		return true;
	}

	// Register each device token with the backend once, as soon as the token and the sign-in are both there
	private void RegisterTokenWithBackend()
	{
		if (m_deviceToken != m_backendToken && RegisterWithBackend())
		{
			m_backendToken = m_deviceToken;
		}
	}

	// Unregister device with backend
	public bool UnregisterWithBackend()
	{
		if (!ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn || m_deviceToken == null)
		{
			return false;
		}

		ZalnoviaCore.Log("Push: Unregister with backend");

		StartCoroutine(BackendUnregistrationCoroutine());

		return true;
	}

	// Asynchronous coroutine to register device with backend
	private IEnumerator BackendRegistrationCoroutine()
	{
		bool submitting = true;
		bool success = false;
		ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute("api/user/push/register", new System.Collections.Generic.Dictionary<string, object> { { "token", m_deviceToken } }, response => { success = true; submitting = false; }, (status, message) => { submitting = false; }, 3);

		// Success and failure events fire once the backend has answered.
		while (submitting) { yield return null; }

		if (success)
		{
			if (BackendRegistrationSucceeded != null) { BackendRegistrationSucceeded(); }
		}
		else
		{
			if (BackendRegistrationFailed != null) { BackendRegistrationFailed(); }
		}
	}

	// Asynchronous coroutine to unregister device with backend
	private IEnumerator BackendUnregistrationCoroutine()
	{
		bool submitting = true;
		bool success = false;
		ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute("api/user/push/unregister", new System.Collections.Generic.Dictionary<string, object> { { "token", m_deviceToken } }, response => { success = true; submitting = false; }, (status, message) => { submitting = false; }, 3);

		while (submitting) { yield return null; }

		if (success)
		{
			if (BackendUnregistrationSucceeded != null) { BackendUnregistrationSucceeded(); }
		}
		else
		{
			if (BackendUnregistrationFailed != null) { BackendUnregistrationFailed(); }
		}
	}

	//
	// Support methods
	//

	// Register device with support
	private void RegisterForSupportNotifications()
	{
		ZalnoviaCore.Log("PushNotificationManager: registering ZalnoviaSupport for push");
		ZalnoviaSingleton<ZalnoviaSupport>.Get.RegisterForPushNotifications(m_gcmSenderId);
	}

	// Device was successfully registered for push... store the token and notify listeners
	private void OnDeviceRegistered(string deviceToken, byte[] deviceTokenBytes)
	{
		ZalnoviaCore.Log("Push: Device registered token=" + deviceToken);
		// The token is stored before listeners are told, so a handler that calls
		// RegisterWithBackend passes the token check.
		m_deviceToken = deviceToken;
		RegisterTokenWithBackend();

		if (DeviceRegistrationSucceeded != null) { DeviceRegistrationSucceeded(deviceToken, deviceTokenBytes); }

		// Support is registered here again with the token in place, so on success this runs twice
		// per boot.
		RegisterForSupportNotifications();
	}

	// Device failed the registration process for push :(
	private void OnDeviceRegistrationFail()
	{
		ZalnoviaCore.Log("Push: Device registration fail");
		// Clearing the token makes both backend methods return false until a later registration
		// succeeds.
		m_deviceToken = null;

		if (DeviceRegistrationFailed != null) { DeviceRegistrationFailed(); }
	}

	private void OnDeviceUnregistered()
	{
		ZalnoviaCore.Log("Push: Device unregistered");

		if (DeviceUnregistrationSucceeded != null) { DeviceUnregistrationSucceeded(); }
	}

	private void OnDeviceUnregistrationFail()
	{
		if (DeviceUnregistrationFailed != null) { DeviceUnregistrationFailed(); }
	}

	//
	// Utility classes
	//

	private class Platform
	{
		//
		// Public members
		//

		// Singleton PushNotificationManager that we forward events to
		public static PushNotificationManager ms_mgr = null;

		//
		// Private/protected members
		//

		private enum Action
		{
			None,
			Register,
			Unregister
		};

		//
		// Public methods
		//

		public static void Init(PushNotificationManager mgr)
		{
			// Static because the plugin events are static. Each Init call replaces the manager
			// that callbacks are forwarded to, so the last caller wins; the handlers are added
			// once however many times Init runs.
			ms_mgr = mgr;
            Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= OnRegistered;
            Prime31.GoogleCloudMessagingManager.registrationSucceededEvent += OnRegistered;

            Prime31.GoogleCloudMessagingManager.registrationFailedEvent -= OnRegisterFailed;
            Prime31.GoogleCloudMessagingManager.registrationFailedEvent += OnRegisterFailed;

            Prime31.GoogleCloudMessagingManager.unregistrationSucceededEvent -= OnUnregistered;
            Prime31.GoogleCloudMessagingManager.unregistrationSucceededEvent += OnUnregistered;

            Prime31.GoogleCloudMessagingManager.unregistrationFailedEvent -= OnUnregisterFailed;
            Prime31.GoogleCloudMessagingManager.unregistrationFailedEvent += OnUnregisterFailed;

            // GCM check
            Prime31.GoogleCloudMessaging.checkForNotifications();
		}

		public static void Shutdown(PushNotificationManager mgr)
		{
			if (ms_mgr != mgr) { return; }
			Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= OnRegistered;
			Prime31.GoogleCloudMessagingManager.registrationFailedEvent -= OnRegisterFailed;
			Prime31.GoogleCloudMessagingManager.unregistrationSucceededEvent -= OnUnregistered;
			Prime31.GoogleCloudMessagingManager.unregistrationFailedEvent -= OnUnregisterFailed;
			ms_mgr = null;
		}

		// Register device with push notifications
		public static void Register()
		{
			// Needs Init to have run first, otherwise ms_mgr is null here.
			ZalnoviaCore.Log("Push[Android]: Register for " + ms_mgr.m_gcmSenderId);
			Prime31.GoogleCloudMessaging.register(ms_mgr.m_gcmSenderId);
		}

		public static void Unregister()
		{
			ZalnoviaCore.Log("Push[Android]: Unregister");
			Prime31.GoogleCloudMessaging.unRegister();
		}

		//
		// Private/protected methods
		//

		// When the device is registered with GCM on Android, forward the registration to the manager
		private static void OnRegistered(string registrationId)
		{
			ZalnoviaCore.Log("Push[Android]: Device registered id=" + registrationId);
			// GCM supplies only a string id, so DeviceRegistrationSucceeded listeners always get
			// null bytes on this path and must accept null.
			ms_mgr.OnDeviceRegistered(registrationId, null);
		}

		private static void OnRegisterFailed(string err)
		{
			ZalnoviaCore.Log("Push[Android]: Register failed, error=" + err);
			ms_mgr.OnDeviceRegistrationFail();
		}

		private static void OnUnregistered()
		{
			ZalnoviaCore.Log("Push[Android]: Unregistered");
			ms_mgr.OnDeviceUnregistered();
		}

		private static void OnUnregisterFailed(string err)
		{
			ZalnoviaCore.Log("Push[Android]: Unregister failed, error=" + err);
			ms_mgr.OnDeviceUnregistrationFail();
		}
	}
}
