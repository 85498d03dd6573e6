/*
 * Drives the top bar overlay on the home screens: highway timer button, shop button and offer
 * badge, level and vehicle tabs, and the PvP button. OnWillTransitionIn subscribes to backend
 * connection, login, store-setup and multiplayer events, registers event-router handlers and
 * starts a once-per-second refresh coroutine. OnWillTransitionOut stops that coroutine and removes
 * the backend, login, store and multiplayer handlers. Button states are derived each time from the
 * current connection, server-sync and store-setup flags rather than being cached. Update polls the
 * multiplayer manager on alternate frames to request fresh status, whose results arrive through
 * the multiplayer event handlers.
 */
using Zalnovia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region Zalnovia Specific Code
public class UITopBar : UICurrencyOverlay
{
    [SerializeField] TimerButton m_highwayButton;
    [SerializeField] ZalnoviaButton m_shopButton;
    [SerializeField] GameObject m_shopNotificationIcon;
    [SerializeField] ZalnoviaButton m_levelsButton;
    [SerializeField] ZalnoviaText m_levelNumber;
    [SerializeField] ZalnoviaImage m_levelIcon;
    [SerializeField] ZalnoviaButton m_vehiclesButton;
    [SerializeField] ZalnoviaImage m_vehicleIcon;
    [SerializeField] ZalnoviaButton m_pvpButton;
    [SerializeField] ZalnoviaImage m_pvpComingSoon;

    /// <summary>
    /// Toggled by Update: set on one frame when a status refresh is allowed, then cleared on the
    /// next frame as the request is sent.
    /// </summary>
    bool m_getHomeScreenStatus;

    /// <summary>
    /// Kept so OnWillTransitionOut can stop the loop that OnWillTransitionIn starts.
    /// </summary>
    Coroutine m_timerCoroutine;

    /// <summary>
    /// Loops until stopped, refreshing the highway button and shop badge, then waits about one
    /// second by subtracting unscaled frame time, so the countdown keeps running when the time
    /// scale is zero; at 60 fps each pass lasts roughly 60 frames.
    /// </summary>
    IEnumerator UpdateTimers()
    {
        while (true)
        {
            SetupHighwayButton();
            UpdateShopNotification();

            var timeToNextUpdate = 1f;
            while (timeToNextUpdate > 0)
            {
                timeToNextUpdate -= Time.unscaledDeltaTime;
                yield return null;
            }
        }
    }

    #region Overrides
    /// <summary>
    /// A non-null payload is unboxed as a ScreenNames, and the tab matching that screen is made
    /// non-interactable so it cannot reselect itself; a null payload leaves both tabs as they were.
    /// </summary>
    public override void RefreshContent(System.Object payload)
    {
        base.RefreshContent(payload);
        ScreenNames selectedTab;
        if (payload != null)
        {
            selectedTab = (ScreenNames)payload;

            if (m_levelsButton)
            {
                m_levelsButton.interactable = (selectedTab != ScreenNames.LevelSelect);
            }

            if (m_vehiclesButton)
            {
                m_vehiclesButton.interactable = (selectedTab != ScreenNames.VehicleSelect);
            }
        }

        SetupHighwayButton();


        MultiplayerManager mpManager = Game.MultiplayerManager;
        // The PvP button and the coming-soon image are driven as opposites of IsEnabled.
        bool pvpEnabled = mpManager.IsEnabled;

        if (m_pvpButton)
        {
            bool isInteractable = pvpEnabled;
            m_pvpButton.SetEnable(isInteractable);
        }

        if (m_pvpComingSoon)
        {
            m_pvpComingSoon.gameObject.SetActive(!pvpEnabled);
        }
        UpdateShopNotification();
        UpdateVehicleAndLevelButtons();
    }

