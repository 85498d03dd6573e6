using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using System.Collections;
using DelayableScheduler.Extensions;
using UniRx;

#if P31RESTKIT_DEV
using Hilldash2LoginManager = P31.Hilldash2LoginManagerDev;
#else
using Hilldash2LoginManager = P31.Hilldash2LoginManager;
#endif

using P31;

//! The runtime Game MonoBehaviour
/*!
	\ingroup Game
	\brief Creates a Singleton instance of the Game class.

	This class instantiates a single Game object that hangs around for the lifetime of the application. It is used to coordinate all
	game management tasks, and keep track of the current State and data model of a game.
*/
public class Game : ZalnoviaSingleton<Game>
{
#region Properties and Members
	public const string k_saveName = "save";
	public const string k_socialRefused = "SocialRefused";
	private const string k_hasLoggedIntoFB = "HasLoggedIntoFB";
	private const int k_numSessionsBetweenFacebookPrompts = 10;

	public static System.Action<bool> OnLevelLoaded;
	public static System.Action OnFriendCodeUpdated;
	public static bool m_verbose;

	[Flags]
	public enum GameState
	{
		None			= 0,
		Beta			= (1<<0),
		Soft			= (1<<1),
		Global	    	= (1<<2),
		PL1             = (1<<3),
		PL2             = (1<<4)
	};

	[SerializeField]
	private GameState m_gameState = GameState.Beta;

	public static GameState State
	{
		get
		{
			return Get.m_gameState;
		}
	}

	[SerializeField] Platform _Platform;
	[SerializeField] Backend _Backend;
	[SerializeField] Hilldash2LoginManager m_loginManager;

	[SerializeField] Currency m_currency = null;
	public static Currency Currency
	{
		get { return Get.m_currency; }
	}

	[SerializeField] IAPManager m_iapManager;
	public static IAPManager IAPManager
	{
		get { return Get.m_iapManager; }
	}

	[SerializeField] Player m_player = null;
	public static Player Player 
	{
		get { return Get.m_player; }
	}

	[SerializeField] SetLibrary m_setLibrary = null;
	public static SetLibrary SetLibrary
	{
		get { return Get.m_setLibrary; }
	}

	[SerializeField] TruckLibrary m_truckLibrary = null;
	public static TruckLibrary TruckLibrary
	{
		get { return Get.m_truckLibrary; }
	}

	[SerializeField] UnityEngine.Audio.AudioMixer m_masterAudioMixer = null;
	public static UnityEngine.Audio.AudioMixer MasterAudioMixer
	{
		get { return Get.m_masterAudioMixer; }
	}
	[SerializeField] UnityEngine.Audio.AudioMixerSnapshot m_menuAudioSnapshot = null;
	public static UnityEngine.Audio.AudioMixerSnapshot MenuAudioSnapshot
	{
		get { return Get.m_menuAudioSnapshot; }
	}
	[SerializeField] UnityEngine.Audio.AudioMixerSnapshot m_inGameAudioSnapshot = null;
	public static UnityEngine.Audio.AudioMixerSnapshot InGameAudioSnapshot
	{
		get { return Get.m_inGameAudioSnapshot; }
	}

	[SerializeField] FrontEndAudio m_frontEndAudio = null;
	public static FrontEndAudio FrontEndAudio
	{
		get { return Get.m_frontEndAudio; }
	}

	[SerializeField] GameSettings m_settings = null;
	public static GameSettings Settings
	{
		get { return Get.m_settings; }
	}

	private GameCamera m_gameCamera = null;

	public static GameCamera GameCamera
	{
		get { return Get.m_gameCamera; }
		set { Get.m_gameCamera = value; }
	}
	
	private ProjectedShadow m_projectedShadow = null;


	public static ProjectedShadow ProjectedShadow
	{
		get { return Get.m_projectedShadow; }
		set { Get.m_projectedShadow = value; }
	}
	
	private Level m_level;			//! The currently loaded level

	public static Level Level
	{
		get { return Get.m_level; }
	}

	private StageInfo m_selectedStageInfo = null;
	private StageInfo m_loadedStageInfo = null;

	private string m_levelToLoad = null;
	private bool m_saveAsLastLoadedStage = true;
	[SerializeField] int[] m_coinValues = null;
	public static int[] CoinValues
	{
		get { return Get.m_coinValues; }
	}
	[SerializeField] int[] m_respawnCosts = null;
	public static int[] RespawnCosts
	{
		get { return Get.m_respawnCosts; }
	}

	[SerializeField] string[] m_zalnoviaGhostNames = null;
	public static string[] GhostNames
	{
		get { return Get.m_zalnoviaGhostNames; }
	}

	[SerializeField] Sprite[] m_zalnoviaGhostAvatars = null;
	public static Sprite[] GhostAvatars
	{
		get { return Get.m_zalnoviaGhostAvatars; }
	}

	[SerializeField] int[] m_overtakeZalnoviaGhostRewards = null;
	public static int[] OvertakeZalnoviaReward
	{
		get {return Get.m_overtakeZalnoviaGhostRewards; }
	}

	[SerializeField] int m_overtakeFriendReward = 0;
	public static int OvertakeFriendReward
	{
		get { return Get.m_overtakeFriendReward; }
	}

	[SerializeField] Sprite m_defaultAvatarSprite = null;
	public static Texture DefaultAvatar
	{
		get { return Get.m_defaultAvatarSprite.texture; }
	}

	public static Sprite DefaultAvatarSprite
	{
		get { return Get.m_defaultAvatarSprite; }
	}

	[SerializeField] Sprite[] m_avatarSprites = null;
	public static Sprite[] AvatarSprites
	{
		get { return Get.m_avatarSprites; }
	}

	[SerializeField] private int m_fbLoginIncentive;
	
	public static int FbLoginIncentive
	{
		get { return Get.m_fbLoginIncentive; }
	}
	
	public CrossPromoRequest InboxCrossPromotion { get; private set; }
	public bool HasSeenCrossPromo { get; set; }

	List<string> m_xpromoEvents = null;
	bool m_friendCodesEnabled = false;

	public enum InboxMessageType
	{
		CrossPromo = 0,
		Helpshift = 1,
	}

	private readonly System.DateTime k_bonusEndDate = new System.DateTime(2016, 12, 23, 00, 00, 00, DateTimeKind.Local);
	[SerializeField] int m_goldBonus = 0;
	bool m_bonusEnabled = true;

	[SerializeField] ReplayManager m_replayManager;
	public static ReplayManager ReplayManager
	{
		get { return Get.m_replayManager; }
	}

	[SerializeField] AdsManager	m_adsManager		= null;
	[SerializeField] AchievementManager m_achievementManager = null;


	public static AdsManager AdsManager
	{
		get { return Get.m_adsManager; }
	}

