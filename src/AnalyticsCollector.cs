using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Logs the game's analytics events through ZalnoviaAnalytics and keeps the figures that other parts read: the number
/// of sessions, the cash spent in validated purchases, the Workshop currency earned this session and the time spent on
/// the Highway to Wealth this session.
/// </summary>
public class AnalyticsCollector : ZalnoviaSingleton<AnalyticsCollector>
{
	private const string k_numSessionsKey = "NumSessions";
	private const string k_cashSpentKey = "CashSpent";
	private const ZalnoviaAnalytics.EAnalyticsProvider k_provider = ZalnoviaAnalytics.EAnalyticsProvider.k_eAll;

	private int m_workshopCurrencyEarnt = 0;
	private float m_htwTime = 0.0f;
	private float m_raceStartTime = 0.0f;

	void Awake()
	{
		// One session a launch: the collector is made once, when first asked for.
		ZalnoviaPlayerPrefs.SetInt(k_numSessionsKey, NumSessions + 1, true);

		EventRouter.Global.Subscribe(Currency.Event.BalanceChanged, OnBalanceChanged).AddTo(this);
		EventRouter.Global.Subscribe(GameEventCode.Products_StorePurchaseValidateSucceeded, OnPurchaseValidated).AddTo(this);
	}

	void Update()
	{
		if (Game.Exists && Game.HighwayManager != null && Game.HighwayManager.m_isPlayingHtw)
		{
			m_htwTime += Time.unscaledDeltaTime;
		}
	}

