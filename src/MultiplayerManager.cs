using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using Zalnovia.HillDash2.Tournaments;

/// <summary>
/// Client of the PvP tournament. It keeps the client copy of what the multiplayer backend holds (the
/// player's status, the round, the opponent, the vehicle cooldowns and the league leaderboard), runs
/// every backend call through its IMPNetworkInterface as a coroutine, and drives a challenge race from
/// its start to the posted result.
/// </summary>
public class MultiplayerManager : MonoBehaviour
{
	#region Types

	/// <summary>
	/// The tournament leagues, lowest first; the backend sends a league as its number.
	/// </summary>
	public enum League
	{
		Stone,
		Wood,
		Bronze,
		Silver,
		Gold,
		Platinum,
		Diamond,
		Ruby
	}

	/// <summary>
	/// The medals of the top three ranks; a zero based rank doubles as its medal.
	/// </summary>
	public enum Medals
	{
		Gold,
		Silver,
		Bronze
	}

	/// <summary>
	/// How a vehicle cooldown is paid for; sent to the backend as its number. ClientOnly clears the
	/// client copy only.
	/// </summary>
	public enum RemoveCooldownType
	{
		Stamina,
		Premium,
		ClientOnly
	}

	/// <summary>
	/// What the player earned in a tournament that has ended: the medal of the final rank, the
	/// currencies of that rank and the league moved from and to.
	/// </summary>
	public class TournamentReward
	{
		public string m_seasonId;
		public Medals m_medal;
		public int m_premiumCurrency;
		public int m_workshopCurrency;
		public int m_prestigeCurrency;
		public League m_previousLeague;
		public League m_newLeague;

		public TournamentReward(string seasonId, int medal, int premiumCurrency, int workshopCurrency, int prestigeCurrency, League previousLeague, League newLeague)
		{
			m_seasonId = seasonId;
			m_medal = (Medals)medal;
			m_premiumCurrency = premiumCurrency;
			m_workshopCurrency = workshopCurrency;
			m_prestigeCurrency = prestigeCurrency;
			m_previousLeague = previousLeague;
			m_newLeague = newLeague;
		}
	}

	#endregion

	private const float k_connectionTimeout = 30f;
	private const string k_unlockedAnalyticsSentKey = "PVPUnlockedAnalyticsSent";

	#region Events

	/// <summary>
	/// Raised when a status sync goes out.
	/// </summary>
	public static event Action OnBeginSyncStatus;

	/// <summary>
	/// Raised when a status or full sync has come back; true when the backend answered.
	/// </summary>
	public static event Action<bool> OnStatusUpdated;

	/// <summary>
	/// Raised when a restart of the challenge has finished; true when the new attempt started.
	/// </summary>
	public static event Action<bool> OnRestartComplete;

	/// <summary>
	/// Raised when a challenge race has been started on the backend and its level is ready.
	/// </summary>
	public static event Action OnSetupChallengeSuccess;

	/// <summary>
	/// Raised when a challenge race could not be started.
	/// </summary>
	public static event Action OnSetupChallengeFailed;

	#endregion

	#region Serialized

	/// <summary>
	/// The tournament unlocks once this stage is completed.
	/// </summary>
	[SerializeField] private int m_unlockStageId = 2;
	/// <summary>
	/// The shortest time between two status syncs.
	/// </summary>
	[SerializeField] private float m_statusRefreshSeconds = 60f;
	[SerializeField] private int m_promotionSlots = 3;
	[SerializeField] private int m_demotionSlots = 3;
	/// <summary>
	/// One sprite a medal, in the order of Medals.
	/// </summary>
	[SerializeField] private Sprite[] m_medalSprites = null;
	/// <summary>
	/// Premium currency for each started hour of cooldown that is removed.
	/// </summary>
	[SerializeField] private int m_cooldownPremiumCostPerHour = 10;
	[SerializeField] private float m_scoreTimeBonusMultiplier = 1f;
	[SerializeField] private float m_scoreDistanceBonusMultiplier = 1f;
	[SerializeField] private float m_scoreCoinBonusMultiplier = 1f;
	[SerializeField] private float m_scoreCompletionBonusMultiplier = 1f;
	[SerializeField] private int m_maxWinStreak = 5;

	#endregion

	private IMPNetworkInterface m_networkInterface;

	private bool m_isInMultiplayer;
	private bool m_isInChallenge;
	private bool m_allowUserToQuit;

	// Status
	private bool m_hasStatus;
	private bool m_isSyncingStatus;
	private float m_lastStatusSyncTime = -1f;
	private League m_league = League.Stone;
	private int m_score;
	private int[] m_medalCounts = new int[3];
	private int m_baseModifier;
	private int m_winStreak;
	private int m_freeStaminaCount;

	// Round
	private int m_stageId;
	private int m_retryCost;
	private bool m_hasWatchToEarnRetry;
	private int m_refreshOpponentCost;

