using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's balances, one per currency name: Premium, Workshop, Prestige, Stamina and the coins of each truck
/// ("MicroCoins", ...). Balances are kept in the player's profile prefs, so they persist and travel with the cloud
/// profile. The server's balances of the four hard currencies (hardCurrency1 to 4) come in the user profile that the
/// server sends with its answers, and replace the local ones. Every change of a balance routes Event.BalanceChanged
/// with a CurrencyChangeEventData through EventRouter and is told to the store (ZalnoviaStore.CurrencyBalanceChanged).
/// </summary>
public class Currency : MonoBehaviour
{
	#region Types
	public enum Event
	{
		BalanceChanged
	}

	/// <summary>
	/// What the player spends a currency on, for analytics.
	/// </summary>
	public enum PurchaseType
	{
		Vehicle,
		HotState,
		HtWRetry,
		PVPOpponent,
		VehicleCooldown,
		Customisation,
		Upgrade
	}

	/// <summary>
	/// A quantity of one currency.
	/// </summary>
	[Serializable]
	public class Amount
	{
		public string Name;
		public int Quantity;

		public Amount(string name, int quantity)
		{
			Name = name;
			Quantity = quantity;
		}
	}

	/// <summary>
	/// The payload of Event.BalanceChanged: the currency and the change.
	/// </summary>
	public class CurrencyChangeEventData
	{
		public string currencyName;
		public int change;

		public CurrencyChangeEventData(string name, int delta)
		{
			currencyName = name;
			change = delta;
		}
	}

	[Serializable]
	public class CurrencyIcon
	{
		public string m_name;
		public Sprite m_icon;
	}
	#endregion

	private const string k_prefsPrefix = "Currency_";

	/// <summary>
	/// The currencies whose server balance the user profile carries, in the order of its keys hardCurrency1 to 4.
	/// </summary>
	private static readonly string[] k_hardCurrencies = { "Premium", "Workshop", "Prestige", "Stamina" };

	[SerializeField] private CurrencyIcon[] m_currencyIcons = new CurrencyIcon[0];

	void Awake()
	{
		EventRouter.Global.Subscribe(GameEventCode.Network_ReceivedUserProfile, OnReceivedUserProfile).AddTo(this);
	}

	/// <summary>
	/// Gives the profile a balance of the currency, 0 when it holds none yet; a balance already held is kept.
	/// </summary>
	public void AddCurrency(string currencyName)
	{
		if (ZalnoviaPlayerPrefs.GetInt(k_prefsPrefix + currencyName, -1) < 0)
		{
			ZalnoviaPlayerPrefs.SetInt(k_prefsPrefix + currencyName, 0);
		}
	}

	public int GetBalance(string currencyName)
	{
		return ZalnoviaPlayerPrefs.GetInt(k_prefsPrefix + currencyName, 0);
	}

	public bool CanAfford(Amount amount)
	{
		return GetBalance(amount.Name) >= amount.Quantity;
	}

	public void SetBalance(Amount amount)
	{
		ChangeBalance(amount.Name, amount.Quantity);
	}

	public void ResetBalance(string currencyName)
	{
		ChangeBalance(currencyName, 0);
	}

	/// <summary>
	/// Adds the amount; logAnalytics logs it. No script shows a notification of the gain, so displayNotification is
	/// not passed on.
	/// </summary>
	public void AddToBalance(Amount amount, bool displayNotification = false, bool logAnalytics = true)
	{
		int balance = ChangeBalance(amount.Name, GetBalance(amount.Name) + amount.Quantity);
		if (logAnalytics)
		{
			var parameters = new Dictionary<string, string>(3);
			parameters.Add("Currency", amount.Name);
			parameters.Add("Amount", amount.Quantity.ToString());
			parameters.Add("Balance", balance.ToString());
			ZalnoviaAnalytics.Log("CurrencyEarned", parameters, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
		}
	}

	/// <summary>
	/// Takes the amount off its balance (not below zero), routes FeedbackEventCode.CurrencySpend and logs what it was
	/// spent on.
	/// </summary>
	public void RemoveFromBalance(Amount amount, PurchaseType purchaseType, string itemName)
	{
		int spent = Mathf.Min(amount.Quantity, GetBalance(amount.Name));
		ChangeBalance(amount.Name, GetBalance(amount.Name) - spent);
		EventRouter.Global.RouteEvent(FeedbackEventCode.CurrencySpend);
		string name = amount.Name;
		ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent(purchaseType, itemName,
			name == "Premium" || name == "Workshop" || name == "Prestige" ? null : name,
			name == "Premium" ? spent : 0,
			name == "Premium" || name == "Workshop" || name == "Prestige" ? 0 : spent,
			name == "Workshop" ? spent : 0,
			name == "Prestige" ? spent : 0,
			Truck.UpgradePart.None);
	}

	/// <summary>
	/// Spends an amount that the device settles without the server; refused (false) when the balance is too low.
	/// </summary>
	public bool SpendOfflineCurrency(Amount amount, PurchaseType purchaseType, string itemName)
	{
		if (!CanAfford(amount))
		{
			return false;
		}
		RemoveFromBalance(amount, purchaseType, itemName);
		return true;
	}

	/// <summary>
	/// Credits a reward earned on the device (an overtaken ghost) in the coins of the loaded truck.
	/// </summary>
	public void ClaimOfflineCurrency(int quantity)
	{
		AddToBalance(new Amount(Game.Player.LoadedTruck.CurrencyName, quantity), true);
	}

	/// <summary>
	/// The icon of the currency: the one set for its name, else the coin icon of the truck whose currency it is.
	/// </summary>
	public static Sprite GetCurrencyIcon(string currencyName)
	{
		foreach (CurrencyIcon icon in Game.Currency.m_currencyIcons)
		{
			if (icon.m_name == currencyName)
			{
				return icon.m_icon;
			}
		}
		foreach (Truck truck in Game.TruckLibrary.Trucks)
		{
			if (truck.CurrencyName == currencyName)
			{
				return truck.CurrencyIcon;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the balance, keeps it in the profile, routes the change and tells it to the store; answers the new balance.
	/// </summary>
	private int ChangeBalance(string currencyName, int balance)
	{
		int change = balance - GetBalance(currencyName);
		ZalnoviaPlayerPrefs.SetInt(k_prefsPrefix + currencyName, balance);
		EventRouter.Global.RouteEvent(Event.BalanceChanged, new CurrencyChangeEventData(currencyName, change));
		ZalnoviaSingleton<ZalnoviaStore>.Get.ChangeCurrencyBalance(currencyName, balance, change);
		return balance;
	}

	private void OnReceivedUserProfile(Enum eventCode, object parameter)
	{
		var user = parameter as IDictionary<string, object>;
		if (user == null)
		{
			return;
		}
		for (int i = 0; i < k_hardCurrencies.Length; ++i)
		{
			object value;
			if (user.TryGetValue("hardCurrency" + (i + 1), out value) && value != null)
			{
				int balance = Convert.ToInt32(value);
				if (balance != GetBalance(k_hardCurrencies[i]))
				{
					ChangeBalance(k_hardCurrencies[i], balance);
				}
			}
		}
	}
}
