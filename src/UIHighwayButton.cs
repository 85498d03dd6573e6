/*
 * Drives the highway menu button, showing a countdown, a no-connection marker or neither, and
 * setting whether it can be pressed. Setup runs on the query-ready and boot-sync events subscribed
 * in OnEnable and hands off to UpdateStatus unless the fuse lock is set. A routed
 * SelectHighwayButton event acts as a press, going to OnClicked when interactable and to
 * OnClickedDisabled otherwise. Clicking an ended round first resets it, and m_resetStateWait holds
 * the pending subscription from OnClicked until GoToHighway runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Zalnovia;
using Zalnovia.Extensions;
using System;

public class UIHighwayButton : ZalnoviaButton
{
    [SerializeField]
    private GameObject m_timerObject;
    [SerializeField]
    private Text m_timerText;
    [SerializeField]
    private GameObject m_noConnectionObject;

    /// <summary>
    /// Non-null only while a click waits for the reset state; GoToHighway disposes and clears it,
    /// so the scene load happens once per click.
    /// </summary>
    private RouterSubscription m_resetStateWait;

    public enum Events { SelectHighwayButton }
    #region Public
    protected override void OnEnable()
    {
        base.OnEnable();

        this.SubscribeToEvent(OnEventReceived, Events.SelectHighwayButton);
        this.SubscribeToEvent(Setup, HighwayEventCode.QueryReady_State);
        this.SubscribeToEvent(Setup, GameEventCode.Network_BootSyncComplete);
    }

    /// <summary>
    /// With the fuse lock set, only interactable is cleared; the timer and no-connection objects
    /// keep whatever state they last had.
    /// </summary>
    public void Setup()
    {
        if (Game.HighwayManager.m_isFuseLocked)
        {
            interactable = false;
        }
        else
        {
            UpdateStatus();
        }
    }

    /// <summary>
    /// Checks unlock first, then connection and sync, then an ended round with time left; each
    /// branch sets both objects and interactable, so no earlier display lingers.
    /// </summary>
    public void UpdateStatus()
    {
        if (Game.HighwayManager.IsUnlocked)
        {
            if (ZalnoviaBackend.Get.IsConnected && Game.LoginManager.HasSynced)
            {
                TimeSpan nextState = Game.HighwayManager.TimeToNextH2W;

                if (Game.HighwayManager.CurrentState.ended && nextState.TotalSeconds > 0d)
                {
                    // Hours is the hours component, not total hours, so a span of 1 day 2 h 5 m 9
                    // s shows 02:05:09.
                    m_timerText.text = (nextState.Hours).ToString("D2") + ":" + ((nextState.Minutes)).ToString("D2") + ":" + ((nextState.Seconds)).ToString("D2");
                    m_noConnectionObject.SetActive(false);
                    m_timerObject.SetActive(true);
                    interactable = false;
                }
                else
                {
                    m_noConnectionObject.SetActive(false);
                    m_timerObject.SetActive(false);
                    interactable = true;
                }
            }
            else
            {
                m_noConnectionObject.SetActive(true);
                m_timerObject.SetActive(false);
                interactable = false;
            }
        }
        else
        {
            m_noConnectionObject.SetActive(false);
            m_timerObject.SetActive(false);
            interactable = false;
        }
    }

    public void OnClicked()
    {
        if (Game.HighwayManager.CurrentState.ended)
        {
            Game.HighwayManager.ResetAndGetState();

            // Subscribes GoToHighway to the next QueryReady_State, so the scene loads only after
            // the reset state has arrived, not with the ended round; GoToHighway ends the wait.
            m_resetStateWait = this.SubscribeToEvent(GoToHighway, HighwayEventCode.QueryReady_State);
            UILoadingOverlay.Show();
        }
        else
        {
            GoToHighway();
        }
    }

    private void GoToHighway()
    {
        // Null when reached directly from OnClicked for a running round, so there is nothing to
        // dispose.
        if (m_resetStateWait != null)
        {
            m_resetStateWait.Dispose();
            m_resetStateWait = null;
        }

        UILoadingOverlay.Hide();

        SceneManager.LoadScene("HighwayToWealth");
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HighwayScreen);
    }

    /// <summary>
    /// Only a lost connection or a locked mode opens a popup; when the button is disabled for any
    /// other reason, such as a running countdown, a missing sync or the fuse lock, a press does
    /// nothing.
    /// </summary>
    public void OnClickedDisabled()
    {
        if (!ZalnoviaBackend.Get.IsConnected)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.Popup_NoNetwork);
        }
        else if (!Game.HighwayManager.IsUnlocked)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.PopupHtWUnlockCriteria);
        }
    }

    /// <summary>
    /// Chooses the handler from the button's current interactability, so the routed event behaves
    /// like a tap.
    /// </summary>
    private void OnEventReceived()
    {
        if (IsInteractable())
        {
            OnClicked();
        }
        else
        {
            OnClickedDisabled();
        }
    }

    #endregion
}