	[SerializeField] HighwayManager m_highwayManager = null;
	public static HighwayManager HighwayManager
	{
		get { return Get.m_highwayManager; }
	}
	[SerializeField] CustomisationManager m_customisationManager = null;
	public static CustomisationManager CustomisationManager
	{
		get { return Get.m_customisationManager; }
	}
	[SerializeField] QuestManager m_questManager = null;
	public static QuestManager QuestManager
	{
		get { return Get.m_questManager; }
	}

	[SerializeField] CloudProfileManager m_cloudProfileManager = null;

	GamepadController m_gameController = null;

	public static GamepadController GameController
	{
		get { return Get.m_gameController; }
	}

	bool m_validClientVersion = true;

	public static bool ValidClientVersion
	{
		get { return Get.m_validClientVersion; }
	}

	public static AchievementManager AchievementManager
	{
		get { return Get.m_achievementManager; }
	}

	public static CloudProfileManager CloudProfileManager
	{
		get { return Get.m_cloudProfileManager; }
	}

	bool m_xpromoEnabled = true;

	public static bool IsXPromoEnabled
	{
		get { return Get.m_xpromoEnabled; }
	}

	[SerializeField] private Sprite[] m_allTruckSprites;
	private Dictionary<string, Sprite> m_spriteManager = new Dictionary<string, Sprite>();
	[SerializeField] private PoolManager m_poolManager;
	public static PoolManager PoolManager
	{
		get { return Get.m_poolManager; }
	}

	[SerializeField] private PushNotificationManager m_pushNotificationManager;
	public static PushNotificationManager PushNotificationManager
	{
		get { return Get.m_pushNotificationManager; }
	}

	[SerializeField] private StageInfo m_introStage;

	[SerializeField] private MultiplayerManager m_multiplayerManager;
	public static MultiplayerManager MultiplayerManager
	{
		get { return Get.m_multiplayerManager; }
	}

	[SerializeField] private RenderTextureArea m_renderTextureArea;
	/// <summary>
	/// Lazily instantiates the render texture area prefab from resources the first time it is requested.
	/// </summary>
	public static RenderTextureArea RenderTextureArea
	{
		get
		{
			if (Get.m_renderTextureArea == null)
			{
				UnityEngine.Object prefab = Resources.Load("RenderTextureArea");
				if (prefab != null)
				{
					GameObject instance = Instantiate(prefab, Get.transform) as GameObject;
					if (instance != null)
					{
						Get.m_renderTextureArea = instance.GetComponent<RenderTextureArea>();
					}
				}
			}
			return Get.m_renderTextureArea;
		}
	}

	[SerializeField] private SpriteManager m_spriteManagerClass;
	public static SpriteManager SpriteManager
	{
		get { return Get.m_spriteManagerClass; }
	}

	[SerializeField] private GameObject m_zalnoviaUI;
	[SerializeField] private SplashScreenData m_splashScreenHelpData;

	[SerializeField] private bool m_trailerCaptureMode;
	public static bool TrailerCaptureMode
	{
		get { return Get.m_trailerCaptureMode; }
	}

	[SerializeField] private Mesh m_opponentMesh;
	public static Mesh OpponentMesh
	{
		get { return Get.m_opponentMesh; }
	}

	[SerializeField] private Material m_opponentMaterial;
	public static Material OpponentMaterial
	{
		get { return Get.m_opponentMaterial; }
	}

	[SerializeField] private int[] m_vipCategories;

	private ZalnoviaScreenManager m_screenManager;
	public static ZalnoviaScreenManager ScreenManager
	{
		get { return Get.m_screenManager; }
	}

	public static string DataPath
	{
		get { return Application.persistentDataPath + "/"; }
	}

	public static bool ShouldShowInterstitials
	{
		get
		{
			return ZalnoviaSingleton<AnalyticsCollector>.Exists && ZalnoviaSingleton<AnalyticsCollector>.Get.NumSessions >= Get.m_numSessionsBeforeFirstInterstitial;
		}
	}

	public static int InterstitialsPerMessage
	{
		get { return Get.m_numInterstitialsPerMessage; }
	}

	public static StageInfo SelectedStage
	{
		get { return Get.m_selectedStageInfo; }
		set { Get.m_selectedStageInfo = value; }
	}

	public static DateTime ServerTime
	{
		get { return Get.CalculateServerTime(); }
	}

	DateTime m_latestServerDateTime = DateTime.MinValue;
	double m_serverDateTimeReceived = -1.0;

	DateTime m_lastTimeServerTriedSync = DateTime.MinValue;

	string m_friendCode = string.Empty;
	public static string FriendCode
	{
		get { return Get.m_friendCode; }
		set { Get.m_friendCode = value; }
	}

	public static bool FriendCodesEnabled
	{
		get { return Get.m_friendCodesEnabled; }
		set { Get.m_friendCodesEnabled = value; }
	}

	public static Hilldash2LoginManager LoginManager
	{
		get { return Get.m_loginManager; }
	}

	public static void FacebookLoginAndAssociate()
	{
		// Log into Facebook using the Platform SDK.
		LoginManager.Associate(ZalnoviaSocial.ESocialProvider.k_eFacebook, null);

		EventRouter.Global.RouteEvent(UIMainMenu.Events.FacebookPopupClosed);
	}

	/// <summary>
	/// List of active Particle Attractors in the level.
	/// </summary>
	List<ParticleAttractorTag> m_particleAttractorTags = new List<ParticleAttractorTag>();
	public static List<ParticleAttractorTag> ParticleAttractorTags
	{
		get { return Get.m_particleAttractorTags; }
	}

	/// <summary>
	/// Parses a response for user and server time.
	/// </summary>
	/// <param name="response">Response.</param>
	void ParseResponseForUserAndServerTime(IDictionary<string, object> response)
	{
		// Calculate server time (in UTC / GMT+0) from response. Response time is ISO 8601 ("2015-11-11T15:30:00+1900") format
		if (response.ContainsKey("serverTime"))
		{
			m_serverDateTimeReceived = Time.realtimeSinceStartup;
			m_latestServerDateTime = TimeUtils.ParseJavaScriptISODateTimeString(response["serverTime"] as string);
		}

		// Handle user profiles in responses.
		if (response.ContainsKey("user"))
		{
			EventRouter.Global.RouteEvent(GameEventCode.Network_ReceivedUserProfile, response["user"] as Dictionary<string, object>);
		}
	}

	void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
	{
		ParseResponseForUserAndServerTime(response);
		ZalnoviaAnalytics.Get.SetCrashlyticUserDetails(ZalnoviaBackend.Get.UserId, string.Empty, string.Empty);
	}

	void OnServerLoginSuccess(IDictionary<string, object> response)
	{
		ParseResponseForUserAndServerTime(response);
		ZalnoviaSaveManager<Save>.SavePendingServer();
		EventRouter.Global.RouteEvent(HighwayEventCode.GetState);
		ZalnoviaAnalytics.Get.SetCrashlyticUserDetails(ZalnoviaBackend.Get.UserId, string.Empty, string.Empty);
		EventRouter.Global.RouteEvent(GameEventCode.Network_BootSyncComplete);
	}