    public override void OnWillTransitionIn()
    {
        // Applies the current connection state at once, before subscribing, so the bar is right
        // even if no change event follows.
        OnConnectionStateChanged(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected);
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
        Game.LoginManager.ServerLoginSuccess += OnServerLoginSuccess;
        Game.LoginManager.ServerLoginFail += OnServerLoginFail;


        MultiplayerManager.OnBeginSyncStatus += MultiplayerSyncStatus;
        MultiplayerManager.OnStatusUpdated += MultiplayerStatusChanged;

        SubscribeToEvent(SetupHighwayButton, HighwayEventCode.QueryReady_State);
        SubscribeToEvent(SetupHighwayButton, GameEventCode.Network_BootSyncComplete);
        SubscribeToEvent(CheckForForceHTW, GameEventCode.Network_BootSyncComplete);
        SubscribeToEvent(RefreshStoreButtonState, GameEventCode.Network_BootSyncComplete);
        SubscribeToEvent(UpdateShopNotification, GameEventCode.PlayerOffers_OfferTriggered);
        SubscribeToEvent(UpdateShopNotification, GameEventCode.PlayerOffers_OfferTriggered);
        SubscribeToEvent(UpdateShopNotification, GameEventCode.PlayerOffers_OfferClaimed);

        // Starts a server sync when connected but not yet synced.
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected && !Game.LoginManager.HasSynced)
        {
            Game.LoginManager.SyncServer();
        }

