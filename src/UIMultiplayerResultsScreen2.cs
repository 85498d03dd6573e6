/*
 * Shows the outcome of a one-on-one multiplayer race: the win or loss banner, each racer's time or
 * distance, avatars, score breakdown, customisation multipliers, premium balance and retry
 * options. RefreshContent fills every widget through RebuildScreen and caches the client-side
 * RaceResult in m_clientResult. The public RunAnimationSequence, InitWinStreakTabs and
 * ShowNewWinStreak read that cache, so content must be refreshed before they run. CompleteRace
 * checks the connection and tournament state, then posts the result and compares the server's
 * figures with the cached ones before leaving. RestartRace and OnWatchToEarnRestart subscribe to
 * static MultiplayerManager events, and the handlers for those events remove themselves.
 */
#region

using System.Collections;
using Zalnovia.HillDash2.Tournaments;
using UnityEngine;

#endregion

public class UIMultiplayerResultsScreen2 : ZalnoviaScreenBase {
    private const int k_winSubScores = 4;
    private const int k_lossSubScores = 2;
    /// <summary>
    /// Both race bars share this one-second clock. A bar that reaches its own completion fraction
    /// earlier stops there while the clock keeps running for the other bar.
    /// </summary>
    private const float k_desiredRaceBarAnimSeconds = 1f;
    /// <summary>
    /// Pause between the end of the race-bar animation and the ShowResults trigger in
    /// AnimationSequence.
    /// </summary>
    private const float k_postRaceBarAnimPauseSeconds = 0.2f;

    [SerializeField]
    private ZalnoviaText m_statusText = null;
    /// <summary>
    /// Receives the same localised win or lose text as m_statusText in RebuildScreen.
    /// </summary>
    [SerializeField]
    private ZalnoviaText m_statusText2 = null;
    
    [SerializeField]
    private ZalnoviaText m_playerName = null;
    [SerializeField]
    private ZalnoviaImage m_playerTruckIcon = null;
    [SerializeField]
    private ZalnoviaText m_playerTime = null;
    [SerializeField]
    private ZalnoviaText m_playerDistanceIndicatorText = null;
    [SerializeField]
    private ZalnoviaRawImage m_playerAvatar = null;
    /// <summary>
    /// Width grows from half the truck icon's sprite width, first in RebuildScreen and then frame
    /// by frame in ShowRaceLines.
    /// </summary>
    [SerializeField]
    private RectTransform m_playerRaceBarTransform = null;
    [SerializeField]
    private RectTransform m_playerFinishLineTransform = null;
    /// <summary>
    /// Its rect width, read after layout, sets the track length the player's bar can cover.
    /// </summary>
    [SerializeField]
    private RectTransform m_playerBaseLineWidth = null;
    [SerializeField]
    private ZalnoviaText m_introPlayerScoreHeaderText = null;
    [SerializeField]
    private ZalnoviaText m_introPlayerScoreText = null;
    [SerializeField]
    private Animator m_playerTruckAnimator = null;

    [SerializeField]
    private ZalnoviaText m_opponentName = null;
    [SerializeField]
    private ZalnoviaText m_opponentTime = null;
    [SerializeField]
    private ZalnoviaText m_opponentDistanceIndicatorText = null;
    [SerializeField]
    private ZalnoviaImage m_opponentTruckIcon = null;
    [SerializeField]
    private ZalnoviaRawImage m_opponentAvatar = null;
    [SerializeField]
    private RectTransform m_opponentRaceBarTransform = null;
    /// <summary>
    /// Same role as m_playerBaseLineWidth, for the opponent's bar.
    /// </summary>
    [SerializeField]
    private RectTransform m_opponentBaseLineWidth = null;
    [SerializeField]
    private ZalnoviaText m_introOpponentScoreHeaderText = null;
    [SerializeField]
    private ZalnoviaText m_introOpponentScoreText = null;
    [SerializeField]
    private Animator m_opponentTruckAnimator = null;
    
    [SerializeField]
    private ZalnoviaText m_baseScoreText = null;
    [SerializeField]
    private ZalnoviaText m_coinBonusText = null;
    [SerializeField]
    private ZalnoviaText m_customisationBonusText = null;
    [SerializeField]
    private ZalnoviaText m_winStreakBonusText = null;
    [SerializeField]
    private ZalnoviaText m_totalScoreText = null;

