using Zalnovia;
using UnityEngine;

public class UIResultsSP : ZalnoviaScreenBase
{
	#region Serialized Variables

	[SerializeField] private ZalnoviaScrollRect m_leaderboardScrollRect;
	[SerializeField] private ZalnoviaTab m_leaderboardTab1;
	[SerializeField] private ZalnoviaTab m_leaderboardTab2;

	[SerializeField] private ZalnoviaText m_levelNameText;
	[SerializeField] private ZalnoviaImage m_levelLogo;
	[SerializeField] private ZalnoviaImage m_logoSubtitle;
	[SerializeField] private ZalnoviaImage m_logoSubtitleSunset;

	[SerializeField] private ZalnoviaText m_successText;
	[SerializeField] private ZalnoviaText m_failText;

	[SerializeField] private ZalnoviaText m_scoreText;
	[SerializeField] private ZalnoviaText m_metresText;
	[SerializeField] private ZalnoviaText m_maxDistanceText;
	[SerializeField] private ZalnoviaText m_pbText;
	[SerializeField] private ZalnoviaText m_pbText2;
	[SerializeField] private ZalnoviaImage m_vehicleImage;
	[SerializeField] private GameObject m_newRecordObject;

	[SerializeField] private ZalnoviaImage m_iOSLeaderboardIcon;
	[SerializeField] private ZalnoviaImage m_androidLeaderboardIcon;

	[SerializeField] private ZalnoviaButton m_previewRecordingButton;

	[SerializeField] private GameObject m_prestigeObject;
	[SerializeField] private ZalnoviaText m_prestigeText;

	[SerializeField] private Sprite m_arcticLogo;
	[SerializeField] private Sprite m_canyonLogo;
	[SerializeField] private Sprite m_tropicalLogo;
	
	#endregion // Serialized Variables

	/// <summary>
	/// The leaderboard of the tab last clicked, which the leaderboard's rows show.
	/// </summary>
	public Leaderboard ShownLeaderboard { get; private set; }
	
	#region Overrides

	public override void RefreshContent(object payload)
	{
		Level	 level = Game.Level;
		StageInfo info = level.StageInfo;
		
		Player player = Game.Player;
		Truck  truck  = player.LoadedTruck;
		TruckController controller = truck.TruckController;

		m_leaderboardTab1.Toggle(true);
		m_leaderboardTab2.Toggle(false);
		OnLeaderboardTabClicked(0);

		m_levelNameText.text = info.LocalisedName;
		
		SetLibrary setLibrary = Game.SetLibrary;
		SetLibrary.Set set    = setLibrary.GetSetByStageId(info.m_id);
		switch (info.m_environmentType)
		{
			case Level.EnvironmentType.Canyon:
			case Level.EnvironmentType.CanyonNight:
				m_levelLogo.sprite = m_canyonLogo;
				break;
			case Level.EnvironmentType.Snow:
			case Level.EnvironmentType.SnowNight:
			case Level.EnvironmentType.SnowSunset:
				m_levelLogo.sprite = m_arcticLogo;
				break;
			case Level.EnvironmentType.Tropical:
			case Level.EnvironmentType.TropicalNight:
			case Level.EnvironmentType.TropicalSunset:
				m_levelLogo.sprite = m_tropicalLogo;
				break;
			default:
				Debug.LogError("Undefined level type!");
				break;
		}
		
		if (m_logoSubtitle)
		{
			m_logoSubtitle.gameObject.SetActive(info.IsNight);
		}

		if (m_logoSubtitleSunset)
		{
			m_logoSubtitleSunset.gameObject.SetActive(info.IsSunset);
		}

		// Gather information about the player's performance
		int	  levelDistanceM = (int)controller.CourseDistance;
		int   targetDistanceM = (int)level.GetLevelDistance();
		
		float time 	  = level.RaceTime;

		// determine success by distance covered
		bool bSuccess = levelDistanceM >= targetDistanceM;
		
		// Show the correct banner
		m_successText.gameObject.SetActive(bSuccess);
		m_failText.gameObject.SetActive(!bSuccess);

		if (!bSuccess)
		{
			switch (controller.CauseOfDeath) 
			{
				case Player.CauseOfDeath.Mascot:
					m_failText.text = string.Format(ZalnoviaCore.Localise("RESULT_LOST_MASCOT"), truck.LocalisedName);
					break;
				case Player.CauseOfDeath.NoFuel:
					m_failText.text = ZalnoviaCore.Localise("RESULT_OUT_OF_FUEL");
					break;
				case Player.CauseOfDeath.Fell:
					m_failText.text = ZalnoviaCore.Localise("RESULT_FELL_OUT");
					break;
				case Player.CauseOfDeath.Exploded:
					m_failText.text = string.Format(ZalnoviaCore.Localise("RESULT_EXPLODED"), truck.LocalisedName);
					break;
			}
			//show tutorial popup if this is your first time being killed by tutorial
			if (controller.CauseOfDeath == Player.CauseOfDeath.Mascot && !ZalnoviaSaveManager<Save>.Current.m_seenMascotWarning)
			{
				ZalnoviaSaveManager<Save>.Current.m_seenMascotWarning = true;
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.TutorialMascotPopup);
				ZalnoviaSingleton<AnalyticsCollector>.Get.FtueMascotTip();
			}
		}
		
