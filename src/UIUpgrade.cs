using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One upgrade bar of the garage: the part's level and the cost of its next level for the previewed truck, the
/// button that upgrades it (through the upgrade popup unless the player turned the prompt off) and the
/// watch-to-earn marker.
/// </summary>
public class UIUpgrade : MonoBehaviour
{
	private const string k_dontShowPromptKey = "DontShowUpgradePrompt";
	private const double k_watchToEarnCooldownMinutes = 60.0;

	public Truck.UpgradePart m_upgradePart;

	[SerializeField] private ZalnoviaText m_levelText;
	[SerializeField] private ZalnoviaText m_costText;
	[SerializeField] private Image m_levelBar;
	[SerializeField] private ZalnoviaButton m_upgradeButton;
	[SerializeField] private GameObject m_costObject;
	[SerializeField] private GameObject m_maxedObject;
	[SerializeField] private GameObject m_watchToEarnObject;

	private bool m_watchToEarnActive;

	void OnEnable()
	{
		UpdateUI();
	}

	/// <summary>The bar follows the truck that the garage previews, as the player steps through the trucks.</summary>
	void Update()
	{
		UpdateUI();
	}

	/// <summary>Shows the watch-to-earn marker; the garage picks at most one bar for it.</summary>
	public bool WatchToEarnActive
	{
		get { return m_watchToEarnActive; }
		set
		{
			m_watchToEarnActive = value;
			if (m_watchToEarnObject)
			{
				m_watchToEarnObject.SetActive(value);
			}
		}
	}

	/// <summary>When set, the button upgrades at once instead of asking through the popup.</summary>
	public bool DontShowUpgradePrompt
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_dontShowPromptKey) == 1; }
		set { ZalnoviaPlayerPrefs.SetInt(k_dontShowPromptKey, value ? 1 : 0); }
	}

	/// <summary>The part can be earned by watching an ad: its bar is shown, the truck is owned, the part not maxed and its next level not affordable.</summary>
	public bool IsEligibleForWatchToEarn()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck == null || !gameObject.activeSelf || !truck.IsUnlocked || truck.IsMaxUpgraded(m_upgradePart))
		{
			return false;
		}

		return !Game.Currency.CanAfford(new Currency.Amount(truck.CurrencyName, truck.GetCostOfNextUpgrade(m_upgradePart)));
	}

	public void OnUpgradeClicked()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck == null || truck.IsMaxUpgraded(m_upgradePart))
		{
			return;
		}

		if (DontShowUpgradePrompt && !m_watchToEarnActive && ZalnoviaSaveManager<Save>.Current.m_onboardingStep != OnBoardingStep.Upgrade)
		{
			CheckCanAfford();
		}
		else
		{
			ZalnoviaScreenManager.OpenPopup(PopupNames.UpgradePopup, new UIUpgradePopup.Data(this));
		}
	}

	/// <summary>Buys the next level of the part with the truck's coins when they cover it, else shows the coins missing; either way the bar is redrawn.</summary>
	public void CheckCanAfford()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck != null && !truck.IsMaxUpgraded(m_upgradePart))
		{
			Currency.Amount cost = new Currency.Amount(truck.CurrencyName, truck.GetCostOfNextUpgrade(m_upgradePart));
			if (Game.Currency.CanAfford(cost))
			{
				Game.Currency.SpendOfflineCurrency(cost, Currency.PurchaseType.Upgrade, m_upgradePart.ToString());
				Upgrade(truck);
			}
			else
			{
				ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughPopup, new UINotEnoughPopup.Data(LocalisationKeys.POPUP_YOU_NEED, LocalisationKeys.None, false, cost.Quantity - Game.Currency.GetBalance(truck.CurrencyName)));
			}
		}

		UpdateUI();
	}

	/// <summary>The ad was watched: the part goes up a level for free, and the garage offers no other upgrade for an ad until the cooldown has passed.</summary>
	public void OnUpgradeFromW2EConfirmed()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck != null && !truck.IsMaxUpgraded(m_upgradePart))
		{
			WatchToEarnActive = false;
			Game.Player.W2UpgradeCooldownTime = Game.ServerTime.AddMinutes(k_watchToEarnCooldownMinutes);
			Upgrade(truck);
		}

		UpdateUI();
	}

	private void Upgrade(Truck truck)
	{
		truck.IncrementUpgradeLevel(m_upgradePart);
		EventRouter.Global.RouteEvent("UpgradeComplete");
	}

	public void UpdateUI()
	{
		Truck truck = Game.Player.LastPreviewedTruck;
		if (truck == null)
		{
			return;
		}

		int level = truck.CurrentUpgradeLevel(m_upgradePart);
		bool maxed = truck.IsMaxUpgraded(m_upgradePart);
		int cost = truck.GetCostOfNextUpgrade(m_upgradePart);

		if (m_levelText)
		{
			m_levelText.text = (level + 1) + "/" + truck.MaxUpgradeLevel;
		}
		if (m_levelBar)
		{
			m_levelBar.fillAmount = (float)(level + 1) / truck.MaxUpgradeLevel;
		}
		if (m_costText)
		{
			m_costText.text = cost.ToString();
		}
		if (m_costObject)
		{
			m_costObject.SetActive(!maxed);
		}
		if (m_maxedObject)
		{
			m_maxedObject.SetActive(maxed);
		}
		if (m_upgradeButton)
		{
			m_upgradeButton.interactable = truck.IsUnlocked && !maxed;
		}
	}
}