    [SerializeField]
    private ZalnoviaButton m_continueButton = null;
    [SerializeField]
    private ZalnoviaButton m_retryButton = null;
    [SerializeField]
    private ZalnoviaButton m_watchToEarnButton = null;
    [SerializeField]
    private ZalnoviaText m_retryCostText = null;
    [SerializeField]
    private ZalnoviaText m_multiplierMascot = null;
    [SerializeField]
    private ZalnoviaText m_multiplierHub = null;
    [SerializeField]
    private ZalnoviaText m_multiplierPaintJob = null;
    [SerializeField]
    private ZalnoviaText m_multiplierSet = null;
    [SerializeField]
    private ZalnoviaText m_multiplierTotal = null;
    [SerializeField]
    private ZalnoviaText m_premiumCurrencyText = null;

    /// <summary>
    /// Tab i stands for win i+1 of a streak. Each tab receives the "On", "Off" or "Reward" trigger,
    /// depending on m_clientResult.winStreak.
    /// </summary>
    [SerializeField]
    private Animator[] m_winStreakAnimators = null;
    /// <summary>
    /// Shown only while the MultiplayerManager's WinStreak is above zero.
    /// </summary>
    [SerializeField]
    private ZalnoviaText[] m_saveWinStreakTexts = null;

    private Animator m_animator;
    /// <summary>
    /// Stays false while the mouse button is still held from before the screen appeared, so that
    /// press cannot activate buttons. Update sets it true on the first frame with the button up.
    /// RestartRace and OnWatchToEarnRestart do nothing while it is false.
    /// </summary>
    private bool m_allowScreenProgression;
    /// <summary>
    /// Client-computed result set in RebuildScreen. OnCompleteRace checks it against the server's
    /// values, and the win-streak methods read its winStreak.
    /// </summary>
    private RaceResult m_clientResult;
    
    #region ZalnoviaScreenBase

    protected override void Awake() {
        base.Awake();

        // The screen's own Animator. OnWillTransitionIn, OnWillTransitionOut and AnimationSequence
        // all drive it, so it must exist on the same GameObject.
        m_animator = GetComponent<Animator>();
    }

    public override void RefreshContent(object payload) {
        base.RefreshContent(payload);

        // Every refresh rebuilds all content from game state. The payload is only handed to the
        // base class.
        RebuildScreen();
    }