	void OnServerLoginFail()
	{
		EventRouter.Global.RouteEvent(GameEventCode.Network_BootSyncFailed);
	}

	public static bool NetworkRequest(string endPoint, IDictionary<string, object> payload,
		Action<IDictionary<string, object>> successAction = null, Action<int, string> failureAction = null,
		bool isQuietRequest = false, int maxRetries = 10)
	{
		if (ZalnoviaBackend.Get.IsLoggedIn)
		{
			if (!isQuietRequest)
			{
				EventRouter.Global.RouteEvent(GameEventCode.Network_RequestStarted, endPoint);
			}

			Action<IDictionary<string, object>> successWrapper = (IDictionary<string, object> response) =>
			{
				Get.ParseResponseForUserAndServerTime(response);
				if (successAction != null)
				{
					successAction(response);
				}
				if (!isQuietRequest)
				{
                    EventRouter.Global.RouteEvent(GameEventCode.Network_RequestSucceeded);
				}
			};

			Action<int, string> failureWrapper = (int statusCode, string message ) =>
			{
				if (failureAction != null)
				{
					failureAction(statusCode, message);
				}
				if (!isQuietRequest)
				{
					EventRouter.Global.RouteEvent(GameEventCode.Network_RequestFailed, statusCode, message);
				}
			};

			ZalnoviaBackend.Get.Execute(endPoint, payload, successWrapper, failureWrapper, maxRetries);

			return true;
		}
		else
		{
			Debug.LogError("Game:NetworkRequest - User is not currently logged in!");
			return false;
		}
	}

	/// <summary>
	/// Calculates the current server time in UTC (GMT+0) time.
	/// </summary>
	/// <returns>The current server time from that reported by the latest message from the server.</returns>
	DateTime CalculateServerTime()
	{
		DateTime dt;
		if (m_serverDateTimeReceived > -1.0)
		{
			double secondsSinceReceieved = Time.realtimeSinceStartup - m_serverDateTimeReceived;
			dt = m_latestServerDateTime + TimeSpan.FromSeconds(secondsSinceReceieved);
		}
		else
		{
			dt = DateTime.UtcNow;
		}
		return dt;
	}

	Dictionary<string, Texture2D> m_facebookProfilePics = new Dictionary<string, Texture2D> ();

#endregion


#region MONOBEHAVIOURS
	private void OnDebugPanelInitialized()
	{
		if ( ZalnoviaSingleton<DebugPanel>.Exists )
		{
			DebugPanel.RegisterSection("Trucks", 90, TruckLibrary.RenderDebug);
			DebugPanel.RegisterSection("Stages", 90, SetLibrary.RenderDebug);
			DebugPanel.RegisterSection("Highway to Wealth", 90, HighwayManager.RenderDebug);
			DebugPanel.RegisterSection("Daily Quests", 90, QuestManager.RenderDebug);
		}
	}

	private void OnPlatformInitialized()
	{
		ZalnoviaPlayerPrefs.RequestCloudPrefsInstance += OnRequestCloudPrefsInstance;

		//Get notified when ab test data has been received and apply the result
		ZalnoviaSingleton<ZalnoviaAnalytics>.Get.ABTestDataReceived += ApplyLatestABTestData;

		//handle support metadata
		ZalnoviaSingleton<ZalnoviaSupport>.Get.UpdateMetadata += OnUpdateSupportMetadata;
	}

	private void OnGameInitialized()
	{
	}

	private void OnGameStarted()
	{
		DebugMemoryInfo.m_bootTime = Time.realtimeSinceStartup;
	}

	void Awake()
	{
		EventRouter.Global.Subscribe( BootCodes.BOOT_DebugPanelInitialized, OnDebugPanelInitialized ).AddTo( this );
		EventRouter.Global.Subscribe( BootCodes.BOOT_PlatformInitialized, OnPlatformInitialized ).AddTo( this );
		EventRouter.Global.Subscribe( BootCodes.BOOT_GameInitialized, OnGameInitialized ).AddTo( this );
		EventRouter.Global.Subscribe( BootCodes.BOOT_GameStarted, OnGameStarted ).AddTo( this );

		LoginManager.AssociateSuccess += OnAssociateSuccess;

		LoginManager.ServerLoginSuccess += OnServerLoginSuccess;
		LoginManager.ServerLoginFail += OnServerLoginFail;

		if (!Application.isEditor)
		{
			m_trailerCaptureMode = false;
		}

		_Backend = new RestBackend();
	}

	public static bool CheckConnection( bool allowCancel, float timeout = 30.0f, System.Action onSuccess = null, System.Action onFailure = null )
	{
		bool result = false;

		// First, check the current Internet reachability.
		result = ZalnoviaCore.IsInternetAvailable();

		// Second, check connection to the Hilldash2 backend.
		result &= ZalnoviaBackend.Get.IsConnected;

		// Display popup if no connection.
		if (!result)
		{
			// Make sure any loading overlay is closed!
			UILoadingOverlay.Hide();

			// Toggle button layout based on allowCancel flag.
			UINoNetworkPopup.Data data = new UINoNetworkPopup.Data(LocalisationKeys.None, LocalisationKeys.None, onSuccess, onFailure);
			data.SetOneButton(!allowCancel);
            data.SetTimeout(timeout);
			
			if (allowCancel)
			{
				bool isInMultiplayer = MultiplayerManager.IsInMultiplayer;
				bool isInChallenge   = MultiplayerManager.IsInChallenge;
				LocalisationKeys cancelText = isInMultiplayer && !isInChallenge ? LocalisationKeys.Menu_Mission_Confirm : LocalisationKeys.GarageMenuGo;
				data.SetCancelText(cancelText);
			}
			
			ZalnoviaScreenManager.OpenPopup(PopupNames.Popup_NoNetwork, data);
		}

		return result;
	}

