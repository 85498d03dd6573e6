/*
 * Checks push registration against a stubbed backend. Launch restarts the boot with a handler that
 * signs the user in, records each push call with its token and answers it with success or failure
 * as asked. It then subscribes to the manager's six events, so only events raised after the boot
 * are recorded. Dispose puts the static registration id and backend state back for later tests.
 */
using System.Collections.Generic;
using Prime31;
using Xunit;

public class PushTests : SceneTest
{
	/// <summary>
	/// Events of the manager in the order raised, compared whole with the expected list.
	/// </summary>
	readonly List<string> m_events = new List<string>();
	readonly List<string> m_server = new List<string>();

	public override void Dispose()
	{
		GoogleCloudMessaging.RegistrationId = null;
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>A second launch (the manager of the first one ends) that signs in to a server that answers the push calls.</summary>
	PushNotificationManager Launch(bool serverAccepts)
	{
		Boot.Start();
		ZalnoviaBackend.Connected = true;
		ZalnoviaBackend.Handler = request =>
		{
			if (request.EndPoint == LoginManager.k_loginEndPoint)
			{
				request.Succeed(new Dictionary<string, object> { { "userId", "u1" } });
				return;
			}
			if (!request.EndPoint.StartsWith("api/user/push/"))
			{
				request.Fail(404, "Not found");
				return;
			}
			// Recorded before answering, so failed calls show up too; each entry is the endpoint,
			// a space, then the token.
			m_server.Add(request.EndPoint + " " + request.Payload["token"]);
			if (serverAccepts)
			{
				request.Succeed(new Dictionary<string, object>());
			}
			else
			{
				request.Fail(500, "Server error");
			}
		};
		// The restart comes after the handler is set, so this launch signs in and registers
		// whatever token is set at that point.
		Boot.Restart();
		PushNotificationManager push = Game.PushNotificationManager;
		push.DeviceRegistrationSucceeded += (token, bytes) => m_events.Add("device " + token);
		push.DeviceRegistrationFailed += () => m_events.Add("device failed");
		push.DeviceUnregistrationSucceeded += () => m_events.Add("device off");
		push.BackendRegistrationSucceeded += () => m_events.Add("backend");
		push.BackendRegistrationFailed += () => m_events.Add("backend failed");
		push.BackendUnregistrationSucceeded += () => m_events.Add("backend off");
		return push;
	}

	[Fact]
	public void TheBootRegistersTheDeviceWithTheBackendOnceSignedInAndUnregisteringTheDeviceUnregistersItThere()
	{
		GoogleCloudMessaging.RegistrationId = "reg-1";
		PushNotificationManager push = Launch(true);
		Assert.True(ZalnoviaBackend.Get.IsLoggedIn);
		Assert.Equal(new[] { "api/user/push/register reg-1" }, m_server);
		Assert.Contains("Log: Push[Android]: Register for 000000000000", m_log);

		push.UnregisterDevice();
		// Two frames let the backend and device unregistrations complete; the backend one goes
		// first.
		Frames(2);
		Assert.Equal(new[] { "backend off", "device off" }, m_events);
		Assert.Equal(new[] { "api/user/push/register reg-1", "api/user/push/unregister reg-1" }, m_server);
	}

	[Fact]
	public void FailedRegistrationsAreReportedAndWithoutATokenTheBackendIsNotAsked()
	{
		PushNotificationManager push = Launch(false);
		Assert.True(ZalnoviaBackend.Get.IsLoggedIn);

		// With no registration id the device registration fails and the backend is not called, as
		// the server list keeps only reg-2.
		push.RegisterDevice();
		Assert.False(push.RegisterWithBackend());
		GoogleCloudMessaging.RegistrationId = "reg-2";
		push.RegisterDevice();
		Frames(2);

		Assert.Equal(new[] { "device failed", "device reg-2", "backend failed" }, m_events);
		Assert.Equal(new[] { "api/user/push/register reg-2" }, m_server);
	}
}
