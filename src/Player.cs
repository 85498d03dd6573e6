using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player: the truck that is loaded, the one previewed in the garage and the last unlocked one chosen, the stage
/// selected, the onboarding and A/B cohorts, the flags of the profile that the server sends, friends, the player's
/// stunt tracker and offers (components that the boot object holds beside this one), its recording manager, and the
/// parts of the player (PlayerComponent: the player level, the collections) on its object, loaded at boot.
/// </summary>
public class Player : MonoBehaviour
{
	#region Types
	/// <summary>
	/// Why a truck's race ended early; None while it is alive.
	/// </summary>
	public enum CauseOfDeath
	{
		None,
		Exploded,
		Fell,
		Mascot,
		NoFuel,
		Restart,
		Quit
	}

	/// <summary>
	/// The flags of the user profile that the server sends ("flags", a bit mask).
	/// </summary>
	[Flags]
	public enum ProfileFlags
	{
		None = 0,
		Spender = (1 << 0),
		ClaimedFreeH2WRetry = (1 << 1)
	}
	#endregion

	#region Constants
	private const string k_lastLoadedTruckKey = "LastLoadedTruck";
	private const string k_isChildKey = "IsChild";
	private const string k_numFriendsKey = "NumFriends";
	private const string k_friendAliasPrefix = "FriendAlias_";
	private const string k_stuntChestNumberKey = "StuntChestNumber";
	private const string k_w2UpgradeCooldownKey = "W2UpgradeCooldownTime";
	private const string k_askedForReviewKey = "AskedForReview";
	#endregion

	#region Serialized
	[SerializeField] private StuntTracker m_stuntTracker = null;
	[SerializeField] private PlayerOffers m_playerOffers = null;

	/// <summary>
	/// The unit shown after a distance, which the game measures in metres.
	/// </summary>
	[SerializeField] private string m_distanceCharacter = "m";

	/// <summary>
	/// The store page that a player who agrees to review is sent to.
	/// </summary>
	[SerializeField] private string m_reviewUrl = string.Empty;

	// The A/B cohorts, as the analytics service answers them (these values when it has none).
	[SerializeField] private bool m_isInIntroLevelCohort = false;
	[SerializeField] private bool m_isInCombinedPedalTutorialCohort = false;
	[SerializeField] private bool m_isTurboEnabled = true;
	[SerializeField] private bool m_magnetAvailable = true;
	#endregion

	private RecordingManager m_recordingManager = null;
	private Truck m_loadedTruck = null;
	private Truck m_lastPreviewedTruck = null;
	private Truck m_lastValidSelectedTruck = null;
	private ProfileFlags m_profileFlags = ProfileFlags.None;

	void Awake()
	{
		m_recordingManager = new RecordingManager();
		EventRouter.Global.Subscribe(GameEventCode.Network_ReceivedUserProfile, OnReceivedUserProfile).AddTo(this);
		EventRouter.Global.Subscribe(OnGameInitialized, BootCodes.BOOT_GameInitialized).AddTo(this);
	}

	/// <summary>
	/// The profile's prefs are in place: the player's parts (PlayerLevel, the collections...) load their state.
	/// </summary>
	private void OnGameInitialized()
	{
		foreach (PlayerComponent component in GetComponentsInChildren<PlayerComponent>(true))
		{
			component.LoadFromPrefs();
		}
	}

	#region Trucks
	/// <summary>
	/// The truck the player races with, or null before one is loaded.
	/// </summary>
	public Truck LoadedTruck
	{
		get { return m_loadedTruck; }
	}

	public string TruckName
	{
		get { return m_loadedTruck != null ? m_loadedTruck.Name : ZalnoviaPlayerPrefs.GetString(k_lastLoadedTruckKey, Game.TruckLibrary.DefaultTruck.Name); }
	}

	/// <summary>
	/// The truck shown in the garage, locked or not; the last valid truck until one is previewed.
	/// </summary>
	public Truck LastPreviewedTruck
	{
		get { return m_lastPreviewedTruck != null ? m_lastPreviewedTruck : LastValidSelectedTruck; }
		set { m_lastPreviewedTruck = value; }
	}

	/// <summary>
	/// The last unlocked truck the player chose; the loaded truck until one is chosen.
	/// </summary>
	public Truck LastValidSelectedTruck
	{
		get { return m_lastValidSelectedTruck != null ? m_lastValidSelectedTruck : m_loadedTruck; }
		set { m_lastValidSelectedTruck = value; }
	}

