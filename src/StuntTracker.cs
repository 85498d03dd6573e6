using UnityEngine;
using UnityEngine.Audio;

using System.Collections;
using System;
using System.Text;

/// <summary>
/// StuntTracker keeps track of and awards stunt achievements the player makes during gameplay, tracks the stunts bar fill and allows for level unlocks through stunting in the game.</summary>
public class StuntTracker : MonoBehaviour {

	// Default values for internal AB testing
	const float k_defaultAirtimeThreshold 			= 1.5f;
	const float k_defaultAirtimeXpMultiplier			= 1f;
	const float k_defaultWheelieEndoXpMultiplier	= 1f;
	const float k_defaultFlipXpMultiplier			= 3f;
	const int k_defaultUnlockCost					= 500;
	const int k_defaultUnlockCostMin					= 20;
	const int k_defaultUnlockCostDeclinePerHour		= 20;
	const int k_defaultXpNeededForStuntChest		= 10;
	const int k_defaultNumOfDefinedStuntChests		= 2;
	const int k_defaultCurrencyAwarded				= 1000;
	const int k_defaultPremiumAward					= 600;

	public  AudioMixerSnapshot			m_mainSnapshot;
	public  AudioMixerSnapshot			m_airTimeSnapshot;

	[SerializeField]
	private	float 						m_airTimeAudioThreshold		= 1.0f;
	[SerializeField]
	private	float 						m_airTimeAudioTransition		= 2.0f;

	[SerializeField]
	private	float 						m_airtimeThreshold    		= k_defaultAirtimeThreshold;
	[SerializeField]
	private	float						m_airtimeXpMultiplier		= k_defaultAirtimeXpMultiplier;
	[SerializeField]
	private	float						m_wheelieEndoXpMultiplier	= k_defaultWheelieEndoXpMultiplier;
	[SerializeField]
	private	float						m_flipXpMultiplier			= k_defaultFlipXpMultiplier;
	[SerializeField]
	private	int							m_premiumAward    			= k_defaultPremiumAward;
	[SerializeField]
	private	int							m_unlockCost    				= k_defaultUnlockCost;
	[SerializeField]
	private	int							m_unlockCostMin				= k_defaultUnlockCostMin;
	[SerializeField]
	private	int							m_unlockCostDeclinePerHour   = k_defaultUnlockCostDeclinePerHour;
	[SerializeField]
	private	int              			m_xpNeededForStuntChest    	= k_defaultXpNeededForStuntChest;
	[SerializeField]
	private	int							m_numOfDefinedStuntChests	= k_defaultNumOfDefinedStuntChests;
	[SerializeField]
	private	int							m_currencyAwarded 			= k_defaultCurrencyAwarded;
	[SerializeField]
	private	float						m_xpRequiredForBoost    		= 100.0f;
	[SerializeField]
	private	float						m_boostTime	    			= 1.0f;
	[SerializeField]
	private	float 						m_boostForce				= 10.0f;

	public	enum StuntReward {
		Currency,
		Premium,
		None
	}

	
	private const string kStuntLevelKey						= "StuntLevel";
	private const string k_unlockTimeKey						= "StuntUnlockTime";
	private const string k_currentChestRaceNumKey			= "CurrentChestRaceNum";
	
   	private const int 	k_defaultLockTimeHours				= 24;
	 const float k_lockedXp									= -1f;

	// If you change the below values to strings or add/remove values, update the StartsWith strings and Update below
	public enum StuntType {
		None = 0,
		Flip,
		BackFlip,
		Wheelie,
		Endo,
		Air
	};

	[SerializeField]
	private 	bool 						m_lowpassFilterEnabled = false;


	float m_xp;
	float m_levelXP;
	StuntType m_currentStunt;
	TruckController m_truckController;
	int m_flipCount;

	bool m_trackingAirTime;
	float m_airTime;

	float m_wheelieTime;
	float m_endoTime;

	float m_currentZRotation;
	float m_totalZRotation;

	bool m_lastChestForced = false;
	int m_lockTimeHours = k_defaultLockTimeHours;
	bool m_playingAirSnapshot = false;
	
	string m_prizeVehicle = string.Empty;
	string m_prizeAmount = string.Empty;

