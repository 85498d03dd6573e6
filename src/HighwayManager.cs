/*
 * Client side of the highway feature's server endpoints. Routed events start requests for state,
 * continue, retry, abandon and bank. Each success callback passes the response through ParseState
 * into one shared HighwayState and then routes a QueryReady event, so the UI reads the result from
 * CurrentState. ParseState turns server currency keys into named prize amounts and builds the list
 * of loseable prizes, sometimes inserting an extra card at a random position. Continue results are
 * held back until the card animator reports its outro done. Banking also unlocks awarded
 * customisation items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class HighwayManager : MonoBehaviour {

	public class HighwayPrize {
		public Dictionary<string, int> m_prizeAmounts = new Dictionary<string, int>();
		public List<CustomisationItem> customisationItems = new List<CustomisationItem>();

		public bool isRoadblock = false;
		public bool isDuplicate = false;

		/// <summary>
		/// Checks in a fixed order: any customisation item wins, then premium, prestige, stamina
		/// and workshop, counting only amounts above zero. For example, premium 0 with prestige 5
		/// gives "prestige". A prize with neither items nor amounts, such as the roadblock prize,
		/// logs an error and returns an empty string.
		/// </summary>
		public string PrizeType {
			get {
				if (customisationItems.Count > 0) {
					return "customisation";
				}

				if (m_prizeAmounts.ContainsKey("premium") && m_prizeAmounts["premium"] > 0) {
					return "premium";
				}
				else if (m_prizeAmounts.ContainsKey("prestige") && m_prizeAmounts["prestige"] > 0) {
					return "prestige";
				}
				else if (m_prizeAmounts.ContainsKey("stamina") && m_prizeAmounts["stamina"] > 0) {
					return "stamina";
				}
				else if (m_prizeAmounts.ContainsKey("workshop") && m_prizeAmounts["workshop"] > 0) {
					return "workshop";
				}

				Debug.LogError("Prize is null");
				return string.Empty;
			}
		}

	}

	public class HighwayState {
		public int currentStep = 0;
		public DateTime timeStarted = DateTime.MinValue;
		public DateTime timeNext = DateTime.MinValue;
		public bool ended = true;

		public int retriesPurchased = 0;
		public int nextRetryCost = 0;

		public HighwayPrize cumulativePreviousPrizes = new HighwayPrize();
		public HighwayPrize currentPrize = null;
		public List<HighwayPrize> lostPrizesThisStep = new List<HighwayPrize>();
		public bool currentStepIsRoadblock = false;

		/// <summary>
		/// Stored in save data rather than in this object, so ParseState never resets it, and it is
		/// cleared only after banking or abandoning.
		/// </summary>
		public bool hasFlippedLatest {
			get { return ZalnoviaSaveManager<Save>.Current.m_hasFlippedLatestHtwCard; }
			set { ZalnoviaSaveManager<Save>.Current.m_hasFlippedLatestHtwCard = value; }
		}

		public bool isJackpot {
			// True on every fifth step. Step 0 also counts because 0 % 5 is 0.
			get { return (currentStep % 5 == 0); }
		}
	}

	private HighwayState m_state = new HighwayState();
	private bool m_allowUnlockedPopup = true;

	public bool m_isPlayingHtw = false;

	public bool m_isFuseLocked = false;

	public bool m_cardOutroIsDone = false;

	public Sprite premiumSprite;
	public Sprite prestigeSprite;
	public Sprite workshopSprite;
	public Sprite staminaSprite;
	public Sprite roadblockSprite;
	public Sprite customisationSprite;
	public Sprite defaultCardBG;
	public Sprite failCardBG;

	/// <summary>
	/// One shared instance is inserted into lostPrizesThisStep on ordinary steps, so the same
	/// reference can appear again on later steps.
	/// </summary>
	private HighwayPrize m_roadblockPrize = new HighwayPrize() { isRoadblock = true };
	public const int k_retryCost = 100;

	public void Awake() {
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
		EventRouter.Global.Subscribe(GetState, HighwayEventCode.GetState).AddTo(this);
		EventRouter.Global.Subscribe(NextMile, HighwayEventCode.NextMile).AddTo(this);
		EventRouter.Global.Subscribe(RetryMile, HighwayEventCode.RetryMile).AddTo(this);
		EventRouter.Global.Subscribe(Abandon, HighwayEventCode.Abandon).AddTo(this);
		EventRouter.Global.Subscribe(BankPrizes, HighwayEventCode.AwardAllPrizes).AddTo(this);
	}

	public void ResetAndGetState() {
		Game.Player.LoadedTruck.TruckController.gameObject.SetActive(true);
		// Clears timeStarted until the response from GetState refills it through ParseState.
		m_state.timeStarted = DateTime.MinValue;
		GetState();
	}

	public void ApplyLatestABTestData() {
		// Locks the feature for Fuse users
		m_isFuseLocked = ZalnoviaAnalytics.GetABTestAttributeBool("LockHighway", false, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
	}

	/// <summary>
	/// The dict must contain a "state" key, because the indexer throws otherwise. The retry price
	/// is read before the state check, so it updates even when the state is null.
	/// </summary>
	public void ParseState(IDictionary<string, object> dict, bool isRetry = false) {

		// The cost of the next retry, if the server sent one
		object retryPriceObj = null;
		dict.TryGetValue("retryPrice", out retryPriceObj);
		if (retryPriceObj != null) {
			var retryPriceDict = (Dictionary<string, object>)retryPriceObj;
			// If the server sends no retryPrice, nextRetryCost keeps its previous value.
			m_state.nextRetryCost = Convert.ToInt32(retryPriceDict["hardCurrency1"]);
		}

		var stateDict = (Dictionary<string, object>)dict["state"];

		// If state dict is null and we're unlocked, refresh the state
		if (stateDict == null && IsUnlocked) {
			// A null state while the feature is unlocked triggers a fresh request. When locked,
			// the call does nothing more.
			GetState();
			return;
		}
		else if (stateDict == null) {
			return;
		}

		// Current Step, and the time they started it
		m_state.currentStep = Convert.ToInt32(stateDict["step"]);
		string startTime = stateDict["timeStarted"] as string;
		string DateTimeFormat = @"yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
		// Parse needs this exact millisecond format and throws on any other. The resulting
		// DateTime has an unspecified Kind.
		m_state.timeStarted = DateTime.ParseExact(startTime, DateTimeFormat, CultureInfo.InvariantCulture);

		// When you they can start the game again after abandoning
		int cooldown = Convert.ToInt32(stateDict["cooldownTime"]);
		// cooldownTime is in milliseconds, so a value of 3600000 puts timeNext one hour after
		// timeStarted.
		m_state.timeNext = m_state.timeStarted + new TimeSpan(0, 0, 0, 0, cooldown);

		// The purchased retries this game
		m_state.retriesPurchased = Convert.ToInt32(stateDict["retriesPurchased"]);

		// Is the game finished?
		m_state.ended = Convert.ToBoolean(stateDict["ended"]);

		// Is this step a roadblock
		m_state.currentStepIsRoadblock = false;
		// currentStepLost is optional, and when it is absent the step is treated as not a
		// roadblock.
		if (stateDict.ContainsKey("currentStepLost")) {
			m_state.currentStepIsRoadblock = Convert.ToBoolean(stateDict["currentStepLost"]);
		}

		// What is their prize on this step
		var currentPrizeDict = (IDictionary<string, object>)stateDict["currentPrize"];
		m_state.currentPrize = ParsePrize(currentPrizeDict);

		// Calculated their previous prizes
		m_state.cumulativePreviousPrizes = ParsePrize((IDictionary<string, object>)stateDict["prizes"]);

		// What are the alternative prizes they can lose
		var lostPrizes = (IList<object>)stateDict["lostPrizes"];
		// The list is rebuilt from scratch on every parse, and TrimExcess shrinks its capacity as
		// well.
		m_state.lostPrizesThisStep.Clear();
		m_state.lostPrizesThisStep.TrimExcess();
		foreach (var obj in lostPrizes) {
			m_state.lostPrizesThisStep.Add(ParsePrize(obj as IDictionary<string, object>));
		}

		// Add the 'roadblock' as a second loseable item if not a retry and not a jackpot
		if (!isRetry && !m_state.isJackpot && m_state.currentStep != 1) {
			if (!m_state.currentStepIsRoadblock) {
				var index = UnityEngine.Random.Range(0, m_state.lostPrizesThisStep.Count + 1);
				m_state.lostPrizesThisStep.Insert(index, m_roadblockPrize);
			}
			else {
				var index = UnityEngine.Random.Range(0, m_state.lostPrizesThisStep.Count + 1);
				m_state.lostPrizesThisStep.Insert(index, m_state.currentPrize);
			}
		}
	}

	private void OnConnectionStateChanged(bool connected) {
		if (connected) {
			GetState();
		}
	}


	private void GetState() {
		// Also called on reconnect, after the debug reset, and from ParseState when the state is
		// null while unlocked.
		Game.NetworkRequest("api/game/highwaytowealth", null, QueryStateSuccess, Fail);
	}

	private void QueryStateSuccess(IDictionary<string, object> dict) {
		ParseState(dict);
		EventRouter.Global.RouteEvent(HighwayEventCode.QueryReady_State);
	}

	private void NextMile() {
		Game.NetworkRequest("api/game/highwaytowealth/continue", new Dictionary<string, object>(), QueryContinueSuccess, Fail);
	}

	private void QueryContinueSuccess(IDictionary<string, object> dict) {
		ParseState(dict);

		// The server reply and the card outro can finish in either order. If the outro has already
		// finished, the event is routed now and the flag cleared. Otherwise WaitForCardOutro polls
		// until it finishes.
		if (m_cardOutroIsDone) {
			EventRouter.Global.RouteEvent(HighwayEventCode.QueryReady_Continue);
			m_cardOutroIsDone = false;
			StopCoroutine("WaitForCardOutro");
		}
		else {
			StartCoroutine("WaitForCardOutro");
		}
	}

	private void RetryMile() {
		// Removes the first reference to the current prize, such as one inserted by ParseState on
		// a roadblock step, before the request. The retry response is then parsed with isRetry
		// set, so no card is inserted again.
		m_state.lostPrizesThisStep.Remove(m_state.currentPrize);
		m_state.lostPrizesThisStep.TrimExcess();
		Game.NetworkRequest("api/game/highwaytowealth/retry", new Dictionary<string, object>(), QueryRetrySuccess, Fail);
	}

	private void QueryRetrySuccess(IDictionary<string, object> dict) {
		// Captured before ParseState, because the response can replace nextRetryCost with the
		// price of the following retry, and analytics must report what this retry cost.
		var retryCost = m_state.nextRetryCost;

		ParseState(dict, true);
		EventRouter.Global.RouteEvent(HighwayEventCode.ShowCards);
		ZalnoviaSingleton<AnalyticsCollector>.Get.PurchaseHighwayContinue(retryCost);
		ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent(Currency.PurchaseType.HtWRetry, String.Empty, null, retryCost, 0, 0, 0, Truck.UpgradePart.None);
	}

	private void BankPrizes() {
		// Use the previous state if they haven't flipped it
		var currentStep = m_state.currentStep;
		// If the latest card was not flipped, the previous step is banked instead. Step 7
		// unflipped sends 6, step 1 unflipped gives 0 and is raised to 1, and 95 is lowered to 90.
		if (!m_state.hasFlippedLatest) {
			currentStep -= 1;
		}

		// Clamp between 1 - 90 - server side will clamp this
		// anyway but prevent client false errors here
		currentStep = Math.Max(currentStep, 1);
		currentStep = Math.Min(currentStep, 90);

		Game.NetworkRequest("api/game/highwaytowealth/bank", new Dictionary<string, object>() { { "step", currentStep }, }, QueryBankSuccess, Fail);
	}

	private void QueryBankSuccess(IDictionary<string, object> dict) {
		ParseState(dict);
		AwardCustomisations(dict);
		EventRouter.Global.RouteEvent(HighwayEventCode.QueryReady_Bank);
		// Clears the saved flip flag so the next game starts unflipped. Abandoning does the same.
		m_state.hasFlippedLatest = false;

		// Analytics
		ZalnoviaSingleton<AnalyticsCollector>.Get.ClaimHighwayPrize(true);
	}

	private void Abandon() {
		Game.NetworkRequest("api/game/highwaytowealth/abandon", new Dictionary<string, object>(), QueryAbandonSuccess, Fail);
	}

	private void QueryAbandonSuccess(IDictionary<string, object> dict) {
		ParseState(dict);
		EventRouter.Global.RouteEvent(HighwayEventCode.QueryReady_Abandon);
		m_state.hasFlippedLatest = false;

		// Analytics
		ZalnoviaSingleton<AnalyticsCollector>.Get.ClaimHighwayPrize(false);
	}

	/// <summary>
	/// Maps hardCurrency1 to 4 onto premium, workshop, prestige and stamina. All four keys are
	/// required, and amounts of zero or below are left out. An exchanged item is added as a
	/// customisation and marks the prize as a duplicate.
	/// </summary>
	private HighwayPrize ParsePrize(IDictionary<string, object> dict) {
		var prize = new HighwayPrize();

		// Populate a prize
		int amount = Convert.ToInt32(dict["hardCurrency1"]);
		if (amount > 0) {
			prize.m_prizeAmounts.Add("premium", amount);
		}

		amount = Convert.ToInt32(dict["hardCurrency2"]);
		if (amount > 0) {
			prize.m_prizeAmounts.Add("workshop", amount);
		}

		amount = Convert.ToInt32(dict["hardCurrency3"]);
		if (amount > 0) {
			prize.m_prizeAmounts.Add("prestige", amount);
		}

		amount = Convert.ToInt32(dict["hardCurrency4"]);
		if (amount > 0) {
			prize.m_prizeAmounts.Add("stamina", amount);
		}

		if (dict.ContainsKey("customisations") && dict["customisations"] != null) {
			prize.customisationItems.AddRange(ParseCustomisations((IDictionary<string, object>)dict["customisations"]));
		}

		if (dict.ContainsKey("exchanged") && dict["exchanged"] != null) {
			prize.customisationItems.Add(Game.CustomisationManager.m_data.GetItem((string)dict["exchanged"]));
			prize.isDuplicate = true;
		}

		return prize;
	}

	private List<CustomisationItem> ParseCustomisations(IDictionary<string, object> dict) {
		if (dict == null) {
			Debug.LogError("Customisation list from prize is null");
		}

		var customisationItems = new List<CustomisationItem>();
		// Only the keys are used, as item IDs, and the values are ignored.
		foreach (var pair in dict) {
			customisationItems.Add(Game.CustomisationManager.m_data.GetItem(pair.Key));
		}

		return customisationItems;
	}

	private void AwardCustomisations(IDictionary<string, object> dict) {
		// The indexer requires the key to be present. A null value means there is nothing to
		// award.
		if (dict["customisationIds"] == null) {
			return;
		}

		var json = new ResponseHelper(dict);
		var customisations = json.GetList<string>("customisationIds");

		var customisationManager = Game.CustomisationManager;
		// A HashSet means a set completed by several awarded items is sent only once. Each
		// completion request has no success callback.
		var setsToComplete = new HashSet<string>();

		foreach (var customisation in customisations) {
			var item = customisationManager.m_data.GetItem(customisation);
			customisationManager.UnlockItem(item);
			var set = customisationManager.m_data.GetSet(item.m_setGUID);
			if (customisationManager.IsSetComplete(set, false)) {
				setsToComplete.Add(set.SetGUID);
			}
		}

		foreach (var completeSetId in setsToComplete) {
			Game.NetworkRequest(
				"/api/game/customisations/completeset_v2",
				new Dictionary<string, object> { { "completeSetId", completeSetId } },
				null,
				Fail);
		}
	}

	private void Fail(int statusCode, string response) {
		// Only the status code is logged. The state stays as it was and no QueryReady event is
		// routed.
		Debug.LogError("error " + statusCode.ToString());
	}

	private System.Collections.IEnumerator WaitForCardOutro() {
		// Checks every 0.1 seconds. Clearing the flag after routing makes the next continue wait
		// for a new outro.
		while (true) {
			if (m_cardOutroIsDone) {
				EventRouter.Global.RouteEvent(HighwayEventCode.QueryReady_Continue);
				m_cardOutroIsDone = false;
				yield break;
			}
			else {
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	public HighwayState CurrentState {
		get { return m_state; }
	}

	public TimeSpan TimeToNextH2W {
		get {
			// After a game ends, this is the time left until timeNext, which goes negative once
			// the cooldown has passed. While a game runs it is zero.
			if (m_state.ended) {
				return m_state.timeNext - Game.ServerTime;
			}
			else {
				return TimeSpan.Zero;
			}
		}
	}

	public bool IsUnlocked {
		get {
			// The feature counts as unlocked once stage 2 is completed.
			return Game.SetLibrary.FindStageById(2).IsCompleted;
		}
	}

	public bool ShowUnlocked {
		// Also needs the intro not yet seen, a finished login sync and a live backend connection.
		get { return IsUnlocked && !(ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue) && Game.LoginManager.HasSynced && ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected; }
	}

	public void RenderDebug() {
		GUILayout.Label("Has Ended: " + m_state.ended.ToString());
		GUILayout.Label("Step: " + m_state.currentStep.ToString());
		GUILayout.Label("Is Jackpot: " + m_state.isJackpot.ToString());
		GUILayout.Label("Is Roadblock: " + m_state.currentStepIsRoadblock.ToString());
		GUILayout.Label("Time Started: " + m_state.timeStarted.ToString());
		GUILayout.Label("Retries Purchased: " + m_state.retriesPurchased.ToString());

		GUILayout.Label(string.Empty);
		GUILayout.Label("To lock/unlock the feature, mark Stage 2 as incomplete/complete.");

		if (GUILayout.Button("Make FTUE popup available")) {
			ZalnoviaSaveManager<Save>.Current.m_hasSeenHtwFtue = false;
		}

		if (GUILayout.Button("Reset Progress")) {
			// Start Time
			string startTime = DateTime.UtcNow.Subtract(new TimeSpan(24, 0, 0)).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");

			var postData = new Dictionary<string, object> { { "startTime", startTime }, };
			ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute("debug/api/jackpot/adjuststarttime", postData, QueryDebugSuccess, Fail, 10);
		}
	}

	private void QueryDebugSuccess(IDictionary<string, object> dict) {
		GetState();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, OverlayNames.TopBar, null);
	}
}
