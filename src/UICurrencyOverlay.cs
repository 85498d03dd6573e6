using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An overlay that shows the player's currencies as the store shows them: Premium, the coins of the
/// truck previewed (MAX once it is fully upgraded) with their icon, and Workshop once some has been
/// earned this session. It refreshes its content when the truck whose currency it shows changes, and
/// its balances when a balance changes. A balance whose object the prefab lacks is not shown.
/// </summary>
public class UICurrencyOverlay : ZalnoviaScreenBase
{
	public enum Events
	{
		ChangeTruckCurrency,
	}

	[SerializeField] private ZalnoviaText m_premiumText;
	[SerializeField] private ZalnoviaText m_coinText;
	[SerializeField] private Image m_truckCurrencyIcon;
	[SerializeField] private GameObject m_workshopObject;
	[SerializeField] private ZalnoviaText m_workshopText;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		ShowBalances();
	}

	public override void OnWillTransitionIn()
	{
		SubscribeToEvent(OnChangeTruckCurrency, Events.ChangeTruckCurrency);
		SubscribeToEvent(OnBalanceChanged, Currency.Event.BalanceChanged);
		base.OnWillTransitionIn();
	}

	private void OnChangeTruckCurrency(Enum eventCode, object parameter)
	{
		RefreshContent(null);
	}

	private void OnBalanceChanged(Enum eventCode, object parameter)
	{
		ShowBalances();
	}

	private void ShowBalances()
	{
		Currency currency = Game.Currency;
		if (m_premiumText)
		{
			m_premiumText.text = currency.GetBalance("Premium").ToString();
		}

		Truck truck = Game.Player.LastPreviewedTruck;
		if (m_coinText && truck != null)
		{
			m_coinText.text = truck.IsAtMaxUpgrades ? ZalnoviaCore.Localise("MAX") : currency.GetBalance(truck.CurrencyName).ToString();
			m_truckCurrencyIcon.sprite = truck.CurrencyIcon;
		}

		if (m_workshopObject)
		{
			bool hasWorkshopCurrency = ZalnoviaSingleton<AnalyticsCollector>.Get.WorkshopCurrencyEarnt > 0;
			m_workshopObject.SetActive(hasWorkshopCurrency);
			m_workshopText.text = currency.GetBalance("Workshop").ToString();
		}
	}
}