	private void Start()
	{
		DontDestroyOnLoad(this);

		bool doesRequireCoppaCompliance = m_player.IsChild;

		var taskQueue = new DelayableScheduler.TaskQueue();

		taskQueue.AppendTask( () =>
		{
			Application.backgroundLoadingPriority = ThreadPriority.High;
		} );

		#region UI
		m_screenManager = m_zalnoviaUI.GetComponentInChildren< ZalnoviaScreenManager >();
		taskQueue.AppendTasks( m_screenManager.CreatePreloadTasks() );
		#endregion

		// Create/start Platform Tasks (Initialization)
		taskQueue.AppendTasks(_Platform.CreateInitializationTasks(doesRequireCoppaCompliance));

		// Create Backend Tasks (Initialization)
		taskQueue.AppendTask( Observable.NextFrame() );
		if (_Backend != null)
		{
			taskQueue.AppendTasks(_Backend.CreateInitializationTasks(doesRequireCoppaCompliance));
		}

		taskQueue.AppendTask( () =>
		{
			EventRouter.Global.RoutePersistentEvent( BootCodes.BOOT_PlatformInitialized );
		} );

		taskQueue.AppendTask( () =>
		{
			ZalnoviaText.SetLocalisationSystem( Localise, LocaliseKeyExists );
		}, "SetLocalisationSystem" );

		#region GamePad Controller
		taskQueue.AppendTask( () =>
		{
			if ( m_gameController == null )
			{
				m_gameController = new GameObject().AddComponent<GamepadController>();
				m_gameController.transform.parent = transform;
			}
		}, "Set GamepadController" );
		#endregion
		
		#region Manager Initialization
		taskQueue.AppendTask( () =>
		{
			InitSpriteManager();
		}, "InitSpriteManager" );
		taskQueue.AppendTask( () =>
		{
			TruckLibrary.Init();
		}, "TruckLibraryInit" );
		taskQueue.AppendTask( () =>
		{
			SetLibrary.Init();
		}, "SetLibraryInit" );
		taskQueue.AppendTask( () =>
		{
			MultiplayerManager.Init();
		}, "MultiplayerManagerInit" );

		taskQueue.AppendTask( () =>
		{
			//Set the quality level based on the power of this particular device, from a range of 0 (minimum) to 2 (maximum)
			//We then minus one so we are ready for clamping
			//We clamp the result as the power index can give us values below the minimum (standard) quality and above the maximum
			QualitySettings.SetQualityLevel( Mathf.Clamp( ZalnoviaCore.GetDevicePowerIndex() - 1, 0, 2 ) );
		} );

		taskQueue.AppendTask( () =>
		{
			// Add all currencies.
			foreach(var truck in TruckLibrary.Trucks)
			{
				Currency.AddCurrency( truck.CurrencyName );
			}
		}, "Add Currencies" );
		

		taskQueue.AppendTask( () =>
		{
			EventRouter.Global.RoutePersistentEvent( BootCodes.BOOT_GameInitialized );
		} );

		taskQueue.AppendTask( () =>
		{
			ZalnoviaAnalytics.StartSession();
			
			if (!ZalnoviaCore.IsDeviceTV())
			{
				ZalnoviaAnalytics.DisplayNotifications(ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
			}
		}, "Start Analytics" );
		#endregion

		//Add leaderboards
		taskQueue.AppendTask( () =>
		{
			var stages = m_setLibrary.Stages;
			for(int i = 0; i < stages.Count; ++i)
			{
				ZalnoviaSocial.Get.AddLeaderboard(stages[i].m_leaderboardName, UserScope.Global, TimeScope.AllTime, 1, 10, ZalnoviaSocial.EScoreFormatType.k_eElapsedTimeHun, ZalnoviaSocial.EScoreSortOrder.k_eLowToHigh, ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
			}
		}, "AddLeaderboards" );

		// Preload save data
		// this is required to force the save to create NOW, and thus preserve its serialisation order ahead of all other json data
		// otherwise there's a risk that the save data will jump around and make the save data non-deterministic
		taskQueue.AppendTask( () =>
		{
			var carCount = TruckLibrary.NumOwnedVehicles;

			// Update the native iOS and Android, so the input field on the login dialog is pre-populated
			ZalnoviaPlayerPrefs.SetInt( "NumCarsOwned", carCount, true );

			var save = ZalnoviaSaveManager< Save >.Current;
			if ( save.m_onboardingStep == OnBoardingStep.NotStarted )
			{
				var isIntroCohort = Player.IsInIntroLevelCohort;
				save.m_onboardingStep = isIntroCohort ? OnBoardingStep.Intro : OnBoardingStep.Skipped;
				if ( !isIntroCohort )
				{
					TruckLibrary.GetTruck( "Micro" ).Unlock( true );
				}
			}
		} );

		//Load truck before loading level, as loading the truck takes longer
		taskQueue.AppendTask( () =>
		{
			var save = ZalnoviaSaveManager<Save>.Current;
			if ( save.m_onboardingStep == OnBoardingStep.Intro )
			{
				Player.LoadTruck( "Supercar", true );
			}
			else
			if ( m_level == null && Player.LoadedTruck == null )
			{
				Player.LoadLastLoadedTruck();
			}
		}, "Loading Truck" );

		taskQueue.AppendTask( () =>
		{
			var save = ZalnoviaSaveManager< Save >.Current;
			DelayableScheduler.TaskQueue loadStageTaskQueue = null;
			if ( save.m_onboardingStep == OnBoardingStep.Intro )
			{
				loadStageTaskQueue = CreateLoadStageTasks( m_introStage, saveAsLastLoadedStage: false, forceLoad: false );
			}
			else if ( m_level == null )
			{
				loadStageTaskQueue = CreateLoadStageTasks( LastLoadedStage, saveAsLastLoadedStage: false, forceLoad: false );
			}
			loadStageTaskQueue.ExecuteNow();
		}, "Loading Level" );

		//Wait for any Screens that need to execute first
		taskQueue.AppendTask( new WaitUntil( () => { return !GestureController.WaitingForScreens; } ).ToObservable(), "!GestureController.WaitingForScreens" );

		taskQueue.AppendTask( () =>
		{
			//Kick off cross promo request 
			StartCoroutine(SendCrossPromoRequest());
		}, "CrossPromo" );

		taskQueue.AppendTask( () =>
		{
			//gui was disabled in the editor to avoid execution issues
			m_zalnoviaUI.SetActive(true);

			//Show Facebook login on first launch and periodically after
			bool shouldShowFacebookPopup =  !LoginManager.IsAssociated(ZalnoviaSocial.ESocialProvider.k_eFacebook) &&  ZalnoviaSingleton<AnalyticsCollector>.Get.NumSessions % k_numSessionsBetweenFacebookPrompts == 1;

			var save = ZalnoviaSaveManager< Save >.Current;

			// Do we have a new truck waiting unlock?
			if(TruckLibrary.GetPendingTruckUnlock() != null)
			{
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
			}
			else
			{
				// Show a race menu on the first play
				if ( (int)save.m_onboardingStep < (int)OnBoardingStep.Complete )
				{
					EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
				}
				else
				{
					UIMainMenu.Data data = new UIMainMenu.Data(shouldShowFacebookPopup);
					EventPayloadGoToScreen payload = new EventPayloadGoToScreen(ScreenNames.MainScreen, data, true);
					EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.GoToScreen, payload );
				}
			}

			if (shouldShowFacebookPopup)
			{
				ZalnoviaScreenManager.OpenPopup(PopupNames.Facebook_Popup, new UIConfirmPopup.Data(null, null, OnFacebookLoginCancelled, OnFacebookLoginCancelled));
			}
		}, "Acivate UI" );

		// Wait for the GestureController to release the lock before proceeding
		taskQueue.AppendTask( new WaitUntil( () => { return !GestureController.WaitingForScreens; } ).ToObservable(), "!GestureController.WaitingForScreens" );

		taskQueue.AppendTask( () =>
		{
			m_friendCodesEnabled = true;
		}, "m_friendCodesEnabled = true" );

		// Create/start Backend Tasks (Start)
		if (_Backend != null)
		{
			taskQueue.AppendTasks(_Backend.CreateStartTasks(), "StartBackend");
		}
		
		// Any custom tasks to cleanup, etc etc
		taskQueue.AppendTask( () =>
		{
			Application.backgroundLoadingPriority = ThreadPriority.Normal;
		}, "Set normal ThreadPriority" );

		taskQueue.AppendTask( () =>
		{
			//lock the fps to 30 to avoid heat and drain on device
			Application.targetFrameRate = 30;
		}, "Framerate 30" );

		taskQueue.AppendTask( () =>
		{
			if (QualitySettings.vSyncCount != 0)
			{
				QualitySettings.vSyncCount = 2;
			}
		} , "vSyncCount = 2");

		// Record how many tasks the boot took, for the splash screen progress.
		taskQueue.AppendTask( () =>
		{
			m_splashScreenHelpData.AssumedBootTaskCount = DelayableScheduler.Global.TotalTasksProcessed;
		}, "GameStarted" );

		taskQueue.AppendTask( () =>
		{
			EventRouter.Global.RoutePersistentEvent( BootCodes.BOOT_GameStarted );
		}, "GameStarted" );
		
		// Fire off boot procedure
		taskQueue.QueueExecution();
	}

	private IEnumerator SendCrossPromoRequest()
	{
		var request = new CrossPromoRequest(ElteRex.PromotionContext.Button, "InboxMessage");
		yield return request.IsRequestComplete();
		InboxCrossPromotion = request;
		if (request.HasCampaign)
		{
			EventRouter.Global.RouteEvent(UIEventCode.NewMessageAvailable, InboxMessageType.CrossPromo);
		}
	}
#endregion

#region Level Load/Management

	public IEnumerator LoadEnvironmentAsync()
	{
		AsyncOperation op = SceneManager.LoadSceneAsync("Environment");

		// Wait until the async operation has completed.
		yield return new WaitUntil(() => { return op.isDone; });

	}

	public IEnumerator LoadLevelAsync()
	{
		// Do async load.
		yield return StartCoroutine(ResourceManager.LoadResourceAsync<Level>(m_levelToLoad,
			false,
			resource => 
			{
				if(resource == null)
				{
					ZalnoviaCore.LogError("Failed to load level: " + m_levelToLoad);
				}
				m_level = Instantiate(resource);
			}));
	}

	/// <summary>
	/// Load the currently selected stage. See Game.SelectedStage.
	/// </summary>
	/// <param name="saveAsLastLoadedStage"></param>
	/// <param name="forceLoad"></param>
	public void LoadSelectedStage( bool saveAsLastLoadedStage = true, bool forceLoad = false )
	{
		LoadStage( m_selectedStageInfo, saveAsLastLoadedStage, forceLoad );
	}

	public void LoadIntroStage()
	{
		Player.LoadTruck("Supercar", true);
		LoadStage(m_introStage, saveAsLastLoadedStage: false, forceLoad: false);
	}

	public void LoadStage( StageInfo stageInfo, bool saveAsLastLoadedStage = true, bool forceLoad = false )
	{
		CreateLoadStageTasks( stageInfo, saveAsLastLoadedStage, forceLoad )
			.QueueExecution();
	}
	
	protected DelayableScheduler.TaskQueue CreateLoadStageTasks( StageInfo stageInfo, bool saveAsLastLoadedStage = true, bool forceLoad = false )
	{
		var taskQueue = new DelayableScheduler.TaskQueue();

		if ( forceLoad || stageInfo != m_loadedStageInfo )
		{
			taskQueue.AppendTask( () =>
			{
				if ( !stageInfo.Initialized )
				{
					Debug.LogError( "[Game/StageInfo] Error: StageInfo does not appear to be initialied!  Doublecheck SetLibrary" );
					stageInfo.Init( 0 );
				}
			} );

			taskQueue.AppendTask( () =>
			{
				m_loadedStageInfo = stageInfo;
			} );

            taskQueue.AppendTask(() =>
			{
				// Unload existing resources first
				SceneManager.LoadScene("Environment");
			});
            
			taskQueue.AppendTask( () =>
			{
				m_levelToLoad = stageInfo.m_levelName;
				m_saveAsLastLoadedStage = saveAsLastLoadedStage;
				m_level = null;
			} );
            
			taskQueue.AppendTask( UniRx.Observable.FromCoroutine( LoadLevelAsync ) );
            
			taskQueue.AppendTask( () =>
			{
				m_level.StageInfo = m_loadedStageInfo;

				if ( m_saveAsLastLoadedStage )
				{
					LastLoadedStage = m_loadedStageInfo;
				}
				m_levelToLoad = null;
				SelectedStage = m_loadedStageInfo;

				var originalGameCamera = Resources.Load<GameObject>( "MainCamera" );
				Instantiate( originalGameCamera );
			} );

			taskQueue.AppendTask( () =>
			{
				m_level.CreateInitializeTasks().ExecuteNow();
			} );
			taskQueue.AppendTask( () =>
			{
				m_level.CreateStartTasks().ExecuteNow();
			} );

			taskQueue.AppendTask( () =>
			{
				if ( OnLevelLoaded != null )
				{
					OnLevelLoaded(true);
				}
				Truck loadedTruck = m_player.LoadedTruck;
				loadedTruck.UpdatePerTruckValues();
			} );
		}
		else
		{
			taskQueue.AppendTask( () =>
			{
				if ( OnLevelLoaded != null )
				{
					OnLevelLoaded(false);
				}
				var loadedTruck = m_player.LoadedTruck;
				loadedTruck.UpdatePerTruckValues();
			} );
		}

		taskQueue.AppendTask( () =>
		{
			Player.SelectedStage = stageInfo;
		} );

		return taskQueue;
	}

    public void SetLastLoadedStage( StageInfo stageInfo )
	{
		LastLoadedStage = stageInfo;
	}

	public StageInfo LastLoadedStage
	{
		get
		{
			return m_setLibrary.FindStageByName(ZalnoviaPlayerPrefs.GetString("LastLoadedStage", SetLibrary.Stages[0].m_name, true));
		}
		set
		{
			if ( value != null )
			{
				//set this a default so that if local data is corrupted at least one boot the user will return to this place
				ZalnoviaPlayerPrefs.SetString("LastLoadedStage", value.m_name, true);
			}
		}
	}

    /// <summary>
    /// Given a path to a 3DSceneBlueprint it returns a fallback blueprint in case the environment type doesn't exist
    /// </summary>
    /// <param name="path">The path to the original level</param>
    /// <param name="getDefault">If true it will ignore the environment attribute of the path and return the default environment</param>
    /// <returns></returns>
    public static string GetFallbackPath(string path, bool getDefault = false)
    {
        string fallback = path;
        if (!getDefault)
        { 
            if (fallback.StartsWith("TropicalNight"))
                fallback = "Tropical" + fallback.Remove(0, 13);
            else if (fallback.StartsWith("CanyonNight"))
                fallback = "Canyon" + fallback.Remove(0, 11);
            else if (fallback.StartsWith("SnowNight"))
                fallback = "Snow" + fallback.Remove(0, 9);
            else if (fallback.StartsWith("TropicalSunset"))
                fallback = "Tropical" + fallback.Remove(0, 14);
            else if (fallback.StartsWith("SnowSunset"))
                fallback = "Snow" + fallback.Remove(0, 10);
        }
        else
        {
            //get the name of the default environment
            string environment = Level.EnvironmentType.Tropical.ToString();

            if (fallback.StartsWith("TropicalNight"))
                fallback = environment + fallback.Remove(0, 13);
            else if (fallback.StartsWith("CanyonNight"))
                fallback = environment + fallback.Remove(0, 11);
            else if (fallback.StartsWith("SnowNight"))
                fallback = environment + fallback.Remove(0, 9);
            else if (fallback.StartsWith("TropicalSunset"))
                fallback = environment + fallback.Remove(0, 14);
            else if (fallback.StartsWith("Tropical"))
                fallback = environment + fallback.Remove(0, 8);
            else if (fallback.StartsWith("Canyon"))
                fallback = environment + fallback.Remove(0, 6);
            else if (fallback.StartsWith("SnowSunset"))
                fallback = environment + fallback.Remove(0, 10);
            else if (fallback.StartsWith("Snow"))
                fallback = environment + fallback.Remove(0, 4);
        }

        return fallback;
    }
#endregion

#region Time Management

	public static void Pause()
	{
		Game.MenuAudioSnapshot.TransitionTo(0.0f);
		Time.timeScale = 0.0f;
	}

	public static void Unpause()
	{
		Time.timeScale = 1.0f;
		Game.InGameAudioSnapshot.TransitionTo(0.1f);
	}

#endregion

#region Cross Promotion
	public void AddXPromoEvent(string eventName)
	{
		if (m_xpromoEvents == null)
		{
			m_xpromoEvents = new List<string> (1);
		}

		if (m_xpromoEvents.Contains (eventName) == false)
		{
			m_xpromoEvents.Add (eventName);
		}
	}

	public void RemoveXPromoEvent(string eventName)
	{
		m_xpromoEvents.Remove (eventName);
	}

	public bool HasXPromoEvent(string eventName)
	{
		return m_xpromoEvents != null && m_xpromoEvents.Contains (eventName);
	}

	public bool XPromoEventsReceived
	{
		get{ return m_xpromoEvents != null; }
	}

#endregion

#region Sprite Manager
	public static Sprite GetTruckSprite(string spriteName)
	{
		if (Get.m_spriteManager.ContainsKey(spriteName))
		{
			return Get.m_spriteManager[spriteName];
		}
		return null;
	}

	private void InitSpriteManager()
	{
		if (m_spriteManager == null)
		{
			m_spriteManager = new Dictionary<string, Sprite>();
		}
		foreach (Sprite sprite in Get.m_allTruckSprites)
		{
			if (!m_spriteManager.ContainsKey(sprite.name))
			{
				m_spriteManager.Add(sprite.name, sprite);
			}
		}
	}
#endregion

#region Facebook
	private void OnFacebookLoginCancelled()
	{
		EventRouter.Global.RouteEvent(UIMainMenu.Events.FacebookPopupClosed);
	}

	private string GetFacebookPicPath(string fbid)
	{
		string directory = DataPath + "FacebookPics/";
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}
		return directory + fbid + ".png";
	}