	void Awake() {
		m_xp = ZalnoviaPlayerPrefs.GetFloat(kStuntLevelKey, 0, true);
		EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized).AddTo(this);
	}


	// Set up Unlock time if not already assigned
	void Start() {

		if (!UnlockTime.HasValue) {
			ResetUnlockTime();
		}

		EventRouter.Global.RouteEvent(UIEventCode.TopBar_EnableStuntButton, false);
	}

	void OnDestroy() {
#if UNITY_DEVELOPER_BUILD
		if (ZalnoviaSingleton<DebugPanel>.Exists) {
			DebugPanel.UnregisterSection("Stunts");
		}
#endif
	}

	void Update() {
		// Lock Check
		if (XP == k_lockedXp) {
			TimeSpan? timeUntilUnlock = UnlockTime - DateTime.UtcNow;
			if (!timeUntilUnlock.HasValue || timeUntilUnlock.Value.TotalSeconds < 0) {
				XP = 0;

				ResetUnlockTime();
			}
		}

		Player m_player = Game.Player;
		Truck truck = m_player.LoadedTruck;
		// Don't track stunts in menus, before the race starts or when the truck is dead or has finished
		if (truck == null || truck.TruckController == null || truck.TruckController.IsDead || truck.TruckController.HasFinished || truck.TruckController.PlayerPosition <= 0) {
			return;
		}

		if (m_truckController != null) {
			// track air time
			bool inAir = !(m_truckController.AreWheelsGrounded || m_truckController.AreShellsGrounded);

			if (inAir) {
				m_airTime += Time.deltaTime;

				if (m_lowpassFilterEnabled && m_airTime > m_airTimeAudioThreshold) {
						m_airTimeSnapshot.TransitionTo(m_airTimeAudioTransition);
						m_playingAirSnapshot = true;
				}

				if (m_airTime > m_airTimeAudioThreshold) {
					EventRouter.Global.RouteEvent(AudioEventCode.BigAirLoop, 10.0f);
				}

				if (m_airTime > m_airtimeThreshold && !m_trackingAirTime) {
					m_trackingAirTime = true;
					EventRouter.Global.RouteEvent(UIEventCode.StuntAirStart);
				}
			} else if (m_trackingAirTime && !inAir) {	
				
					m_mainSnapshot.TransitionTo(0.0005f);
					m_playingAirSnapshot = false;
				
				// End of tracking airtime
				
				EventRouter.Global.RouteEvent(UIEventCode.StuntAirEnd);

				if (XP != k_lockedXp) {
					XP += m_airTime * m_airtimeXpMultiplier;
					LevelXP += m_airTime * m_airtimeXpMultiplier;
				}

				m_trackingAirTime = false;
				m_airTime = 0.0f;
			} else {
                if (m_playingAirSnapshot) {
					m_mainSnapshot.TransitionTo(0.0005f);
				}
				m_airTime = 0.0f;
            }

			// track endo/wheelie
			if (!m_truckController.AreShellsGrounded && m_airTime < .3f) {
				m_endoTime += Time.deltaTime;
				m_wheelieTime += Time.deltaTime;

				if (m_truckController.IsRearWheelGrounded) {
					m_endoTime = 0.0f;
				}

				if (m_truckController.IsFrontWheelGrounded) {
					m_wheelieTime = 0.0f;
				}
			} else {
				m_endoTime = m_wheelieTime = 0;
			}

			// For when we switch from endo/wheelie to something else.
			if((m_endoTime == 0 && m_currentStunt == StuntType.Endo) ||
					(m_wheelieTime == 0 && m_currentStunt == StuntType.Wheelie) ||
					(IsFlipping && m_airTime == 0)) {
				EventRouter.Global.RouteEvent(UIEventCode.StuntEnd, "Stunt" + m_currentStunt.ToString());
				m_currentStunt = StuntType.None;
			}

			// track flips/barrel-rolls
			float newZRotation = m_truckController.TransformNear.eulerAngles.z;
			float deltaZRotation = newZRotation - m_currentZRotation;
			
			// Create a sort of modulo from 360 to 180.
			deltaZRotation = ((deltaZRotation + 540.0f) % 360.0f) - 180.0f;
			
			m_totalZRotation += deltaZRotation;
			m_currentZRotation = newZRotation;
			
			if (Mathf.Abs(m_totalZRotation) > 270.0f) {
				if (m_totalZRotation > 0) {
					m_currentStunt = StuntType.BackFlip;
					m_totalZRotation -= 360.0f;
				} else {
					m_currentStunt = StuntType.Flip;
					m_totalZRotation += 360.0f;
				}
				
				if (XP != k_lockedXp) {
					XP += m_flipXpMultiplier;
					LevelXP += m_flipXpMultiplier;
				}
				m_flipCount++;

				EventRouter.Global.RouteEvent(AudioEventCode.CrowdCheering, UnityEngine.Random.Range(500.0f,1000.0f));
				EventRouter.Global.RouteEvent(UIEventCode.StuntStart, "Stunt" + m_currentStunt.ToString());
			}

			if (m_truckController.AreShellsGrounded || m_truckController.AreWheelsGrounded) {
				// Cancel the Z rotation mod at any time the truck is on the ground
				m_totalZRotation = 0;
			}

			// track wheelies
			if (m_wheelieTime > 1.0f && m_currentStunt != StuntType.Wheelie) {
				m_currentStunt = StuntType.Wheelie;
				EventRouter.Global.RouteEvent(AudioEventCode.CrowdCheering, UnityEngine.Random.Range(500.0f,1000.0f));
				EventRouter.Global.RouteEvent(UIEventCode.StuntStart, "StuntWheelie");
			}
		
			// track endos
			if (m_endoTime > 1.0f && m_currentStunt != StuntType.Endo) {
				m_currentStunt = StuntType.Endo;
				EventRouter.Global.RouteEvent(AudioEventCode.CrowdCheering, UnityEngine.Random.Range(500.0f,1000.0f));
				EventRouter.Global.RouteEvent(UIEventCode.StuntStart, "StuntEndo");
			}
	
			if (m_currentStunt == StuntType.Endo || m_currentStunt == StuntType.Wheelie) {
				if (XP != k_lockedXp) {
					XP += (Time.deltaTime * m_wheelieEndoXpMultiplier);
					LevelXP += (Time.deltaTime * m_wheelieEndoXpMultiplier);
				}
			}
		}
	}
	
	public void ResetUnlockTime() {
		UnlockTime = DateTime.UtcNow + new TimeSpan(m_lockTimeHours, 0, 0);
		CurrentChestRaceNum = 0;
		
		StartCoroutine(UploadUnlockTime((bool success) => {} ) );
	}

	private void OnDebugPanelInitialized() {
#if UNITY_DEVELOPER_BUILD
		if (ZalnoviaSingleton<DebugPanel>.Exists) {
			DebugPanel.RegisterSection("Stunts", 90, RenderDebugPanel);
		}
#endif
	}

	void UnlockNow() {
		ZalnoviaPlayerPrefs.DeleteKey(k_unlockTimeKey, true);
	}

	IEnumerator UploadUnlockTime(Action<bool> uploadComplete = null) {
		yield return null;
	}