	// Opponent
	private string m_opponentId = string.Empty;
	private string m_opponentName = string.Empty;
	private string m_opponentFacebookId = string.Empty;
	private int m_opponentAvatar = -1;
	private string m_opponentVehicle = string.Empty;
	private int m_opponentPrestigeLevel;
	private int m_opponentDistance;
	private float m_opponentTime;
	private int m_opponentGhostIndex = -1;
	private ReplayDescription m_opponentReplay;

	// Vehicle cooldowns: the end time of each, by vehicle name and prestige level.
	private Dictionary<string, DateTime> m_cooldowns = new Dictionary<string, DateTime>();

	// Tournament
	private MultiplayerLeaderboard m_leaderboard;
	private string m_seasonId;
	private bool m_tournamentEnded;
	private TournamentReward m_pendingReward;

	// Race
	private string m_raceToken;
	private RaceResult m_serverResult = new RaceResult(false, 0, 0, 0, 0, 0, 0);

	/// <summary>
	/// Picks the backend: the project's mock in the editor, the REST backend everywhere else.
	/// </summary>
	public void Init()
	{
		m_networkInterface = Application.isEditor ? (IMPNetworkInterface)new MockMPNetworkInterface() : new RestMPNetworkInterface();
		EventRouter.Global.Subscribe(GameEventCode.Level_Finished, OnLevelFinished).AddTo(this);
	}

