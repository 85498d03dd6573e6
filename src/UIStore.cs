/*
 * Drives a store screen. Each refresh sizes the premium product list and the offers list, and
 * shows the offer tab row only when offers exist and no starter offer was just routed. It also
 * fills in the truck currency, premium and workshop balances. Currency balance changes, truck
 * currency change events and offer triggers all re-run the refresh, so the screen follows live
 * state while it is open. Closing runs the optional close action carried in the screen's data.
 */
using System;
using Zalnovia;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class UIStore : ZalnoviaScreenBase<UIStore.Data>
{
	public enum Events
	{
		ChangeTruckCurrency,
	}
	
	
	[SerializeField] private ZalnoviaScrollRect  m_scrollRect;
	[SerializeField] private ZalnoviaScrollRect  m_offersScrollRect;
	[SerializeField] private ZalnoviaButton[]    m_tabButtons;
	[SerializeField] private GameObject[] 	  m_tabs;
	[SerializeField] private GameObject		  m_tabRoot;
	[SerializeField] private GameObject		  m_workshopObject;
	[SerializeField] private ZalnoviaText       m_workshopText;
	[SerializeField] private ZalnoviaText       m_purchaseTurnOffText;
	[SerializeField] private ZalnoviaText       m_coinText;
	[SerializeField] private ZalnoviaText       m_premiumText;
	
	[SerializeField] private UnityEngine.UI.Image m_truckCurrencyIcon;
	
	private string m_truckCurrencyName;

	/// <summary>
	/// Popup data that carries an optional callback, which Close runs after the screen closes.
	/// </summary>
	public class Data : ZalnoviaPopupData
	{
		public Action CloseAction;

		public Data(LocalisationKeys title, LocalisationKeys body, Action closeAction = null)
			: base(title, body)
		{
			CloseAction = closeAction;
		}
	}

	//------------------------------------------------------------/
	private bool m_firstRefresh = true;
	private int m_selectedTab;

	public override void RefreshContent(object payload)
	{
		// The premium row count is set only on the first refresh of this instance; later refreshes
		// keep it. A customer who has not paid sees one product fewer, so five products give four
		// rows.
		if (m_firstRefresh)
		{
			m_firstRefresh = false;
			
			int numProducts = Game.IAPManager.GetProductsForItem("Premium").Count;
			if (!Game.IAPManager.IsPayingCustomer)
			{
				--numProducts;
			}
			m_scrollRect.ItemCount = numProducts;
		}

		m_offersScrollRect.ItemCount = Game.Player.PlayerOffers.AvailableOffers.Count;
		
		var playerOffers = Game.Player.PlayerOffers;
		var hasOffers = playerOffers.HasAnyAvailableOffers;
		// When the starter offer is available and not yet triggered, it is routed here. hasOffers
		// is then forced false, so the tab row stays hidden and tab 0 is shown on this refresh.
		if (!playerOffers.HasTriggeredStarterOffer && playerOffers.StarterOfferAvailable)
		{
			EventRouter.Global.RouteEvent(UIEventCode.Offer_Trigger, Game.Player.PlayerOffers.StarterOffer);
			playerOffers.HasShownOfferThisSession = true;
			hasOffers = false;
		}
		
		m_tabRoot.SetActive(hasOffers);
		// Refreshes keep the tab the player was on; the first tab is shown while the tab row is
		// hidden.
		OnTabSelected(hasOffers ? m_selectedTab : 0);

		Truck activeTruck = Game.Player.LastPreviewedTruck;
		
		// The truck currency name is stored in m_truckCurrencyName. The icon follows the last
		// previewed truck, and "MAX" replaces the balance once that truck has all its upgrades.
		if (m_coinText != null && activeTruck != null)
		{
			m_truckCurrencyName = activeTruck.CurrencyName;
			m_truckCurrencyIcon.sprite = activeTruck.CurrencyIcon;
			
			int coins = Game.Currency.GetBalance(m_truckCurrencyName);

			string max = ZalnoviaCore.Localise("MAX");
			m_coinText.text = activeTruck.IsAtMaxUpgrades ? max : coins.ToString();
		}

		if (m_premiumText != null)
		{
			m_premiumText.text = Game.Currency.GetBalance("Premium").ToString();
		}

		if (m_workshopObject)
		{
			// The workshop balance appears only if the analytics collector counts workshop
			// currency earned this session.
			int workshopCurrencyEarnedThisSession = ZalnoviaSingleton<AnalyticsCollector>.Get.WorkshopCurrencyEarnt;
			bool hasWorkshopCurrency = workshopCurrencyEarnedThisSession > 0;
			m_workshopObject.SetActive(hasWorkshopCurrency);

			if (hasWorkshopCurrency)
			{
				int workshopCount = Game.Currency.GetBalance("Workshop");
				if (m_workshopText != null)
				{
					m_workshopText.text = workshopCount.ToString();
				}
			}
		}
		
		base.RefreshContent(payload);
	}

	//------------------------------------------------------------/
	public override void OnWillTransitionIn()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.StoreOpen);

		// This handler is removed in OnWillTransitionOut, which stops balance changes from
		// refreshing the screen after it starts to leave.
		ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged += OnCurrencyBalanceChanged;
		
		SubscribeToEvent(OnChangeTruckCurrency, UICurrencyOverlay.Events.ChangeTruckCurrency);
		SubscribeToEvent(OnOfferTriggered, GameEventCode.PlayerOffers_OfferTriggered);
		base.OnWillTransitionIn();
	}

	//------------------------------------------------------------/
	public override void OnWillTransitionOut()
	{
		ZalnoviaSingleton<ZalnoviaStore>.Get.CurrencyBalanceChanged -= OnCurrencyBalanceChanged;
		
		base.OnWillTransitionOut();
	}

	//------------------------------------------------------------/
	public void OnTabSelected(int tabIndex)
	{
		m_selectedTab = tabIndex;
		// Indexes m_tabButtons and m_tabs up to 2, so both arrays need at least three entries. The
		// selected tab's button is made non-interactable.
		const int kNumTabs = 3;
		const int kPremiumTabIndex = 2;
		for (int i = 0; i < kNumTabs; ++i)
		{
			m_tabButtons[i].interactable = i != tabIndex;
			m_tabs[i].SetActive(i == tabIndex);
		}
        
		// Viewing the tab at index 2 counts as having shown an offer this session.
		if (tabIndex == kPremiumTabIndex)
		{
			Game.Player.PlayerOffers.HasShownOfferThisSession = true;
		}
	}

	//------------------------------------------------------------/
	private void OnCurrencyBalanceChanged(string currencyName, int balance, int nChange)
	{
		RefreshContent(null);
	}

	//------------------------------------------------------------/
	private void OnChangeTruckCurrency(Enum eventType, [CanBeNull] object parameter)
	{
		RefreshContent(null);
	}

	//------------------------------------------------------------/
	private void OnOfferTriggered()
	{
		RefreshContent(null);
	}

	//------------------------------------------------------------/
	public override void Close()
	{
		base.Close();
		// The close action runs after base.Close, and only when data was supplied with a non-null
		// action.
		if (HasData && m_data.CloseAction != null)
		{
			m_data.CloseAction();
		}
	}
}