        // If the store is not ready, the shop stays disabled and OnStoreSetup is registered; that
        // handler removes itself after it runs.
        if (!ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup)
        {
            m_shopButton.interactable = false;
            ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup += OnStoreSetup;
        }
        m_getHomeScreenStatus = false;
        m_timerCoroutine = StartCoroutine(UpdateTimers());
        base.OnWillTransitionIn();
    }

    public override void OnWillTransitionOut()
    {
        StopCoroutine(m_timerCoroutine);
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
        Game.LoginManager.ServerLoginSuccess -= OnServerLoginSuccess;
        Game.LoginManager.ServerLoginFail -= OnServerLoginFail;
        ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup -= OnStoreSetup;

        MultiplayerManager.OnBeginSyncStatus -= MultiplayerSyncStatus;
        MultiplayerManager.OnStatusUpdated -= MultiplayerStatusChanged;
        base.OnWillTransitionOut();
    }

    /// <summary>
    /// While synced and CanRefreshStatus holds, this alternates frames: frame N sets the flag and
    /// frame N+1 clears it and requests status, so a request goes out at most every other frame.
    /// </summary>
    protected void Update()
    {
        if (m_getHomeScreenStatus)
        {
            m_getHomeScreenStatus = false;
            GetHomeScreenStatus();
        }
        else
        {
            MultiplayerManager mpManager = Game.MultiplayerManager;
            m_getHomeScreenStatus = Game.LoginManager.HasSynced && mpManager.CanRefreshStatus;
        }
    }
    #endregion

    #region I/O
    void GetHomeScreenStatus()
    {
        MultiplayerManager mpManager = Game.MultiplayerManager;
        // The callback is empty; the outcome reaches the PvP button through the OnBeginSyncStatus
        // and OnStatusUpdated handlers.
        mpManager.SyncStatus((bool success) => { });
    }

    public void OnHighwayClicked()
    {
        // An ended highway state is reset first, and navigation waits for QueryReady_State behind
        // the loading overlay; otherwise it navigates immediately.
        if (Game.HighwayManager.CurrentState.ended)
        {
            Game.HighwayManager.ResetAndGetState();
            SubscribeToEvent(GoToHighway, HighwayEventCode.QueryReady_State);
            UILoadingOverlay.Show();
        }
        else
        {
            GoToHighway();
        }
    }

    private void GoToHighway()
    {
        UILoadingOverlay.Hide();
        // Loads the highway scene by name, then switches the screen manager to the highway screen.
        SceneManager.LoadScene("HighwayToWealth");
        GoToScreen(ScreenNames.HighwayScreen);
    }

    /// <summary>
    /// Explains why the highway button is disabled: the no-network popup takes priority over the
    /// unlock-criteria popup, and nothing opens when connected and unlocked.
    /// </summary>
    public void OnHighwayClickedDisabled()
    {
        HighwayManager highwayManager = Game.HighwayManager;
        if (!ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected)
        {
            OpenPopup(PopupNames.Popup_NoNetwork);
        }
        else if (!Game.HighwayManager.IsUnlocked)
        {
            OpenPopup(PopupNames.PopupHtWUnlockCriteria);
        }
    }

    public void OnVehicleTabClicked()
    {
        EventRouter.Global.RouteEvent(UIEventCode.TopBar_SwitchTabClicked, ScreenNames.VehicleSelect);
    }

    public void OnLevelTabClicked()
    {
        EventRouter.Global.RouteEvent(UIEventCode.TopBar_SwitchTabClicked, ScreenNames.LevelSelect);
    }

    public void OnStoreClicked()
    {
        // Returns early when the connection check fails; otherwise the store opens only once it is
        // set up and the player has synced, and the click does nothing before that.
        if (!Game.CheckConnection(true))
        {
            return;
        }
        if (ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup && Game.LoginManager.HasSynced)
        {
            OpenPopup(PopupNames.Store);
        }
    }
    #endregion

    #region Event Listeners
    /// <summary>
    /// Both login outcomes recompute the bar from the current IsConnected value instead of the
    /// login response, which is ignored.
    /// </summary>
    void OnServerLoginSuccess(IDictionary<string, object> response)
    {
        OnConnectionStateChanged(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected);
    }

    void OnServerLoginFail()
    {
        OnConnectionStateChanged(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected);
    }

    /// <summary>
    /// The synced flag is read before SyncServer is called, so the highway button uses the state
    /// from before this sync; it counts as available only when connected, synced and the current
    /// highway state has not ended.
    /// </summary>
    void OnConnectionStateChanged(bool connected)
    {
        Debug.Log("UITopBar.OnConnectionStateChanged");
        bool synced = Game.LoginManager.HasSynced;
        if (connected && !synced)
        {
            Game.LoginManager.SyncServer();
        }

        RefreshStoreButtonState();

        m_highwayButton.UpdateStatus(connected && synced && !Game.HighwayManager.CurrentState.ended, Game.HighwayManager.TimeToNextH2W, Game.HighwayManager.IsUnlocked);
    }

    void SetupHighwayButton()
    {
        // A fuse lock disables the button outright without touching its timer or overlays;
        // otherwise availability is connected and synced, without the ended check used in
        // OnConnectionStateChanged.
        if (Game.HighwayManager.m_isFuseLocked)
        {
            m_highwayButton.m_button.interactable = false;
        }
        else
        {
            m_highwayButton.UpdateStatus(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected && Game.LoginManager.HasSynced, Game.HighwayManager.TimeToNextH2W, Game.HighwayManager.IsUnlocked);
        }
    }

    void RefreshStoreButtonState()
    {
        Debug.Log("UITopBar.RefreshStoreButtonState: Connected: " + ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected.ToString());
        Debug.Log("UITopBar.RefreshStoreButtonState: Synced: " + Game.LoginManager.HasSynced.ToString());
        Debug.Log("UITopBar.RefreshStoreButtonState: Store set up: " + ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup);


        // The shop is usable only when all three hold: connected, synced and store set up.
        m_shopButton.interactable = ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected
            && Game.LoginManager.HasSynced
            && ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup;

        // Must follow the assignment above, because the badge reads whether the shop button is
        // interactable.
        UpdateShopNotification();
    }

    void OnStoreSetup()
    {
        Debug.Log("UITopBar.OnStoreSetup");
        RefreshStoreButtonState();
        ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup -= OnStoreSetup;
    }

    void UpdateShopNotification()
    {
        if (m_shopNotificationIcon != null)
        {
            // The badge shows only when offers are available and the shop can actually be opened.
            m_shopNotificationIcon.SetActive(Game.Player.PlayerOffers.HasAnyAvailableOffers && m_shopButton.IsInteractable());
        }
    }

    void UpdateVehicleAndLevelButtons()
    {
        if (m_levelIcon)
        {
            // The level icon is loaded from Resources by the stage's icon name; each optional
            // reference is skipped when unassigned.
            m_levelIcon.sprite = Resources.Load<Sprite>(Game.Level.StageInfo.LevelIconName);
        }

        if (m_levelNumber)
        {
            m_levelNumber.text = Game.Player.SelectedStage.LevelIndex.ToString();
        }

        if (m_vehicleIcon)
        {
           m_vehicleIcon.sprite = Game.Player.LoadedTruck.GetThumbnail();
        }
    }

    void MultiplayerSyncStatus()
    {
        if (m_pvpButton)
        {
            MultiplayerManager mpManager = Game.MultiplayerManager;
            bool pvpEnabled = mpManager.IsEnabled;
            bool isInteractable = pvpEnabled;

            m_pvpButton.SetEnable(isInteractable);
        }

        
    }

    /// <summary>
    /// Same as MultiplayerSyncStatus; the updated argument is ignored and the button simply follows
    /// IsEnabled.
    /// </summary>
    void MultiplayerStatusChanged(bool updated)
    {
        if (m_pvpButton)
        {
            MultiplayerManager mpManager = Game.MultiplayerManager;
            bool pvpEnabled = mpManager.IsEnabled;
            bool isInteractable = pvpEnabled;

            m_pvpButton.SetEnable(isInteractable);
        }
    }

    /// <summary>
    /// Runs after boot sync; it opens the highway unlock popup only when synced, unlocked, the
    /// intro not yet seen, no stage unlock pending, no popup open, and the current screen is
    /// vehicle select or main.
    /// </summary>
    void CheckForForceHTW()
    {
        ZalnoviaScreenManager screenManager = Game.ScreenManager;
        ScreenNames screenName = screenManager.CurrentScreen.ScreenName;

        if (Game.LoginManager.HasSynced && Game.HighwayManager.IsUnlocked && !ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue && Game.SetLibrary.GetPendingStageUnlock() == null && !screenManager.IsAnyPopupOpen())
        {
            
            if (screenName == ScreenNames.VehicleSelect || screenName == ScreenNames.MainScreen)
            {
                OpenPopup(PopupNames.HighwayUnlockPopup, true);
            }
        }
    }

    #endregion

    #region Private classes
    /// <summary>
    /// Serializable so its button, text and overlay objects can be assigned in the inspector as one
    /// field.
    /// </summary>
    [Serializable]
    class TimerButton
    {
        public Button m_button;
        public GameObject m_rewardObject;
        public Text m_rewardText;
        public GameObject m_timerObject;
        public Text m_timerText;
        public GameObject m_noConnectionObject;

        public void SetReward(int reward)
        {
            m_rewardText.text = reward.ToString();
        }

        /// <summary>
        /// For example, 1h 5m 3s while unlocked shows the timer as 01:05:03, disables the button
        /// and hides no-connection; zero time while unlocked and unavailable shows no-connection
        /// and disables the button; when locked the button is disabled and both overlays hidden.
        /// The reward object follows isAvailable in every case.
        /// </summary>
        public void UpdateStatus(bool isAvailable, TimeSpan timeSpan, bool isUnlocked = true)
        {
            // Returns before touching any other object when no button is assigned.
            if (m_button == null)
            {
                return;
            }

            bool hasTimer = timeSpan.TotalSeconds > 0;
            m_timerObject.SetActive(hasTimer && isUnlocked);
            // Provisional; the unlocked-without-timer branch below overrides this with
            // isAvailable.
            m_button.interactable = !hasTimer && isUnlocked;

            if (hasTimer && isUnlocked)
            {
                m_timerText.text = 
                    timeSpan.Hours.ToString("D2") + ":" + 
                    timeSpan.Minutes.ToString("D2") + ":" + 
                    timeSpan.Seconds.ToString("D2");
                m_noConnectionObject.SetActive(false);
            }
            else if(isUnlocked)
            {
                m_noConnectionObject.SetActive(!isAvailable);
                m_button.interactable = isAvailable;
            }
            else
            {
                m_noConnectionObject.SetActive(false);
            }

            if (m_rewardObject)
            {
                m_rewardObject.SetActive(isAvailable);
            }
        }
    }
    #endregion
}
#endregion
