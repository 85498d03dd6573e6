/*
 * Runs the highway card-pick screen: it lays out the mile counters, jackpot countdown and
 * face-down cards for the current step, flips the picked and lost prizes when a card is tapped,
 * and moves on to the next mile, a claim or a continue popup. The screen and the highway manager
 * talk through global events: this class routes Start, NextMile, CardSelected and AwardAllPrizes,
 * and it answers ShowCards, QueryReady_Bank and FailExit. Progress is read from and written to the
 * manager's CurrentState, and the local save is written after each flip. Every exit path runs
 * through OnBackButton, which reloads the stage before the base back action runs.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using Zalnovia.Menus;

public class UIHighwayScreen : ZalnoviaScreenBase
{
    /// <summary>
    /// Counters filled with consecutive step numbers, starting one below the current step.
    /// </summary>
    [SerializeField]
    UIMileCounter[] m_mileNums;
    [SerializeField]
    Animator m_mileAnimator;
    [SerializeField]
    ZalnoviaText m_superJackpotLabel;
    [SerializeField]
    ZalnoviaButton m_continueButton;
    [SerializeField]
    ZalnoviaButton m_claimButton;
    [SerializeField]
    GameObject m_tapToContinue;
    [SerializeField]
    GameObject m_noRoadblockNotice;
    [SerializeField]
    UIHighwayPrizeManager m_prizeManager;
    /// <summary>
    /// Both card arrays are indexed by slot, so slot i has a face-down card and a separate selected
    /// card.
    /// </summary>
    [SerializeField]
    UIHighwayCard[] m_notSelectedCards = new UIHighwayCard[4];
    [SerializeField]
    UIHighwayCard[] m_selectedCards = new UIHighwayCard[4];
    /// <summary> Set from the back action until the stage has loaded again. </summary>
    bool m_isExiting;

    protected override void Awake()
    {
        base.Awake();
        // AddTo(this) ties each subscription to this component, so the handlers stop when it is
        // destroyed.
        EventRouter.Global.Subscribe(ShowCardBacks,
            HighwayEventCode.ShowCards).AddTo(this);
        EventRouter.Global.Subscribe(OpenRewardsPopup,
            HighwayEventCode.QueryReady_Bank).AddTo(this);
        EventRouter.Global.Subscribe(OnBackButton,
            HighwayEventCode.FailExit).AddTo(this);
    }

    /// <summary> Called when the screen should completely refresh. </summary>
    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        // The UI is reset before the help popup opens, and play only starts from that popup's
        // callback.
        FirstMileUISetup();
        
        var data = new UIHighwayHelpPopup.Data(StartHighway);
        OpenPopup(PopupNames.HighwayHelpPopup, data);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        if (ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue == false)
        {
            ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue = true;
        }

        // Play is flagged as running for any step other than 1, and also on step 1 when the
        // collector's timer reads 0.
        if (Game.HighwayManager.CurrentState.currentStep != 1 || ZalnoviaSingleton<AnalyticsCollector>.Get.GetHtwTime() == 0)
        {
            Game.HighwayManager.m_isPlayingHtw = true;
        }

        // Removed again in OnWillTransitionOut, so a hidden screen gets no connection callbacks.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
        SubscribeToEvent(OnNetworkRequestRetried, GameEventCode.Network_RequestRetried);
        SubscribeToEvent(OnNetworkRequestFailed, GameEventCode.Network_RequestFailed);
    }

    public override void OnWillTransitionOut()
    {
        Game.HighwayManager.m_isPlayingHtw = false;

        ZalnoviaSaveManager<Save>.SaveLocal();
        ZalnoviaSaveManager<Save>.SaveServer();

        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
        base.OnWillTransitionOut();
    }

    public void OnCardSelected(int index)
    {
        HighwayManager.HighwayPrize prize = Game.HighwayManager.CurrentState.currentPrize;
        List<HighwayManager.HighwayPrize> otherPrizes = Game.HighwayManager.CurrentState.lostPrizesThisStep;

        int otherPrizeIndex = 0;
        // Only lostPrizesThisStep.Count + 1 slots take part, matching the cards ShowCardBacks left
        // active.
        for (int i = 0; i < otherPrizes.Count + 1; i ++)
        {
            if (i == index) // selected prize
            {
                // The pick is shown on the selected card of the tapped slot.
                m_selectedCards[i].FlipPrize(prize);
            }
            else if (m_notSelectedCards[i].isActiveAndEnabled) // others
            {
                // Lost prizes are dealt in order to the other active slots. With 2 lost prizes and
                // index 1, slot 0 gets lost[0], slot 1 shows the pick and slot 2 gets lost[1].
                m_notSelectedCards[i].FlipNotPrize(otherPrizes[otherPrizeIndex]);
                otherPrizeIndex++;
            }
        }

        m_continueButton.gameObject.SetActive(true);
        m_tapToContinue.SetActive(true);

        // set claim button state
        m_claimButton.interactable = !Game.HighwayManager.CurrentState.hasFlippedLatest && !Game.HighwayManager.CurrentState.currentStepIsRoadblock;
        Game.HighwayManager.CurrentState.hasFlippedLatest = true;
        ZalnoviaSaveManager<Save>.SaveLocalAsync();

        EventRouter.Global.RouteEvent(HighwayEventCode.CardSelected);
    }

    public void OnContinueButton()
    {
        m_continueButton.gameObject.SetActive(false);
        m_tapToContinue.SetActive(false);
        // At step 90 the continue button claims everything instead of starting another mile.
        if (Game.HighwayManager.CurrentState.currentStep == 90)
        {
            Claim();
            Game.HighwayManager.CurrentState.hasFlippedLatest = false;
            ZalnoviaSaveManager<Save>.SaveLocalAsync();
        }
        else if (!Game.HighwayManager.CurrentState.currentStepIsRoadblock)
        {
            StartNewMile();
            m_claimButton.interactable = true;
            Game.HighwayManager.CurrentState.hasFlippedLatest = false;
            ZalnoviaSaveManager<Save>.SaveLocalAsync();
        }
        else
        {
            // On a roadblock the mile does not advance here, and the decision passes to the
            // continue popup.
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.HighwayContinuePopup);
        }
    }

    public void CheckForClaim()
    {
        // show confirmation 
        var data = new UIConfirmPopup.Data(
            LocalisationKeys.ARE_YOU_SURE,
            LocalisationKeys.HTW_CLAIM_CHECK,
            Claim
        );

        OpenPopup(PopupNames.ConfirmPopup, data);
    }

    public void Claim()
    {
        // disable button
        m_claimButton.interactable = false;

        Game.HighwayManager.m_isPlayingHtw = false;

        // This event only starts the award. The rewards popup opens later, when QueryReady_Bank
        // arrives.
        EventRouter.Global.RouteEvent(HighwayEventCode.AwardAllPrizes);
    }

    public override void OnBackButton()
    {
        // One exit at a time: off line, the state query below fails, and a failed request leads back here.
        if (m_isExiting)
        {
            return;
        }
        m_isExiting = true;
        UILoadingOverlay.Show();
        // The state reset is requested before the stage reload, and the base back action waits for
        // OnMainLevelLoaded.
        Game.HighwayManager.ResetAndGetState();
        Game.OnLevelLoaded += OnMainLevelLoaded;
        ZalnoviaSingleton<Game>.Get.LoadSelectedStage(true, true);
    }
    
    void OnConnectionStateChanged(bool connected)
    {
        if (!connected)
        {
            // The last callback makes this popup's exit path lead into OnBackButton.
            var popData = new UINoNetworkPopup.Data(LocalisationKeys.BUTTON_RETRY, LocalisationKeys.None, null, OnBackButton);
            OpenPopup(PopupNames.Popup_NoNetwork, popData);
        }
    }

    void OnNetworkRequestRetried()
    {
        // Offers two choices: dismiss the popup and keep waiting, or close the popups and leave.
        var data = new UIHighwayRequestRetryPopup.Data(
            LocalisationKeys.HTW_REQUEST_RETRY_TITLE,
            LocalisationKeys.HTW_REQUEST_RETRY_BODY,
            CloseRetryPopup,
            ClosePopupAndExit);
        OpenPopup(PopupNames.HighwayRequestRetryPopup, data);
    }

    void OnNetworkRequestFailed()
    {
        OnBackButton();
    }

    void CloseRetryPopup()
    {
        // Close popup
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, PopupNames.HighwayRequestRetryPopup);
        return;
    }

    void ClosePopupAndExit()
    {
        // All three result popups are closed before the exit starts, so none stays open over the
        // reload.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, PopupNames.ConfirmPopup);
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, PopupNames.HighwayRewardPopup);
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, PopupNames.SetCompletion_Popup);

        OnBackButton();
    }

    void OnMainLevelLoaded(bool levelChanged)
    {
        // The handler unhooks itself, so it runs once per exit and the guard is cleared for the
        // next one.
        Game.OnLevelLoaded -= OnMainLevelLoaded;
        m_isExiting = false;
        UILoadingOverlay.Hide();
        base.OnBackButton();
    }

    void StartHighway()
    {
        EventRouter.Global.RouteEvent(HighwayEventCode.Start);
    }

    void StartNewMile()
    {
        NextMileUISetup();
        EventRouter.Global.RouteEvent(HighwayEventCode.NextMile);
    }

    void FirstMileUISetup()
    {
        // turn back all cards
        for (int i = 0; i < m_notSelectedCards.Length; i++)
        {
            m_notSelectedCards[i].gameObject.SetActive(true);
            m_notSelectedCards[i].AddCardToHand();
        }

        m_claimButton.interactable = false;

        m_continueButton.gameObject.SetActive(false);
        m_tapToContinue.SetActive(false);

        int curStep = Game.HighwayManager.CurrentState.currentStep;

        // Steps 0, 30, 60 and 90 show "HERE". Otherwise the label counts down to the next multiple
        // of 30, for example step 47 gives 60 - 47 = 13. A step above 90 keeps the old text.
        if (curStep % 30 == 0)  
        {
            m_superJackpotLabel.text = "HERE";
        }
        else if (curStep < 30)
        {
            m_superJackpotLabel.text = (30 - curStep).ToString();
        }
        else if (curStep < 60)
        {
            m_superJackpotLabel.text = (60 - curStep).ToString();
        }
        else if (curStep < 90)
        {
            m_superJackpotLabel.text = (90 - curStep).ToString();
        }

        if (curStep % 5 == 0)   // they only set this as true at the start of a mile
        {
            m_noRoadblockNotice.SetActive(true);
        }
        else                    // and clear it to false if we're not at the start of a mile
        {
            m_noRoadblockNotice.SetActive(false);
        }

        for (int i = 0; i < m_mileNums.Length; i++)
        {
            // Step 47 fills the counters with 46, 47, 48 and so on.
            m_mileNums[i].SetUI(curStep + i - 1);
        }

        m_prizeManager.Reset();
        m_prizeManager.UpdatePrizeUIs();
    }

    void NextMileUISetup()
    {
        // Everything below works on curStep + 1, the step about to be shown, because the manager's
        // step has not advanced yet.
        int curStep = Game.HighwayManager.CurrentState.currentStep;

        if ((curStep + 1) % 30 == 0)
        {
            // For example, step 29 moves to 30 and shows "00", while step 28 shows 30 - 29 = 1.
            m_superJackpotLabel.text = "00";
        }
        else if (curStep < 30)
        {
            m_superJackpotLabel.text = (30 - (curStep + 1)).ToString();
        }
        else if (curStep < 60)
        {
            m_superJackpotLabel.text = (60 - (curStep + 1)).ToString();
        }
        else if (curStep < 90)
        {
            m_superJackpotLabel.text = (90 - (curStep + 1)).ToString();
        }

        if ((curStep + 1) % 5 == 0)   // they only set this as true at the start of a mile
        {
            m_noRoadblockNotice.SetActive(true);
        }
        else                          // and clear it to false if we're not at the start of a mile
        {
            m_noRoadblockNotice.SetActive(false);
        }

        for (int i = 0; i < m_mileNums.Length; i++)
        {
            // curStep + i equals (curStep + 1) + i - 1, so the counters line up the same way
            // FirstMileUISetup places them.
            m_mileNums[i].SetUI(curStep + i );
        }

        // The counters are set before the trigger, so the animation plays on the new numbers.
        m_mileAnimator.SetTrigger("Next");

        m_prizeManager.UpdatePrizeUIs();
    }

    void ShowCardBacks()
    {
        int otherPrizeCount = Game.HighwayManager.CurrentState.lostPrizesThisStep.Count;
        for (int i = 0; i < m_notSelectedCards.Length; i++)
        {
            // With 2 lost prizes, cards 0 to 2 are shown and card 3 is hidden.
            if (i < otherPrizeCount + 1)
            {
                m_notSelectedCards[i].gameObject.SetActive(true);
            }
            else
            {
                m_notSelectedCards[i].gameObject.SetActive(false);
            }
        }
    }

    void OpenRewardsPopup()
    {
        var data = new UIHighwayRewardsPopup.Data(ShowNextCustomisationSetPopup);
        OpenPopup(PopupNames.HighwayRewardPopup, data);
    }

    void ShowNextCustomisationSetPopup()
    {
        // This is the state's own list, not a copy, so the removal below shrinks the saved prize
        // list.
        List<CustomisationItem> itemsToShow = Game.HighwayManager.CurrentState.cumulativePreviousPrizes.customisationItems;

        if (Game.HighwayManager.CurrentState.cumulativePreviousPrizes.customisationItems.Count > 0)
        {
            // The popup's callback is this method, so each close shows the next item until the
            // list is empty.
            var data = new UIHighwaySetCompletionPopup.Data(
                itemsToShow[0],
                ShowNextCustomisationSetPopup
            );

            OpenPopup(PopupNames.SetCompletion_Popup, data);

            itemsToShow.Remove(itemsToShow[0]);
        }
        else
        {
            // Once no items are left, the screen exits through the same path as the back button.
            OnBackButton();
        }
    }
}
