using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Zalnovia.HillDash2.Tournaments;

/// <summary>
/// Defines a class that mocks responses from the multiplayer backend.
/// </summary>
internal class MockMPNetworkInterface : IMPNetworkInterface
{
    private const int k_testLeaderboardOpponents = 14;
    private const int k_defaultTestRetryCost = 100;
    private const int k_defaultTestRefreshCost = 100;

    private int m_opponentId = 1;
    private int m_stageId = 1;
    private int m_retryCost = k_defaultTestRetryCost;
    private int m_refreshCost = k_defaultTestRefreshCost;
    private bool m_watchToEarnAvailable = false;
    private int m_score = 123;
    private int m_attempts = 0;
    private MultiplayerManager.League m_league = MultiplayerManager.League.Stone;
    private MultiplayerManager.TournamentReward m_tournamentReward = new MultiplayerManager.TournamentReward(null, 1, 0, 0, 0, MultiplayerManager.League.Stone, MultiplayerManager.League.Stone);
    private Guid m_SeasonGuid = Guid.NewGuid();
    private Guid m_raceToken = Guid.Empty;

    private bool m_hasAwardedFreeStamina = false;
    private bool m_freeStaminaToUse = false;

    private int m_goldMedals = 0;
    private int m_silverMedals = 0;
    private int m_bronzeMedals = 0;

    private IDictionary<string, object> m_cachedOpponent = null;
    
    /// <summary>
    /// Constructor
    /// </summary>
    public MockMPNetworkInterface() { }

