/// <summary>
/// Shows the player's most recent offer, against the opponent render target, in the panel cached in
/// Awake, ignoring the payload.
/// </summary>
public class UIOfferPopup : ZalnoviaScreenBase
{
    private UIOfferPanel m_offerPanel;

    protected override void Awake()
    {
        base.Awake();

        m_offerPanel = GetComponent<UIOfferPanel>();
    }

    public override void RefreshContent(object payload) 
	{
        m_offerPanel.SetOffer( Game.Player.PlayerOffers.MostRecentOffer, RenderTextureArea.RenderTarget.Opponent );
    }
}
