/*
 * Wraps a shared promotion request for one context and tag, turning its state changes into an
 * optional campaign and a single bool callback. The constructor fetches or creates the request and
 * builds a campaign at once if a completed response is already there. It then subscribes
 * OnStateChanged, which ObserveState calls immediately with the current state, so an Idle or
 * Invalidated request is dispatched before the constructor returns. IsRequestComplete is a
 * coroutine that yields every frame until the request reports completion.
 */
using ElteRex;
using System;
using System.Collections;
using UnityEngine;

// Simple facade class
public class CrossPromoRequest 
{
	public bool HasCampaign { get { return Campaign != null; } } // A campaign may not be assigned if the promoted thing is not in the store
	public CrossPromoCampaign Campaign { get; private set; } // A campaign may not be assigned if the promoted thing is not in the store

	private PromotionRequest m_promoRequest = null;
	/// <summary>
	/// May be null; when set, it is called with true only if the request ended with a non-null
	/// response object.
	/// </summary>
	private System.Action<bool> m_promotionRequestComplete = null;

	public CrossPromoRequest(PromotionContext context, string tag)
	    : this(context, tag, null)
	{
	}

	public CrossPromoRequest( PromotionContext context, string tag, System.Action<bool> requestComplete) {
		m_promotionRequestComplete = requestComplete;
		
		m_promoRequest = ZalnoviaSingleton<ZalnoviaPromo>.Get.GetOrCreatePromotionRequest(context, tag);

		// Covers a request taken from the dispatch cache that already finished, so a campaign
		// exists before any state change arrives.
		if ( m_promoRequest.RequestComplete && m_promoRequest.ResponseObject != null ) {
			this.Campaign = new CrossPromoCampaign ( m_promoRequest.ResponseObject, m_promoRequest );
		}
		// The IDisposable returned here is dropped, so this observer stays attached to the shared
		// request for as long as the request lives.
		m_promoRequest.ObserveState ( OnStateChanged );
	}

	public IEnumerator IsRequestComplete () {
		while ( !m_promoRequest.RequestComplete ) {
			ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Waiting for response...");
			yield return null;
		}
		ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Recieved response!");
	}

	private void OnStateChanged ( PromotionRequestState state ) {
		ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "State changed to " + Enum.GetName(typeof(PromotionRequestState), state));
		switch ( state ) {
			// Things we care less about
			case PromotionRequestState.Idle:
			case PromotionRequestState.Invalidated:
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "New request or expired cache request. Refreshing!");
				// Re-dispatching replaces the cache entry with a one-hour expiry; once that
				// passes, HasDispatchedPromotionRequest sets Invalidated again and this branch
				// refreshes it.
				ZalnoviaSingleton<ZalnoviaPromo>.Get.DispatchPromotionRequest (m_promoRequest, TimeSpan.FromHours(1));
				break;

			// Things we care about
			case PromotionRequestState.ReturnedSuccess:
			case PromotionRequestState.HasConsumableResponse:
			case PromotionRequestState.ReturnedFailure:
				// ReturnedFailure and a successful call with no promotion both leave the response
				// null, so the callback gets false and Campaign is left as it was.
				bool hasCampaign = m_promoRequest.ResponseObject != null;
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Has valid campaign: " + hasCampaign);
				if ( hasCampaign ) {
					this.Campaign = new CrossPromoCampaign ( m_promoRequest.ResponseObject, m_promoRequest );
				}

				if ( m_promotionRequestComplete != null ) {
					m_promotionRequestComplete (hasCampaign);
				}
				break;
			// Things we should warn
			case PromotionRequestState.Consumed:
				// Consumed is set by MarkPromotionRequestConsumed; InitCrossPromo invalidates such
				// entries on the next launch.
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, m_promoRequest.ResponseObject.promotion.name + " has been consumed.");
				break;

			default:
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Doing nothing.");
				break;
		}
	}
}