    /// <summary>
    /// Brings multiplayer data in sync with the backend.
    /// </summary>
    ///
    /// <param name="response">Result to populate with multiplayer data.</param>
    ///
    /// <returns>Yields until the data is synchronised.</returns>
    public IEnumerator sync(IDictionary<string, object> response)
    {
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        var multiplayerManager = Game.MultiplayerManager;

        // Add status response
        var playerMultiplayerStatus = new Dictionary<string, object>();
        playerMultiplayerStatus.Add("league", (int)m_league);
        playerMultiplayerStatus.Add("score", m_score);
        playerMultiplayerStatus.Add("goldMedals", m_goldMedals);
        playerMultiplayerStatus.Add("silverMedals", m_silverMedals);
        playerMultiplayerStatus.Add("bronzeMedals", m_bronzeMedals);

        // Free stamina is reported on only one sync after endRace grants it, and the flag is
        // cleared as soon as it is reported.
        if (m_freeStaminaToUse)
        {
            playerMultiplayerStatus.Add("freeStamina", true);
            m_freeStaminaToUse = false;
        }

        // The base cooldown is given in seconds: 2 * 60 = 120.
        playerMultiplayerStatus.Add("baseCooldown", 2 * 60);

        response.Add("playerMultiplayerStatus", playerMultiplayerStatus);

        // Add round status
        var roundStatus = new Dictionary<string, object>();
        roundStatus.Add("stageId", m_stageId);
        roundStatus.Add("previewStageId1", 1);
        roundStatus.Add("previewStageId2", 1);
        roundStatus.Add("attempts", m_attempts);
        roundStatus.Add("retryCost", m_retryCost);
        roundStatus.Add("watchToEarnRetry", m_watchToEarnAvailable);
        roundStatus.Add("refreshOpponentCost", m_refreshCost);

        response.Add("roundStatus", roundStatus);

        // Add an opponent
        if (m_cachedOpponent == null)
        {
            // The opponent is generated once and cached, so repeated syncs show the same opponent
            // until refreshOpponent or stage data replaces it.
            m_cachedOpponent = GenerateOpponentForStage(m_stageId);
        }

        response.Add("opponent", m_cachedOpponent);

        // Add any cooldowns that remain.
        var vehicleCooldowns = new List<IDictionary<string, object>>();

        // Go through all vehicles
        var truckLibrary = Game.TruckLibrary;

        foreach (var truck in truckLibrary.Trucks)
        {
            string truckName = truck.Type.ToString();

            // Prestige levels 0 to 2 inclusive are checked for every truck.
            for (int i = 0; i <= 2; ++i)
            {
                if (multiplayerManager.HasCooldown(truckName, i))
                {
                    IDictionary<string, object> cooldown = new Dictionary<string, object>();
                    string cooldownTime = multiplayerManager.GetCooldownTimeAsString(truckName, i);
                    cooldown.Add("vehicleName", truckName);
                    // The prestige level is sent as a string, not an int, which matches the other
                    // string-valued cooldown fields.
                    cooldown.Add("prestigeLevel", i.ToString());
                    cooldown.Add("cooldown", cooldownTime);

                    vehicleCooldowns.Add(cooldown);
                }
            }
        }

        response.Add("vehicleCooldowns", vehicleCooldowns);

        // Add the leaderboard
        var leaderboardPlayers = new List<IDictionary<string, object>>();
        // Opponent scores fall off as 5000 / rank, truncated: rank 1 gives 5000, rank 2 gives
        // 2500, rank 3 gives 1666 and rank 14 gives 357.
        for (int i = 0; i < k_testLeaderboardOpponents; ++i)
        {
            int opponentRank = i + 1;
            var playerName = "Test Opponent " + (i + 1);
            var playerScore = (int)(5000f * (1f / opponentRank));
            var lbpEntry = new Dictionary<string, object>();
            lbpEntry.Add("name", playerName);
            lbpEntry.Add("score", playerScore);
            lbpEntry.Add("avatarId", string.Empty);
            leaderboardPlayers.Add(lbpEntry);
        }

        var playerEntry = new Dictionary<string, object>();
        playerEntry.Add("name", ZalnoviaText.Localise(LocalisationKeys.MP_YOU));
        playerEntry.Add("score", m_score);
        playerEntry.Add("avatarId", string.Empty);
        playerEntry.Add("isPlayer", true);
        // The player is appended after the opponents without sorting, so any ordering by score has
        // to happen on the receiving side.
        leaderboardPlayers.Add(playerEntry);

        var leaderboardRewards = new List<IDictionary<string, object>>();
        // There are 15 reward tiers, one for each of the 14 opponents plus the player. Each amount
        // is the base divided by the rank and truncated, so rank 3 gives 3333 premium, 833
        // workshop and 333 prestige.
        for (int i = 0; i < 15; ++i)
        {
            int rewardRank = i + 1;
            int premiumCurrencyReward = (int)(10000f * (1f / rewardRank));
            int workshopCurrencyReward = (int)(2500f * (1f / rewardRank));
            int prestigeCurrencyReward = (int)(1000f * (1f / rewardRank));

            var rewardEntry = new Dictionary<string, object>();
            rewardEntry.Add("premiumReward", premiumCurrencyReward);
            rewardEntry.Add("workshopReward", workshopCurrencyReward);
            rewardEntry.Add("prestigeReward", prestigeCurrencyReward);
            leaderboardRewards.Add(rewardEntry);
        }

        var leaderboard = new Dictionary<string, object>();
        leaderboard.Add("players", leaderboardPlayers);
        leaderboard.Add("rewards", leaderboardRewards);

        response.Add("leaderboard", leaderboard);

        // Add a seasonal Guid
        response.Add("seasonId", m_SeasonGuid);
    }

    /// <summary>
    /// Refreshes the opponent being shown whilst on the race screen.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with new opponent data, null if something went wrong during the refresh.</param>
    ///
    /// <returns>Yields until the refresh is complete.</returns>
    public IEnumerator refreshOpponent(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        var argsData = new ResponseHelper(args);
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        // Charge for the cost.
        if (m_cachedOpponent != null)
        {
            var opponentData = new ResponseHelper(m_cachedOpponent);
            // The charge comes from the cost stored in the opponent when it was generated, not
            // from m_refreshCost. A refresh made before any sync has no cached opponent and is not
            // charged.
            int opponentRefreshCost = opponentData.GetInt("opponentRefreshCost");

            var paidAmount = new Currency.Amount("Premium", opponentRefreshCost);
            var gameCurrency = Game.Currency;
            gameCurrency.RemoveFromBalance(paidAmount, Currency.PurchaseType.PVPOpponent, "PVPOpponent");

            // The refresh cost is always the default, so every opponent carries a cost of 100
            // unless this constant changes.
            m_refreshCost = k_defaultTestRefreshCost; // Reset the cost back to normal
        }

        // Bump the opponent, and generate a new one.
        ++m_opponentId;
        // This is generated after the reset above, so the new opponent's "opponentRefreshCost"
        // reflects the reset value.
        m_cachedOpponent = GenerateOpponentForStage(m_stageId);

        if (m_cachedOpponent != null)
        {
            // Add an opponent
            response.Add("opponent", m_cachedOpponent);
        }
        else
        {
            // Assigning null only rebinds the local parameter, so the caller's dictionary is left
            // as it was, without an "opponent" entry.
            response = null;
        }
    }

