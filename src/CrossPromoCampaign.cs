/*
 * Wraps a promotion response and the request that produced it, exposing the promotion's fields and
 * the user's view history as read-only properties. The constructor takes the promotion from the
 * response once, so every promotion property reads that same object. Reporting an impression also
 * marks the originating request consumed before the caller's callback runs. Clicks and combined
 * view-and-click calls pass straight through to the promotion.
 */
using System;

/// <summary>
/// Campaign class that encapulates the response from the web page, promotions request an the extensions
/// methods that allow users to manipulate the promotions and requests.
/// </summary>
public class CrossPromoCampaign
{
	private GetPromotionResponse m_promoResponse;
	private ElteRex.PromotionRequest m_promoRequest;
	private Promotion m_promotion;
	
	public CrossPromoCampaign (GetPromotionResponse promoResponse, ElteRex.PromotionRequest promoRequest)
	{
		// The promotion is read from the response here, so a null response throws at construction
		// rather than on first property access.
		m_promotion = promoResponse.promotion;
		m_promoRequest = promoRequest;
		m_promoResponse = promoResponse;
	}
	
	public string Id
    {
        get { return m_promotion.id; }
    }
    
    public string Name
    {
        get { return m_promotion.name; }
    }
	
	public string CreativeUrl
	{
		get { return m_promotion.assetUrl; }
	}
	
	public ZalnoviaPromo.PromotionAsset CreativeType
	{
		get { return m_promotion.promoBehaviour; }
	}
	
	public ZalnoviaPromo.PromotionType ContentType
	{
		get { return m_promotion.promoType; }
	}
	
	public string TargetUrl
	{
		get { return m_promotion.GetStoreUrl(); }
	}
	
	public bool ShouldPopupHaveButton
	{
		get { return m_promotion.displayButton; }
	}
	
	public string PopupButtonText
	{
		get { return m_promotion.buttonText; }
	}
	
	public int VideoPlaybackTimeUntilImpression
	{
		get { return m_promotion.minimumImpressionSeconds; }
	}
	
	public int ImpressionLimit
	{
		get { return m_promotion.maxImpressions; }
	}
	
	public bool HasUserSeenBefore
	{
		get { return m_promoResponse.hasSeenBefore; }
	}
	
	public int NumberOfUserImpressions
	{
		get { return m_promoResponse.impressions; }
	}
	
	public Promotion RawPromotion
	{
		get { return m_promotion; }
	}
	
	public void Impression (Action<bool> complete = null)
	{
		m_promotion.Viewed(delegate(bool success) {
			// This runs whether or not the view report succeeded, so the request is consumed even
			// when success is false.
			ElteRex.ElteRexs.MarkPromotionRequestConsumed(ZalnoviaPromo.Get, m_promoRequest);
			if (complete != null)
			{
				complete(success);
			}
		});
	}
	
	public void Clicked (Action<bool> complete = null)
	{
		m_promotion.Clicked(complete);
	}
	
	public void ImpressionAndClick (Action<bool> complete = null)
	{
		// Unlike Impression, this does not mark the request consumed.
		m_promotion.ViewedAndClicked(complete);
	}
	
	public void OpenTargetUrl ()
	{
		UnityEngine.Application.OpenURL(TargetUrl);
	}
}