	/// <summary>
	/// Loads the truck of this name as the player's, in place of the loaded one. saveAsLastLoaded keeps it as the truck
	/// that the next launch loads (and whose controller the splash screen loads ahead).
	/// </summary>
	public void LoadTruck(string truckName, bool saveAsLastLoaded)
	{
		Truck truck = Game.TruckLibrary.GetTruck(truckName);
		if (m_loadedTruck != null && m_loadedTruck != truck)
		{
			m_loadedTruck.DestroyController();
		}

		m_loadedTruck = truck;
		truck.LoadController(truck.Name);

		if (truck.IsUnlocked)
		{
			m_lastValidSelectedTruck = truck;
		}

		if (saveAsLastLoaded)
		{
			ZalnoviaPlayerPrefs.SetString(k_lastLoadedTruckKey, truck.Name);
			PlayerPrefs.SetString(UISplashScreen.k_controllerKey, truck.Name + "Truck");
		}
	}

	/// <summary>
	/// Loads the truck that was last kept as loaded, or the first owned truck when that one is not unlocked.
	/// </summary>
	public void LoadLastLoadedTruck()
	{
		TruckLibrary library = Game.TruckLibrary;
		string truckName = ZalnoviaPlayerPrefs.GetString(k_lastLoadedTruckKey, string.Empty);
		Truck truck = library.GetTruckID(truckName) >= 0 ? library.GetTruck(truckName) : null;
		if (truck == null || !truck.IsUnlocked)
		{
			truck = library.GetOwnedTrucks()[0];
		}
		LoadTruck(truck.Name, true);
	}
	#endregion

	#region Stages
	/// <summary>
	/// The stage chosen to race; the same value as Game.SelectedStage.
	/// </summary>
	public StageInfo SelectedStage
	{
		get { return Game.SelectedStage; }
		set { Game.SelectedStage = value; }
	}

	/// <summary>
	/// The stage that the next launch loads (Game.LastLoadedStage).
	/// </summary>
	public StageInfo LastLoadedStage
	{
		get { return ZalnoviaSingleton<Game>.Get.LastLoadedStage; }
		set { ZalnoviaSingleton<Game>.Get.LastLoadedStage = value; }
	}

	/// <summary>
	/// A stage picked to be loaded when the player next races, or null.
	/// </summary>
	public StageInfo StageToLoad { get; set; }
	#endregion

	#region Onboarding and cohorts
	public bool IsInIntroLevelCohort
	{
		get { return m_isInIntroLevelCohort; }
	}

	public bool IsInCombinedPedalTutorialCohort
	{
		get { return m_isInCombinedPedalTutorialCohort; }
	}

	public bool IsTurboEnabled
	{
		get { return m_isTurboEnabled; }
	}

	public bool MagnetAvailable
	{
		get { return m_magnetAvailable; }
	}

	public bool IsOnboardingComplete
	{
		get { return ZalnoviaSaveManager<Save>.Current.m_onboardingStep >= OnBoardingStep.Complete; }
	}

	/// <summary>
	/// True from the last onboarding step on, the upgrade reminder, which the player may still have ahead.
	/// </summary>
	public bool IsOnboardingCompleteExceptReminder
	{
		get { return ZalnoviaSaveManager<Save>.Current.m_onboardingStep >= OnBoardingStep.Upgrade; }
	}