    private IDictionary<string, object> GenerateOpponentForStage(int stageId)
    {
        // Populate info about the opponent
        var opponent = new Dictionary<string, object>();
        opponent.Add("name", "Test Data Opponent " + m_opponentId);
        opponent.Add("id", string.Empty);
        opponent.Add("fbid", string.Empty);
        opponent.Add("gpid", string.Empty);

        // Special opponent stuff (only when real one comes in, if at all)
        var setLibrary = Game.SetLibrary;
        var stage = setLibrary.FindStageById(stageId);
        // FindStageById is dereferenced without a check, so stageId has to match a stage in the
        // library.
        int ghostCount = stage.m_ghosts.Length;

        if (ghostCount > 0)
        {
            var opponentPerformance = new Dictionary<string, object>();

            // Handle special opponent performance data
            int ghostIndex = UnityEngine.Random.Range(0, ghostCount);
            var randomGhost = stage.m_ghosts[ghostIndex];
            opponentPerformance.Add("vehicleName", randomGhost.m_truckType);
            opponentPerformance.Add("distance", randomGhost.m_distance);
            opponentPerformance.Add("time", randomGhost.m_time);
            opponentPerformance.Add("ghostIndex", ghostIndex);

            opponent.Add("opponentPerformance", opponentPerformance);
        }
        opponent.Add("opponentRefreshCost", m_refreshCost);

        return opponent;
    }

    /// <summary>
    /// Notifies the backend that the player is starting a multiplayer race.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with new race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    public IEnumerator startRace(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        var argsData = new ResponseHelper(args);
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        // Bump the round, start to new one.
        ++m_attempts;

        response.Add("nextRetryCost", m_retryCost);
        response.Add("watchToEarnRetryAvailable", m_watchToEarnAvailable);

        // Give the truck a fake cool down
        IDictionary<string, object> cooldown = new Dictionary<string, object>();
        cooldown.Add("vehicleName", argsData.GetString("vehicleName"));
        // The cooldown is set 120 hours ahead of server time and formatted as a UTC ISO-8601
        // string with milliseconds.
        var vehicleCooldownTime = Game.ServerTime.AddHours(120.0);
        cooldown.Add("cooldown", vehicleCooldownTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
        response.Add("vehicleCooldown", cooldown);

        // Give race token
        m_raceToken = Guid.NewGuid();
        response.Add("raceToken", m_raceToken);

        // Increment the retry cost next time and set back to initial on refresh
        m_retryCost += k_defaultTestRetryCost;
        m_refreshCost = k_defaultTestRefreshCost;
    }

    /// <summary>
    /// Notifies the backend that the player has completed a multiplayer race and provides them their score.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with the updated race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    public IEnumerator endRace(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        var argsData = new ResponseHelper(args);
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        var raceResult = Game.MultiplayerManager.GetResults();
        // Negative race totals are clamped so that the cumulative score never decreases, while the
        // result block still reports the raw total.
        m_score += Mathf.Max(0, raceResult.total);

        var result = new Dictionary<string, object>();
        result.Add("score", raceResult.score);
        result.Add("coinBonus", raceResult.coinBonus);
        result.Add("winStreak", raceResult.winStreak);
        result.Add("vehicleScoreModifier", raceResult.vehicleScoreModifier);
        result.Add("total", raceResult.total);
        response.Add("result", result);

        response.Add("score", m_score);

        // Stamina is granted only on the first endRace for each instance, and it sets the flag
        // that the next sync reports as "freeStamina".
        if (!m_hasAwardedFreeStamina)
        {
            m_hasAwardedFreeStamina = true;
            m_freeStaminaToUse = true;

            var currency = Game.Currency;
            currency.AddToBalance(new Currency.Amount("Stamina", 1));
        }