		m_scoreText.text = bSuccess ? string.Format("{0}:{1:00.00}", (int)time / 60, time % 60) : string.Format("{0}", levelDistanceM);
		char distanceCharacter = player.GetDistanceCharacter;
		m_metresText.text 		= bSuccess ? string.Empty : distanceCharacter.ToString();
		m_maxDistanceText.text 	= bSuccess ? string.Empty : "/" + targetDistanceM.ToString() + distanceCharacter;

		// Populate pb text
		string pb = info.PbAsString;
		int pointPosition = pb.IndexOfAny(new [] { '.',distanceCharacter});
		m_pbText.text  = pb.Substring(0, pointPosition);
		m_pbText2.text = pb.Substring(pointPosition);

		SpriteManager spriteManager = Game.SpriteManager;
		VehicleType   bestType 		= info.BestVehicle == VehicleType.None ? VehicleType.Micro : info.BestVehicle;
		Truck vehicle = Game.TruckLibrary.GetTruckByType(bestType);
		int   level_  = info.BestVehiclePrestigeLevel;
		m_vehicleImage.sprite = vehicle.GetThumbnail(level_);

		m_newRecordObject.SetActive(controller.HasSetNewRecord);

#if UNITY_IOS
		m_iOSLeaderboardIcon.enabled = true;
		m_androidLeaderboardIcon.enabled = false;
#else
		m_iOSLeaderboardIcon.enabled = false;
		m_androidLeaderboardIcon.enabled = true;
#endif
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		if (multiplayerManager.IsUnlocked && !multiplayerManager.IsUnlockedAnalyticsSent)
		{
			ZalnoviaSingleton<AnalyticsCollector>.Get.PVPUnlocked();
			multiplayerManager.IsUnlockedAnalyticsSent = true;
		}

		bool hasPrestige = (level_ > 0);
		m_prestigeObject.SetActive(hasPrestige);
		if (hasPrestige)
		{
			string highestPrestigeText = string.Empty;
			switch (level_)
			{
					case 1:
						highestPrestigeText = "GT";
						break;
					case 2: 
						highestPrestigeText = "SX";
						break;
					default:
						highestPrestigeText = string.Empty;
						break;
			}
			m_prestigeText.text = highestPrestigeText;
		}
		
		base.RefreshContent(payload);
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		ShowPreviewRecordingButton(false);

		Player 		   player 		   = Game.Player;
		RecordingManager recordingManager = player.RecordingManager;
		bool 		   bRecording 	   = recordingManager.RecordingEnabled;

		if (bRecording)
		{
			recordingManager.StopRecording(RecordingManager.StopRecordingAction.None, OnRecordingStopped);
		}

		Level level = Game.Level;

