// Stand-in for RESTAPIRequest (the maker's SDK): one request to the game's server as ZalnoviaBackend.Execute sends it; the server (a handler that a test sets) answers it.
using System;
using System.Collections.Generic;

/// <summary>
/// A request to a server of the maker's: the end point, the payload, and the caller's two answers.
/// The server answers once, now or later, with <see cref="Succeed"/> or <see cref="Fail"/>.
/// </summary>
public class RESTAPIRequest
{
	private readonly Action<IDictionary<string, object>> m_onSuccess;
	private readonly Action<int, string> m_onFailure;

	/// <summary>
	/// Set by ZalnoviaBackend.Execute while the server handles the request; a refusal given then is held here and
	/// told on a later frame, never inside the call.
	/// </summary>
	internal bool m_inCall;
	internal Action m_heldFailure;

	public RESTAPIRequest(string endPoint, IDictionary<string, object> payload,
		Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure)
	{
		EndPoint = endPoint;
		Payload = payload;
		m_onSuccess = onSuccess;
		m_onFailure = onFailure;
	}

	public string EndPoint { get; private set; }

	/// <summary>
	/// The data sent with the request; null for a request without a body.
	/// </summary>
	public IDictionary<string, object> Payload { get; private set; }

	/// <summary>
	/// The server's answer: the response dictionary goes to the caller's success action.
	/// </summary>
	public void Succeed(IDictionary<string, object> response)
	{
		if (m_onSuccess != null)
		{
			m_onSuccess(response);
		}
	}

	/// <summary>
	/// The server's refusal (or no server): the status code and message go to the caller's failure action.
	/// </summary>
	public void Fail(int statusCode, string message)
	{
		if (m_inCall)
		{
			m_heldFailure = () => Fail(statusCode, message);
			return;
		}
		if (m_onFailure != null)
		{
			m_onFailure(statusCode, message);
		}
	}
}