	/// <summary>
	/// Gets a Facebook profile picture, from memory, the local file cache (refreshed when older than a day) or the social service.
	/// </summary>
	public void GetFacebookProfilePic(string fbid, Action<Texture2D> facebookProfilePicAction)
	{
		if (string.IsNullOrEmpty(fbid))
		{
			return;
		}

		if (m_facebookProfilePics.ContainsKey(fbid))
		{
			StartCoroutine(WaitForFacebookProfilePic(fbid, facebookProfilePicAction));
			return;
		}

		m_facebookProfilePics.Add(fbid, null);

		bool needsFetch = true;
		string fileName = GetFacebookPicPath(fbid);
		Texture2D cachedTex = null;
		if (File.Exists(fileName))
		{
			cachedTex = new Texture2D(2, 2);
			cachedTex.LoadImage(File.ReadAllBytes(fileName));
			m_facebookProfilePics[fbid] = cachedTex;
			needsFetch = (DateTime.UtcNow - File.GetLastWriteTimeUtc(fileName)).TotalDays > 1.0;
			if (!needsFetch && facebookProfilePicAction != null)
			{
				facebookProfilePicAction(cachedTex);
			}
		}

		if (needsFetch)
		{
			ZalnoviaSocial.Get.FetchFacebookProfilePic(fbid, (Texture2D tex) =>
			{
				if (tex != null)
				{
					m_facebookProfilePics[fbid] = tex;
					File.WriteAllBytes(fileName, tex.EncodeToPNG());
				}
				else
				{
					tex = cachedTex;
					if (tex == null)
					{
						m_facebookProfilePics.Remove(fbid);
					}
				}
				if (facebookProfilePicAction != null)
				{
					facebookProfilePicAction(tex);
				}
			});
		}
	}

