/*
 * Runs the in-race HUD: it turns gas, brake and turbo presses into truck input, starts the race on
 * the first press, and shows fuel, boost, distance, time and checkpoint feedback every frame. It
 * can also record those presses to a small binary file and replay them later. The static
 * RecordInput and PlaybackInput switch the shared flags and reset or load the timing lists.
 * StartRace stamps the start time that both modes measure from. Update then feeds playback into
 * the same button state that live presses use, and leaving the screen writes any recording to disk
 * and clears both flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class UIRaceScreen : ZalnoviaScreenBase 
{
	[SerializeField] private Image			m_fuelBar;
	[SerializeField] private Color 			m_fuelFullColour = Color.green;
	[SerializeField] private Color 			m_fuelEmptyColour = Color.red;
    [SerializeField] private ZalnoviaRapidActionButton m_turbo;
    [SerializeField] private ZalnoviaText      m_turboCountText;
    [SerializeField] private ZalnoviaAnimatedUI m_turboAnimator;
    [SerializeField] private Image			m_turboBar;
	[SerializeField] private Animator       m_checkpointUIAnimator;
    [SerializeField] private ZalnoviaText      m_distanceText;
    [SerializeField] private ZalnoviaText      m_timeText;
    [SerializeField] private ZalnoviaText      m_pbScoreText;
	[SerializeField] private UIGhostLabel	m_ghostLabel;
	[SerializeField] private ZalnoviaRapidActionButton m_gas;
	[SerializeField] private ZalnoviaRapidActionButton m_brake;
    [SerializeField] private ZalnoviaText m_playbackText;
    [SerializeField] private GameObject m_testDriveLabel = null;
    private bool			m_hasRunOutOfFuel = false;
	private bool			m_gasButton = false;
	private bool			m_brakeButton = false;
	/// <summary>
	/// UpdateInput forwards nothing until the unscaled time passes this value, which starts at
	/// zero.
	/// </summary>
	private float			m_raceCanStart = 0f;
    /// <summary>
    /// Set when this screen fires a boost and cleared by the BoostUsed event, so a second press
    /// cannot fire while one is pending.
    /// </summary>
    private bool            m_isBoosting = false;
    /// <summary>
    /// Boosts left this race. RefreshContent seeds it from the truck's SelectedPrestigeLevel, and
    /// it drops only in OnBoostUsed, not in UseTurbo.
    /// </summary>
    private int             m_numBoostsAllowed = 0;

    // Recording and playing back input
    public static string m_testID = null;
    /// <summary>
    /// Static, so the mode set by RecordInput or PlaybackInput survives until OnWillTransitionOut
    /// clears it, even across screen instances. At most one of the two modes is on at a time.
    /// </summary>
    public static bool m_recordInput = false;
    public static bool m_playbackInput = false;
    /// <summary>
    /// Time.time at StartRace. Zero means the race has not started since the last reset, which
    /// makes RecordInput stamp events at 0 and makes WriteInputToDisk skip writing.
    /// </summary>
    private float m_raceStartTime = 0f;
	/// <summary>
	/// Time of the last recorded event. WriteInputToDisk uses it with a 60 s floor as the scale for
	/// packing times.
	/// </summary>
	private float m_raceMaxTime = 0f;
	/// <summary>
	/// Press and release times in seconds from race start, kept in ascending order because they are
	/// appended as they happen. During playback, the matching index fields are cursors into these
	/// lists.
	/// </summary>
	private List<float> m_gasDownTimes = new List<float>();
	private List<float> m_gasUpTimes = new List<float>();
	private List<float> m_brakeDownTimes = new List<float>();
	private List<float> m_brakeUpTimes = new List<float>();
	/// <summary>
	/// Only the last turbo press is kept. A value of -1 means no boost.
	/// </summary>
	private float m_boostTime = -1f;
	private int	m_gasDownIndex = 0;
	private int m_gasUpIndex = 0;
	private int m_brakeDownIndex = 0;
	private int m_brakeUpIndex = 0;

    /// <summary>
    /// Subscriptions taken on the global router in OnHasTransitionedIn, disposed in OnDestroy.
    /// </summary>
    private RouterSubscription m_recordToggleSubscripion = null;
    private RouterSubscription m_broadcastToggleSubscripion = null;

    protected override void Awake()
    {
        base.Awake();
        ShowReplayButton(false);
    }

    protected void Update() 
	{
        if( Game.Level == null )
        {
            return;
        }

        // Playback runs before UpdateInput so that the button states it sets reach the truck in
        // the same frame.
        if ( m_playbackInput ) 
		{
			UpdatePlayback();
		}

        UpdateBoostUI();
		UpdateInput();
		UpdateFuel();
		UpdateText();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

	    if (m_recordToggleSubscripion != null)
	    {
	        m_recordToggleSubscripion.Dispose();
	    }

	    if (m_broadcastToggleSubscripion != null)
	    {
	        m_broadcastToggleSubscripion.Dispose();
	    }

	    // Nulled after disposal so a second OnDestroy does not dispose them again.
	    m_recordToggleSubscripion = null;
	    m_broadcastToggleSubscripion = null;
	}

	public static bool RecordInput( bool state = true )
	{
		// Recording must begin before the race, because event times are measured from StartRace.
		if( state && Game.Level.HasRaceStarted )
		{
			Debug.LogError( "Can't record input because the race has already started!" );
			return false;
		}

		m_recordInput = state;
		UIRaceScreen raceScreen = GameObject.FindObjectOfType<UIRaceScreen>();
		if( state )
		{
			// Turning recording on turns playback off.
			m_playbackInput = false;
		}
		// If the race screen is already open, its lists are cleared now. Otherwise the screen is
		// navigated to, and its RefreshContent clears them because the flag is now set.
		if( raceScreen != null && raceScreen.IsOpen )
		{
			raceScreen.ResetInputData();
		}
		else
		{
            bool isChallenge = Game.MultiplayerManager.IsInChallenge;
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, isChallenge ? ScreenNames.ChallengeRaceScreen : ScreenNames.RaceScreen);
        }
		return true;
	}

	public static bool PlaybackInput( bool state = true )
	{
		// A recording must exist under the name built from the current truck, level and upgrade
		// levels, in the same two places ReadInputFromFile looks.
		if( DoesCurrentPlaybackExist() == false )
		{
			Debug.LogError( "Playback does not exist for: " + GetPlaybackName() );
			return false;
		}

		if( state && Game.Level.HasRaceStarted )
		{
			Debug.LogError( "Can't start playback because the race has already started!" );
			return false;
		}

		m_playbackInput = state;
		UIRaceScreen raceScreen = GameObject.FindObjectOfType<UIRaceScreen>();
		if( state )
		{
			m_recordInput = false;
		}
		if( raceScreen != null && raceScreen.IsOpen )
		{
			if( state )
			{
				// Loading and starting happen immediately, so playback time counts from this call.
				raceScreen.ReadInputFromFile( GetPlaybackName() );
				raceScreen.StartRace();
			}

			// Real pedals are disabled and the playback label is shown while playing back. When
			// playback ends, the held states and button animations are cleared so no pedal stays
			// down.
			if ( raceScreen.m_gas != null && raceScreen.m_brake != null && raceScreen.m_playbackText != null )
			{
				raceScreen.m_gas.enabled = !m_playbackInput;
				raceScreen.m_brake.enabled = !m_playbackInput;
				raceScreen.m_playbackText.enabled = m_playbackInput;
				if(!m_playbackInput)
				{
					raceScreen.m_gasButton = false;
					raceScreen.m_brakeButton = false;
					raceScreen.m_gas.GetComponent<ZalnoviaAnimatedUI>().SetTrigger("Normal");
					raceScreen.m_brake.GetComponent<ZalnoviaAnimatedUI>().SetTrigger("Normal");
				}
			}
		}
		else
		{
            bool isChallenge = Game.MultiplayerManager.IsInChallenge;
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, isChallenge ? ScreenNames.ChallengeRaceScreen : ScreenNames.RaceScreen);
        }
		return true;
	}
	
	public override void RefreshContent( object payload ) 
	{
		//kick off FTUE
		if( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Level1 )
		{
			// The first tutorial race loads the first stage and then moves to a pedal step. The
			// combined-pedal cohort starts at Pedals1 (gas tip first), and everyone else goes
			// straight to Pedals2 (brake tip).
			ZalnoviaSingleton<Game>.Get.LoadStage( Game.SetLibrary.Stages[0], true, false );
            ZalnoviaSaveManager<Save>.Current.m_onboardingStep = Game.Player.IsInCombinedPedalTutorialCohort ? OnBoardingStep.Pedals1 : OnBoardingStep.Pedals2;
        }

		m_ghostLabel.gameObject.SetActive( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Intro );
		m_testDriveLabel.SetActive( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Intro );

		//fetch the players selected truck and their stats
		Truck truck = Game.Player.LoadedTruck;
        // Each race allows as many boosts as the truck's selected prestige level, so a level of 0
        // also hides the turbo button in UpdateBoostUI.
        m_numBoostsAllowed = truck.SelectedPrestigeLevel;

        // Pending triggers from the previous race are cleared before Reset, so the animator does
        // not replay an old press or boost.
        m_turboAnimator.ResetTrigger( "Pressed" );
        m_turboAnimator.ResetTrigger( "TimerEnded" );
        m_turboAnimator.ResetTrigger( "BoostUsed" );
        m_turboAnimator.SetTrigger( "Reset" );
        m_isBoosting = false;
        UpdateBoostUI();

		m_hasRunOutOfFuel = false;

		if( m_recordInput )
		{
			ResetInputData();
		}

		// Playback loads its file and starts the race as soon as the screen is refreshed, with no
		// pedal press needed.
		if( m_playbackInput )
		{
			ReadInputFromFile( GetPlaybackName() );
			StartRace();
		}

		if ( m_gas != null && m_brake != null && m_playbackText != null )
		{
			m_gas.enabled = !m_playbackInput;
			m_brake.enabled = !m_playbackInput;
			m_playbackText.enabled = m_playbackInput;
		}

		base.RefreshContent( payload ); 
	}

	public override void OnWillTransitionIn()
	{
		if( Game.Level != null )
		{
			// Re-entering after a race has started refuels the truck and resets the level, so the
			// player returns to the start line.
			if( Game.Level.HasRaceStarted )
			{
				Game.Player.LoadedTruck.TruckController.RefillFuel();
				Game.Level.Reset( false );
			}
			else
			{
				if( !Game.Player.IsOnboardingCompleteExceptReminder )
					Game.Level.SetupRace();
			}
		}

		// Only one tutorial popup shows per transition. Each step advances the saved step once:
		// Pedals1 goes to Pedals2 (gas tip), and Pedals2 goes to Pedals3Pending (brake tip).
		if( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Pedals2 )
		{				
			EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenPopup, PopupNames.TutorialBrakePopup );				
			ZalnoviaSaveManager<Save>.Current.m_onboardingStep = OnBoardingStep.Pedals3Pending;
			ZalnoviaSingleton<AnalyticsCollector>.Get.FtueBrakeTip();
		}
		else if( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Pedals1 )
		{				
			EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenPopup, PopupNames.TutorialGasPopup );				
			ZalnoviaSaveManager<Save>.Current.m_onboardingStep = OnBoardingStep.Pedals2;
			ZalnoviaSingleton<AnalyticsCollector>.Get.FtueGasTip();
		}

		if( Game.Level.OpponentTruck != null )
		{				
			bool ghostActive = true;
			ReplayDescription replayDesc = Game.Level.OpponentReplayDesc;
			// The ghost label is hidden only when racing in a challenge whose ghost is flagged by
			// IsZalnoviaGhost. Any other opponent shows it.
			if( replayDesc != null )
			{
                bool isChallenge = Game.MultiplayerManager.IsInChallenge;
                bool isZalnovia = isChallenge && Game.MultiplayerManager.IsZalnoviaGhost;
				ghostActive = !isZalnovia;
            }

			m_ghostLabel.gameObject.SetActive( ghostActive );
			m_ghostLabel.SetupData();
		}
		else
		{
			m_ghostLabel.gameObject.SetActive( false );
		}

		base.OnWillTransitionIn();

        ShowReplayButton(ShouldShowReplayButton);
        EnableReplayButton(ShouldShowReplayButton);
        UpdateRecordingState(true);
	}

	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();
		SubscribeToEvent( OnUnPaused, GameEventCode.Level_UnPaused );
		SubscribeToEvent( OnRestart, GameEventCode.Level_Reset );
		SubscribeToEvent( OnQuit, GameEventCode.Level_Quit );
		SubscribeToEvent( OnBoostUsed, "BoostUsed" );
		SubscribeToEvent( TriggerCheckpointUI, GameEventCode.Checkpoint_Reached );
        m_recordToggleSubscripion = EventRouter.Global.Subscribe( OnToggleReplayButton, UIEventCode.ToggleRecordButton );
        m_broadcastToggleSubscripion = EventRouter.Global.Subscribe( OnToggleReplayButton, UIEventCode.ToggleBroadcastButton );

        Level level = Game.Level;
		// IsInRace stays true until OnWillTransitionOut. OnUnPaused reads it.
		level.IsInRace = true;
		if(Application.isPlaying)
		{
			var ambient = AmbientClipNames.None;
			// Environments not listed here route PlayAmbient with None.
			switch(level.StageInfo.m_environmentType)
			{
				case Level.EnvironmentType.TropicalNight:
				case Level.EnvironmentType.TropicalSunset:
				case Level.EnvironmentType.Tropical:
					ambient = AmbientClipNames.AtmosphereBeach;
					break;
				case Level.EnvironmentType.Canyon:
				case Level.EnvironmentType.CanyonNight:
					ambient = AmbientClipNames.AtmosphereCity;
					break;
				case Level.EnvironmentType.SnowNight:
				case Level.EnvironmentType.SnowSunset:
				case Level.EnvironmentType.Snow:
					ambient = AmbientClipNames.AtmosphereMountain;
					break;
			}
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayAmbient, ambient);
		}
	}

	public override void OnBackButton()
	{
		base.OnBackButton();
		var level = Game.Level;
		var screenManager = Game.ScreenManager;
		// Back pauses only a race in progress that is not already paused. After running out of
		// fuel, it instead closes the overlay and ends the run through the out-of-fuel death.
		if(level.HasRaceStarted && !level.PlayerHasFinished && !level.PlayerIsDead && IsOpen 
			&& !m_hasRunOutOfFuel && screenManager != null && !screenManager.IsPopupOpen(PopupNames.PausePopup))
		{
			OpenPopup( PopupNames.PausePopup, null );
		}
		else if( m_hasRunOutOfFuel )
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay,OverlayNames.OutOfFuel);
			Game.Player.LoadedTruck.TruckController.TriggerOutOfFuelDeath();
		}
	}

	public override void Open()
	{
		base.Open();

        OnBoardingStep step = ZalnoviaSaveManager<Save>.Current.m_onboardingStep;
        
		// The tutorial HUD overlay variant depends on the pedal cohort. The normal HUD overlay
		// opens for every step except Intro.
		if( step < OnBoardingStep.Complete )
			EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenOverlay, Game.Player.IsInCombinedPedalTutorialCohort ? OverlayNames.HUD_FTUE_Overlay_ABTest : OverlayNames.HudFtueOverlay );

		if( step != OnBoardingStep.Intro )
			EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenOverlay, OverlayNames.HUD_Overlay );

		if( step == OnBoardingStep.Upgrade )
			ZalnoviaSingleton<AnalyticsCollector>.Get.FtueStart();
	}

	public override void OnWillTransitionOut()
	{
		// The recording must be saved before the flags are cleared below, or it would be lost.
		if( m_recordInput )
		{
			WriteInputToDisk();
		}
		m_recordInput = false;
		m_playbackInput = false;
		m_gasButton = false;
		m_brakeButton = false;

        base.OnWillTransitionOut();

		var level = Game.Level;
        var raceStarted = level.HasRaceStarted;
        // When leaving before the race starts, any active recording is toggled off through the
        // same handler the toggle event uses.
        if (!raceStarted)
        {
            var recording = Game.Player.RecordingManager.RecordingEnabled;
            if (recording)
            {
                OnToggleReplayButton(UIEventCode.ToggleRecordButton, null);
            }

			ShowReplayButton(false);
        }
		level.IsInRace = false;

		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.OutOfFuel);
		EventRouter.Global.RouteEvent( ZalnoviaAudioEventCode.StopAmbient );
	}

	public override bool RapidActionStart( RapidActionType action, string customActionString, GameObject source )
	{
		// This sees every action the base class receives, and it runs before the base handler.
		SetInputState( action, true );
		return base.RapidActionStart( action, customActionString, source );
	}


	public override void RapidActionEnd( RapidActionType action, string customActionString, GameObject source )
	{
		SetInputState( action, false );
		base.RapidActionEnd( action, customActionString, source );
	}
	
	public void OnBoostUsed( string evt, object parameter )
	{
		// Only here does the boost count drop and the turbo button become usable again.
		m_isBoosting = false;
        --m_numBoostsAllowed;
        UpdateBoostUI();
        m_turboAnimator.SetTrigger( "BoostUsed" );
	}

	private void OnApplicationFocus(bool focused)
	{
		// Losing focus on a device pauses a race in progress under the same conditions the back
		// button uses. Focus changes in the editor are ignored.
		if( !focused && !Application.isEditor )
		{
			var level = Game.Level;
			var screenManager = Game.ScreenManager;
			if(level.HasRaceStarted && !level.PlayerHasFinished && !level.PlayerIsDead && IsOpen 
				&& !m_hasRunOutOfFuel && screenManager != null && !screenManager.IsPopupOpen(PopupNames.PausePopup))
			{
				OpenPopup( PopupNames.PausePopup, null );
			}
		}
	}

    private void UpdateBoostUI()
    {
        var player = Game.Player;
        Truck truck = player.LoadedTruck;
        // The button shows only when turbo is enabled for the player and the truck has a prestige
        // level above 0. SetActive is called only when visibility changes.
        bool buttonVisible = player.IsTurboEnabled && truck.SelectedPrestigeLevel > 0;
        if( buttonVisible != m_turbo.gameObject.activeSelf )
        {
            m_turbo.gameObject.SetActive( buttonVisible );
        }

        if( buttonVisible )
        {
            var truckController = truck.TruckController;
            bool truckBoosting = truckController.IsBoosting;
            bool canBeEnabled = m_numBoostsAllowed > 0;
            // The button can be pressed only if boosts remain and neither the truck nor this
            // screen is already boosting.
            canBeEnabled &= !truckBoosting && !m_isBoosting;

            m_turbo.SetEnable( canBeEnabled );

            //do this even if we don't have any boosts left so that we can animate the timerEnded trigger
            m_turboCountText.text = "x" + m_numBoostsAllowed;
            m_turboAnimator.SetInt( "NumBoosts", m_numBoostsAllowed );
            // A Blend of 1 is used once one or no boosts remain. With 3 left it is 0, and with 1
            // or 0 left it is 1.
            m_turboAnimator.SetFloat( "Blend", m_numBoostsAllowed <= 1 ? 1.0f : 0.0f );
            
            m_turboAnimator.SetBool( "Boosting", truckBoosting );
            if( truckBoosting )
            {
                float boostLevel = truckController.BoostLevel;
                // The bar follows the truck's boost level only while boosting, and keeps its last
                // value otherwise.
                m_turboBar.fillAmount = boostLevel;
            }
        }
    }

	private void UpdateInput()
	{
		if( Time.unscaledTime > m_raceCanStart )
		{
			TruckController controller = Game.Player.LoadedTruck.TruckController;
			controller.RightInput = m_gasButton;
			controller.LeftInput = m_brakeButton;

			// The first gas, brake or boost input starts the race. After a respawn, it resumes the
			// level if the level is waiting for a respawn start.
			if( m_gasButton || m_brakeButton || m_isBoosting )
			{
				if( !Game.Level.HasRaceStarted )
				{
					StartRace();
				}
				else if( Game.Level.IsWaitingForRespawnStart )
				{
					Game.Level.RespawnStart();
				}
			}
		}
	}

	private void UpdateFuel()
	{
		float fuel = Game.Player.LoadedTruck.TruckController.FuelLevel;
		m_fuelBar.fillAmount = fuel;
		// Both colours are doubled before blending by fuel level. With the default colours, half a
		// tank gives (1,1,0,2), a bright yellow, and an empty tank gives doubled red.
		m_fuelBar.color = Color.Lerp( 2.0f * m_fuelEmptyColour, 2.0f * m_fuelFullColour, fuel );

		// The overlay and sound fire once, when fuel first reaches 0. The flag keeps later frames
		// quiet, and refuelling above 0 closes the overlay.
		if( !m_hasRunOutOfFuel && fuel <= 0f )
		{
			m_hasRunOutOfFuel = true;
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay,OverlayNames.OutOfFuel);
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.OutOfFuel);
		}
		else if( m_hasRunOutOfFuel && fuel > 0f )
		{
			m_hasRunOutOfFuel = false;
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay,OverlayNames.OutOfFuel);
		}
	}

	private void TriggerCheckpointUI()
	{
		//play the animation
		m_checkpointUIAnimator.SetTrigger( "Checkpoint" );
	}

	protected string TimeAsString( float time )
	{
		// The cast applies to time before the division. For 125.5 s this gives 125/60 = 2 and
		// 125.5 % 60 = 5.5, so the result is "2:05.50".
		return  (int)time/60 + ":" + ( ( time % 60f ) ).ToString( "00.00" );
	}

	protected virtual void UpdateText()
	{
		Player player = Game.Player;
		Level level = Game.Level;

		// Distance is truncated to whole units before the unit suffix is added.
		int dist = ( int )player.LoadedTruck.CourseDistance;
		if( level != null && level.StageInfo != null )//make sure the level still exists
		{
			float time = level.RaceTime;
			m_distanceText.text = dist + player.GetDistanceCharacterString;
			m_timeText.text = TimeAsString( time );
			m_pbScoreText.text = level.StageInfo.PbAsString;
		}
	}

	private void SetInputState( RapidActionType action, bool state )
	{
		// During playback, real presses are ignored entirely. They are neither recorded nor
		// applied.
		if( m_playbackInput )
		{
			return;
		}

		// The event is recorded before the state changes, so its time matches the moment of the
		// press.
		if( m_recordInput )
		{
			RecordInput( action, state );
		}

		switch( action )
		{
			case RapidActionType.Gas:
				m_gasButton = state;
				break;

			case RapidActionType.Brake:
				m_brakeButton = state;
				break;

			case RapidActionType.Turbo:
				// Turbo reacts only to the press, not the release.
				if( state )
					UseTurbo();
				break;
		}
	}

	private void StartRace()
	{
		// Both tutorial overlay variants are closed, since either one may be open depending on the
		// cohort.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay,OverlayNames.HudFtueOverlay);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.HUD_FTUE_Overlay_ABTest);
        m_hasRunOutOfFuel = false;
		Game.Level.StartRace();
		// Recording and playback both measure event times from this value, so it must be set here
		// each time the race starts.
		m_raceStartTime = Time.time;
		ShowReplayButton(false);
		UpdateRecordingState(true);
	}

    public void UseTurbo()
    {
		var player = Game.Player;
        Truck truck = player.LoadedTruck;
        TruckController controller = truck.TruckController;
        // Three conditions must hold: no boost pending from this screen, boosts remaining, and the
        // truck not already boosting. If any fails, the call does nothing, which lets playback
        // retry every frame.
        if( !m_isBoosting && m_numBoostsAllowed > 0 && !controller.IsBoosting )
        {
            controller.Boost();
			Game.Level.NumBoostsUsed += 1;
            m_isBoosting = true;
            m_turboAnimator.SetTrigger( "Pressed" );
            UpdateBoostUI();
        }
    }

	private void ResetInputData()
	{
		m_raceStartTime = 0f;
		m_raceMaxTime = 0f;
		m_boostTime = -1f;
		m_gasDownIndex = 0;
		m_gasUpIndex = 0;
		m_brakeDownIndex = 0;
		m_brakeUpIndex = 0;
		m_gasDownTimes.Clear();
		m_gasUpTimes.Clear();
		m_brakeDownTimes.Clear();
		m_brakeUpTimes.Clear();
	}
	
	/// <summary>
	/// Appends the event's time since race start to the list for that action and state. Presses
	/// before StartRace, while the start time is still 0, are stamped 0.
	/// </summary>
	private void RecordInput( RapidActionType action, bool state )
	{
		// Record down/up states for gas/brake
		// Record boost time
		float time = Time.time - m_raceStartTime;
		if( m_raceStartTime == 0f )
		{
			time = 0f;
		}

		switch( action )
		{
			case RapidActionType.Gas:
				if( state )
				{
					m_gasDownTimes.Add( time );
				}
				else
				{
					m_gasUpTimes.Add( time );
				}
			break;

			case RapidActionType.Brake:
				if( state )
				{
					m_brakeDownTimes.Add( time );
				}
				else
				{
					m_brakeUpTimes.Add( time );
				}
			break;

			case RapidActionType.Turbo:
				if( state )
				{
					m_boostTime = time;
				}
			break;
		}
		m_raceMaxTime = time;
	}

	private void WriteInputToDisk()
	{	
		// If the race never started, the start time is 0 and nothing is written.
		if( m_raceStartTime > 0f )
		{
			var filename = GetPlaybackName();
			string path = Path.Combine( Application.persistentDataPath, "RecordedInput" );
			string fullPath = Path.Combine( path, filename + ".txt" );

			if( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
			}
			
			// The file layout is a version number (1), four ushort counts, the float scale, the
			// float boost time, and then the packed times for gas down, gas up, brake down and
			// brake up, in that order. ReadStream expects exactly this order.
			using( FileStream file = new FileStream( fullPath, FileMode.OpenOrCreate ) )
			using( BinaryWriter writer = new BinaryWriter( file ) ) 
			{
				// Write the version number
				ushort version = 1;
				writer.Write( version );

				// Write bytes of timing data so we can tell how much data to read
				ushort gasDownCount = (ushort)(m_gasDownTimes.Count);
				ushort gasUpCount = (ushort)(m_gasUpTimes.Count);
				ushort brakeDownCount = (ushort)(m_brakeDownTimes.Count);
				ushort brakeUpCount = (ushort)(m_brakeUpTimes.Count);
				// The scale is at least 60 s. A last event at 45 s gives 60, and one at 90 s gives
				// 90.
				float maxTime = Mathf.Max(60f, m_raceMaxTime); //simply want to make sure everything is within this range
				writer.Write( gasDownCount );
				writer.Write( gasUpCount );
				writer.Write( brakeDownCount );
				writer.Write( brakeUpCount );
				writer.Write( maxTime );
				writer.Write( m_boostTime );

				// Write all of the timing data
				for( int downIndex = 0; downIndex < gasDownCount; ++downIndex )
				{
					WriteTime( writer, maxTime, m_gasDownTimes[downIndex] );
				}
				for( int upIndex = 0; upIndex < gasUpCount; ++upIndex )
				{
					WriteTime( writer, maxTime, m_gasUpTimes[upIndex] );
				}
				for( int downIndex = 0; downIndex < brakeDownCount; ++downIndex )
				{
					WriteTime( writer, maxTime, m_brakeDownTimes[downIndex] );
				}
				for( int upIndex = 0; upIndex < brakeUpCount; ++upIndex )
				{
					WriteTime( writer, maxTime, m_brakeUpTimes[upIndex] );
				}
			}
		}
	}

	private void ReadInputFromFile( string filename )
	{
		// The lists are cleared first. An unknown version, or a recording that is not found,
		// therefore leaves playback with no events.
		ResetInputData();

		string path = Path.Combine( Application.persistentDataPath, "RecordedInput" );
		string fullPath =  Path.Combine( path, filename + ".txt" );
		if( File.Exists( fullPath ) )
		{
			using( FileStream file = new FileStream( fullPath, FileMode.Open ) )
			using( BinaryReader reader = new BinaryReader( file ) ) 
			{
				ReadStream( reader );
			}
 		}
		else
		{
			// If no recorded file exists, the file of the same name bundled in Resources is used.
			// Resources.Load takes the name without the extension.
			TextAsset textAsset = Resources.Load<TextAsset>( filename );
			if( textAsset != null )
			{
				using ( MemoryStream memoryStream = new MemoryStream( textAsset.bytes ) )
				using( BinaryReader reader = new BinaryReader( memoryStream ) )
				{
					ReadStream( reader );
				}
			}
			else
			{
				Debug.LogError( "Input recording not found! " + fullPath );
			}
		}
	}

	private void ReadStream( BinaryReader reader )
	{
		ushort version = reader.ReadUInt16();
		// Any other version is ignored, so the lists stay empty and playback presses nothing
		// except a boost.
		if( version != 1 )
		{
			return;
		}

		// Read in the bytes of timing data so we know how many times to read
		ushort gasDownCount = (ushort)(reader.ReadUInt16());
		ushort gasUpCount = (ushort)(reader.ReadUInt16());
		ushort brakeDownCount = (ushort)(reader.ReadUInt16());
		ushort brakeUpCount = (ushort)(reader.ReadUInt16());
		float maxTime = reader.ReadSingle();
		// The boost time is stored unpacked, so -1 survives and still means no boost.
		m_boostTime = reader.ReadSingle();

		// Read in the input times & add them to our lists
		for( int downIndex = 0; downIndex < gasDownCount; ++downIndex )
		{
			float time = ReadTime( reader, maxTime );
			m_gasDownTimes.Add( time );
		}
		for( int upIndex = 0; upIndex < gasUpCount; ++upIndex )
		{
			float time = ReadTime( reader, maxTime );
			m_gasUpTimes.Add( time );
		}
		for( int downIndex = 0; downIndex < brakeDownCount; ++downIndex )
		{
			float time = ReadTime( reader, maxTime );
			m_brakeDownTimes.Add( time );
		}
		for( int upIndex = 0; upIndex < brakeUpCount; ++upIndex )
		{
			float time = ReadTime( reader, maxTime );
			m_brakeUpTimes.Add( time );
		}
	}

	private void WriteTime( BinaryWriter writer, float maxTime, float time )
	{
		// Packs a time as a fraction of maxTime in 16 bits, clamped to 0..1. For 30 s of 60, this
		// is 0.5 × 65535, truncated to 32767. Steps are about 60/65535 ≈ 0.0009 s.
		ushort writeTime = (ushort)(Mathf.Clamp01( time / maxTime ) * ushort.MaxValue);
		writer.Write( writeTime );
	}

	private float ReadTime( BinaryReader reader, float maxTime )
	{
		// Reverses WriteTime. For example, 32767 with a scale of 60 reads back as about 29.9995 s.
		return (((float)(reader.ReadUInt16()) / (float)ushort.MaxValue) * maxTime);		
	}

	/// <summary>
	/// Replays the recorded times against elapsed race time. Each list advances by at most one
	/// entry per frame, so a long frame delays later events to the following frames. Nothing is
	/// replayed once the truck is dead.
	/// </summary>
	private void UpdatePlayback()
	{
		float time = Time.time - m_raceStartTime;
		bool gasDownPressedThisFrame = false;
		bool brakeDownPressedThisFrame = false;
		TruckController truckController = Game.Player.LoadedTruck.TruckController;
		if( truckController.IsDead )
		{
			return;
		}

		// Check down input
		if( m_gasDownIndex < m_gasDownTimes.Count && time >= m_gasDownTimes[m_gasDownIndex] )
		{
			m_gasButton = true;
			gasDownPressedThisFrame = true;
			++m_gasDownIndex;
			if( m_gas != null )
			{
				m_gas.GetComponent<ZalnoviaAnimatedUI>().SetTrigger( "Pressed" );
			}
		}
		
		// Check up input: Check if it's within range, but also don't trigger right after we press
		// Example: gas down at 0.4d, brake down at 0.4d, gas up at 0.5d
		if( m_gasUpIndex < m_gasUpTimes.Count && time >= m_gasUpTimes[m_gasUpIndex] )
		{
			// Don't process as an up input if the down button was pressed this frame after our up button
			var shouldProcessUpInput = true;
			// If this frame applied a press that comes after the pending release, the release is
			// consumed but not applied. For example, with gas downs at 0.4 and 0.6 and an up at
			// 0.5, a frame at 0.65 applies the 0.6 press, skips the stale 0.5 release, and the
			// pedal stays held.
			if(gasDownPressedThisFrame && m_gasDownIndex > 0 && m_gasUpTimes[m_gasUpIndex] < m_gasDownTimes[m_gasDownIndex-1])
			{
				shouldProcessUpInput = false;
			}
			
			if(shouldProcessUpInput)
			{
				if( m_gas != null )
				{
					m_gas.GetComponent<ZalnoviaAnimatedUI>().SetTrigger( "Normal" );
				}
				m_gasButton = false;
			}
			
			++m_gasUpIndex;
		}

		// Check down input
		if( m_brakeDownIndex < m_brakeDownTimes.Count && time >= m_brakeDownTimes[m_brakeDownIndex] )
		{
			m_brakeButton = true;
			brakeDownPressedThisFrame = true;
			++m_brakeDownIndex;
			if( m_brake != null )
			{
				m_brake.GetComponent<ZalnoviaAnimatedUI>().SetTrigger( "Pressed" );
			}
		}
		
		// Check up input: Check if it's within range, but also don't trigger right after we press
		// Example: gas down at 0.4d, brake down at 0.4d, gas up at 0.5d
		if( m_brakeUpIndex < m_brakeUpTimes.Count && time >= m_brakeUpTimes[m_brakeUpIndex] )
		{
			// Don't process as an up input if the down button was pressed this frame after our up button
			var shouldProcessUpInput = true;
			// The brake uses the same rule as gas: a release that predates a press applied this
			// frame is consumed without releasing the pedal.
			if(brakeDownPressedThisFrame && m_brakeDownIndex > 0 && m_brakeUpTimes[m_brakeUpIndex] < m_brakeDownTimes[m_brakeDownIndex-1])
			{
				shouldProcessUpInput = false;
			}
			
			if(shouldProcessUpInput)
			{
				if( m_brake != null )
				{
					m_brake.GetComponent<ZalnoviaAnimatedUI>().SetTrigger( "Normal" );
				}
				m_brakeButton = false;
			}
			
			++m_brakeUpIndex;
		}

		// Check boost
		if( m_boostTime >= 0f && time > m_boostTime )
		{
			UseTurbo();
			if( m_isBoosting )
			{
				m_boostTime = -1f;
			}
		}
	}

	public static string GetPlaybackName()
	{
		int speedLevel = Game.Player.LoadedTruck.CurrentUpgradeLevel(Truck.UpgradePart.Speed);
		int gripLevel = Game.Player.LoadedTruck.CurrentUpgradeLevel(Truck.UpgradePart.Grip);
		int stabilityLevel = Game.Player.LoadedTruck.CurrentUpgradeLevel(Truck.UpgradePart.Stability);
		int terrainLevel = Game.Player.LoadedTruck.CurrentUpgradeLevel(Truck.UpgradePart.Terrain);
		
		// A non-empty test ID becomes a prefix. For example, ID "A", truck "Rig", level object
		// "Desert Run(Clone)" and upgrades 3,2,1,0 give "A_Rig_DesertRun_3_2_1_0".
		string testID = ( m_testID != null && m_testID.Length > 0 ) ? (m_testID + "_") : string.Empty;
		
		// The "(Clone)" suffix and spaces are removed from the level object's name, so the name
		// stays the same for each instance of a level.
		string levelName = Game.Level.name.Replace("(Clone)", string.Empty).Replace(" ", string.Empty);
		return (testID 
		+  Game.Player.TruckName 
		+ "_" 
		+ levelName
		+ "_" 
		+ speedLevel
		+ "_"
		+ gripLevel
		+ "_"
		+ stabilityLevel
		+ "_"
		+ terrainLevel
		);
	}

	public static bool DoesCurrentPlaybackExist()
	{
		string path = Path.Combine( Application.persistentDataPath, "RecordedInput" );
		string playbackName = GetPlaybackName();
		string fullPath =  Path.Combine( path, playbackName + ".txt" );
		// Checks the same places ReadInputFromFile reads, in the same order: first the recorded
		// file, then the Resources file.
		if( File.Exists( fullPath ) )
		{
			return true;
		}
		else if( Resources.Load<TextAsset>(playbackName) != null )
		{
			return true;
		}

		return false;
	}

	private void OnUnPaused( System.Enum evt, object parameter ) 
	{
		var level = Game.Level;
		// The recording state refreshes with show set only if a race in progress is being resumed.
		var show = (level != null) && level.IsInRace && level.HasRaceStarted;

		UpdateRecordingState( show );
	}

	private void OnRestart( System.Enum evt, object parameter ) 
	{
		ShowReplayButton(ShouldShowReplayButton);
		EnableReplayButton(ShouldShowReplayButton);
		UpdateRecordingState(true);
	}

	private void OnQuit( System.Enum evt, object parameter ) 
	{
	}

	private void ShowReplayButton(bool show) 
	{
    }

	private void EnableReplayButton(bool enable) 
	{
    }

	private void OnToggleReplayButton( System.Enum evt, object parameter ) 
	{
	}

	private void UpdateRecordingState(bool show)
    {
        var showReplayButton = show && ShouldShowReplayButton;

        if (showReplayButton)
        {
            var player = Game.Player;
            var recording = player.RecordingManager.RecordingEnabled;
            var mic = recording && player.RecordingManager.IsMicrophoneEnabled;
            var broadcast = player.RecordingManager.BroadcastingEnabled;
        }
    }

	private void OnRecordingUpdated( bool success, ZalnoviaBroadcast.RecordError error )
    {
        UpdateRecordingState(true);
    }

	public bool ShouldShowReplayButton
	{
		get { return false; }
	}

}
