/*
 * Shows one purchasable offer: its three bundle items, bonus text, store price, a title chosen by
 * offer kind and a live countdown to expiry. SetOffer fills the static content and re-enables
 * buying. While the parent screen is open, Update keeps the countdown current and disables buying
 * once the offer expires. OnBuyClicked shows the loading overlay and subscribes to four completion
 * events. Whichever event fires makes OnClaimFinished hide the overlay, drop all four
 * subscriptions and refresh a parent UIStore.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIOfferPanel : ScreenTransitionListener
{
    [SerializeField] private ZalnoviaText m_title = null;
    [SerializeField] private ZalnoviaText m_body = null;
    [SerializeField] private ZalnoviaText m_price = null;
    [SerializeField] private ZalnoviaText m_bonus = null;
    [SerializeField] private ZalnoviaText m_offerEnds = null;
    [SerializeField] private ZalnoviaButton m_buyButton = null;

    [SerializeField] private UIBundleItem[] m_items = null;

    /// <summary>
    /// Timeout value handed to Game.CheckConnection when the buy button is pressed.
    /// </summary>
    private const float k_connectionTimeout = 10;
    
    private PlayerOffers.OfferData m_offer = null;
    private ZalnoviaStore.Product m_product = null;

    private RouterSubscription m_claimedEventSub = null;
    private RouterSubscription m_claimFailedEventSub = null;

    /// <summary>
    /// Server time of the last countdown refresh; starting at MinValue makes the first Update
    /// refresh at once.
    /// </summary>
    private DateTime m_lastTimeUpdate = DateTime.MinValue;
    private DateTime m_expiryTime = DateTime.MaxValue;
    
    private string m_dayStr;
    private string m_hourStr;
    private string m_minuteStr;
    private string m_secondStr;

    protected void Update()
    {
        if (m_parentScreen.IsOpen && m_offer != null)
        {
            DateTime now = Game.ServerTime;

            // The expiry is read again every frame rather than taken from the value cached in
            // SetOffer.
            m_expiryTime = Game.Player.PlayerOffers.GetOfferExpiryDateTime(m_offer);

            var timeLeft = m_expiryTime - now;
            if (timeLeft > TimeSpan.Zero)
            {
                // Any forward move of server time since the last refresh rewrites the label; if
                // server time has not advanced, the text is left alone.
                if ((now - m_lastTimeUpdate).TotalSeconds > 0)
                {
                    m_lastTimeUpdate = now;

                    m_offerEnds.text = ZalnoviaText.Localise("UPSELL_OFFER_ENDS",
                        TimeUtils.BuildTimeString(
                            timeLeft,
                            ZalnoviaText.Localise("TIME_D"),
                            ZalnoviaText.Localise("TIME_H"),
                            ZalnoviaText.Localise("TIME_M"),
                            ZalnoviaText.Localise("TIME_S")
                        )
                    );
                }
            }
            else
            {
                m_offerEnds.text = ZalnoviaText.Localise("OFFER_EXPIRED");
                // Once expired the buy button is disabled; SetOffer enables it again.
                m_buyButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// A null offer only clears m_offer, which stops Update from touching the countdown; the rest
    /// of the panel keeps its previous content.
    /// </summary>
    public void SetOffer(PlayerOffers.OfferData offer, RenderTextureArea.RenderTarget renderTarget = RenderTextureArea.RenderTarget.Opponent)
    {
        m_offer = offer;

        if (m_offer != null)
        {
            PlayerOffers playerOffers = Game.Player.PlayerOffers;

            m_expiryTime = playerOffers.GetOfferExpiryDateTime(m_offer);
            m_buyButton.interactable = true;

            OfferBundle offerBundle = playerOffers.GetOfferBundleByGuid(m_offer.Guid);

            // Exactly three item slots are filled, so the bundle and m_items both need at least
            // three entries.
            for (int i = 0; i < 3; i++)
            {
                m_items[i].SetItem(offerBundle.m_items[i], renderTarget);
            }

            m_bonus.text = offerBundle.m_bonus;
            
            // This short countdown fills the label only until the next Update replaces it with the
            // localised "offer ends" text.
            m_offerEnds.text = TimeUtils.BuildShortTimeString(m_expiryTime - Game.ServerTime);
            
            m_product = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(m_offer.ProductId);
            m_price.text = m_product.m_sFormattedPrice;

            // Titles are chosen in priority order: starter offer, then seasonal product, then a
            // bundle led by a vehicle, then a product id containing "league". An offer matching
            // none keeps the previous title and body.
            if (m_offer == playerOffers.StarterOffer)
            {
                m_title.text = ZalnoviaCore.Localise("STARTER_OFFER_TITLE");
                m_body.text = ZalnoviaCore.Localise("STARTER_OFFER_BODY");
            }
            else if (m_offer.ProductId == playerOffers.SeasonalOfferId)
            {
                m_title.text = ZalnoviaCore.Localise("SPECIAL_OFFER_SEASONAL_TITLE");
                m_body.text = ZalnoviaCore.Localise("SEASONAL_OFFER_BODY");
            }
            else if (offerBundle.m_items[0].m_type == OfferBundle.ItemType.Vehicle)
            {
                Truck offerTruck = Game.TruckLibrary.GetTruck(offerBundle.m_items[0].m_name);
                string offerTruckLocalisedName = offerTruck.LocalisedNameForPrestigeLevel(0);
                m_title.text = ZalnoviaText.Localise("SPECIAL_OFFER_VEHICLE_TITLE", offerTruckLocalisedName);
                m_body.text = ZalnoviaCore.Localise("SPECIAL_OFFER_BODY");
            }
            else if (m_offer.ProductId.Contains("league"))
            {
                // The character at position 16 of the product id is a digit turned into a
                // zero-based league: '1' gives the first League value and '3' the third.
                MultiplayerManager.League league =
                        (MultiplayerManager.League) (m_offer.ProductId[16] - '1');
                string leagueLabel = "PVP_LEAGUE_" + league.ToString().ToUpper();
                string leagueLocalised = ZalnoviaText.Localise(leagueLabel);
                m_title.text = ZalnoviaText.Localise("SPECIAL_OFFER_LEAGUE_TITLE", leagueLocalised);
                m_body.text = ZalnoviaCore.Localise("SPECIAL_OFFER_BODY");
            }

            ZalnoviaSingleton<AnalyticsCollector>.Get.ViewOffer();
        }

    }

    public void OnBuyClicked()
    {
        // Passes itself as the callback given to CheckConnection; when not connected it returns,
        // so nothing is claimed or subscribed.
        bool connected = Game.CheckConnection(true, k_connectionTimeout, () => OnBuyClicked());
        
        if (!connected)
            return;
        
        UILoadingOverlay.Show();
        
        EventRouter.Global.RouteEvent(UIEventCode.Offer_Claim, new object[] { m_offer, null });
        // Store failure and cancellation are handled as well as the claim result events, so the
        // overlay is hidden however the purchase ends.
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed += OnClaimFinished;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled += OnClaimFinished;

        m_claimedEventSub = EventRouter.Global.Subscribe(
                () => OnClaimFinished(),
                GameEventCode.PlayerOffers_OfferClaimed);
        
        m_claimFailedEventSub = EventRouter.Global.Subscribe(
            () => OnClaimFinished(),
            GameEventCode.PlayerOffers_OfferClaimFailed);
    }

    private void OnClaimFinished()
    {
        UILoadingOverlay.Hide();
        
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed -= OnClaimFinished;
        ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled -= OnClaimFinished;

        // Disposing and nulling both router subscriptions ends this claim; a later press of the
        // buy button subscribes afresh.
        m_claimedEventSub.Dispose();
        m_claimedEventSub = null;

        m_claimFailedEventSub.Dispose();
        m_claimFailedEventSub = null;
        
        // Only a UIStore parent is refreshed, so its listing reflects the finished claim.
        if (m_parentScreen is UIStore)
        {
            ((UIStore) m_parentScreen).RefreshContent(null);
        }
    }
}
