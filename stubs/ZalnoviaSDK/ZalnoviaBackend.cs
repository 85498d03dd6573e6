// Stand-in for ZalnoviaBackend (the maker's SDK: the game's server): it keeps no data; each request goes to the handler that a test sets, and fails as not connected on the next frame while offline (the default) or with no handler; a handler may answer later, and its refusal is told on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The connection to the game's server. A test plays the server: <see cref="Connected"/> puts the device
/// on line and <see cref="Handler"/> answers the requests. Signing in goes through the login manager.
/// </summary>
public class ZalnoviaBackend : ZalnoviaService<ZalnoviaBackend>
{
	/// <summary>
	/// Why linking a social account failed; the server names it in the failure message.
	/// </summary>
	public enum AssociationError
	{
		Failed,
		SameAccount,
		AlreadyAssociated
	}

	/// <summary>
	/// The status code of a request that reached no server (no HTTP answer).
	/// </summary>
	public const int k_notConnectedStatus = 0;
	public const string k_notConnectedMessage = "Not connected";

	private static bool s_connected;

	/// <summary>
	/// The server: it receives each request and answers it, at once or later. Null: no server answers.
	/// </summary>
	public static Action<RESTAPIRequest> Handler;

	/// <summary>
	/// Whether the device reaches the server; false until a test sets it. A change is told to the
	/// live backend's listeners.
	/// </summary>
	public static bool Connected
	{
		get { return s_connected; }
		set
		{
			if (s_connected == value)
			{
				return;
			}
			s_connected = value;
			ZalnoviaBackend backend = Live;
			if (backend != null && backend.ConnectionStateChanged != null)
			{
				backend.ConnectionStateChanged(value);
			}
		}
	}

	public event Action<bool> ConnectionStateChanged;

	public bool IsConnected
	{
		get { return s_connected; }
	}

	/// <summary>
	/// True once the server has accepted a login (see LoginManager).
	/// </summary>
	public bool IsLoggedIn { get; private set; }

	/// <summary>
	/// The user id that the server gave at login; null before.
	/// </summary>
	public string UserId { get; private set; }

	public void Execute(string endPoint, Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure, int maxRetries)
	{
		Execute(endPoint, null, onSuccess, onFailure, maxRetries);
	}

	public void Execute(string endPoint, IDictionary<string, object> payload,
		Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure, int maxRetries)
	{
		RESTAPIRequest request = new RESTAPIRequest(endPoint, payload, onSuccess, onFailure);
		request.m_inCall = true;
		if (!s_connected || Handler == null)
		{
			request.Fail(k_notConnectedStatus, k_notConnectedMessage);
		}
		else
		{
			Handler(request);
		}
		request.m_inCall = false;
		if (request.m_heldFailure != null)
		{
			StartCoroutine(FailLater(request.m_heldFailure));
		}
	}

	/// <summary>
	/// A request that reaches no server, or that the server refuses at once, fails on the next frame, never inside
	/// the call, as a network request does.
	/// </summary>
	private IEnumerator FailLater(Action fail)
	{
		yield return null;
		fail();
	}

	/// <summary>
	/// Called by the login manager when the server has accepted the login.
	/// </summary>
	internal void SetLoggedIn(string userId)
	{
		IsLoggedIn = true;
		UserId = userId;
	}
}