	/// <summary>
	/// A challenge race ends (finished or dead) on the multiplayer results.
	/// </summary>
	private void OnLevelFinished()
	{
		if (m_isInChallenge)
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.MultiplayerResults);
		}
	}

	#region State

	public bool IsUnlocked
	{
		get { return Game.SetLibrary.FindStageById(m_unlockStageId).IsCompleted; }
	}

	/// <summary>
	/// The tournament can be entered: it is unlocked and the backend has answered the last status sync.
	/// </summary>
	public bool IsEnabled
	{
		get { return IsUnlocked && m_hasStatus; }
	}

	/// <summary>
	/// Kept in the player prefs so that the unlock is reported once.
	/// </summary>
	public bool IsUnlockedAnalyticsSent
	{
		get { return ZalnoviaPlayerPrefs.GetInt(k_unlockedAnalyticsSentKey, 0) == 1; }
		set { ZalnoviaPlayerPrefs.SetInt(k_unlockedAnalyticsSentKey, value ? 1 : 0); }
	}

	/// <summary>
	/// True while the player is in the PvP part of the menus; set by the PvP screen.
	/// </summary>
	public bool IsInMultiplayer
	{
		get { return m_isInMultiplayer; }
		set { m_isInMultiplayer = value; }
	}

	/// <summary>
	/// True while a challenge race is set up, raced or its result shown.
	/// </summary>
	public bool IsInChallenge
	{
		get { return m_isInChallenge; }
		set { m_isInChallenge = value; }
	}

	/// <summary>
	/// Whether the no-network popup of a restart offers to give up.
	/// </summary>
	public bool AllowUserToQuit
	{
		get { return m_allowUserToQuit; }
		set { m_allowUserToQuit = value; }
	}

	/// <summary>
	/// A status sync may go out: the tournament is unlocked, none is under way and the last one is
	/// old enough.
	/// </summary>
	public bool CanRefreshStatus
	{
		get
		{
			return IsUnlocked && !m_isSyncingStatus &&
				(m_lastStatusSyncTime < 0f || Time.realtimeSinceStartup - m_lastStatusSyncTime >= m_statusRefreshSeconds);
		}
	}

	public League PlayerLeague
	{
		get { return m_league; }
	}

	public int Score
	{
		get { return m_score; }
	}

	public int GetMedalCount(Medals medal)
	{
		return m_medalCounts[(int)medal];
	}

	/// <summary>
	/// The player's win streak going into the race.
	/// </summary>
	public int WinStreak
	{
		get { return m_winStreak; }
	}

	public int StageId
	{
		get { return m_stageId; }
	}

	public int RetryCost
	{
		get { return m_retryCost; }
	}

	public bool HasWatchToEarnRetry
	{
		get { return m_hasWatchToEarnRetry; }
	}

	public int RefreshOpponentCost
	{
		get { return m_refreshOpponentCost; }
	}

	/// <summary>
	/// The reward of the tournament that has ended, until it is claimed.
	/// </summary>
	public TournamentReward PendingReward
	{
		get { return m_pendingReward; }
	}

	#endregion

	#region Opponent

	/// <summary>
	/// The opponent's name as the player knows them.
	/// </summary>
	public string OpponentAliasName
	{
		get { return Game.Player.GetFriendAlias(m_opponentName); }
	}

	public string OpponentFacebookID
	{
		get { return m_opponentFacebookId; }
	}

	/// <summary>
	/// Index into Game.AvatarSprites, or -1 for none.
	/// </summary>
	public int OpponentAvatar
	{
		get { return m_opponentAvatar; }
	}

	public string OpponentVehicle
	{
		get { return m_opponentVehicle; }
	}

	public int OpponentPrestigeLevel
	{
		get { return m_opponentPrestigeLevel; }
	}

	public int OpponentDistance
	{
		get { return m_opponentDistance; }
	}

	/// <summary>
	/// In seconds.
	/// </summary>
	public float OpponentTime
	{
		get { return m_opponentTime; }
	}

	/// <summary>
	/// The opponent is one of the stage's own ghosts rather than another player.
	/// </summary>
	public bool IsZalnoviaGhost
	{
		get { return m_opponentGhostIndex >= 0; }
	}

	/// <summary>
	/// The opponent's run for the level to race against, made when a challenge is set up; null outside
	/// a challenge.
	/// </summary>
	public ReplayDescription OpponentReplay
	{
		get { return m_opponentReplay; }
	}

	#endregion

	#region Results

	/// <summary>
	/// The race result of the player, or of the opponent, from what the level recorded and what the
	/// backend sent of the opponent's run.
	/// </summary>
	public RaceResult GetResults(bool opponent = false)
	{
		Level level = Game.Level;
		int levelDistance = (int)level.GetLevelDistance();
		int playerDistance;
		float playerTime;
		GetPlayerRun(out playerDistance, out playerTime);

		// The calculator takes times in hundredths of a second.
		int playerTimeHundredths = Mathf.RoundToInt(playerTime * 100f);
		int opponentTimeHundredths = Mathf.RoundToInt(m_opponentTime * 100f);

		RaceResultCalculator calculator = new RaceResultCalculator(m_scoreTimeBonusMultiplier, m_scoreDistanceBonusMultiplier, m_scoreCoinBonusMultiplier, m_scoreCompletionBonusMultiplier, m_maxWinStreak);
		if (opponent)
		{
			// Of the opponent only the run is known: no coins, customisation or streak.
			return calculator.CalculateRaceResult(opponentTimeHundredths, m_opponentDistance, playerTimeHundredths, playerDistance, 0, m_baseModifier, 0, 0, levelDistance);
		}

		int vehicleScoreModifier = Game.CustomisationManager.GetMultiplierTotalPreview(Game.Player.LastPreviewedTruck);
		return calculator.CalculateRaceResult(playerTimeHundredths, playerDistance, opponentTimeHundredths, m_opponentDistance, vehicleScoreModifier, m_baseModifier, level.NormalCurrencyCollected, m_winStreak, levelDistance);
	}

	public bool PlayerWonLevel
	{
		get { return GetResults(false).playerWon; }
	}

	// The result that the backend calculated for the last posted race.
	public bool RaceResultPlayerWon { get { return m_serverResult.playerWon; } }
	public int RaceResultScore { get { return m_serverResult.score; } }
	public int RaceResultCoinBonus { get { return m_serverResult.coinBonus; } }
	public int RaceResultWinStreak { get { return m_serverResult.winStreak; } }
	public int RaceResultVehicleModifier { get { return m_serverResult.vehicleScoreModifier; } }
	public int RaceResultBaseModifier { get { return m_serverResult.baseModifier; } }
	public int RaceResultTotal { get { return m_serverResult.total; } }

	/// <summary>
	/// The distance and time of the player's run, from the replay when one is playing back.
	/// </summary>
	private void GetPlayerRun(out int distance, out float time)
	{
		Level level = Game.Level;
		Truck playerTruck = Game.Player.LoadedTruck;
		RaceRecorder playerRaceRecorder = level.PlayerRaceRecorder;
		bool replay = playerRaceRecorder != null && playerRaceRecorder.Replay;
		distance = replay ? playerRaceRecorder.RaceDistance : (int)playerTruck.CourseDistance;
		time = replay ? playerRaceRecorder.RaceTime : level.RaceTime;
	}

	#endregion

	#region Leaderboard

	public int NumLeaderboardEntries
	{
		get { return m_leaderboard != null ? m_leaderboard.Count : 0; }
	}

	/// <summary>
	/// The player's row; the top row when the player has none.
	/// </summary>
	public int PlayerLeaderboardIndex
	{
		get { return m_leaderboard != null ? Mathf.Max(0, m_leaderboard.PlayerIndex) : 0; }
	}

	public MultiplayerLeaderboard.Entry GetLeaderboardEntry(int index)
	{
		return m_leaderboard != null ? m_leaderboard.GetEntry(index) : null;
	}

	/// <summary>
	/// The number of top ranks promoted to the next league.
	/// </summary>
	public int PromotionSlots
	{
		get { return m_promotionSlots; }
	}

	/// <summary>
	/// The number of bottom ranks demoted to the league below.
	/// </summary>
	public int DemotionSlots
	{
		get { return m_demotionSlots; }
	}

	public Sprite GetMedalSprite(Medals medal)
	{
		return m_medalSprites[(int)medal];
	}

	#endregion

	#region Cooldowns

	private static string CooldownKey(string vehicleName, int prestigeLevel)
	{
		return vehicleName + ":" + prestigeLevel;
	}

	public bool HasCooldown(string vehicleName, int prestigeLevel)
	{
		return GetCooldown(vehicleName, prestigeLevel) > TimeSpan.Zero;
	}

	/// <summary>
	/// The time left on a vehicle's cooldown; zero when it has none.
	/// </summary>
	public TimeSpan GetCooldown(string vehicleName, int prestigeLevel)
	{
		DateTime end;
		if (!m_cooldowns.TryGetValue(CooldownKey(vehicleName, prestigeLevel), out end))
		{
			return TimeSpan.Zero;
		}
		TimeSpan remaining = end - Game.ServerTime;
		return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
	}

	/// <summary>
	/// The time left, for the countdown.
	/// </summary>
	public string GetCooldownAsString(string vehicleName, int prestigeLevel)
	{
		return TimeUtils.BuildShortTimeString(GetCooldown(vehicleName, prestigeLevel));
	}

	/// <summary>
	/// The end of the cooldown in the backend's time format.
	/// </summary>
	public string GetCooldownTimeAsString(string vehicleName, int prestigeLevel)
	{
		DateTime end;
		m_cooldowns.TryGetValue(CooldownKey(vehicleName, prestigeLevel), out end);
		return end.ToString(TimeUtils.JavaScriptISOTimeFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Sets the time left on a vehicle's cooldown (a span of zero or less ends it).
	/// </summary>
	public void SetVehicleCooldown(string vehicleName, int prestigeLevel, TimeSpan remaining)
	{
		m_cooldowns[CooldownKey(vehicleName, prestigeLevel)] = Game.ServerTime + remaining;
	}

	/// <summary>
	/// The Premium price of removing a cooldown: a price for each started hour left.
	/// </summary>
	public int GetCooldownPremiumCost(string vehicleName, int prestigeLevel)
	{
		TimeSpan remaining = GetCooldown(vehicleName, prestigeLevel);
		return (int)Math.Ceiling(remaining.TotalHours) * m_cooldownPremiumCostPerHour;
	}

	/// <summary>
	/// Removes a vehicle cooldown, paid with stamina or Premium through the backend, or on the client
	/// only. The callback gets whether it was removed and whether the tournament has ended.
	/// </summary>
	public void RemoveVehicleCooldown(string vehicleName, int prestigeLevel, RemoveCooldownType removeType, Action<bool, bool> onComplete)
	{
		if (removeType == RemoveCooldownType.ClientOnly)
		{
			m_cooldowns.Remove(CooldownKey(vehicleName, prestigeLevel));
			onComplete(true, m_tournamentEnded);
			return;
		}

		if (CheckTournamentHasEnded(() => ReturnToMainScreen(true)))
		{
			onComplete(false, true);
			return;
		}

		UILoadingOverlay.Show();
		StartCoroutine(RemoveVehicleCooldownRoutine(vehicleName, prestigeLevel, removeType, onComplete));
	}

	private IEnumerator RemoveVehicleCooldownRoutine(string vehicleName, int prestigeLevel, RemoveCooldownType removeType, Action<bool, bool> onComplete)
	{
		Dictionary<string, object> args = new Dictionary<string, object>
		{
			{ "vehicleName", vehicleName },
			{ "prestigeLevel", prestigeLevel },
			{ "removeType", (int)removeType },
		};
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.removeVehicleCooldown(args, response);

		bool success = IsAnswered(response);
		if (success)
		{
			m_cooldowns.Remove(CooldownKey(vehicleName, prestigeLevel));
		}
		else
		{
			OpenMessagePopup(LocalisationKeys.POPUP_PVP_PURCHASE_COOLDOWN_TITLE, LocalisationKeys.POPUP_PVP_PURCHASE_FAILED_BODY);
		}
		onComplete(success, m_tournamentEnded);
	}

	#endregion

	#region Sync

	/// <summary>
	/// Brings everything in sync with the backend: status, round, opponent, cooldowns, leaderboard and
	/// season. A free stamina that the backend reports is offered in its popup.
	/// </summary>
	public void Sync(Action<bool> onComplete)
	{
		StartCoroutine(SyncRoutine(onComplete));
	}

	private IEnumerator SyncRoutine(Action<bool> onComplete)
	{
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.sync(response);

		bool success = IsAnswered(response);
		if (success)
		{
			ParseSync(response);
		}
		m_hasStatus = success;

		if (OnStatusUpdated != null)
		{
			OnStatusUpdated(success);
		}
		if (onComplete != null)
		{
			onComplete(success);
		}

		if (success && m_freeStaminaCount > 0)
		{
			UIMultiplayerFreeStaminaPopup.Data data = new UIMultiplayerFreeStaminaPopup.Data(LocalisationKeys.POPUP_PVP_FREE_STAMINA_TITLE, LocalisationKeys.POPUP_PVP_FREE_STAMINA_BODY, () => ClaimFreeStamina(null));
			data.m_staminaCount = m_freeStaminaCount;
			data.SetOneButton(true);
			ZalnoviaScreenManager.OpenPopup(PopupNames.MultiplayerFreeStaminaPopup, data);
		}
	}

	/// <summary>
	/// Brings the tournament status in sync with the backend.
	/// </summary>
	public void SyncStatus(Action<bool> onComplete)
	{
		m_isSyncingStatus = true;
		if (OnBeginSyncStatus != null)
		{
			OnBeginSyncStatus();
		}
		StartCoroutine(SyncStatusRoutine(onComplete));
	}

	private IEnumerator SyncStatusRoutine(Action<bool> onComplete)
	{
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.syncStatus(response);

		bool success = IsAnswered(response);
		if (success)
		{
			ParseSync(response);
		}
		m_hasStatus = success;
		m_isSyncingStatus = false;
		m_lastStatusSyncTime = Time.realtimeSinceStartup;

		if (OnStatusUpdated != null)
		{
			OnStatusUpdated(success);
		}
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	/// <summary>
	/// Reads each part of a sync answer that is present.
	/// </summary>
	private void ParseSync(IDictionary<string, object> response)
	{
		ResponseHelper data = new ResponseHelper(response);

		// A new season means the tournament the player was in has ended: its reward comes from the
		// player's last rank, and the league it moved to from the new status.
		bool rewardEarned = false;
		if (data.ContainsKey("seasonId"))
		{
			string seasonId = Convert.ToString(response["seasonId"], CultureInfo.InvariantCulture);
			if (m_seasonId != null && seasonId != m_seasonId)
			{
				m_tournamentEnded = true;
				MultiplayerLeaderboard.Entry entry = m_leaderboard != null ? m_leaderboard.GetEntry(m_leaderboard.PlayerIndex) : null;
				if (entry != null)
				{
					m_pendingReward = new TournamentReward(m_seasonId, entry.m_rank, entry.m_premiumCurrency, entry.m_workshopCurrency, entry.m_prestigeCurrency, m_league, m_league);
					rewardEarned = true;
				}
			}
			m_seasonId = seasonId;
		}

		if (data.ContainsKey("playerMultiplayerStatus"))
		{
			ParseStatus(data.GetDictionary("playerMultiplayerStatus"));
			if (rewardEarned)
			{
				m_pendingReward.m_newLeague = m_league;
			}
		}
		if (data.ContainsKey("roundStatus"))
		{
			ParseRound(data.GetDictionary("roundStatus"));
		}
		if (data.ContainsKey("opponent"))
		{
			ParseOpponent(data.GetDictionary("opponent"));
		}
		if (data.ContainsKey("vehicleCooldowns"))
		{
			m_cooldowns.Clear();
			foreach (object item in (IEnumerable)response["vehicleCooldowns"])
			{
				ResponseHelper cooldown = new ResponseHelper((IDictionary<string, object>)item);
				// The prestige level comes as a string.
				SetCooldownEnd(cooldown.GetString("vehicleName", string.Empty), cooldown.GetInt("prestigeLevel", 0), cooldown.GetString("cooldown", string.Empty));
			}
		}
		if (data.ContainsKey("leaderboard"))
		{
			m_leaderboard = new MultiplayerLeaderboard(data.GetDictionary("leaderboard"));
		}
	}

	private void ParseStatus(IDictionary<string, object> status)
	{
		ResponseHelper data = new ResponseHelper(status);
		m_league = (League)data.GetInt("league", (int)m_league);
		m_score = data.GetInt("score", m_score);
		m_medalCounts[(int)Medals.Gold] = data.GetInt("goldMedals", m_medalCounts[(int)Medals.Gold]);
		m_medalCounts[(int)Medals.Silver] = data.GetInt("silverMedals", m_medalCounts[(int)Medals.Silver]);
		m_medalCounts[(int)Medals.Bronze] = data.GetInt("bronzeMedals", m_medalCounts[(int)Medals.Bronze]);
		m_baseModifier = data.GetInt("baseModifier", m_baseModifier);
		m_winStreak = data.GetInt("winStreak", m_winStreak);
		// The backend reports a free stamina on one sync only, as true.
		m_freeStaminaCount = data.ContainsKey("freeStamina") ? Convert.ToInt32(status["freeStamina"]) : 0;
	}

	private void ParseRound(IDictionary<string, object> round)
	{
		ResponseHelper data = new ResponseHelper(round);
		m_stageId = data.GetInt("stageId", m_stageId);
		m_retryCost = data.GetInt("retryCost", m_retryCost);
		if (data.ContainsKey("watchToEarnRetry"))
		{
			m_hasWatchToEarnRetry = Convert.ToBoolean(round["watchToEarnRetry"]);
		}
		m_refreshOpponentCost = data.GetInt("refreshOpponentCost", m_refreshOpponentCost);
	}

	private void ParseOpponent(IDictionary<string, object> opponent)
	{
		ResponseHelper data = new ResponseHelper(opponent);
		m_opponentId = data.GetString("id", string.Empty);
		m_opponentName = data.GetString("name", string.Empty);
		m_opponentFacebookId = data.GetString("fbid", string.Empty);
		m_opponentAvatar = data.GetInt("avatarId", -1);
		m_refreshOpponentCost = data.GetInt("opponentRefreshCost", m_refreshOpponentCost);

		IDictionary<string, object> performance = data.ContainsKey("opponentPerformance") ? data.GetDictionary("opponentPerformance") : new Dictionary<string, object>();
		ResponseHelper run = new ResponseHelper(performance);
		m_opponentVehicle = run.GetString("vehicleName", string.Empty);
		m_opponentPrestigeLevel = run.GetInt("prestigeLevel", 0);
		m_opponentDistance = run.GetInt("distance", 0);
		m_opponentTime = run.GetFloat("time", 0f);
		m_opponentGhostIndex = run.GetInt("ghostIndex", -1);
		m_opponentReplay = null;
	}

	private void SetCooldownEnd(string vehicleName, int prestigeLevel, string cooldown)
	{
		m_cooldowns[CooldownKey(vehicleName, prestigeLevel)] = TimeUtils.ParseJavaScriptISODateTimeString(cooldown);
	}

	/// <summary>
	/// Failures come back in the answer as "errorCode".
	/// </summary>
	private static bool HasError(IDictionary<string, object> response)
	{
		return response.ContainsKey("errorCode");
	}

	/// <summary>
	/// An answer that carries nothing was never sent (the REST backend sends nothing while the player
	/// is not logged in), which is no success where the backend always answers something.
	/// </summary>
	private static bool IsAnswered(IDictionary<string, object> response)
	{
		return response.Count > 0 && !HasError(response);
	}

	#endregion

	#region Opponent refresh, rewards, free stamina

	/// <summary>
	/// Asks the backend for another opponent for the round; the backend charges the refresh cost.
	/// </summary>
	public void RefreshOpponent(Action<bool> onComplete)
	{
		StartCoroutine(RefreshOpponentRoutine(onComplete));
	}

	private IEnumerator RefreshOpponentRoutine(Action<bool> onComplete)
	{
		Dictionary<string, object> args = new Dictionary<string, object> { { "stageId", m_stageId } };
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.refreshOpponent(args, response);

		// Without an opponent in the answer the refresh went wrong.
		bool success = !HasError(response) && response.ContainsKey("opponent");
		if (success)
		{
			ParseOpponent(new ResponseHelper(response).GetDictionary("opponent"));
		}
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	/// <summary>
	/// Claims the reward of the tournament that has ended.
	/// </summary>
	public void ClaimReward(Action<bool> onComplete)
	{
		StartCoroutine(ClaimRewardRoutine(onComplete));
	}

	private IEnumerator ClaimRewardRoutine(Action<bool> onComplete)
	{
		Dictionary<string, object> args = new Dictionary<string, object> { { "seasonId", m_pendingReward.m_seasonId } };
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.claimReward(args, response);

		bool success = IsAnswered(response);
		if (success)
		{
			m_pendingReward = null;
		}
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	/// <summary>
	/// Claims the free stamina that the backend reported.
	/// </summary>
	public void ClaimFreeStamina(Action<bool> onComplete)
	{
		StartCoroutine(ClaimFreeStaminaRoutine(onComplete));
	}

	private IEnumerator ClaimFreeStaminaRoutine(Action<bool> onComplete)
	{
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.claimFreeStamina(response);

		bool success = IsAnswered(response);
		if (success)
		{
			m_freeStaminaCount = 0;
		}
		else
		{
			OpenMessagePopup(LocalisationKeys.POPUP_PVP_FREE_STAMINA_TITLE, LocalisationKeys.PVP_FAIL_TO_CLAIM_FREE_STAMINA);
		}
		if (onComplete != null)
		{
			onComplete(success);
		}
	}

	#endregion

	#region Challenge

	/// <summary>
	/// Sets up a challenge race on a stage: another player's run is fetched as the opponent's replay,
	/// the backend starts the race for the previewed vehicle (which then cools down), and the vehicle
	/// and stage are loaded. Ends in OnSetupChallengeSuccess or OnSetupChallengeFailed.
	/// </summary>
	public void UpdateChallengeReplays(int stageId, Action<bool> onComplete)
	{
		StartCoroutine(SetupChallengeRoutine(stageId, onComplete));
	}

	private IEnumerator SetupChallengeRoutine(int stageId, Action<bool> onComplete)
	{
		Player player = Game.Player;
		Truck truck = player.LastPreviewedTruck;

		// A stage ghost races from the stage's own data; another player's run comes from the server
		// (the opponent answer names no slot or region).
		if (!IsZalnoviaGhost && !string.IsNullOrEmpty(m_opponentId))
		{
			bool fetching = true;
			bool fetched = false;
			Game.ReplayManager.UpdateExternalReplay(m_opponentId, stageId, 0, null, ReplayManager.ReplayType.Multiplayer, success =>
			{
				fetched = success;
				fetching = false;
			});
			while (fetching)
			{
				yield return null;
			}
			if (!fetched)
			{
				FailChallengeSetup(LocalisationKeys.PVP_FAIL_TO_START_CHALLENGE_REPLAY, onComplete);
				yield break;
			}
		}

		bool started = false;
		yield return StartRaceRoutine(truck, false, success => started = success);
		if (!started)
		{
			FailChallengeSetup(LocalisationKeys.FAIL_TO_GENERATE_CHALLENGE, onComplete);
			yield break;
		}

		// The challenge stage is not kept as the player's last loaded stage.
		player.LoadTruck(truck.m_name, true);
		bool loaded = false;
		Action<bool> onLevelLoaded = changed => loaded = true;
		Game.OnLevelLoaded += onLevelLoaded;
		ZalnoviaSingleton<Game>.Get.LoadStage(Game.SetLibrary.FindStageById(stageId), false, false);
		while (!loaded)
		{
			yield return null;
		}
		Game.OnLevelLoaded -= onLevelLoaded;

		m_opponentReplay = CreateOpponentReplay(stageId);

		UILoadingOverlay.Hide();
		if (onComplete != null)
		{
			onComplete(true);
		}
		if (OnSetupChallengeSuccess != null)
		{
			OnSetupChallengeSuccess();
		}
	}

	private void FailChallengeSetup(LocalisationKeys body, Action<bool> onComplete)
	{
		UILoadingOverlay.Hide();
		OpenMessagePopup(LocalisationKeys.CONNECTION_ERROR_TITLE, body);
		if (onComplete != null)
		{
			onComplete(false);
		}
		if (OnSetupChallengeFailed != null)
		{
			OnSetupChallengeFailed();
		}
	}

	/// <summary>
	/// Starts a race on the backend: the answer gives the next retry's cost and watch-to-earn offer,
	/// the vehicle's new cooldown and the token of the race.
	/// </summary>
	private IEnumerator StartRaceRoutine(Truck truck, bool watchToEarn, Action<bool> onComplete)
	{
		string vehicleName = truck.Type.ToString();
		int prestigeLevel = truck.SelectedPrestigeLevel;
		Dictionary<string, object> args = new Dictionary<string, object>
		{
			{ "vehicleName", vehicleName },
			{ "prestigeLevel", prestigeLevel },
			{ "stageId", m_stageId },
		};
		if (watchToEarn)
		{
			args.Add("watchToEarnRetry", true);
		}
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.startRace(args, response);

		bool success = IsAnswered(response);
		if (success)
		{
			ResponseHelper data = new ResponseHelper(response);
			m_retryCost = data.GetInt("nextRetryCost", m_retryCost);
			if (data.ContainsKey("watchToEarnRetryAvailable"))
			{
				m_hasWatchToEarnRetry = Convert.ToBoolean(response["watchToEarnRetryAvailable"]);
			}
			if (data.ContainsKey("vehicleCooldown"))
			{
				ResponseHelper cooldown = new ResponseHelper(data.GetDictionary("vehicleCooldown"));
				SetCooldownEnd(cooldown.GetString("vehicleName", vehicleName), prestigeLevel, cooldown.GetString("cooldown", string.Empty));
			}
			m_raceToken = data.ContainsKey("raceToken") ? Convert.ToString(response["raceToken"], CultureInfo.InvariantCulture) : null;
		}
		onComplete(success);
	}

	/// <summary>
	/// The opponent's run for the level: the fetched run of another player, or the opponent's figures
	/// with the recording of that stage ghost when one is kept. A stage ghost carries its index as
	/// avatar, another player their Facebook id.
	/// </summary>
	private ReplayDescription CreateOpponentReplay(int stageId)
	{
		ReplayManager replayManager = Game.ReplayManager;
		if (IsZalnoviaGhost)
		{
			ReplayDescription ghost = replayManager.GetStageGhostReplay(Game.SetLibrary.FindStageById(stageId), m_opponentGhostIndex);
			ReplayDescription ghostReplay = new ReplayDescription(m_opponentDistance, m_opponentTime, OpponentAliasName, ReplayManager.ReplayType.Zalnovia, ghost != null ? ghost.trackVersion : 0, ghost != null ? ghost.ghostData : null);
			ghostReplay.avatarInfo = m_opponentGhostIndex.ToString(CultureInfo.InvariantCulture);
			return ghostReplay;
		}

		ReplayDescription fetched = string.IsNullOrEmpty(m_opponentId) ? null : replayManager.GetReplay(ReplayManager.ReplayType.Multiplayer, stageId);
		if (fetched != null)
		{
			return fetched;
		}
		ReplayDescription replay = new ReplayDescription(m_opponentDistance, m_opponentTime, OpponentAliasName, ReplayManager.ReplayType.Multiplayer, 0, null);
		if (!string.IsNullOrEmpty(m_opponentFacebookId))
		{
			replay.avatarInfo = "FB:" + m_opponentFacebookId;
		}
		return replay;
	}

	/// <summary>
	/// Starts the challenge again: a new attempt (at the retry cost) on the backend, then the level is
	/// reset. Ends in OnRestartComplete.
	/// </summary>
	public void RestartLevel()
	{
		if (!Game.CheckConnection(m_allowUserToQuit, k_connectionTimeout, RestartLevel, FailRestart))
		{
			return;
		}

		UILoadingOverlay.Show();
		StartCoroutine(RestartChallengeRoutine(false));
	}

	/// <summary>
	/// Shows a rewarded ad and, once it is closed, starts the challenge again on the free retry.
	/// </summary>
	public void WatchToEarnRetry()
	{
		if (Game.AdsManager.ShowAdIfRequired(AdsManager.ZoneType.Checkpoint, true, ZalnoviaAds.AdShowOptions.ShowUncached))
		{
			ZalnoviaAds.AdClosed += OnWatchToEarnAdClosed;
		}
		else
		{
			FailRestart();
		}
	}

	private void OnWatchToEarnAdClosed()
	{
		ZalnoviaAds.AdClosed -= OnWatchToEarnAdClosed;
		UILoadingOverlay.Show();
		StartCoroutine(RestartChallengeRoutine(true));
	}

	private IEnumerator RestartChallengeRoutine(bool watchToEarn)
	{
		bool started = false;
		yield return StartRaceRoutine(Game.Player.LoadedTruck, watchToEarn, success => started = success);
		UILoadingOverlay.Hide();

		if (!started)
		{
			FailRestart();
			yield break;
		}

		if (OnSetupChallengeSuccess != null)
		{
			OnSetupChallengeSuccess();
		}
		RaiseRestartComplete(true);

		// Reset after the listeners have reported the race that ended.
		Game.Level.Reset(false);
	}

	/// <summary>
	/// A restart that did not start a new attempt fails as a challenge setup and as a restart.
	/// </summary>
	private void FailRestart()
	{
		if (OnSetupChallengeFailed != null)
		{
			OnSetupChallengeFailed();
		}
		RaiseRestartComplete(false);
	}

	private void RaiseRestartComplete(bool success)
	{
		if (OnRestartComplete != null)
		{
			OnRestartComplete(success);
		}
	}

	/// <summary>
	/// Posts the player's run to the backend, which calculates the result; the answer is kept for the
	/// comparison with the client's (RaceResult*).
	/// </summary>
	public IEnumerator PostResultToServer(Action<bool> onComplete)
	{
		UILoadingOverlay.Show();

		int distance;
		float time;
		GetPlayerRun(out distance, out time);
		Truck truck = Game.Player.LoadedTruck;
		RaceResult clientResult = GetResults(false);

		Dictionary<string, object> args = new Dictionary<string, object>
		{
			{ "raceToken", m_raceToken },
			{ "vehicleName", truck.Type.ToString() },
			{ "prestigeLevel", truck.SelectedPrestigeLevel },
			{ "distance", distance },
			{ "time", Mathf.RoundToInt(time * 100f) },
			{ "coins", Game.Level.NormalCurrencyCollected },
			// The client's result as the token the backend checks its own against.
			{ "clientResult", JsonConvert.SerializeObject(clientResult) },
		};
		Dictionary<string, object> response = new Dictionary<string, object>();
		yield return m_networkInterface.endRace(args, response);

		bool success = IsAnswered(response);
		if (success)
		{
			ResponseHelper data = new ResponseHelper(response);
			IDictionary<string, object> result = data.ContainsKey("result") ? data.GetDictionary("result") : new Dictionary<string, object>();
			ResponseHelper server = new ResponseHelper(result);
			int winStreak = server.GetInt("winStreak", 0);
			// playerWon is no part of the token: a win is what keeps a streak going.
			m_serverResult = new RaceResult(winStreak > 0, server.GetInt("score", 0), server.GetInt("coinBonus", 0), winStreak, server.GetInt("vehicleScoreModifier", 0), server.GetInt("baseModifier", 0), server.GetInt("total", 0));
			m_winStreak = winStreak;
			m_score = data.GetInt("score", m_score);
		}
		onComplete(success);
	}

	/// <summary>
	/// Shows the tournament-ended popup when the tournament has ended; its button runs onEnded.
	/// </summary>
	public bool CheckTournamentHasEnded(Action onEnded)
	{
		if (!m_tournamentEnded)
		{
			return false;
		}

		UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.PVP_POPUP_TOURNAMENT_ENDED_TITLE, LocalisationKeys.PVP_POPUP_TOURNAMENT_ENDED_BODY, onEnded);
		data.SetOneButton(true);
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, data);
		return true;
	}

	/// <summary>
	/// Forgets the race that has ended; the round and opponent stay until the next sync.
	/// </summary>
	public void ClearMultiplayerInfo()
	{
		m_isInChallenge = false;
		m_allowUserToQuit = false;
		m_raceToken = null;
		m_opponentReplay = null;
	}

	/// <summary>
	/// Leaves the tournament for the main screen, resetting a challenge level.
	/// </summary>
	public void ReturnToMainScreen(bool tournamentEnded = false)
	{
		UILoadingOverlay.Hide();

		bool wasInChallenge = m_isInChallenge;
		ClearMultiplayerInfo();
		m_isInMultiplayer = false;
		if (tournamentEnded)
		{
			m_tournamentEnded = false;
		}

		Level level = Game.Level;
		if (wasInChallenge && level)
		{
			level.Reset(false);
		}

		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.MainScreen);
	}

	private static void OpenMessagePopup(LocalisationKeys title, LocalisationKeys body)
	{
		UIConfirmPopup.Data data = new UIConfirmPopup.Data(title, body);
		data.SetOneButton(true);
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, data);
	}

	#endregion
}
