/*
 * Runs the popup that offers the next upgrade of one truck part, using the UIUpgrade passed in its
 * Data. OnDataReceived builds localised title and body keys from the part name, shows the cost and
 * currency icon of the last previewed truck, and shows either a watch-ad button or a "don't show
 * again" toggle. During the Upgrade onboarding step, Cancel and Close are blocked until Confirm
 * has been pressed. Confirming there completes onboarding and saves locally.
 */
using UnityEngine;

public class UIUpgradePopup : ZalnoviaPopupBase<UIUpgradePopup.Data>
{
    public class Data : ZalnoviaPopupData
    {
        public UIUpgrade m_uiUpgrade;

        public Data(UIUpgrade uiUpgrade, LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None)
            : base(title, body)
        {
            m_uiUpgrade = uiUpgrade;
        }
    }

    [SerializeField] private ZalnoviaText m_title;
    [SerializeField] private ZalnoviaText m_body;
    [SerializeField] private ZalnoviaText m_cost;
    [SerializeField] private ZalnoviaImage m_truckCoinIcon;
    [SerializeField] private ZalnoviaButton m_watchAdToUpgradeButton;
    [SerializeField] private ZalnoviaToggle m_dontShowToggle;

    [SerializeField] private GameObject m_ftueHand;
    /// <summary>
    /// Set by Confirm. It lifts the onboarding guard in Cancel and Close for the rest of this
    /// popup's life.
    /// </summary>
    private bool m_clickedFTUEConfirm;

    private UIUpgrade m_uiUpgrade;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupOpening1);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupClosing1);
    }

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        m_ftueHand.SetActive(ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Upgrade);
    }

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        m_uiUpgrade = data.m_uiUpgrade;


        Truck.UpgradePart upgradePart = m_uiUpgrade.m_upgradePart;
        Truck activeTruck = Game.Player.LastPreviewedTruck;

        // Keys are upper-case part names. A part P gives UPGRADES_P and UPGRADES_P_DESC. Terrain
        // also adds the truck name, e.g. UPGRADES_TERRAIN_X and UPGRADES_TERRAIN_X_DESC for a
        // truck named X.
        string upgradePartString = upgradePart.ToString().ToUpper();
        if(upgradePart != Truck.UpgradePart.Terrain)
        { 
            m_title.text = ZalnoviaCore.Localise("UPGRADES_" + upgradePartString);
            m_body.text = ZalnoviaCore.Localise("UPGRADES_" + upgradePartString + "_DESC");
        }
        else
        {
            m_title.text = ZalnoviaCore.Localise("UPGRADES_" + upgradePartString + "_" + activeTruck.Name.ToUpper());
            m_body.text = ZalnoviaCore.Localise("UPGRADES_" + upgradePartString + "_" + activeTruck.Name.ToUpper() + "_DESC");
        }

        m_cost.text = activeTruck.GetCostOfNextUpgrade(upgradePart).ToString();

        m_truckCoinIcon.sprite = activeTruck.CurrencyIcon;

        bool watchToEarnActive = m_uiUpgrade.WatchToEarnActive;

        // Exactly one of the ad button and the don't-show toggle is visible. The ad button is made
        // interactable again on each refresh because OnWatchAdvertClicked disables it.
        m_watchAdToUpgradeButton.gameObject.SetActive(watchToEarnActive);
        if(watchToEarnActive)
        {
            m_watchAdToUpgradeButton.interactable = true;
        }
        m_dontShowToggle.gameObject.SetActive(!watchToEarnActive);
        m_dontShowToggle.isOn = m_uiUpgrade.DontShowUpgradePrompt;
    }

    public override void Confirm(GameObject source)
    {
        // Set before base.Confirm so that any Close or Cancel reached from it passes the
        // onboarding guard.
        m_clickedFTUEConfirm = true;
        m_uiUpgrade.CheckCanAfford();
        base.Confirm(source);
        // The forced first upgrade is confirmed: the onboarding is complete.
        if(ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Upgrade)
        {
            ZalnoviaSaveManager<Save>.Current.m_onboardingStep = OnBoardingStep.Complete;
            ZalnoviaSaveManager<Save>.SaveLocal();
        }
    }

    public override void Cancel(GameObject source = null)
    {
        // In the forced first upgrade the player cannot dismiss the popup before confirming.
        // Otherwise the upgrade UI is refreshed before closing.
        if(ZalnoviaSaveManager<Save>.Current.m_onboardingStep != OnBoardingStep.Upgrade||
            m_clickedFTUEConfirm)
        {
            m_uiUpgrade.UpdateUI();
            base.Cancel();
        }
    }

    public override void Close()
    {
        if(ZalnoviaSaveManager<Save>.Current.m_onboardingStep != OnBoardingStep.Upgrade ||
            m_clickedFTUEConfirm)
        {
            m_uiUpgrade.UpdateUI();
            base.Close();
        }
    }

    public void OnWatchAdvertClicked()
    {
        // The button stays disabled after a click, including when there is no network, until
        // OnDataReceived runs again.
        m_watchAdToUpgradeButton.interactable = false;

        bool internetConnection = false;

        internetConnection = ZalnoviaCore.IsInternetAvailable();

        // Removing before adding keeps at most one subscription after repeated clicks.
        ZalnoviaAds.IncentivePerformed -= OnAdWatched;
        ZalnoviaAds.IncentivePerformed += OnAdWatched;

        if (internetConnection)
        {
            if (Game.AdsManager.ShowAdIfRequired(AdsManager.ZoneType.Upgrade, true, ZalnoviaAds.AdShowOptions.ShowUncached))
            {
                Game.Settings.MuteAllSounds(true);
            }
        }
        else
        {
            OpenPopup(PopupNames.Popup_NoNetwork, null);
        }
    }

    private void OnAdWatched(string reward, int quantity)
    {
        // Only an "upgrade" reward applies the upgrade; other rewards are ignored. The handler
        // unsubscribes after any reward either way.
        if(reward == "upgrade")
        {
            Close();
            m_uiUpgrade.OnUpgradeFromW2EConfirmed();
        }
        ZalnoviaAds.IncentivePerformed -= OnAdWatched;
    }

    public void OnToggleDontShowAgain(bool dontShow)
    {
        m_uiUpgrade.DontShowUpgradePrompt = dontShow;
    }
}
