// Stand-in for ZalnoviaPromo (the maker's SDK: the cross-promotion server): it keeps no promotions; each request goes to the handler that a test sets, and fails at once as off line with none.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The client of the cross-promotion server. A test plays the server through <see cref="Handler"/>:
/// the end point of each request is the name of the call (GetStaticImagePromotion, Viewed, ...).
/// </summary>
public class ZalnoviaPromo : ZalnoviaService<ZalnoviaPromo>
{
	/// <summary>
	/// How a promotion shows its creative.
	/// </summary>
	public enum PromotionAsset
	{
		StaticImage,
		Video
	}

	/// <summary>
	/// What a promotion promotes; the server gives it, the game only passes it on.
	/// </summary>
	public enum PromotionType
	{
	}

	/// <summary>
	/// The cross-promotion server: it receives each request and answers it. Null: off line.
	/// </summary>
	public static Action<RESTAPIRequest> Handler;

	public void HPLog(string sender, string message)
	{
		Debug.Log("[ZalnoviaPromo | " + sender + "] " + message);
	}

	/// <summary>
	/// Asks the server for a promotion with a static image. The answer (null when the server has no
	/// promotion) is read into the caller's response type.
	/// </summary>
	public void GetStaticImagePromotion<TResponse>(bool forceRefresh, Action<bool, TResponse> onComplete)
	{
		GetPromotion("GetStaticImagePromotion", forceRefresh, onComplete);
	}

	/// <summary>
	/// Asks the server for a promotion with a video or an image.
	/// </summary>
	public void GetVideoOrImagePromotion<TResponse>(bool forceRefresh, Action<bool, TResponse> onComplete)
	{
		GetPromotion("GetVideoOrImagePromotion", forceRefresh, onComplete);
	}

	private void GetPromotion<TResponse>(string endPoint, bool forceRefresh, Action<bool, TResponse> onComplete)
	{
		Dictionary<string, object> payload = new Dictionary<string, object> { { "forceRefresh", forceRefresh } };
		Send(endPoint, payload,
			(IDictionary<string, object> response) => onComplete(true, response == null ? default(TResponse) : JObject.FromObject(response).ToObject<TResponse>()),
			(int statusCode, string message) => onComplete(false, default(TResponse)));
	}

	/// <summary>
	/// Sends a request to the cross-promotion server; with no server it fails at once.
	/// </summary>
	internal void Send(string endPoint, IDictionary<string, object> payload,
		Action<IDictionary<string, object>> onSuccess, Action<int, string> onFailure)
	{
		RESTAPIRequest request = new RESTAPIRequest(endPoint, payload, onSuccess, onFailure);
		if (Handler == null)
		{
			request.Fail(ZalnoviaBackend.k_notConnectedStatus, ZalnoviaBackend.k_notConnectedMessage);
			return;
		}
		Handler(request);
	}
}