/// <summary>
/// Issues the set reward.
/// </summary>
	StuntReward IssueSetReward() {

		Player player = Game.Player;
		Currency currency = Game.Currency;
		SetLibrary setLibrary = Game.SetLibrary;

		StuntReward reward = StuntReward.None;

		return reward;
	}

/// <summary>
/// Issues the random reward.
/// </summary>
	StuntReward IssueRandomReward() {

		StuntReward reward = StuntReward.None;

		return reward;
	}
	
	public StuntReward IssueReward ()
	{
		XP = k_lockedXp;

		StuntReward reward = StuntReward.None;

		//Currently we want all players to get a set at least once. The set is ramped based
		// on the location in the track and new users may not have gotten this level
		// For now, direct the number of defined stunt chests to offer sets to
		if (Game.Player.StuntChestNumber < m_numOfDefinedStuntChests)
		{
			reward = IssueSetReward();
		} else {
		// There is a lot of complexity once we hit the random chests. We get a chest based on random odds
		// and they could land on a chest that doesn't apply to the current player (like sets that are maxed
		// or vehicles they already own. For now, we are not going to offer sets from the random rotation of chests
			reward = IssueRandomReward();
		}
		
		ResetUnlockTime();
		m_lastChestForced = false;
		
		return reward;
	}
	

	public void SetTruckController(TruckController controller) {
		m_truckController = controller;
	}

	/// <summary>
	/// Enabled for Debugging right now but can be used to unlock the Stunts to a new user
	/// </summary>
	public void Unlock() {
		XP = 0;
	}
	
	public void ApplyLatestABTestData() {

		ZalnoviaCore.Log("StuntTracker: applying latest AB test data");
		// Get the AB one last time before the race starts
		m_airtimeThreshold = ZalnoviaAnalytics.GetABTestAttributeFloat("StuntAirtimeThreshold", m_airtimeThreshold, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		// Get the AB one last time before the race starts
		m_airtimeXpMultiplier = ZalnoviaAnalytics.GetABTestAttributeFloat("StuntAirtimeXpMultiplier", m_airtimeXpMultiplier, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		// Get the AB one last time before the race starts
		m_wheelieEndoXpMultiplier = ZalnoviaAnalytics.GetABTestAttributeFloat("StuntWheelieEndoXpMultiplier", m_wheelieEndoXpMultiplier, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		
		// Get the AB one last time before the race starts
		m_flipXpMultiplier = ZalnoviaAnalytics.GetABTestAttributeFloat("StuntFlipXpMultiplier", m_flipXpMultiplier, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		m_unlockCost = ZalnoviaAnalytics.GetABTestAttributeInt("StuntUnlockCost", m_unlockCost, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		m_unlockCostMin = ZalnoviaAnalytics.GetABTestAttributeInt("StuntUnlockCostMin", m_unlockCostMin, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		m_unlockCostDeclinePerHour = ZalnoviaAnalytics.GetABTestAttributeInt("StuntUnlockCostDeclinePerHour", m_unlockCostDeclinePerHour, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		m_lockTimeHours = ZalnoviaAnalytics.GetABTestAttributeInt("StuntLockTimeHours", m_lockTimeHours, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

		m_xpNeededForStuntChest = ZalnoviaAnalytics.GetABTestAttributeInt("StuntXpNeededForStuntChest", m_xpNeededForStuntChest, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

		m_numOfDefinedStuntChests = ZalnoviaAnalytics.GetABTestAttributeInt("StuntNumOfDefinedStuntChests", m_numOfDefinedStuntChests, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

		m_currencyAwarded = ZalnoviaAnalytics.GetABTestAttributeInt("StuntCurrencyAwarded", m_currencyAwarded, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
		
		m_premiumAward = ZalnoviaAnalytics.GetABTestAttributeInt("StuntPremiumAward", m_premiumAward, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);

	}

	public string PrizeAmount {
		get {
			return m_prizeAmount;
		}
	}

	public string PrizeVehicle {
		get {
			return m_prizeVehicle;
		}
	}

	public int XPNeededForStuntChest {
		get {
			return m_xpNeededForStuntChest;
		}
		private set {}
	}

	public int UnlockCost{
		get{
			int hours =  (int)(UnlockTime.Value - System.DateTime.UtcNow).TotalHours;

			return Math.Min(m_unlockCost, m_unlockCostMin +  m_unlockCostDeclinePerHour *(hours+1));
		}
	}
	
	public float XP {
		get {
			return m_xp;
		}
		private set {
			m_xp = value;
			ZalnoviaPlayerPrefs.SetFloat(kStuntLevelKey, m_xp, true);
		}
	}
	
	public float LevelXP {
		get {
			return m_levelXP;
		}
		set {
			m_levelXP = value;
		}
	}
	
	public float XpRequiredForBoost {
		get {
			return m_xpRequiredForBoost;
		}
		set {
			m_xpRequiredForBoost = value;
		}
	}

	
	public bool IsLocked {
		get {
			return m_xp == k_lockedXp;
		}
	
	}
	public bool IsBarFull {
		get {
			return m_xp >= m_xpNeededForStuntChest;
		}
	}

	public int CurrentChestRaceNum {
		get {
			return ZalnoviaPlayerPrefs.GetInt(k_currentChestRaceNumKey, 0, true);
		}
		set {
			ZalnoviaPlayerPrefs.SetInt(k_currentChestRaceNumKey, value, true);
		}
	}
	
	public bool IsFlipping {
		get {
			return m_currentStunt == StuntType.BackFlip || m_currentStunt == StuntType.Flip;
		}
	}
	
	public int FlipCount {
		get {
			return m_flipCount;
		}
		set {
			m_flipCount = value;
		}
	}

	public DateTime? UnlockTime {
		get {
			DateTime? result = null;
			string curTimeString = ZalnoviaPlayerPrefs.GetString(k_unlockTimeKey, string.Empty, true);
			if (!String.IsNullOrEmpty(curTimeString)) {
				// Decode the stored time
				System.Byte[] encodedDataAsBytes = System.Convert.FromBase64String(curTimeString);
				curTimeString = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
				
				DateTime stuntLockTime;
				if (!DateTime.TryParse(curTimeString, out stuntLockTime)) {
					Debug.LogError("[StuntTracker] - Stunt Lock Start Time string '" + curTimeString + "' is not a valid date time value so may have been tampered with.");
					ResetUnlockTime();
				}
				result = stuntLockTime;
			}
			return result;
		}
		set {
			if (value.HasValue) {
				DateTime stuntLockTime = value.Value;
				string curTimeString = stuntLockTime.ToString();
				
				// Make a byte version of our string to encode it
				System.Byte[] encodeDataAsBytes = System.Text.Encoding.UTF8.GetBytes(curTimeString);
				curTimeString = System.Convert.ToBase64String(encodeDataAsBytes);

          		ZalnoviaPlayerPrefs.SetString(k_unlockTimeKey, curTimeString,true);
      		} else {
        	     UnlockNow();
        	}
    	}
	}
	
	public double SecondsUntilNextStuntChest {
		get {
			// Just in case players are playing for the first time on a level and the level is supposed to be locked at the start (ie: defined?), catch it here
			if (UnlockTime == null) {
				ResetUnlockTime();
			}
			// If it's already been x time then we return
			return (UnlockTime.Value - System.DateTime.UtcNow).TotalSeconds;
		}
	}
	
	public bool LastChestForced
	{
		get
		{
			return m_lastChestForced;	
		}
		
		set
		{
			m_lastChestForced = value;
		}
	}
	public bool LowPassFilterEnabled {
		get {
			return m_lowpassFilterEnabled;
		}
		set {
			m_lowpassFilterEnabled = value;
		}
	}
	
	public float BoostTime {
		get {
			return m_boostTime;
		}
	}
	
	public float BoostForce {
		get {
			return m_boostForce * Game.Player.LoadedTruck.BoostForceScale;
		}
	}


	void RenderDebugPanel() {
#if UNITY_DEVELOPER_BUILD
		GUILayout.BeginHorizontal();
		GUILayout.Label("Stunt chest number:", GUILayout.Width(200));
		if (GUILayout.Button("1")) {
			Game.Player.StuntChestNumber = 0;
		}
		if (GUILayout.Button("2")) {
			Game.Player.StuntChestNumber = 1;
		}
		if (GUILayout.Button("3")) {
			Game.Player.StuntChestNumber = 2;
		}
		if (GUILayout.Button("4+")) {
			Game.Player.StuntChestNumber = 3;
		}
		GUILayout.EndHorizontal();

		DateTime? unlockTime = UnlockTime;
		if (unlockTime.HasValue) {
			if (XP == k_lockedXp) {
				if (GUILayout.Button("Unlock Now")) {
					m_xp = 0;
				}
			} else {
				GUILayout.BeginHorizontal();
				GUILayout.Label("Fill Amount:", GUILayout.Width(100));
				XP = GUILayout.HorizontalSlider(XP, 0, Game.Player.StuntTracker.XPNeededForStuntChest, GUILayout.Width(100));
				float fillAmount = XP;
				GUILayout.Label(fillAmount.ToString("F02"));
				GUILayout.EndHorizontal();
			}

			TimeSpan timeToUnlock = unlockTime.Value - DateTime.UtcNow;
			
			// Create a layout for HOURS, MIN, SEC with a button under each to skip that bit of time
			GUILayout.BeginHorizontal();
				string timeString = "READY";
				if(timeToUnlock.TotalSeconds > 0f) {
					timeString = timeToUnlock.ToString();
				}
			    GUILayout.Label("Time until next unlock: " + timeString);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Reset Timer")) {
				ResetUnlockTime();
			}

			if (GUILayout.Button("Lock now")) {
				XP = k_lockedXp;
			}
			GUILayout.EndHorizontal();
		} else if (GUILayout.Button("Lock stunts")) {
			XP = k_lockedXp;
			ResetUnlockTime();
		}
#endif
	}
}