		bool playerHasFinished = level.PlayerHasFinished;
		if (playerHasFinished)
		{
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsFanfare);
		}

		Game.Player.PlayerOffers.TriggerAnyNewOffers();
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();

		Player 		    player 			= Game.Player;
		RecordingManager 	recordingManager 	= player.RecordingManager;
		bool 			bRecording 		= recordingManager.RecordingEnabled;

		if (bRecording)
		{
			recordingManager.DiscardRecording();
			EventRouter.Global.RouteEvent(UIEventCode.ToggleRecordButton);
		}
	}

	public override void OnHasTransitionedOut()
	{
		base.OnHasTransitionedOut();
		
		StageInfo info = Game.Level.StageInfo;
		
		info.Leaderboard.IssueAllRewards();

		if (info.ShouldShowVehicleSignpost)
		{
			OpenPopup(PopupNames.VehicleSignPostPopup, info.RecommendedTruck);
			info.ResetFailureCount();
		}
	}

	#endregion // Overrides

	//------------------------------------------------------------/
	public void OnContinueButton()
	{
		ShowPreviewRecordingButton(false);
		
		if (Game.ShouldShowInterstitials)
		{
			if (!Game.AdsManager.IsAdCached(AdsManager.ZoneType.AfterRace))
			{
				Game.AdsManager.CacheAd(AdsManager.ZoneType.AfterRace);
			}
			else if(Game.AdsManager.ShowAdIfRequired(AdsManager.ZoneType.AfterRace, false, ZalnoviaAds.AdShowOptions.OnlyIfCached))
			{
				FuseSDK.AdWillClose += OnAdClosed;
				FuseSDK.AdDidShow += OnAdDidShow;
			
				Game.Settings.MuteAllSounds(true);
				return;
			}
		}
		
		GoToNextScreen();
	}
	
	//------------------------------------------------------------/
	private void GoToNextScreen()
	{
		//if we have an available set to unlock, go to level select
		if (Game.SetLibrary.GetPendingStageUnlock() != null)
		{
			GoToScreen(ScreenNames.LevelSelect);
		}
		else
		{
			GoToScreen(ScreenNames.VehicleSelect);
		}
	}

	//------------------------------------------------------------/
	private void OnAdClosed()
	{
		FuseSDK.AdWillClose -= OnAdClosed;
		Game.Settings.MuteAllSounds(false);

		GoToNextScreen();
	}

	//------------------------------------------------------------/
	private void OnAdDidShow(int networkId, int mediaType)
	{
		FuseSDK.AdDidShow -= OnAdDidShow;
		ZalnoviaSingleton<AnalyticsCollector>.Get.InterstitialShown();
	}

	//------------------------------------------------------------/
	public void OnLeaderboardButton()
	{
		ZalnoviaSocial.Get.ShowNativeLeaderboardUI( null, ZalnoviaSocial.ESocialProvider.k_eAll);
	}
	
	//------------------------------------------------------------/
	public void OnInviteButton()
	{
		Game.Player.InviteFriends("ResultsScreen");
	}

	#region Preview Recording
	//------------------------------------------------------------/
	public void OnRecordingStopped(bool successful)
	{
		ShowPreviewRecordingButton(successful);
	}
	
	//------------------------------------------------------------/
	public void ShowPreviewRecordingButton(bool show)
	{
		if (m_previewRecordingButton)
		{
			if (show)
			{
				m_previewRecordingButton.Enable();
			}
			else
			{
				m_previewRecordingButton.Disable();
			}
		}
	}
	#endregion Preview Recording

	//------------------------------------------------------------/
	public void OnLeaderboardTabClicked(int index)
	{
		m_leaderboardScrollRect.ItemViewIndex = index;
		
		StageInfo stage = Game.Player.SelectedStage;
		
		Leaderboard leaderboard = index == 0 ? stage.Leaderboard : stage.RosterLeaderboard;
		ShownLeaderboard = leaderboard;
		m_leaderboardScrollRect.ItemCount = leaderboard.NumEntries;
		m_leaderboardScrollRect.RefreshContent();
	}

	#region SFX
	//------------------------------------------------------------/
	public void OnShowLevelTitle()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsLand);
	}

	//------------------------------------------------------------/
	public void OnShowLevelStatus()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsLand);
	}

	//------------------------------------------------------------/
	public void OnShowLevelScore()
	{
		Player player = Game.Player;
		Truck  truck  = player.LoadedTruck;
		TruckController controller = truck.TruckController;

		SoundClipNames soundName = SoundClipNames.ResultsLand;
		if (controller.HasSetNewRecord)
		{
			soundName = SoundClipNames.NewRecord;
		}
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundName);
	}

	//------------------------------------------------------------/
	public void OnShowLevelPersonalBest()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsLand);
	}

	//------------------------------------------------------------/
	public void OnShowLevelLeaderboard()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsWhoosh);
	}

	//------------------------------------------------------------/
	public void OnShowExtraActions()
	{
		EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.ResultsWhoosh);
	}
	#endregion // SFX
}