	private IEnumerator WaitForFacebookProfilePic(string fbid, Action<Texture2D> facebookProfilePicAction)
	{
		while (m_facebookProfilePics.ContainsKey(fbid) && m_facebookProfilePics[fbid] == null)
		{
			yield return null;
		}

		if (facebookProfilePicAction != null)
		{
			facebookProfilePicAction(m_facebookProfilePics.ContainsKey(fbid) ? m_facebookProfilePics[fbid] : null);
		}
	}
#endregion

	public bool CheckBonus()
	{	    
	    if (m_goldBonus != 0 && m_bonusEnabled && m_currency.GetBalance("Premium") == 0 && DateTime.Now < k_bonusEndDate)
	    {
        string text = String.Format(ZalnoviaCore.Localise("BONUS_MESSAGE"), m_goldBonus);
        ZalnoviaCore.ShowSystemDialog(ZalnoviaCore.Localise("GIFT_TITLE"), text, Localise("BUTTON_COLLECT"), null, (b) =>            
        {
            m_currency.AddToBalance(new Currency.Amount("Premium", m_goldBonus), false, false);
            var analyticsDictionary = new Dictionary<string, string>(1);
            analyticsDictionary.Add("Amount", m_goldBonus.ToString());
            ZalnoviaAnalytics.Log("PremiumAward", analyticsDictionary, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
            m_bonusEnabled = false;
            m_goldBonus = 0;
            ZalnoviaPlayerPrefs.SetInt("StoreEnabled", 0, true);
            return;
        });
        return true;
	    }
	    return false;
	}

	void OnRequestCloudPrefsInstance()
	{
		if (m_verbose) Debug.Log("Game: cloud prefs instance requested, sending " + m_cloudProfileManager);
		ZalnoviaPlayerPrefs.SetCloudPrefsInstance(m_cloudProfileManager);
	}

	/// <summary>
	/// redirects a Localise request to the platform
	/// </summary>
	public static string Localise(string key)
	{
		return ZalnoviaCore.Localise(key);
	}

	/// <summary>
	/// redirects a LocaliseKeyExists request to the platform
	/// </summary>
	public static bool LocaliseKeyExists(string key)
	{
		return ZalnoviaCore.LocaliseKeyExists(key);
	}

	public int GetUserVIPCategory()
	{
		for (int i = m_vipCategories.Length - 1; i >= 0; --i)
		{
			if (ZalnoviaSingleton<AnalyticsCollector>.Get.CashSpent >= m_vipCategories[i])
			{
				return i + 1;
			}
		}
		return 0;
	}

	void OnUpdateSupportMetadata(Dictionary<string, object> metadata, List<string> tags)
	{
		AnalyticsCollector analyticsCollector = ZalnoviaSingleton<AnalyticsCollector>.Get;

		if (analyticsCollector != null)
		{
			analyticsCollector.GetSupportUserProperties(metadata);

			int userVipCategory = GetUserVIPCategory();

			if (userVipCategory > 0)
			{
				tags.Add("vip" + userVipCategory);
			}		
		}

		if ( ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook) == true )
		{
			tags.Add("facebook");
			
			if ( ZalnoviaPlayerPrefs.GetInt(k_hasLoggedIntoFB, 0, true) == 1 )
				tags.Add("hasusedfacebookbefore");
		}

		if (Player != null && Player.IsChild)
		{
			tags.Add("child");
		}

		if ( m_iapManager != null && m_iapManager.IsPayingCustomer )
		{
			tags.Add("spender");
		}
	}