	/// <summary>
	/// A child player (kept on the device by the age check) gets the services without tracking.
	/// </summary>
	public bool IsChild
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_isChildKey, 0, true) == 1; }
		set { ZalnoviaPlayerPrefs.SetInt(k_isChildKey, value ? 1 : 0, true); }
	}

	public void ApplyLatestABTestData()
	{
		m_isInIntroLevelCohort = ZalnoviaAnalytics.GetABTestAttributeBool("IntroLevel", m_isInIntroLevelCohort, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_isInCombinedPedalTutorialCohort = ZalnoviaAnalytics.GetABTestAttributeBool("CombinedPedalTutorial", m_isInCombinedPedalTutorialCohort, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_isTurboEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("TurboEnabled", m_isTurboEnabled, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		m_magnetAvailable = ZalnoviaAnalytics.GetABTestAttributeBool("CoinMagnet", m_magnetAvailable, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

		m_stuntTracker.ApplyLatestABTestData();
		m_playerOffers.ApplyLatestABTestData();
	}
	#endregion

	#region Components
	public StuntTracker StuntTracker
	{
		get { return m_stuntTracker; }
	}

	public RecordingManager RecordingManager
	{
		get { return m_recordingManager; }
	}

	public PlayerOffers PlayerOffers
	{
		get { return m_playerOffers; }
	}
	#endregion

	#region Stunts
	/// <summary>
	/// Whether the stunt bar was full when the current race started.
	/// </summary>
	public bool StuntBarFullAtLevelStart { get; set; }

	/// <summary>
	/// How many stunt chests the player has been given.
	/// </summary>
	public int StuntChestNumber
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_stuntChestNumberKey, 0); }
		set { ZalnoviaPlayerPrefs.SetInt(k_stuntChestNumberKey, value); }
	}
	#endregion

	#region Profile
	public bool HasProfileFlag(ProfileFlags flag)
	{
		return (m_profileFlags & flag) == flag;
	}

	/// <summary>
	/// When the player may next upgrade by watching an ad, or null when there is no cooldown.
	/// </summary>
	public DateTime? W2UpgradeCooldownTime
	{
		get
		{
			string ticks = ZalnoviaPlayerPrefs.GetString(k_w2UpgradeCooldownKey, string.Empty);
			return string.IsNullOrEmpty(ticks) ? (DateTime?)null : new DateTime(long.Parse(ticks), DateTimeKind.Utc);
		}
		set { ZalnoviaPlayerPrefs.SetString(k_w2UpgradeCooldownKey, value.HasValue ? value.Value.Ticks.ToString() : string.Empty); }
	}

	public char GetDistanceCharacter
	{
		get { return m_distanceCharacter[0]; }
	}

	public string GetDistanceCharacterString
	{
		get { return m_distanceCharacter; }
	}

	/// <summary>
	/// Asks the player once for a review of the game, and sends a player who agrees to the store page.
	/// </summary>
	public void AskForReview()
	{
		if (ZalnoviaPlayerPrefs.GetInt(k_askedForReviewKey, 0, true) == 1)
		{
			return;
		}
		ZalnoviaPlayerPrefs.SetInt(k_askedForReviewKey, 1, true);

		ZalnoviaCore.ShowSystemDialog(ZalnoviaCore.Localise("REVIEW_TITLE"), ZalnoviaCore.Localise("REVIEW_BODY"),
			ZalnoviaCore.Localise("BUTTON_OK"), ZalnoviaCore.Localise("BUTTON_CANCEL"), (bool agreed) =>
		{
			if (agreed)
			{
				Application.OpenURL(m_reviewUrl);
			}
		});
	}

	private void OnReceivedUserProfile(Enum eventCode, object parameter)
	{
		var user = parameter as IDictionary<string, object>;
		object flags;
		if (user != null && user.TryGetValue("flags", out flags) && flags != null)
		{
			m_profileFlags = (ProfileFlags)Convert.ToInt32(flags);
		}
	}
	#endregion

	#region Friends
	/// <summary>
	/// The most friends that any of the player's leaderboards has shown.
	/// </summary>
	public int NumFriends
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_numFriendsKey, 0); }
		set { ZalnoviaPlayerPrefs.SetInt(k_numFriendsKey, value); }
	}

	/// <summary>
	/// The name that the player gave a friend on this device, else the friend's own display name.
	/// </summary>
	public string GetFriendAlias(string displayName)
	{
		return ZalnoviaPlayerPrefs.GetString(k_friendAliasPrefix + displayName, displayName);
	}

	/// <summary>
	/// Logs the invitation with the screen it came from; a player not yet connected to Facebook, whose friends fill the
	/// leaderboards, is asked to connect.
	/// </summary>
	public void InviteFriends(string source)
	{
		var parameters = new Dictionary<string, string>(1);
		parameters.Add("Source", source);
		ZalnoviaAnalytics.Log("InviteFriends", parameters, ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);

		if (!Game.LoginManager.IsAssociated(ZalnoviaSocial.ESocialProvider.k_eFacebook))
		{
			Game.FacebookLoginAndAssociate();
		}
	}
	#endregion
}