    public override void OnWillTransitionIn() {
        base.OnWillTransitionIn();

        // Buttons start disabled if the mouse button is down at this moment; Update enables them
        // once it is released.
        m_allowScreenProgression = !Input.GetMouseButton(0);
        EnableContinueButton(m_allowScreenProgression);
        EnableRetryButton(m_allowScreenProgression);
        ShowPreviewRecordingButton(false);

        Player player = Game.Player;
        RecordingManager recordingManager = player.RecordingManager;
        bool recording = recordingManager.RecordingEnabled;
        // A recording still running when results appear is stopped, and OnRecordingStopped
        // receives whether stopping succeeded.
        if (recording)
        {
            recordingManager.StopRecording(RecordingManager.StopRecordingAction.None, OnRecordingStopped);
        }

        // Keeps the premium balance text current while the screen is open;
        // OnCurrencyBalanceChanged filters for the premium currency.
        SubscribeToEvent(OnCurrencyBalanceChanged, Currency.Event.BalanceChanged);

        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        bool playerWon = multiplayerManager.PlayerWonLevel;
        if (playerWon)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsFanfare);
        }
        
        m_animator.enabled = true;
        // Unity triggers stay set until consumed. Clearing a ShowResults left from an earlier
        // showing keeps Intro from jumping straight to the results state.
        m_animator.ResetTrigger("ShowResults");
        m_animator.Play("Intro");
    }

    public override void OnWillTransitionOut() {
        base.OnWillTransitionOut();

        Player player = Game.Player;
        RecordingManager recordingManager = player.RecordingManager;
        bool recording = recordingManager.RecordingEnabled;
        // Leaving with recording still enabled discards the recording and toggles the record
        // button through the global router.
        if (recording)
        {
            recordingManager.DiscardRecording();
            EventRouter.Global.RouteEvent(UIEventCode.ToggleRecordButton);
        }

        // The animator stays off while the screen is hidden; OnWillTransitionIn switches it back
        // on.
        m_animator.enabled = false;
    }
    
    #endregion

    private void RebuildScreen() {
        SetLibrary setLibrary = Game.SetLibrary;
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        SpriteManager spriteManager = Game.SpriteManager;
        TruckLibrary truckLibrary = Game.TruckLibrary;

        bool playerWon = multiplayerManager.PlayerWonLevel;
        // Both status labels show the lose text unless PlayerWonLevel is true.
        m_statusText.text = !playerWon ? ZalnoviaText.Localise(LocalisationKeys.RESULT_YOU_LOSE) : ZalnoviaText.Localise(LocalisationKeys.RESULT_YOU_WIN);
        m_statusText2.text = m_statusText.text;
        
        Player player = Game.Player;
        Truck playerTruck = player.LoadedTruck;
        m_playerName.text = ZalnoviaText.Localise(LocalisationKeys.MP_YOU);
        int playerTruckPrestigeLevel = playerTruck.SelectedPrestigeLevel;
        m_playerTruckIcon.sprite = playerTruck.GetThumbnail(playerTruckPrestigeLevel);
        // Starts the bar at half the icon width, the same base width ShowRaceLines adds to the
        // progress it draws.
        m_playerRaceBarTransform.sizeDelta = new Vector2(m_playerTruckIcon.sprite.textureRect.width * 0.5f, m_playerRaceBarTransform.sizeDelta.y);

        Level level = Game.Level;
        int levelDistance = (int)level.GetLevelDistance();
        RaceRecorder playerRaceRecorder = level.PlayerRaceRecorder;
        // A recorder that is replaying supplies its own distance and time. Otherwise the live
        // truck's course distance and the level's race time are used. ShowRaceLines repeats the
        // distance rule, so the two must stay in step.
        int playerDistance = playerRaceRecorder == null || !playerRaceRecorder.Replay ? (int) playerTruck.CourseDistance : playerRaceRecorder.RaceDistance; 
        float playerTime = playerRaceRecorder == null || !playerRaceRecorder.Replay ? level.RaceTime : playerRaceRecorder.RaceTime; 
        SetRaceResult(m_playerTime, m_playerDistanceIndicatorText, playerDistance, levelDistance, playerTime);

        string userName = string.Empty;
        userName = ZalnoviaSocial.Get.PlayerUser.SocialId(ZalnoviaSocial.ESocialProvider.k_eFacebook);
        // The avatar arrives through a callback that may run after this method returns. A null
        // texture falls back to Game.DefaultAvatar.
        Game.LoginManager.FetchFacebookProfilePicture(userName, tex =>
        {
            m_playerAvatar.texture = tex != null ? tex : Game.DefaultAvatar;
        });

        string opponentVehicle = multiplayerManager.OpponentVehicle;
        // The opponent's truck is looked up by the vehicle name the MultiplayerManager holds; only
        // its thumbnail is used here.
        Truck opponentTruck = truckLibrary.GetTruck(opponentVehicle);
        m_opponentName.text = multiplayerManager.OpponentAliasName;
        int opponentPrestigeLevel = multiplayerManager.OpponentPrestigeLevel;
        m_opponentTruckIcon.sprite = opponentTruck.GetThumbnail(opponentPrestigeLevel);
        m_opponentRaceBarTransform.sizeDelta = new Vector2(m_opponentTruckIcon.sprite.textureRect.width * 0.5f, m_opponentRaceBarTransform.sizeDelta.y);
        
        int opponentDistance = multiplayerManager.OpponentDistance;
        float opponentTime = multiplayerManager.OpponentTime;
        SetRaceResult(m_opponentTime, m_opponentDistanceIndicatorText, opponentDistance, levelDistance, opponentTime);
        
        string opponentFacebookId = multiplayerManager.OpponentFacebookID;
        Game.LoginManager.FetchFacebookProfilePicture(opponentFacebookId, tex =>
        {
            m_opponentAvatar.texture = tex != null ? tex : Game.DefaultAvatar;
        });
        
        // Passing false asks for the client's own result, and true for the opponent's. The client
        // result is cached for the server comparison and the win-streak tabs.
        m_clientResult = multiplayerManager.GetResults(false);
        int clientScore = m_clientResult.score;
        int clientCoinBonus = m_clientResult.coinBonus;
        int clientWinStreak = m_clientResult.winStreak;
        // The first win carries no streak bonus. Example: streak 3 gives multiplier 2; with score
        // 100 and coin bonus 20, the streak line reads (100+20)*2 = "+240". Streaks of 0 or 1 give
        // "+0".
        int clientWinStreakMultiplier = Mathf.Max(0, clientWinStreak - 1);
        int clientWinStreakScore = (clientScore + clientCoinBonus) * clientWinStreakMultiplier;
        int clientVehicleModifier = m_clientResult.vehicleScoreModifier;
        int clientBaseModifier = m_clientResult.baseModifier;
        // Example: score 100, coin bonus 20, vehicle modifier 1 and base modifier 2 give
        // (120)*(1+2) = 360, shown as "+360".
        int clientCustomisationScore = (clientScore + clientCoinBonus) * (clientVehicleModifier + clientBaseModifier);
        // The total is taken from the result as given, not summed from the lines displayed above
        // it.
        int clientTotal = m_clientResult.total;
        
        m_introPlayerScoreHeaderText.text = ZalnoviaText.Localise(LocalisationKeys.UI_SCORE) + " :";
        m_introPlayerScoreText.text = clientScore.ToString();

        // Only the opponent's score is shown, on the intro panel beside the player's.
        RaceResult opponentResult = multiplayerManager.GetResults(true);
        m_introOpponentScoreHeaderText.text = m_introPlayerScoreHeaderText.text;
        m_introOpponentScoreText.text = opponentResult.score.ToString();

        m_baseScoreText.text = clientScore.ToString();
        m_coinBonusText.text = clientCoinBonus.ToString();
        m_customisationBonusText.text = "+" + clientCustomisationScore.ToString();
        m_winStreakBonusText.text = "+" + clientWinStreakScore.ToString();
        m_totalScoreText.text = clientTotal.ToString();
        
        UpdateMultipliers();
        UpdatePremiumCurrencyText();
        
        // The paid retry button, with its cost, appears only after a loss.
        m_retryButton.gameObject.SetActive(!playerWon);
        bool inChallenge = multiplayerManager.IsInChallenge;
        bool hasRetry = multiplayerManager.HasWatchToEarnRetry;
        // The watch-to-earn retry needs all three conditions: inside a challenge, a retry still
        // available, and a lost race.
        bool displayPaidRetry = inChallenge && hasRetry && !playerWon;
        m_watchToEarnButton.gameObject.SetActive(displayPaidRetry);
        if (!playerWon)
        {
            int retryCost = multiplayerManager.RetryCost;
            m_retryCostText.text = retryCost.ToString();
        }

        // These labels follow the MultiplayerManager's WinStreak, not the cached
        // m_clientResult.winStreak.
        int winStreak = multiplayerManager.WinStreak; 
        bool streaking = winStreak > 0;
        for (int i = 0; i < m_saveWinStreakTexts.Length; ++i)
        {
            m_saveWinStreakTexts[i].gameObject.SetActive(streaking);
        }
    }
    
    /// <summary>
    /// A distance at or past the level distance counts as finished and shows the time as
    /// minutes:seconds. Example: time 83.456 gives (int)83.456/60 = 1 and 23.456 formatted "00.00",
    /// so "1:23.46". An unfinished run shows the bare distance, such as "450", with the distance
    /// indicator enabled.
    /// </summary>
    private void SetRaceResult(ZalnoviaText text, ZalnoviaText distanceIndicatorText, int distance, int levelDistance, float time)
    {
        bool raceCompleted = distance >= levelDistance; 
        text.text = !raceCompleted ? string.Format("{0}", distance) : string.Format("{0}:{1:00.00}", (int) time / 60, time % 60f);
        distanceIndicatorText.enabled = !raceCompleted;
        distanceIndicatorText.text = Game.Player.GetDistanceCharacterString;
    }

    private void EnableContinueButton(bool enable) {
        m_continueButton.enabled = enable;
    }

    private void EnableRetryButton(bool enable) {
        m_retryButton.enabled = enable;
    }

    private void ShowPreviewRecordingButton(bool show) {
    }

    private void EnablePreviewRecordingButton(bool enable) {
    }

    /// <summary>
    /// Polls only until the held press is released, then enables the buttons once and stops
    /// checking.
    /// </summary>
    private void Update()
    {
        if (!m_allowScreenProgression)
        {
            m_allowScreenProgression = !Input.GetMouseButton(0);
            if (m_allowScreenProgression)
            {
                EnableContinueButton(m_allowScreenProgression);
                EnableRetryButton(m_allowScreenProgression);
                EnablePreviewRecordingButton(m_allowScreenProgression);
            }
        }
    }

    /// <summary>
    /// Reads the multipliers from LastPreviewedTruck, not the loaded truck. A zero total shows a
    /// dash placeholder instead of "x0"; a total of 3 shows "x3".
    /// </summary>
    private void UpdateMultipliers()
    {
        m_multiplierHub.text = "+" + Game.CustomisationManager.GetHubMultiplier(Game.Player.LastPreviewedTruck, true, true);
        m_multiplierMascot.text = "+" + Game.CustomisationManager.GetMascotMultiplier(Game.Player.LastPreviewedTruck, true, true);
        m_multiplierPaintJob.text = "+" + Game.CustomisationManager.GetPaintJobMultiplier(Game.Player.LastPreviewedTruck, true, true);
        m_multiplierSet.text = "+" + Game.CustomisationManager.GetSetCompletionMultiplier(Game.Player.LastPreviewedTruck, true);
        int multiplierTotal = Game.CustomisationManager.GetMultiplierTotalPreview(Game.Player.LastPreviewedTruck);
        m_multiplierTotal.text = multiplierTotal != 0 ? "x" + multiplierTotal : "––";
    }

    private void UpdatePremiumCurrencyText()
    {
        Currency playerCurrency = Game.Currency;
        // The balance is read by the currency name "Premium", the same name
        // OnCurrencyBalanceChanged filters on.
        int premiumBalance = playerCurrency.GetBalance("Premium");
        m_premiumCurrencyText.text = premiumBalance.ToString();
    }
    
    /// <summary>
    /// Subscribed together with OnChallengeBeginErrorConfirm in RestartRace. Whichever fires first
    /// removes both handlers, so the static events do not call this screen again.
    /// </summary>
    private void OnChallengeBeginSuccess()
    {
        MultiplayerManager.OnSetupChallengeSuccess -= OnChallengeBeginSuccess;
        MultiplayerManager.OnSetupChallengeFailed -= OnChallengeBeginErrorConfirm;
        
        GoToScreen(ScreenNames.HUDPvP);
    }
    
    /// <summary>
    /// The failure path only removes the pair of handlers and stays on this screen.
    /// </summary>
    private void OnChallengeBeginErrorConfirm()
    {
        MultiplayerManager.OnSetupChallengeSuccess -= OnChallengeBeginSuccess;
        MultiplayerManager.OnSetupChallengeFailed -= OnChallengeBeginErrorConfirm;
    }

    /// <summary>
    /// CheckConnection receives a retry callback that re-enters this method and a failure callback
    /// that runs OnCompleteRace(false). When it returns false, this method stops and leaves the
    /// outcome to those callbacks.
    /// </summary>
    public void CompleteRace() {
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        bool updated = Game.CheckConnection(true, 30f, () => CompleteRace(), () => OnCompleteRace(false));
        if (!updated)
        {
            return;
        }

        // If the tournament has ended, the given callback returns to the main screen and no result
        // is posted.
        if (multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true)))
        {
            return;
        }
        
        // The post runs as a coroutine on this screen, and OnCompleteRace receives its success
        // flag.
        this.StartCoroutine(multiplayerManager.PostResultToServer(OnCompleteRace));
    }

    /// <summary>
    /// On success, every field of the server's result is compared with m_clientResult. Mismatches
    /// are only logged and the screen still returns to the front end. On failure, the confirm popup
    /// lets the player either re-enable the buttons (OnFailedToSubmitScore) or quit to the PvP
    /// screen.
    /// </summary>
    private void OnCompleteRace(bool success) {
        UILoadingOverlay.Hide();
        
        if (success)
        {
            MultiplayerManager multiplayerManager = Game.MultiplayerManager;
            
            bool resultPlayerWon = multiplayerManager.RaceResultPlayerWon;
            if (resultPlayerWon != m_clientResult.playerWon)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race player results don't match after calculation. Client = '" + m_clientResult.playerWon + "', Server = '" + resultPlayerWon + "'.");
            }
            
            int resultScore = multiplayerManager.RaceResultScore;
            if (resultScore != m_clientResult.score)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race scores don't match after calculation. Client = '" + m_clientResult.score + "', Server = '" + resultScore + "'.");
            }

            int resultCoinBonus = multiplayerManager.RaceResultCoinBonus;
            if (resultCoinBonus != m_clientResult.coinBonus)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race coin bonuses don't match after calculation. Client = '" + m_clientResult.coinBonus + "', Server = '" + resultCoinBonus + "'.");
            }

            int resultWinStreak = multiplayerManager.RaceResultWinStreak;
            if (resultWinStreak != m_clientResult.winStreak)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race win streaks don't match after calculation. Client = '" + m_clientResult.winStreak + "', Server = '" + resultWinStreak + "'.");
            }

            int resultVehicleModifier = multiplayerManager.RaceResultVehicleModifier;
            if (resultVehicleModifier != m_clientResult.vehicleScoreModifier)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race vehicle modifiers don't match after calculation. Client = '" + m_clientResult.vehicleScoreModifier + "', Server = '" + resultVehicleModifier + "'.");
            }

            int resultBaseModifier = multiplayerManager.RaceResultBaseModifier;
            if (resultBaseModifier != m_clientResult.baseModifier)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race base modifiers don't match after calculation. Client = '" + m_clientResult.baseModifier + "', Server = '" + resultBaseModifier + "'.");
            }

            int resultTotal = multiplayerManager.RaceResultTotal;
            if (resultTotal != m_clientResult.total)
            {
                Debug.LogError("[UIMultiplayerResultsScreen] - Race totals don't match after calculation. Client = '" + m_clientResult.total + "', Server = '" + resultTotal + "'.");
            }
            
            ReturnToFrontEnd();
        }
        else
        {
            // A failed post also rechecks the tournament, so an ended tournament goes to the main
            // screen instead of showing the error popup.
            MultiplayerManager multiplayerManager = Game.MultiplayerManager;
            if (multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true)))
            {
                return;
            }

            ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, new UIConfirmPopup.Data(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.CONNECTION_TO_SERVER_FAILED, OnFailedToSubmitScore, OnReturnToMutiplayerScreen).SetCancelText(LocalisationKeys.PAUSE_QUIT));
        }
    }

    /// <summary>
    /// Records the finished race with the loaded truck's cause of death, resets the level, clears
    /// the multiplayer data, then switches to the given screen (PvP by default).
    /// </summary>
    private void ReturnToFrontEnd(ScreenNames screen = ScreenNames.Pvp) {
        UILoadingOverlay.Hide();
        
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;

        Player player = Game.Player;
        Truck truck = player.LoadedTruck;
        TruckController truckController = truck.TruckController;
        Player.CauseOfDeath causeOfDeath = truckController.CauseOfDeath;
        ZalnoviaSingleton<AnalyticsCollector>.Get.MPRaceFinished(causeOfDeath);
        
        Game.Level.Reset(false);

        multiplayerManager.ClearMultiplayerInfo();
          
        GoToScreen(screen);
    }

    /// <summary>
    /// Confirming the connection-error popup gives the player the buttons back so they can try
    /// again.
    /// </summary>
    private void OnFailedToSubmitScore() {
        EnableContinueButton(true);
        EnableRetryButton(true);
        EnablePreviewRecordingButton(true);
    }

    private void OnReturnToMutiplayerScreen() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.Pvp);
    }
    
    #region Win Streak UI

    public void RunAnimationSequence()
    {
        StartCoroutine(AnimationSequence());
    }

    /// <summary>
    /// The animator's Blend parameter is 1 after a win and 0 after a loss. The results state is
    /// triggered only after both race bars have finished and the short pause has passed.
    /// </summary>
    private IEnumerator AnimationSequence()
    {
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        bool playerWon = multiplayerManager.PlayerWonLevel;
        
        m_animator.SetFloat("Blend", playerWon ? 1 : 0);
        
        yield return StartCoroutine(ShowRaceLines());
        yield return new WaitForSeconds(k_postRaceBarAnimPauseSeconds);
        
        m_animator.SetTrigger("ShowResults");
        
        yield return null;
    }

    private IEnumerator ShowRaceLines()
    {
        //wait for layout to get rebuilt, then get size of track
        yield return new WaitForEndOfFrame();
        // Distances are read again here, after the layout pass, using the same replay-or-live rule
        // as RebuildScreen.
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;

        Level level = Game.Level;
        int levelDistance = (int)level.GetLevelDistance();
        Player player = Game.Player;
        Truck playerTruck = player.LoadedTruck;
        RaceRecorder playerRaceRecorder = level.PlayerRaceRecorder;
        int playerDistance = playerRaceRecorder == null || !playerRaceRecorder.Replay ? (int) playerTruck.CourseDistance : playerRaceRecorder.RaceDistance; 
        
        bool playerFinished = playerDistance >= levelDistance;
                    
        float playerNormalizedRaceCompletedValue = playerFinished ? 1f : playerDistance / (float) levelDistance;
        float playerTruckIconWidth = m_playerTruckIcon.sprite.textureRect.width;
        float playerTruckIconHalfWidth = playerTruckIconWidth * 0.5f;
        // Track length is the baseline width minus the full icon width and a 50-unit margin.
        // Example: baseline 800 and icon 100 give a 650 track, so a bar runs from 50 at the start
        // to 700 at completion.
        float playerTrackWidth = m_playerBaseLineWidth.rect.width - playerTruckIconWidth - 50f;

        int opponentDistance = multiplayerManager.OpponentDistance;
        bool opponentFinished = opponentDistance >= levelDistance;
        
        float opponentNormalizedRaceCompletedValue = opponentFinished ? 1f : opponentDistance / (float) levelDistance;
        float opponentTruckIconWidth = m_opponentTruckIcon.sprite.textureRect.width;
        float opponentTruckIconHalfWidth = opponentTruckIconWidth * 0.5f;
        float opponentTrackWidth = m_opponentBaseLineWidth.rect.width - opponentTruckIconWidth - 50f;

        float currentRaceBarTime = 0f;
        // Starting at -1 makes the first frame enter each branch even when a racer's completion
        // fraction is 0. Such a bar then lands at once with its base width.
        float playerCurrentNormalizedRaceValue = -1f;
        float opponentCurrentNormalizedRaceValue = -1f;
        
        OnScoreShown();
        
        // Time is clamped to exactly one second, so the loop ends on that frame and each bar
        // reaches its final fraction.
        while (currentRaceBarTime < k_desiredRaceBarAnimSeconds) {
            currentRaceBarTime = Mathf.Min(currentRaceBarTime + Time.deltaTime, k_desiredRaceBarAnimSeconds);

            if (playerCurrentNormalizedRaceValue < playerNormalizedRaceCompletedValue)
            {
                // Progress follows elapsed time but is capped at the racer's fraction. Example:
                // 450 of 1000 gives 0.45, so the bar stops after about 0.45 s. Mathf.Min returns
                // the cap exactly, so the equality test below fires once and the branch is not
                // entered again.
                playerCurrentNormalizedRaceValue = Mathf.Min(currentRaceBarTime / k_desiredRaceBarAnimSeconds, playerNormalizedRaceCompletedValue);
                
                float playerRaceBarWidth = playerTruckIconHalfWidth + (playerCurrentNormalizedRaceValue * playerTrackWidth);
                m_playerRaceBarTransform.sizeDelta = new Vector2(playerRaceBarWidth, m_playerRaceBarTransform.sizeDelta.y);

                if (playerCurrentNormalizedRaceValue == playerNormalizedRaceCompletedValue)
                {
                    OnScoreLanded();
                    
                    // Only a player who did not finish gets a crash animation, triggered by the
                    // name of the truck's cause of death.
                    if (!playerFinished)
                    {
                        Player.CauseOfDeath causeOfDeath = playerTruck.TruckController.CauseOfDeath;
                        m_playerTruckAnimator.SetTrigger(causeOfDeath.ToString());
                    }
                }
            }

            if (opponentCurrentNormalizedRaceValue < opponentNormalizedRaceCompletedValue)
            {
                opponentCurrentNormalizedRaceValue = Mathf.Min(currentRaceBarTime / k_desiredRaceBarAnimSeconds, opponentNormalizedRaceCompletedValue);
                
                float opponentRaceBarWidth = opponentTruckIconHalfWidth + (opponentCurrentNormalizedRaceValue * opponentTrackWidth);
                m_opponentRaceBarTransform.sizeDelta = new Vector2(opponentRaceBarWidth, m_opponentRaceBarTransform.sizeDelta.y);
                if (opponentCurrentNormalizedRaceValue == opponentNormalizedRaceCompletedValue)
                {
                    OnScoreLanded();
                    
                    if (!opponentFinished)
                    {
                        // An unfinished opponent always uses the Exploded trigger; no cause of
                        // death for the opponent is read.
                        Player.CauseOfDeath causeOfDeath = Player.CauseOfDeath.Exploded;
                        m_opponentTruckAnimator.SetTrigger(causeOfDeath.ToString());
                    }
                }
            }
            
            yield return null;
        } 
        
        yield return null;
    }

    /// <summary>
    /// Tabs below index winStreak-1 are switched On and the rest Off. After a win, the tab at
    /// winStreak-1 is left untouched for ShowNewWinStreak. Example: a win with streak 3 turns tabs
    /// 0 and 1 On, skips tab 2 and turns the later tabs Off. A streak of 0 turns every tab Off.
    /// </summary>
    public void InitWinStreakTabs()
    {
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        bool playerWon = multiplayerManager.PlayerWonLevel;
        int clientWinStreak = m_clientResult.winStreak;
        for (int i = 0; i < m_winStreakAnimators.Length; ++i)
        {
            if (playerWon && i == clientWinStreak - 1)
            {
                continue;
            }

            Animator animator = m_winStreakAnimators[i];
            string triggerName = i < clientWinStreak - 1 ? "On" : "Off";
            animator.SetTrigger(triggerName);
        }
    }

    /// <summary>
    /// Streaks of 1 to 5 reward the tab at winStreak-1. A streak of 0 is floored to tab 0, and
    /// streaks above 5 trigger nothing.
    /// </summary>
    public void ShowNewWinStreak()
    {
        int winStreak = m_clientResult.winStreak;
        if (winStreak <= 5)
        {
            int winIndex = Mathf.Max(winStreak - 1, 0);
            Animator animator = m_winStreakAnimators[winIndex];
            animator.SetTrigger("Reward");
        }
    }

    public void OnRecordingStopped(bool successful) {
        ShowPreviewRecordingButton(successful);
    }

    /// <summary>
    /// Disables the buttons before the tournament check, then listens for OnRestartComplete and
    /// asks the MultiplayerManager for the watch-to-earn retry. AllowUserToQuit stays true until
    /// OnRestartAttemptComplete resets it.
    /// </summary>
    public void OnWatchToEarnRestart()
    {
        if (!m_allowScreenProgression)
        {
            return;
        }

        EnableContinueButton(false);
        EnableRetryButton(false);
        EnablePreviewRecordingButton(false);

        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        if (multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true)))
        {
            return;
        }

        MultiplayerManager.OnRestartComplete += OnRestartAttemptComplete;

        multiplayerManager.AllowUserToQuit = true;
        multiplayerManager.WatchToEarnRetry();
    }

    /// <summary>
    /// Works like OnWatchToEarnRestart, but also subscribes the challenge setup handlers so that a
    /// successful setup opens the PvP HUD.
    /// </summary>
    public void RestartRace()
    {
        if (!this.m_allowScreenProgression)
        {
            return;
        }

        EnableContinueButton(false);
        EnableRetryButton(false);
        EnablePreviewRecordingButton(false);

        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        if (multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true)))
        {
            return;
        }

        MultiplayerManager.OnRestartComplete += OnRestartAttemptComplete;
        MultiplayerManager.OnSetupChallengeSuccess += OnChallengeBeginSuccess;
        MultiplayerManager.OnSetupChallengeFailed += OnChallengeBeginErrorConfirm;

        multiplayerManager.AllowUserToQuit = true;
        multiplayerManager.RestartLevel(); 
    }

    /// <summary>
    /// Removes itself and clears AllowUserToQuit. On success it records the finished race for
    /// analytics. On failure it gives the buttons back and offers a popup whose cancel choice
    /// returns to the main screen.
    /// </summary>
    private void OnRestartAttemptComplete(bool success)
    {
        MultiplayerManager.OnRestartComplete -= OnRestartAttemptComplete;
        MultiplayerManager multiplayerManager = Game.MultiplayerManager;
        multiplayerManager.AllowUserToQuit = false;
        
        if (success)
        {
            Player player = Game.Player;
            Truck truck = player.LoadedTruck;
            TruckController truckController = truck.TruckController;
            Player.CauseOfDeath causeOfDeath = truckController.CauseOfDeath;
            ZalnoviaSingleton<AnalyticsCollector>.Get.MPRaceFinished(causeOfDeath);
        }
        else
        {
            EnableContinueButton(true);
            EnableRetryButton(true);
            EnablePreviewRecordingButton(true);
            
            ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, new UIConfirmPopup.Data(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.CONNECTION_TO_SERVER_FAILED, null, () => multiplayerManager.ReturnToMainScreen()).SetCancelText(LocalisationKeys.PAUSE_QUIT));
        }
    }

    #endregion

    /// <summary>
    /// Only changes to the "Premium" currency refresh the balance text; other currencies are
    /// ignored.
    /// </summary>
    private void OnCurrencyBalanceChanged(System.Enum evt, object parameter) 
    {
        Currency.CurrencyChangeEventData changeEvent = parameter as Currency.CurrencyChangeEventData;
        if (changeEvent.currencyName == "Premium")
        {
            UpdatePremiumCurrencyText();
        }
    }

    #region Audio

    /// <summary>
    /// Plays once, as the race bars start growing in ShowRaceLines.
    /// </summary>
    public void OnScoreShown()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsWhoosh);
    }

    /// <summary>
    /// ShowRaceLines calls this once for each bar when it stops, so it plays twice per sequence.
    /// </summary>
    public void OnScoreLanded()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsLand);
    }

    #endregion
}