	#region Figures
	/// <summary>
	/// The launches of the game on this device, this one included.
	/// </summary>
	public int NumSessions
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_numSessionsKey, 0, true); }
	}

	/// <summary>
	/// The money (in the store's currency) of all validated purchases on this device.
	/// </summary>
	public float CashSpent
	{
		get { return ZalnoviaPlayerPrefs.GetFloat(k_cashSpentKey, 0.0f, true); }
	}

	public int WorkshopCurrencyEarnt
	{
		get { return m_workshopCurrencyEarnt; }
	}

	/// <summary>
	/// The whole seconds spent playing the Highway to Wealth this session.
	/// </summary>
	public int GetHtwTime()
	{
		return (int)m_htwTime;
	}

	/// <summary>
	/// Adds the player's figures to the metadata that a support request carries.
	/// </summary>
	public void GetSupportUserProperties(Dictionary<string, object> metadata)
	{
		metadata["NumSessions"] = NumSessions;
		metadata["CashSpent"] = CashSpent;
		metadata["NumProductsPurchased"] = Game.IAPManager.NumProductsPurchased;
		metadata["OnboardingStep"] = ZalnoviaSaveManager<Save>.Current.m_onboardingStep.ToString();
		metadata["TrucksOwned"] = Game.TruckLibrary.NumOwnedVehicles;
		metadata["PremiumBalance"] = Game.Currency.GetBalance("Premium");
	}
	#endregion

	#region Race
	public void RaceStarted()
	{
		m_raceStartTime = Time.time;
		Log("RaceStarted", RaceParameters());
	}

	public void RaceFinished(Player.CauseOfDeath causeOfDeath)
	{
		Dictionary<string, string> parameters = RaceParameters();
		parameters.Add("CauseOfDeath", causeOfDeath.ToString());
		parameters.Add("Duration", ((int)(Time.time - m_raceStartTime)).ToString());
		Log("RaceFinished", parameters);
	}

	public void MPRaceFinished(Player.CauseOfDeath causeOfDeath)
	{
		Dictionary<string, string> parameters = RaceParameters();
		parameters.Add("CauseOfDeath", causeOfDeath.ToString());
		Log("MPRaceFinished", parameters);
	}
	#endregion

	#region Purchases
	public void TruckUnlock(string truckName, bool isPrestige, int cost, Truck.TruckPurchaseLocation location, int prestigeLevel, int balance)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("Truck", truckName);
		parameters.Add("Prestige", isPrestige.ToString());
		parameters.Add("Cost", cost.ToString());
		parameters.Add("Location", location.ToString());
		parameters.Add("PrestigeLevel", prestigeLevel.ToString());
		parameters.Add("Balance", balance.ToString());
		Log("TruckUnlock", parameters);
	}

	/// <summary>
	/// A spend: what on, the item, the soft currency spent (null for none) and the quantities of each currency spent,
	/// and the upgrade bought (None for none).
	/// </summary>
	public void CurrencySpent(Currency.PurchaseType purchaseType, string itemName, string softCurrencyName, int premiumSpent, int softSpent, int workshopSpent, int prestigeSpent, Truck.UpgradePart upgradePart)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("PurchaseType", purchaseType.ToString());
		parameters.Add("Item", itemName ?? string.Empty);
		parameters.Add("SoftCurrency", softCurrencyName ?? string.Empty);
		parameters.Add("Premium", premiumSpent.ToString());
		parameters.Add("Soft", softSpent.ToString());
		parameters.Add("Workshop", workshopSpent.ToString());
		parameters.Add("Prestige", prestigeSpent.ToString());
		parameters.Add("Upgrade", upgradePart.ToString());
		Log("CurrencySpent", parameters);
	}

	public void ViewOffer()
	{
		Log("ViewOffer", new Dictionary<string, string>());
	}

	public void PVPCooldownPurchased(bool withStamina = true)
	{
		var parameters = new Dictionary<string, string>(1);
		parameters.Add("Currency", withStamina ? "Stamina" : "Premium");
		Log("PVPCooldownPurchased", parameters);
	}
	#endregion

	#region Highway to Wealth
	public void PurchaseHighwayContinue(int cost)
	{
		var parameters = new Dictionary<string, string>(2);
		parameters.Add("Cost", cost.ToString());
		parameters.Add("Step", Game.HighwayManager.CurrentState.currentStep.ToString());
		Log("HighwayContinue", parameters);
	}

	/// <summary>
	/// The end of a highway run: banked (true) or abandoned.
	/// </summary>
	public void ClaimHighwayPrize(bool banked)
	{
		var parameters = new Dictionary<string, string>(3);
		parameters.Add("Banked", banked.ToString());
		parameters.Add("Step", Game.HighwayManager.CurrentState.currentStep.ToString());
		parameters.Add("Time", GetHtwTime().ToString());
		Log("HighwayClaim", parameters);
	}
	#endregion

	#region Onboarding
	public void FtueStart()
	{
		LogFtue("Start");
	}

	public void FtueGasTip()
	{
		LogFtue("GasTip");
	}

	public void FtueBrakeTip()
	{
		LogFtue("BrakeTip");
	}

	public void FtueMascotTip()
	{
		LogFtue("MascotTip");
	}

	public void FtueUpgrade()
	{
		LogFtue("Upgrade");
	}
	#endregion

	#region Other events
	public void PVPUnlocked()
	{
		Log("PVPUnlocked", new Dictionary<string, string>());
	}

	public void InterstitialShown()
	{
		Log("InterstitialShown", new Dictionary<string, string>());
	}

	public void CrossPromoUserInstigated(CrossPromoCampaign campaign)
	{
		Log("CrossPromoUserInstigated", CampaignParameters(campaign));
	}

	public void CrossPromoClickthrough(CrossPromoCampaign campaign)
	{
		Log("CrossPromoClickthrough", CampaignParameters(campaign));
	}
	#endregion

	#region Helpers
	private void Log(string eventName, Dictionary<string, string> parameters)
	{
		ZalnoviaAnalytics.Log(eventName, parameters, k_provider);
	}

	private void LogFtue(string step)
	{
		var parameters = new Dictionary<string, string>(1);
		parameters.Add("Step", step);
		Log("Ftue", parameters);
	}

	private Dictionary<string, string> RaceParameters()
	{
		var parameters = new Dictionary<string, string>();
		Truck truck = Game.Player.LoadedTruck;
		parameters.Add("Truck", truck != null ? truck.Name : string.Empty);
		parameters.Add("Stage", Game.Player.SelectedStage != null ? Game.Player.SelectedStage.m_name : string.Empty);
		return parameters;
	}

	private static Dictionary<string, string> CampaignParameters(CrossPromoCampaign campaign)
	{
		var parameters = new Dictionary<string, string>(2);
		parameters.Add("CampaignId", campaign.Id);
		parameters.Add("CampaignName", campaign.Name);
		return parameters;
	}

	private void OnBalanceChanged(Enum eventCode, object parameter)
	{
		var change = parameter as Currency.CurrencyChangeEventData;
		if (change != null && change.currencyName == "Workshop" && change.change > 0)
		{
			m_workshopCurrencyEarnt += change.change;
		}
	}

	/// <summary>
	/// Adds the price of a validated purchase (the payload is its product id and the server's answer) to the cash
	/// spent; the price is read from the store's formatted price.
	/// </summary>
	private void OnPurchaseValidated(Enum eventCode, object parameter)
	{
		object[] parameters = parameter as object[];
		ZalnoviaStore.Product product = parameters != null ? ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(parameters[0] as string) : null;
		if (product == null || string.IsNullOrEmpty(product.m_sFormattedPrice))
		{
			return;
		}

		var digits = new System.Text.StringBuilder();
		foreach (char c in product.m_sFormattedPrice)
		{
			if (char.IsDigit(c) || c == '.')
			{
				digits.Append(c);
			}
		}
		float price;
		if (float.TryParse(digits.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out price))
		{
			ZalnoviaPlayerPrefs.SetFloat(k_cashSpentKey, CashSpent + price, true);
		}
	}
	#endregion
}
