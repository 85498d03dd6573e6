/*
 * Runs the in-game pause popup: opening it ramps time down to a stop, and closing it ramps time
 * back up. It lays out the retry controls differently inside a multiplayer challenge, and handles
 * resume, restart, watch-to-earn retry and quit. Every action disables the buttons first. The
 * action then ends in ResumeGame, which runs the caller's OnResume callback, routes the unpause
 * event and closes the popup. Challenge restarts are asynchronous: the popup subscribes to
 * MultiplayerManager.OnRestartComplete and waits for the result. On failure the buttons are
 * enabled again so the player can retry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPausePopup : ZalnoviaPopupBase<UIPausePopup.Data>
{
    private const int k_normalRetryTextSize = 30;
    private const int k_pvpRetryTextSize = 20;
    private const int k_normalRetryTextFieldSize = 35;
    private const int k_pvpRetryTextFieldSize = 24;

    [SerializeField] private ZalnoviaButton m_resumeButton;
    [SerializeField] private ZalnoviaButton m_restartButton;
    [SerializeField] private ZalnoviaButton m_watchToEarnButton;
    [SerializeField] private ZalnoviaButton m_quitButton;
    [SerializeField] private Toggle m_musicToggle;
    [SerializeField] private Toggle m_sfxToggle;
    [SerializeField] private ZalnoviaText m_retryButtonText;
    [SerializeField] private HorizontalLayoutGroup m_retryCostLayoutGroup;
    [SerializeField] private ZalnoviaText m_retryCostText;

    private bool m_isFadingIn;
    private bool m_isFadingOut;
    private bool m_ignoreToggles;
    private float m_fadeStart;
    /// <summary>
    /// Length in unscaled seconds of the time-scale ramp that Update runs on both open and close.
    /// </summary>
    private float m_fadeDuration = 0.25f;

    /// <summary>
    /// Refresh the popup with its data.
    /// </summary>
    public override void RefreshContent(object payload)
    {
        // Pushing the saved volumes into the toggles can fire their change callbacks. The flag
        // makes ToggleMusic and ToggleSFX skip writing the settings back while this happens.
        m_ignoreToggles = true;
        m_musicToggle.isOn = Game.Settings.MusicVolume > 0;
        m_sfxToggle.isOn = Game.Settings.SfxVolume > 0;
        m_ignoreToggles = false;

        base.RefreshContent(payload);

        EnableButtons(true);

        MultiplayerManager multiplayer = Game.MultiplayerManager;

        bool inChallenge = multiplayer.IsInChallenge;
        bool hasWatchToEarn = multiplayer.HasWatchToEarnRetry;

        // The cost badge is shown only in a challenge; its layout group is disabled along with it.
        bool showRetryCost = inChallenge;
        m_retryCostLayoutGroup.gameObject.SetActive(showRetryCost);
        m_retryCostLayoutGroup.enabled = showRetryCost;

        if (showRetryCost)
        {
            int retryCost = multiplayer.RetryCost;
            m_retryCostText.text = retryCost.ToString();

            // The badge is widened by digit count. For example, a cost of 150 gives width 55 and
            // 12000 gives 90. Costs above 99999 keep the width the rect already had.
            Vector2 sizeDelta = m_retryCostText.rectTransform.sizeDelta;
            if(retryCost <= 99)
            {
                sizeDelta.x = 47.0f;
            }
            else if(retryCost <= 999)
            {
                sizeDelta.x = 55.0f;
            }
            else if(retryCost <= 9999)
            {
                sizeDelta.x = 70.0f;
            }
            else if(retryCost <= 99999)
            {
                sizeDelta.x = 90.0f;
            }
            m_retryCostText.rectTransform.sizeDelta = sizeDelta;
        }

        bool showW2E = inChallenge && hasWatchToEarn;
        m_watchToEarnButton.gameObject.SetActive(showW2E);

        LocalisationKeys retryLocalisation = inChallenge ? LocalisationKeys.PVP_RACE_UI_BUTTON_RETRY_PVP : LocalisationKeys.HUD_DEATH_BUTTON_Retry;
        m_retryButtonText.LocalisationKey = retryLocalisation;

        // The smaller font is used only when the watch-to-earn button also takes space beside the
        // retry button. The field height is set to the normal size in both cases.
        int textSize = showW2E ? k_pvpRetryTextSize : k_normalRetryTextSize;
        m_retryButtonText.fontSize = textSize;

        Vector2 textSizeDelta = m_retryButtonText.rectTransform.sizeDelta;
        m_retryButtonText.rectTransform.sizeDelta = new Vector2(textSizeDelta.x, k_normalRetryTextFieldSize);
    }

    public override void OnWillTransitionIn()
    {
        // The fade is timed with unscaled time because scaled time slows as Update drives
        // timeScale toward zero.
        m_fadeStart = Time.unscaledTime;
        m_isFadingIn = true;
        m_isFadingOut = false;
        base.OnWillTransitionIn();
    }

    public override void OnWillTransitionOut()
    {
        m_fadeStart = Time.unscaledTime;
        m_isFadingIn = false;
        m_isFadingOut = true;
        base.OnWillTransitionOut();
    }

    public override void OnHasTransitionedIn()
    {
        m_isFadingIn = false;
        // Pins time at exactly zero once the popup is fully open, since the last Update frame of
        // the ramp may stop just short of it.
        Time.timeScale = 0;
        base.OnHasTransitionedIn();
    }

    public override void OnHasTransitionedOut()
    {
        m_isFadingOut = false;
        // Restores normal speed exactly once the popup is gone.
        Time.timeScale = 1;
        base.OnHasTransitionedOut();
    }

    public override void OnBackButton()
    {
        OnResumeClicked();
    }

    private void Update()
    {
        // Fading in, timeScale falls from 1 to 0; fading out, it rises from 0 to 1. For example,
        // 0.1 s into a fade-in gives 1 - 0.1/0.25 = 0.6.
        if(m_isFadingIn)
        {
            Time.timeScale = 1.0f - Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeDuration);
        }
        else if (m_isFadingOut)
        {
            Time.timeScale = Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeDuration);
        }
    }

    private void ResumeGame()
    {
        // OnResume is optional, because Data's constructor defaults it to null.
        if (m_data != null && m_data.OnResume != null)
        {
            m_data.OnResume();
        }

        EventRouter.Global.RouteEvent(GameEventCode.Level_UnPaused);
        Close();
    }

    /// <summary>
    /// The popup is resumed and closed before the level is reset, so the reset runs at normal time
    /// scale.
    /// </summary>
    private void RestartGame()
    {
        ResumeGame();

        ZalnoviaSingleton<AnalyticsCollector>.Get.RaceFinished(Player.CauseOfDeath.Restart);

        Level level = Game.Level;

        // Unity's object bool test, false when the level is missing or destroyed.
        if (level)
        {
            level.Reset(false);
        }
    }

    private void QuitGame()
    {
        ResumeGame();

        Level level = Game.Level;

        if (level)
        {
            level.OnQuit();
        }
    }

    private void EnableButtons(bool enable)
    {
        m_quitButton.enabled = enable;
        m_watchToEarnButton.enabled = enable;
        m_restartButton.enabled = enable;
        m_resumeButton.enabled = enable;
    }

    private void OnRestartAttemptComplete(bool success)
    {
        // A one-shot handler: it unsubscribes before acting, so each restart request gets exactly
        // one answer.
        MultiplayerManager.OnRestartComplete -= OnRestartAttemptComplete;

        if (success)
        {
            ResumeGame();

            MultiplayerManager mpManager = Game.MultiplayerManager;
            if (mpManager.IsInChallenge)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.MPRaceFinished(Player.CauseOfDeath.Restart);
            }

            return;
        }

        // A failed restart leaves the popup open, so the buttons come back for another attempt.
        EnableButtons(true);
    }

    public class Data : ZalnoviaPopupData
    {
        public Action OnResume;

        public Data(Action confirmAction = null) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            OnResume = confirmAction;
        }
    }

    public void ToggleMusic(bool state)
    {
        if(!m_ignoreToggles)
        {
            Game.Settings.MusicVolume = state ? 1.0f : 0.0f;
        }

        // The music event is routed whenever the toggle turns on, including while m_ignoreToggles
        // is set during RefreshContent.
        if(state)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayMusic, MusicClipNames.FrontendMusic);
        }
    }

    public void ToggleSFX(bool state)
    {
        if(!m_ignoreToggles)
        {
            Game.Settings.SfxVolume = state ? 1.0f : 0.0f;
        }
    }

    // -----------------------------------------------
    // BUTTON CLICKS
    // -----------------------------------------------
    #region BUTTON CLICKS

    public void OnResumeClicked()
    {
        // The buttons stay disabled until the popup closes, which blocks double presses while
        // recording or broadcasting starts asynchronously.
        EnableButtons(false);

        Player player = Game.Player;
        RecordingManager recordingManager = player.RecordingManager;

        bool isRecording = recordingManager.RecordingEnabled;

        if (isRecording)
        {
            // Resume waits for the recording or broadcast start callback. The game resumes
            // whatever success value the callback reports.
            recordingManager.StartRecording((success) => OnResumeRecordingStarted(success));
            return;
        }

        bool isBroadcasting = recordingManager.BroadcastingEnabled;

        if (isBroadcasting)
        {
            recordingManager.StartBroadcast((success) => OnResumeRecordingStarted(success));
            return;
        }

        ResumeGame();
    }

    public void OnWatchToEarnRetry()
    {
        EnableButtons(false);

        MultiplayerManager.OnRestartComplete += OnRestartAttemptComplete;
        MultiplayerManager mpManager = Game.MultiplayerManager;
        mpManager.WatchToEarnRetry();
    }

    public void OnRestartClicked()
    {
        EnableButtons(false);

        MultiplayerManager multiplayer = Game.MultiplayerManager;
        bool inChallenge = multiplayer.IsInChallenge;

        // Outside a challenge the restart is local and synchronous. First the record button is
        // toggled while recording, and broadcasting is turned off if it is enabled but not live.
        if(!inChallenge)
        {
            Player player = Game.Player;
            RecordingManager recordingManager = player.RecordingManager;

            bool isRecording = recordingManager.RecordingEnabled;

            if (isRecording)
            {
                EventRouter.Global.RouteEvent(UIEventCode.ToggleRecordButton);
            }

            bool broadcasting = recordingManager.BroadcastingEnabled;

            if (broadcasting)
            {
                bool isBroadcasting = recordingManager.IsBroadcasting;

                if(!isBroadcasting)
                {
                    recordingManager.BroadcastingEnabled = false;
                }
            }

            RestartGame();
            return;
        }

        // When the tournament is over, the restart is abandoned and the buttons stay disabled. The
        // callback handles the exit by resuming the game and returning to the main screen.
        bool hasTournamentEnded = multiplayer.CheckTournamentHasEnded(()=>
        {
            ResumeGame();
            multiplayer.ReturnToMainScreen(true);
        });

        if(hasTournamentEnded)
        {
            return;
        }

        // The handler is subscribed before RestartLevel, so a completion raised during that call
        // is not missed.
        MultiplayerManager.OnRestartComplete += OnRestartAttemptComplete;
        multiplayer.RestartLevel();
    }

    public void OnQuitClicked()
    {
        EnableButtons(false);

        Player player = Game.Player;
        RecordingManager recordingManager = player.RecordingManager;

        bool isRecording = recordingManager.RecordingEnabled;

        if (isRecording)
        {
            EventRouter.Global.RouteEvent(UIEventCode.ToggleRecordButton);
        }

        // Same recording and broadcast cleanup as the local restart path, applied before leaving
        // the level.
        bool broadcasting = recordingManager.BroadcastingEnabled;

        if (broadcasting)
        {
            bool isBroadcasting = recordingManager.IsBroadcasting;

            if(!isBroadcasting)
            {
                recordingManager.BroadcastingEnabled = false;
            }
        }

        QuitGame();
    }

    private void OnResumeRecordingStarted(bool success)
    {
        ResumeGame();
    }

#endregion //BUTTON CLICKS
}