	public void ApplyLatestABTestData()
	{
		ZalnoviaCore.Log("Game: applying latest AB test data");
		
		#region Hidden ABTests
		m_player.ApplyLatestABTestData();
		m_setLibrary.ApplyLatestABTestData();
		m_highwayManager.ApplyLatestABTestData();
		m_questManager.ApplyLatestABTestData();
		#endregion
		m_xpromoEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("XPromoEnabled", true, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_numSessionsBeforeFirstInterstitial = ZalnoviaAnalytics.GetABTestAttributeInt("SessionsBeforeFirstAd", m_numSessionsBeforeFirstInterstitial, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_numInterstitialsPerMessage = ZalnoviaAnalytics.GetABTestAttributeInt("AdsPerPurchaseMessage", m_numInterstitialsPerMessage, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_friendCodesEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("EnableFriendCodes", m_friendCodesEnabled, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_bonusEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("StoreEnabled", true, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
		m_bonusEnabled = m_bonusEnabled && ZalnoviaPlayerPrefs.GetInt("StoreEnabled", 1, true) == 1;

		for (int i = 0; i < m_vipCategories.Length; ++i)
		{
			m_vipCategories[i] = ZalnoviaAnalytics.GetABTestAttributeInt("VIP" + (i+1) + "_USDSpend", m_vipCategories[i], ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		}
	}

	int m_numSessionsBeforeFirstInterstitial = 3;

	int m_numInterstitialsPerMessage = 10;

	private void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			ZalnoviaSaveManager<Save>.SaveLocal();
		}
		if(paused == false && m_loginManager.HasSynced == true && m_lastTimeServerTriedSync.AddSeconds(30.0) < DateTime.UtcNow)
		{
			m_lastTimeServerTriedSync = DateTime.UtcNow;
			
			string sink = "api/user/timesync";
			Action<IDictionary<string, object>> success = (IDictionary<string, object> response) =>
			{
				ParseResponseForUserAndServerTime(response);
			};
			var failure = new Action<int, string>((int error, string errorResponse)=>{ Debug.LogError("Error removing vehicle cooldown on server " + error + ": " + errorResponse);});
			
			NetworkRequest(sink, null, success, failure, true, 10);
		}
	}

	private void OnApplicationQuit()
	{
		ZalnoviaSaveManager<Save>.SaveLocal();
	}

#region Boot Platform / Backend
	[Serializable]
	private abstract class Backend
	{
		protected bool _DoesRequireCoppaCompliance;

		protected virtual void Create_ZalnoviaBackend()
		{
		}

		protected virtual void Start_ZalnoviaBackend()
		{
		}

		public System.Action[] CreateInitializationTasks(bool doesRequireCoppaCompliance)
		{
			_DoesRequireCoppaCompliance = doesRequireCoppaCompliance;
			System.Action[] tasks = new System.Action[] { Create_ZalnoviaBackend };
			return tasks;
		}

		public System.Action[] CreateStartTasks()
		{
			System.Action[] tasks = new System.Action[] { Start_ZalnoviaBackend };
			return tasks;
		}
	}

	[Serializable]
	private sealed class GameSparksBackend : Backend
	{
	}

	[Serializable]
	private sealed class Platform
	{
		private bool _DoesRequireCoppaCompliance;

		private void Create_ZalnoviaCore()
		{
			ZalnoviaSingleton<ZalnoviaCore>.Create();
		}

		private void Create_ZalnoviaPlayerPrefs()
		{
			ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Create();
		}

		private void Create_ZalnoviaNotifications()
		{
			ZalnoviaSingleton<ZalnoviaNotifications>.Create();
		}

		private void Create_ZalnoviaStore()
		{
			ZalnoviaSingleton<ZalnoviaStore>.Create();
			ZalnoviaSingleton<ZalnoviaBackend>.Create();
		}

		private void Create_ZalnoviaAds()
		{
			if (!ZalnoviaCore.IsDeviceTV())
			{
				ZalnoviaSingleton<ZalnoviaAds>.Create();
			}
			else
			{
				ZalnoviaSingleton<ZalnoviaAds>.LazyCreate = false;
			}
		}

		private void Create_ZalnoviaAnalytics()
		{
			ZalnoviaSingleton<ZalnoviaAnalytics>.Create();
			if (!_DoesRequireCoppaCompliance)
			{
				ZalnoviaSingleton<ZalnoviaAnalytics>.Get.InitAttribution();
			}
		}

		private void Create_ZalnoviaSupport()
		{
			ZalnoviaSingleton<ZalnoviaSupport>.Create();
		}

		private void Create_ZalnoviaSocial()
		{
			ZalnoviaSingleton<ZalnoviaSocial>.Create();
			if (!_DoesRequireCoppaCompliance)
			{
				ZalnoviaSocial.Get.Init();
			}
		}

		private void Create_ZalnoviaAppium()
		{
			ZalnoviaSingleton<ZalnoviaAppium>.Create();
		}

		private void Create_SaveSystem()
		{
			ZalnoviaSaveManager<Save>.Create<SaveManager>();
			if (!ZalnoviaSaveManager<Save>.HasSave(k_saveName) || !ZalnoviaSaveManager<Save>.LoadlLocal(k_saveName))
			{
				ZalnoviaSaveManager<Save>.ResetLocal(k_saveName);
			}
		}

		private void Create_ZalnoviaPromo()
		{
			ZalnoviaSingleton<ZalnoviaPromo>.Create();
			ElteRex.ElteRexs.InitCrossPromo(ZalnoviaSingleton<ZalnoviaPromo>.Get);
		}

		/// <summary>
		/// Handles developer command line switches (reset, skip tutorial, language, unlock all).
		/// </summary>
		private void ProcessCommandLineArgs()
		{
			string[] args = ZalnoviaCore.GetCommandLineArgs();
			ZalnoviaCore.Log("HD2: " + (args != null ? args.Length : 0) + " args passed in.");
			if (args == null)
			{
				return;
			}

			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				ZalnoviaCore.Log("HD2: arg = " + arg);
				if (arg == "-reset")
				{
					ZalnoviaSaveManager<Save>.ResetLocal(k_saveName);
					ZalnoviaPlayerPrefs.DeleteAll(true);
					PlayerPrefs.DeleteAll();
				}
				else if (arg == "-skiptutorial")
				{
					Save save = ZalnoviaSaveManager<Save>.Current;
					if (save != null)
					{
						save.m_onboardingStep = OnBoardingStep.Complete;
						Truck.SaveData truckData = ZalnoviaSaveManager<Save>.Current.GetDataForTruck(VehicleType.Micro);
						if (truckData != null)
						{
							truckData.m_isUnlocked = true;
						}
						ZalnoviaSaveManager<Save>.Current.m_multiplayerSave.m_tutorialShown = true;
						ZalnoviaCore.Log("HD2: tutorial skipped.");
					}
				}
				else if (arg == "-language")
				{
					string language = args[++i];
					Language.SwitchLanguage(language);
				}
				else if (arg == "-unlockAll")
				{
					foreach (Truck truck in Game.TruckLibrary.Trucks)
					{
						ZalnoviaSaveManager<Save>.Current.GetDataForTruck(truck.Type).m_isUnlocked = true;
					}
					foreach (SetLibrary.Set set in Game.SetLibrary.Sets)
					{
						foreach (StageInfo stage in set.m_stages)
						{
							ZalnoviaSaveManager<Save>.Current.GetDataForStage(stage.m_id).m_isUnlocked = true;
						}
					}
				}
			}
		}

		public System.Action[] CreateInitializationTasks(bool doesRequireCoppaCompliance)
		{
			_DoesRequireCoppaCompliance = doesRequireCoppaCompliance;
			System.Action[] tasks = new System.Action[]
			{
				Create_ZalnoviaCore,
				Create_ZalnoviaPlayerPrefs,
				Create_ZalnoviaNotifications,
				Create_ZalnoviaPromo,
				Create_ZalnoviaStore,
				Create_ZalnoviaAds,
				Create_ZalnoviaAnalytics,
				Create_ZalnoviaSupport,
				Create_ZalnoviaSocial,
				Create_SaveSystem,
				ProcessCommandLineArgs
			};
			return tasks;
		}
	}

	[Serializable]
	private sealed class RestBackend : Backend
	{
		private LoginManager m_loginManager;

		protected override void Create_ZalnoviaBackend()
		{
			m_loginManager = UnityEngine.Object.FindObjectOfType<Hilldash2LoginManager>();
		}

		protected override void Start_ZalnoviaBackend()
		{
			if (m_loginManager != null)
			{
				m_loginManager.StartLogin();
			}
		}
	}

	private enum LoginMethod
	{
		None = 0,
		DeviceID = 1,
		Facebook = 2,
		GameCenter = 3,
		Google = 4,
		Credentials = 5,
	}
#endregion

#region Level Environment
	private GameObject m_lightingInstance;
	private PhysicsMaterial2D[] m_hillPhysicsMaterials;
	private AnimationCurve m_equaliseCurve;

	/// <summary>
	/// The ground's physics material for each LevelSection.SurfaceType, loaded by SetupPhysicsMaterial.
	/// </summary>
	public static PhysicsMaterial2D[] HillPhysicsMaterials
	{
		get { return Get.m_hillPhysicsMaterials; }
	}

	/// <summary>
	/// Replaces the lighting with the environment's ("<environment>Lighting", else its fallbacks).
	/// </summary>
	public static void SetupLighting(Level.EnvironmentType environmentType)
	{
		string path = environmentType + "Lighting";
		if (Get.m_lightingInstance != null)
		{
			Destroy(Get.m_lightingInstance);
		}
		GameObject lighting = ResourceManager.LoadResource<GameObject>(path, false, GetFallbackPath(path, false), GetFallbackPath(path, true));
		if (lighting != null)
		{
			Get.m_lightingInstance = Instantiate(lighting);
			Get.m_lightingInstance.tag = "LevelAsset";
		}
	}

	/// <summary>
	/// Samples the loaded level's ground, section by section, into one curve of height along x.
	/// </summary>
	public static void CalculateEqualiseCurves()
	{
		AnimationCurve curve = new AnimationCurve();
		foreach (LevelSection section in Level.LevelSections)
		{
			foreach (Vector2 point in section.EdgePoints)
			{
				curve.AddKey(point.x, point.y);
			}
		}
		Get.m_equaliseCurve = curve;
	}

	/// <summary>
	/// Loads the environment's physics material of each surface type ("<environment>Physics<Surface>",
	/// else its fallbacks).
	/// </summary>
	public static void SetupPhysicsMaterial(Level.EnvironmentType environmentType)
	{
		string[] surfaces = Enum.GetNames(typeof(LevelSection.SurfaceType));
		Get.m_hillPhysicsMaterials = new PhysicsMaterial2D[surfaces.Length];
		for (int i = 0; i < surfaces.Length; ++i)
		{
			string path = environmentType + "Physics" + surfaces[i];
			Get.m_hillPhysicsMaterials[i] = ResourceManager.LoadResource<PhysicsMaterial2D>(path, false, GetFallbackPath(path, false), GetFallbackPath(path, true));
		}
	}

	/// <summary>
	/// The object with the tag, else the object with the name.
	/// </summary>
	public static GameObject FindGameObjectWithTagOrName(string tagOrName)
	{
		GameObject found = GameObject.FindGameObjectWithTag(tagOrName);
		return found != null ? found : GameObject.Find(tagOrName);
	}
#endregion
}