        // Reset back to defaults
        m_retryCost = k_defaultTestRetryCost;
        // Clearing the token marks that no race is in progress. The retry cost is also reset, so a
        // new round starts at 100.
        m_raceToken = Guid.Empty;
    }

    /// <summary>
    /// Notifies the backend a reward has been claimed for completing a multiplayer league.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with the updated race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    public IEnumerator claimReward(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        var argsData = new ResponseHelper(args);
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        // The reward is fixed when the object is constructed with a medal of 1 and zero
        // currencies. Any medal value that none of these cases covers awards nothing.
        switch (m_tournamentReward.m_medal)
        {
        case MultiplayerManager.Medals.Gold:
            ++m_goldMedals;
            break;

        case MultiplayerManager.Medals.Silver:
            ++m_silverMedals;
            break;

        case MultiplayerManager.Medals.Bronze:
            ++m_bronzeMedals;
            break;
        }

        // Award the rewards

        var gameCurrency = Game.Currency;
        // The currency amounts are added even when they are zero.
        gameCurrency.AddToBalance(new Currency.Amount("Premium", m_tournamentReward.m_premiumCurrency));
        gameCurrency.AddToBalance(new Currency.Amount("Workshop", m_tournamentReward.m_workshopCurrency));
        gameCurrency.AddToBalance(new Currency.Amount("Prestige", m_tournamentReward.m_prestigeCurrency));
        AddServerTime(response);
    }

	/// <summary>
	/// Notifies the backend a vehicle cooldown has been removed.
	/// </summary>
	///
	/// <param name="args">The request parameters.</param>
	/// <param name="response">Result to populate with the updated race data.</param>
	///
	/// <returns>Yields until the request completes.</returns>
	public IEnumerator removeVehicleCooldown(IDictionary<string, object> args, IDictionary<string, object> response)
	{
		var argsData = new ResponseHelper(args);
		yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

		string vehicleName = argsData.GetString("vehicleName");
		int prestigeLevel = argsData.GetInt("prestigeLevel");
		// Only Stamina and Premium charge anything. Any other remove type does nothing here, and
		// the cooldown itself is not cleared by this mock.
		var useStamina = (MultiplayerManager.RemoveCooldownType)argsData.GetInt("removeType");

		if (useStamina == MultiplayerManager.RemoveCooldownType.Stamina)
		{
			// Pay with stamina
			var paidAmount = new Currency.Amount("Stamina", 1);
			var gameCurrency = Game.Currency;
			gameCurrency.RemoveFromBalance(paidAmount, Currency.PurchaseType.VehicleCooldown, "VehicleCooldownStamina");
		}
		else if (useStamina == MultiplayerManager.RemoveCooldownType.Premium)
		{
			// The premium price is taken from the client-side manager for this vehicle and
			// prestige level.
			var cost = Game.MultiplayerManager.GetCooldownPremiumCost(vehicleName, prestigeLevel);
			var paidAmount = new Currency.Amount("Premium", cost);
			var gameCurrency = Game.Currency;
			gameCurrency.RemoveFromBalance(paidAmount, Currency.PurchaseType.VehicleCooldown, "VehicleCooldownPremium");
		}
		AddServerTime(response);
	}

    /// <summary>
    /// Notifies backend that the player has claimed their free stamina reward.
    /// </summary>
    ///
    /// <param name="response">Response populated with new data should the backend respond.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    public IEnumerator claimFreeStamina(IDictionary<string, object> response)
    {
        yield return new WaitForSecondsRealtime(1f); // Wait a second to simulate some network lag

        var currency = Game.Currency;
        // Unlike the grant in endRace, this one shows a notification. It is not limited to a
        // single call.
        currency.AddToBalance(new Currency.Amount("Stamina", 1), displayNotification: true);
        AddServerTime(response);
    }

    /// <summary>
    /// Brings multiplayer status data in sync with the backend.
    /// </summary>
    ///
    /// <param name="response">Result to populate with multiplayer data.</param>
    ///
    /// <returns>Yields until the data is synchronised.</returns>
    public IEnumerator syncStatus(IDictionary<string, object> response)
    {
        // Do not test this api
        yield return null;
        AddServerTime(response);
    }

    /// <summary>
    /// A backend answer is never empty (MultiplayerManager takes an empty one for a request that was not
    /// sent): the answers that carry nothing else carry the backend's time, which Game reads from any answer.
    /// </summary>
    private static void AddServerTime(IDictionary<string, object> response)
    {
        response.Add("serverTime", Game.ServerTime.ToString(TimeUtils.JavaScriptISOTimeFormat));
    }
}
