/*
 * Exercises the PvP tournament through MultiplayerManager, either over the mock network interface
 * that BootWithMock puts into the manager by reflection or over BootWithServer, which answers
 * every backend request with a per-test lambda and records it in m_requests. Run turns the
 * manager's callback-style calls into a wait over frames that returns the reported success. D
 * builds the answer dictionaries, and Opponent and Players shape the opponent and leaderboard
 * parts of a sync. StartChallenge drives the garage into a started PvP race, and MoveTo followed
 * by an out-of-fuel death ends that race at a chosen distance so the results screen can be
 * checked. Dispose resets the static backend handler and connection flag that both boot helpers
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using P31;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The PvP tournament: MultiplayerManager over the project's mock of the backend and over the server stand-in.</summary>
public class MultiplayerTests : SceneTest
{
	/// <summary>
	/// Used to reach private instance fields: the manager's network interface, the mock's
	/// watch-to-earn flag and the manager's pending reward.
	/// </summary>
	const BindingFlags k_private = BindingFlags.NonPublic | BindingFlags.Instance;

	/// <summary>
	/// Every request the BootWithServer handler sees, the login included, in the order sent; tests
	/// read the last one or a single one to check its payload.
	/// </summary>
	readonly List<RESTAPIRequest> m_requests = new List<RESTAPIRequest>();

	public override void Dispose()
	{
		// Both values are static, so without this reset a later test would boot on line with this
		// test's handler still answering.
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	/// <summary>Boots on line, with the manager calling the mock (as it does in the editor).</summary>
	static MultiplayerManager BootWithMock(params string[] commandLine)
	{
		Boot.Start(commandLine);
		ZalnoviaBackend.Connected = true;
		MultiplayerManager multiplayer = Game.MultiplayerManager;
		// The mock type is found by name in the manager's assembly and created with non-public
		// constructors allowed (the true argument). It then replaces m_networkInterface, so every
		// later network call of the manager goes to the mock.
		object mock = Activator.CreateInstance(typeof(MultiplayerManager).Assembly.GetType("MockMPNetworkInterface"), true);
		typeof(MultiplayerManager).GetField("m_networkInterface", k_private).SetValue(multiplayer, mock);
		return multiplayer;
	}

	/// <summary>Boots signed in, the server answering each request with server(request); null fails it with 500.</summary>
	MultiplayerManager BootWithServer(Func<RESTAPIRequest, IDictionary<string, object>> server)
	{
		ZalnoviaBackend.Handler = request =>
		{
			m_requests.Add(request);
			// The login endpoint is answered here with a fixed user id, so each server lambda only
			// has to handle tournament endpoints; StartLogin below signs in through this branch.
			IDictionary<string, object> answer = request.EndPoint == LoginManager.k_loginEndPoint ? new Dictionary<string, object> { { "userId", "u1" } } : server(request);
			// A null answer, as each lambda's default branch gives, becomes a 500 failure; tests
			// use this for unknown endpoints and for a server that is down.
			if (answer == null)
			{
				request.Fail(500, "Server error");
			}
			else
			{
				request.Succeed(answer);
			}
		};
		// The handler is set before the boot. The login is started only after Connected is set to
		// true.
		Boot.Start();
		ZalnoviaBackend.Connected = true;
		Game.LoginManager.StartLogin();
		return Game.MultiplayerManager;
	}

	/// <summary>
	/// Passes call a callback that stores the success flag, waits frames until the callback has run
	/// and returns the flag. The assertion fails the test if FramesUntil gives up before the
	/// callback arrives.
	/// </summary>
	static bool Run(Action<Action<bool>> call)
	{
		bool? result = null;
		call(success => result = success);
		Assert.True(FramesUntil(() => result.HasValue));
		return result.Value;
	}

	/// <summary>
	/// Builds a dictionary from alternating keys and values: D("a", 1, "b", 2) gives a = 1 and b =
	/// 2. An odd count throws on the missing last value, a repeated key throws from Add, and a key
	/// that is not a string throws on the cast.
	/// </summary>
	static Dictionary<string, object> D(params object[] pairs)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			dictionary.Add((string)pairs[i], pairs[i + 1]);
		}
		return dictionary;
	}

	/// <summary>An answer with nothing else to tell than the server's time (an empty one is a request never sent).</summary>
	static Dictionary<string, object> Done()
	{
		// The time is written with TimeUtils.JavaScriptISOTimeFormat, the same format the cooldown
		// dates in these tests' answers use.
		return D("serverTime", Game.ServerTime.ToString(TimeUtils.JavaScriptISOTimeFormat));
	}

	static Dictionary<string, object> Opponent(string name, string vehicle, int distance, float time)
	{
		// An opponent entry with empty id and fbid and ghost index 0. The PvP screen shows a time
		// of 0 as the distance (90 gives "90m") and a non-zero time as a finish time (45 gives
		// "0:45.00").
		return D("id", "", "name", name, "fbid", "", "opponentPerformance", D("vehicleName", vehicle, "distance", distance, "time", time, "ghostIndex", 0));
	}

	static List<object> Players(int count, int playerScore)
	{
		// Rivals are named Rival 1 to Rival count with scores counting down from 999 (1000 minus
		// rank). The player entry is appended last with isPlayer set, so Players(3, 250) puts the
		// player at index 3.
		List<object> players = Enumerable.Range(1, count).Select(rank => (object)D("name", "Rival " + rank, "score", 1000 - rank)).ToList();
		players.Add(D("name", "Me", "score", playerScore, "isPlayer", true));
		return players;
	}

	static string Text(Component screen, string path)
	{
		return screen.transform.Find(path).GetComponent<ZalnoviaText>().text;
	}

	static void Click(Component screen, string path)
	{
		// The click goes straight to the button's handler with a fresh event, without any raycast,
		// so only the named object's button is pressed.
		screen.transform.Find(path).GetComponent<ZalnoviaButton>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	/// <summary>In the tournament (set as its screen sets it, or from that screen's race button), the garage's race button sets up the challenge and opens the PvP HUD; the first pedal starts the race.</summary>
	static UIPVPHudScreen StartChallenge(MultiplayerManager multiplayer, UIPvpScreen pvp = null)
	{
		// Without a PvP screen, the multiplayer flag is set by hand and the garage is opened by an
		// event; with one, its race button leads to the garage.
		if (pvp == null)
		{
			multiplayer.IsInMultiplayer = true;
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		}
		else
		{
			Race.Click(pvp, "RaceButton");
		}
		// The current screen is now the garage in both cases. Its race button sets the challenge
		// up, and the PvP HUD appears only once that setup has finished over frames, which is what
		// the wait is for.
		Race.Click(Game.ScreenManager.CurrentScreen, "RaceButton");
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIPVPHudScreen));
		Assert.True(multiplayer.IsInChallenge);
		UIPVPHudScreen hud = (UIPVPHudScreen)Game.ScreenManager.CurrentScreen;
		// A pointer down on the HUD's Gas button is the first pedal; two frames later the race has
		// to have started.
		hud.transform.Find("Gas").GetComponent<ZalnoviaRapidActionButton>().OnPointerDown(new PointerEventData(EventSystem.current));
		Frames(2);
		Assert.True(Game.Level.HasRaceStarted);
		return hud;
	}

	static void MoveTo(Truck truck, float x)
	{
		// Only x changes, and height and depth are kept. The run then ends at that x:
		// MoveTo(truck, 120f) makes the results screen and the posted distance read 120.
		Transform body = truck.TruckController.TransformNear;
		body.position = new Vector3(x, body.position.y, body.position.z);
		Frames(2);
	}

	[Fact]
	public void SyncWithTheMockBringsStatusRoundOpponentCooldownsAndLeaderboard()
	{
		MultiplayerManager multiplayer = BootWithMock();
		// Seeds Unity's random generator so the mock's choice of opponent repeats; with seed 1 the
		// opponent is Test Data Opponent 1 with a 45 s time.
		UnityEngine.Random.InitState(1);
		// The mock sends back each cooldown that the client holds, its prestige level as a string.
		multiplayer.SetVehicleCooldown("Buggy", 1, TimeSpan.FromHours(2));

		Assert.True(Run(multiplayer.Sync));

		Assert.Equal(MultiplayerManager.League.Stone, multiplayer.PlayerLeague);
		Assert.Equal(123, multiplayer.Score);
		Assert.Equal(1, multiplayer.StageId);
		Assert.Equal(100, multiplayer.RetryCost);
		Assert.Equal(100, multiplayer.RefreshOpponentCost);
		Assert.Equal("Test Data Opponent 1", multiplayer.OpponentAliasName);
		Assert.Equal("Micro", multiplayer.OpponentVehicle);
		Assert.Equal(45f, multiplayer.OpponentTime);
		Assert.True(multiplayer.IsZalnoviaGhost);
		// The cooldown is read back as time remaining, so a little of the two hours has already
		// passed, and the range of 119 to 120 minutes allows for that. Prestige level 0 of the
		// same truck has no cooldown, so cooldowns are kept per prestige level.
		Assert.InRange(multiplayer.GetCooldown("Buggy", 1).TotalMinutes, 119, 120);
		Assert.False(multiplayer.HasCooldown("Buggy", 0));
		// 14 opponents and the player, who is appended last with the lowest score.
		Assert.Equal(15, multiplayer.NumLeaderboardEntries);
		Assert.Equal(14, multiplayer.PlayerLeaderboardIndex);
		Assert.Equal(5000, multiplayer.GetLeaderboardEntry(0).m_score);
		// Still locked: the unlock stage is not completed.
		Assert.False(multiplayer.IsEnabled);
	}

	[Fact]
	public void SyncWithTheServerReadsEachNameOfItsAnswersAndReportsErrorsAsErrorCode()
	{
		// serverDown is captured by the lambda, so setting it later makes the next sync fail with
		// 500 without booting again.
		bool serverDown = false;
		MultiplayerManager multiplayer = BootWithServer(request =>
		{
			switch (request.EndPoint)
			{
				case "api/tournament/sync":
					// The score arrives as the string "250" and the cooldown's prestige level as
					// "2". The asserts below read both as numbers, and they read league 3 as
					// Silver.
					return serverDown ? null : D(
						"playerMultiplayerStatus", D("league", 3, "score", "250", "goldMedals", 2, "winStreak", 1),
						"roundStatus", D("stageId", 2, "retryCost", 40, "watchToEarnRetry", true, "refreshOpponentCost", 30),
						"vehicleCooldowns", new List<object> { D("vehicleName", "Buggy", "prestigeLevel", "2", "cooldown", Game.ServerTime.AddHours(3).ToString(TimeUtils.JavaScriptISOTimeFormat)) },
						"leaderboard", D("players", Players(3, 250), "rewards", new List<object>()),
						"seasonId", "s1");
				case "api/game/tournament/refreshopponent":
					return D("opponent", D("name", "Kim", "opponentRefreshCost", 60, "opponentPerformance", D("vehicleName", "Buggy", "distance", 398, "time", 80.5f)));
				case "api/game/tournament/startrace":
					return D("nextRetryCost", 80, "watchToEarnRetryAvailable", false, "raceToken", "t1");
				default:
					return null;
			}
		});
		bool? reported = null;
		Action<bool> onStatus = success => reported = success;
		// OnStatusUpdated is static, so the handler is removed in finally to keep it from
		// outliving this test.
		MultiplayerManager.OnStatusUpdated += onStatus;
		try
		{
			Assert.True(Run(multiplayer.Sync));
			Assert.True(reported);
			Assert.Equal(MultiplayerManager.League.Silver, multiplayer.PlayerLeague);
			Assert.Equal(250, multiplayer.Score);
			Assert.Equal(2, multiplayer.GetMedalCount(MultiplayerManager.Medals.Gold));
			Assert.Equal(1, multiplayer.WinStreak);
			Assert.Equal(2, multiplayer.StageId);
			Assert.Equal(40, multiplayer.RetryCost);
			Assert.True(multiplayer.HasWatchToEarnRetry);
			Assert.Equal(30, multiplayer.RefreshOpponentCost);
			Assert.InRange(multiplayer.GetCooldown("Buggy", 2).TotalMinutes, 179, 180);
			Assert.Equal(3, multiplayer.PlayerLeaderboardIndex);

			// The opponent's answer names the refresh cost otherwise.
			Assert.True(Run(multiplayer.RefreshOpponent));
			Assert.Equal("Kim", multiplayer.OpponentAliasName);
			Assert.Equal(60, multiplayer.RefreshOpponentCost);
			Assert.Equal(80.5f, multiplayer.OpponentTime);
			// The refresh request carries the stage id that the sync set, 2.
			Assert.Equal(2, (int)m_requests.Last().Payload["stageId"]);

			// A race start answers the next retry's offer under its own name.
			Assert.True(Run(done => multiplayer.UpdateChallengeReplays(2, done)));
			Assert.Equal("Quarry", Game.Level.StageInfo.m_name);
			Assert.Equal(80, multiplayer.RetryCost);
			Assert.False(multiplayer.HasWatchToEarnRetry);

			serverDown = true;
			// The failed sync reports false both to its callback and to OnStatusUpdated. The
			// logged error carries the code and message that the handler passed to Fail.
			Assert.False(Run(multiplayer.Sync));
			Assert.False(reported);
			Assert.Contains("Error: Error syncing to server 500: Server error", m_log);
		}
		finally
		{
			MultiplayerManager.OnStatusUpdated -= onStatus;
		}
	}

	[Fact]
	public void PvpRaceFromAPaidOpponentToTheResultPostedAndChecked()
	{
		MultiplayerManager multiplayer = BootWithMock();
		Assert.True(Run(multiplayer.Sync));
		// The refresh below is charged at the RefreshOpponentCost of 100 from the mock sync,
		// leaving 400 of the 500 added here.
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 500));

		// Another opponent for the refresh cost: the stage ghost that stopped at 90 m.
		UnityEngine.Random.InitState(0);
		Assert.True(Run(multiplayer.RefreshOpponent));
		Assert.Equal(400, Game.Currency.GetBalance("Premium"));
		Assert.Equal("Test Data Opponent 2", multiplayer.OpponentAliasName);
		Assert.Equal(90, multiplayer.OpponentDistance);

		// The start puts the truck on its cooldown; the ghost's Buggy drives its own run, which stops at 90 m.
		UIPVPHudScreen hud = StartChallenge(multiplayer);
		Truck truck = Game.Player.LoadedTruck;
		// The cooldown key is the truck's type name plus its selected prestige level, the same
		// pair that SetVehicleCooldown and GetCooldown take.
		Assert.True(multiplayer.HasCooldown(truck.Type.ToString(), truck.SelectedPrestigeLevel));
		Assert.Equal("OpponentBuggy", Game.Level.OpponentTruck.name);
		// 60 × 32 frames is long enough here for the ghost's run to have ended, so the HUD shows
		// its final distance.
		Frames(60 * 32);
		Assert.Equal("90m", Text(hud, "OpponentProgress"));

		// Out of fuel at 120 m, past the opponent's 90: a win by 25 % of the distance.
		MoveTo(truck, 120f);
		truck.TruckController.TriggerOutOfFuelDeath();
		Frames(2);
		UIMultiplayerResultsScreen2 results = Assert.IsType<UIMultiplayerResultsScreen2>(Game.ScreenManager.CurrentScreen);
		Assert.Equal("You win!", Text(results, "StatusText"));
		Assert.Equal("120", Text(results, "Player/Time"));
		Assert.Equal("90", Text(results, "Opponent/Time"));
		// Traced: (120 − 90) / 120 = 0.25, so the base score is 25. With a coin bonus of 0 and a
		// win-streak bonus of +0, the total is also 25.
		Assert.Equal("25", Text(results, "Breakdown/BaseScore"));
		Assert.Equal("0", Text(results, "Breakdown/CoinBonus"));
		Assert.Equal("+0", Text(results, "Breakdown/WinStreakBonus"));
		Assert.Equal("25", Text(results, "Breakdown/Total"));
		// The Premium balance is still the 400 left after the refresh, so starting and finishing
		// the race charged nothing more.
		Assert.Equal("400", Text(results, "PremiumBalance"));

		// Continue posts the run; the backend's result matches the client's.
		Frames(10);
		Click(results, "ContinueButton");
		// Score moves off the mock sync's 123 only once the answer to the posted run has come
		// back, hence the wait before comparing with 123 + 25.
		Assert.True(FramesUntil(() => multiplayer.Score != 123));
		Assert.Equal(123 + 25, multiplayer.Score);
		Assert.Equal(25, multiplayer.RaceResultTotal);
		Assert.DoesNotContain(m_log, line => line.Contains("don't match"));
		Assert.False(multiplayer.IsInChallenge);
	}

	[Fact]
	public void ServerResultThatDiffersFromTheClientsIsReported()
	{
		// score is captured and reassigned inside the endRace answer (score = 150), so the sync
		// sees 100 and the posted result brings back 150.
		int score = 100;
		MultiplayerManager multiplayer = BootWithServer(request =>
		{
			switch (request.EndPoint)
			{
				case "api/tournament/sync":
					return D("playerMultiplayerStatus", D("score", score), "roundStatus", D("stageId", 1), "opponent", Opponent("Kim", "Buggy", 90, 0f));
				case "api/game/tournament/startrace":
					return D("raceToken", "t1", "vehicleCooldown", D("vehicleName", "Micro", "cooldown", Game.ServerTime.AddHours(1).ToString(TimeUtils.JavaScriptISOTimeFormat)));
				case "api/game/tournament/endRace":
					// The server's total of 50 differs from the client's 25 for the same 120 m
					// run, while the base scores agree. The log has to name only the totals
					// mismatch, and Score still takes the server's 150.
					return D("result", D("score", 25, "coinBonus", 0, "winStreak", 1, "vehicleScoreModifier", 0, "baseModifier", 0, "total", 50), "score", score = 150);
				default:
					return null;
			}
		});
		Assert.True(Run(multiplayer.Sync));
		StartChallenge(multiplayer);
		MoveTo(Game.Player.LoadedTruck, 120f);
		Game.Player.LoadedTruck.TruckController.TriggerOutOfFuelDeath();
		Frames(10);
		UIMultiplayerResultsScreen2 results = Assert.IsType<UIMultiplayerResultsScreen2>(Game.ScreenManager.CurrentScreen);
		Click(results, "ContinueButton");
		Frames(3);

		// Single also asserts that exactly one endRace request was sent.
		RESTAPIRequest endRace = m_requests.Single(request => request.EndPoint == "api/game/tournament/endRace");
		Assert.Equal("t1", endRace.Payload["raceToken"]);
		Assert.Equal(120, endRace.Payload["distance"]);
		// clientResult is the client's own calculation serialised as a JSON string, so its total
		// is matched as text.
		Assert.Contains("\"total\":25", (string)endRace.Payload["clientResult"]);
		Assert.Contains("Error: [UIMultiplayerResultsScreen] - Race totals don't match after calculation. Client = '25', Server = '50'.", m_log);
		Assert.DoesNotContain(m_log, line => line.Contains("scores don't match"));
		Assert.Equal(150, multiplayer.Score);
	}

	[Fact]
	public void RewardOfAnEndedTournamentIsClaimed()
	{
		string season = "s1";
		MultiplayerManager multiplayer = BootWithServer(request =>
		{
			switch (request.EndPoint)
			{
				case "api/tournament/sync":
					// The sync's league is 2 in season s1 and 3 in s2; this test reads 2 as Bronze
					// and 3 as Silver.
					return D("seasonId", season, "playerMultiplayerStatus", D("league", season == "s1" ? 2 : 3),
						"leaderboard", D("players", Players(1, 900), "rewards", new List<object> { D("premiumReward", 100), D("premiumReward", 50, "workshopReward", 20, "prestigeReward", 5) }));
				case "api/game/tournament/claimReward":
					return Done();
				default:
					return null;
			}
		});
		Assert.True(Run(multiplayer.Sync));
		// The first sync only records season s1; nothing has ended yet, so no reward is pending.
		Assert.Null(multiplayer.PendingReward);

		// A new season: the player finished second in Bronze and went up to Silver.
		season = "s2";
		Assert.True(Run(multiplayer.Sync));
		MultiplayerManager.TournamentReward reward = multiplayer.PendingReward;
		Assert.Equal("s1", reward.m_seasonId);
		Assert.Equal(MultiplayerManager.Medals.Silver, reward.m_medal);
		Assert.Equal(new[] { 50, 20, 5 }, new[] { reward.m_premiumCurrency, reward.m_workshopCurrency, reward.m_prestigeCurrency });
		Assert.Equal(MultiplayerManager.League.Bronze, reward.m_previousLeague);
		Assert.Equal(MultiplayerManager.League.Silver, reward.m_newLeague);
		// With a reward pending, CheckTournamentHasEnded returns true and opens the confirm popup
		// that announces it.
		Assert.True(multiplayer.CheckTournamentHasEnded(null));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.ConfirmPopup));

		Assert.True(Run(multiplayer.ClaimReward));
		Assert.Equal("s1", m_requests.Last().Payload["seasonId"]);
		Assert.Null(multiplayer.PendingReward);
	}

	[Fact]
	public void GarageRemovesTheCooldownOfARacedTruckForPremiumOrStamina()
	{
		// Every truck owned (no truck unlock pending for the garage to show), the unlock stage completed.
		MultiplayerManager multiplayer = BootWithMock("-unlockAll");
		// Stage 2 is the tournament's unlock stage; once it is completed, the next sync leaves
		// IsEnabled true.
		Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
		Assert.True(Run(multiplayer.Sync));
		Assert.True(multiplayer.IsEnabled);
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 2000));
		Game.Currency.AddToBalance(new Currency.Amount("Stamina", 2));
		multiplayer.IsInMultiplayer = true;
		UIVehicleSelectScreen garage = null;

		// The mock cools a raced truck down for 120 hours: 10 Premium an hour.
		foreach (string button in new[] { "CooldownPanel/PremiumButton", "CooldownPanel/StaminaButton" })
		{
			Assert.True(Run(done => multiplayer.UpdateChallengeReplays(1, done)));
			// 120 hours at 10 Premium an hour gives 1200.
			Assert.Equal(1200, multiplayer.GetCooldownPremiumCost("Micro", 0));
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
			Frames(10);
			garage = Assert.IsType<UIVehicleSelectScreen>(Game.ScreenManager.CurrentScreen);
			Assert.True(garage.transform.Find("CooldownPanel").gameObject.activeSelf);
			// Just under 120 hours shows as 4 days 23 hours 59 minutes, hence the "04:23:59:"
			// prefix.
			Assert.StartsWith("04:23:59:", Text(garage, "CooldownPanel/Timer"));

			Click(garage, button);
			Assert.True(FramesUntil(() => !multiplayer.HasCooldown("Micro", 0)));
			Frames(2);
			Assert.False(garage.transform.Find("CooldownPanel").gameObject.activeSelf);
		}
		// One Premium removal took 1200 of 2000, leaving 800, and the stamina removal used one of
		// the 2 stamina.
		Assert.Equal(800, Game.Currency.GetBalance("Premium"));
		Assert.Equal(1, Game.Currency.GetBalance("Stamina"));
	}

	[Fact]
	public void FreeStaminaReportedBySyncIsOfferedInItsPopupAndClaimed()
	{
		MultiplayerManager multiplayer = BootWithMock();
		Assert.True(Run(multiplayer.Sync));
		// The mock grants a stamina with the first posted race and reports it free at the next sync.
		Assert.True(Run(done => multiplayer.StartCoroutine(multiplayer.PostResultToServer(done))));
		UILoadingOverlay.Hide();
		Assert.Equal(1, Game.Currency.GetBalance("Stamina"));

		Assert.True(Run(multiplayer.Sync));
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.MultiplayerFreeStaminaPopup));
		UIMultiplayerFreeStaminaPopup popup = Game.ScreenManager.GetComponentInChildren<UIMultiplayerFreeStaminaPopup>();
		Assert.Equal("x1", Text(popup, "StaminaCount"));
		Frames(10);
		Click(popup, "ConfirmButton");
		// Confirming the popup claims the free stamina, which raises the balance from 1 to 2.
		Assert.True(FramesUntil(() => Game.Currency.GetBalance("Stamina") == 2));

		// The sync after the claim no longer reports free stamina, so the popup does not open
		// again.
		Assert.True(Run(multiplayer.Sync));
		Frames(2);
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.MultiplayerFreeStaminaPopup));
	}

	static UIMultiplayerLeaderboardScrollerItem[] ShowLeaderboard()
	{
		// The leaderboard prefab is instantiated under a new canvas outside any screen, and
		// RefreshEntries fills its rows from the manager's last sync.
		GameObject canvas = new GameObject("Pvp", typeof(Canvas));
		UIMultiplayerLeaderboard leaderboard = UnityEngine.Object.Instantiate(Resources.Load<UIMultiplayerLeaderboard>("UI/MultiplayerLeaderboard"), canvas.transform);
		leaderboard.RefreshEntries();
		return leaderboard.GetComponentsInChildren<UIMultiplayerLeaderboardScrollerItem>();
	}

	static bool Shown(Component row, string path)
	{
		return row.transform.Find(path).gameObject.activeSelf;
	}

	[Fact]
	public void LeaderboardRowsShowNameOrYouMedalsPromotionDemotionAndRewards()
	{
		MultiplayerManager multiplayer = BootWithMock();
		Assert.True(Run(multiplayer.Sync));
		UIMultiplayerLeaderboardScrollerItem[] rows = ShowLeaderboard();
		// 15 rows: the mock's 14 opponents and the player.
		Assert.Equal(15, rows.Length);

		UIMultiplayerLeaderboardScrollerItem top = rows[0];
		Assert.Equal("Test Opponent 1", Text(top, "Name"));
		Assert.Equal("5000", Text(top, "Score"));
		Assert.True(Shown(top, "Medal") && Shown(top, "Promotion") && !Shown(top, "Demotion"));
		Assert.Same(multiplayer.GetMedalSprite(MultiplayerManager.Medals.Gold), top.transform.Find("Medal/Image").GetComponent<ZalnoviaImage>().sprite);
		// The top rank's reward reads 10000 Premium, 2500 Workshop and 1000 Prestige, each shown
		// with an "x" prefix.
		Assert.Equal(new[] { "x10000", "x2500", "x1000" }, new[] { "Premium", "Workshop", "Prestige" }.Select(currency => Text(top, "Rewards/" + currency + "/Text")));

		Assert.Same(multiplayer.GetMedalSprite(MultiplayerManager.Medals.Bronze), rows[2].transform.Find("Medal/Image").GetComponent<ZalnoviaImage>().sprite);
		UIMultiplayerLeaderboardScrollerItem middle = rows[5];
		Assert.False(Shown(middle, "Medal") || Shown(middle, "Promotion") || Shown(middle, "Demotion"));
		Assert.False(middle.transform.Find("Highlight").GetComponent<ZalnoviaImage>().enabled);

		// The player is last: "You", highlighted, demoted, the 15th reward.
		UIMultiplayerLeaderboardScrollerItem player = rows[14];
		Assert.Equal("You", Text(player, "Name"));
		Assert.Equal("123", Text(player, "Score"));
		Assert.True(player.transform.Find("Highlight").GetComponent<ZalnoviaImage>().enabled);
		Assert.True(Shown(player, "Demotion") && !Shown(player, "Promotion"));
		Assert.Equal("x666", Text(player, "Rewards/Premium/Text"));
	}

	[Fact]
	public void LeaderboardRowsPastTheFifteenthShowTheirEntry()
	{
		// 19 rivals and the player make 20 rows, five more than the mock's 15. Every endpoint
		// other than sync fails with 500.
		MultiplayerManager multiplayer = BootWithServer(request => request.EndPoint == "api/tournament/sync" ? D("leaderboard", D("players", Players(19, 0), "rewards", new List<object>())) : null);
		Assert.True(Run(multiplayer.Sync));
		UIMultiplayerLeaderboardScrollerItem[] rows = ShowLeaderboard();
		Assert.Equal(20, rows.Length);
		// Row 17 holds the 18th rival in rank order and is marked for demotion.
		Assert.Equal("Rival 18", Text(rows[17], "Name"));
		Assert.True(Shown(rows[17], "Demotion"));
		Assert.Equal("You", Text(rows[19], "Name"));
	}

	[Fact]
	public void RetryFromTheResultsStartsANewAttemptAndLetsGoOfItsHandlers()
	{
		MultiplayerManager multiplayer = BootWithMock();
		// The round offers a free retry for an ad.
		object mock = typeof(MultiplayerManager).GetField("m_networkInterface", k_private).GetValue(multiplayer);
		mock.GetType().GetField("m_watchToEarnAvailable", k_private).SetValue(mock, true);
		Assert.True(Run(multiplayer.Sync));
		UnityEngine.Random.InitState(0);
		Assert.True(Run(multiplayer.RefreshOpponent));
		StartChallenge(multiplayer);
		// Out at 10 m behind the opponent's 90: lost, so a retry is offered.
		MoveTo(Game.Player.LoadedTruck, 10f);
		Game.Player.LoadedTruck.TruckController.TriggerOutOfFuelDeath();
		Frames(10);
		UIMultiplayerResultsScreen2 results = Assert.IsType<UIMultiplayerResultsScreen2>(Game.ScreenManager.CurrentScreen);
		Assert.Equal("You lose", Text(results, "StatusText"));
		Assert.Equal("100", Text(results, "RetryButton/Cost"));
		Assert.True(Shown(results, "WatchToEarnButton"));

		Click(results, "RetryButton");
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIPVPHudScreen));
		Assert.False(Game.Level.HasRaceStarted);
		// The manager's static events named here must not hold a handler whose target is the
		// results screen once the retry has moved on to the HUD; a field that holds no handlers at
		// all passes.
		foreach (string name in new[] { "OnRestartComplete", "OnSetupChallengeSuccess", "OnSetupChallengeFailed" })
		{
			Delegate handlers = (Delegate)typeof(MultiplayerManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.True(handlers == null || handlers.GetInvocationList().All(handler => handler.Target != results), name);
		}

		// Paused in it, the free retry for an ad starts the challenge again once the ad has closed.
		UIPVPHudScreen hud = (UIPVPHudScreen)Game.ScreenManager.CurrentScreen;
		Race.Hold(hud, "Gas");
		Frames(2);
		Assert.True(Game.Level.HasRaceStarted);
		Race.Click(hud, "Pause");
		UIPausePopup pause = Race.Popup<UIPausePopup>();
		Assert.True(Shown(pause, "WatchToEarn"));
		Race.Click(pause, "WatchToEarn");
		Frames(1);
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.PausePopup));
		// One frame after the ad is chosen the pause popup is still open. It closes only when the
		// challenge has restarted, with the race not yet started and the same HUD current.
		Assert.True(FramesUntil(() => !Game.ScreenManager.IsPopupOpen(PopupNames.PausePopup) && !Game.Level.HasRaceStarted));
		Assert.Same(hud, Game.ScreenManager.CurrentScreen);
	}

	[Fact]
	public void StageGhostDrivesTheRunRecordedWithTheStageAndTheHudShowsHowFarThenItsFinishTime()
	{
		MultiplayerManager multiplayer = BootWithMock();
		// The stage ghost that finished in 45 s.
		UnityEngine.Random.InitState(1);
		Assert.True(Run(multiplayer.Sync));
		UIPVPHudScreen hud = StartChallenge(multiplayer);
		// The replay description's ghost data is decoded into the recorded run, which holds the
		// truck type, the distance and timed samples of positions.
		RaceRecorder.RaceData run = RaceRecorder.ExtractData(Game.Level.OpponentReplayDesc.ghostData, true);
		Assert.Equal(new object[] { "Micro", 152 }, new object[] { run.m_truckType, run.m_distance });

		// Ten seconds in, its truck is where the recording has it, and the HUD says how far.
		Frames(600);
		TruckController ghost = Game.Level.OpponentTruckController;
		// After 600 frames the ghost has to lie between the recorded x at the last sample no later
		// than 9.8 s and at the first sample no earlier than 10.2 s, a window around ten seconds.
		Assert.InRange(ghost.PlayerPosition, run.m_samples.Last(sample => sample.m_time <= 9.8f).m_positions[0].x, run.m_samples.First(sample => sample.m_time >= 10.2f).m_positions[0].x);
		Assert.True(ghost.PlayerPosition > 20f);
		// While the ghost is running, the HUD shows its course distance cut to whole metres with
		// an "m".
		Assert.Equal((int)ghost.CourseDistance + "m", Text(hud, "OpponentProgress"));

		// The wait allows up to 60 × 40 frames for the finish time. A further 60 frames confirm
		// that the text holds and that the ghost rests at the last recorded x.
		Assert.True(FramesUntil(() => Text(hud, "OpponentProgress") == "0:45.00", 60 * 40));
		Frames(60);
		Assert.Equal("0:45.00", Text(hud, "OpponentProgress"));
		Assert.Equal(run.m_samples[run.m_samples.Count - 1].m_positions[0].x, ghost.PlayerPosition);
	}

	/// <summary>Opens the PvP screen as the top bar's PvP button does (or takes the one a flow went to) once its sync has ended.</summary>
	static UIPvpScreen OpenPvp(bool route = true)
	{
		// With route false the caller has already gone to the PvP screen, as the top bar's button
		// or a results flow does. Right after routing, the loading overlay has to be open, because
		// the screen shows only after its sync.
		if (route)
		{
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.Pvp);
			Assert.True(UnityEngine.Object.FindObjectOfType<UILoadingOverlay>().IsOpen);
		}
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIPvpScreen && !UnityEngine.Object.FindObjectOfType<UILoadingOverlay>().IsOpen));
		return (UIPvpScreen)Game.ScreenManager.CurrentScreen;
	}

	/// <summary>The open confirm popup (not the start's Facebook popup, which is one too).</summary>
	static UIConfirmPopup ConfirmPopup()
	{
		UIConfirmPopup popup = null;
		// Only an open popup of exactly this type counts, so popups of subclasses are skipped; the
		// assignment inside the predicate keeps the popup that was found.
		Assert.True(FramesUntil(() => (popup = UnityEngine.Object.FindObjectsOfType<UIConfirmPopup>().FirstOrDefault(p => p.GetType() == typeof(UIConfirmPopup) && p.IsOpen)) != null));
		return popup;
	}

	[Fact]
	public void PvpScreenSyncsAndShowsTheTournamentAndItsChallengeReturnsThereWithTheNewScore()
	{
		int score = 250;
		MultiplayerManager multiplayer = BootWithServer(request =>
		{
			switch (request.EndPoint)
			{
				case "api/tournament/sync":
					return D("playerMultiplayerStatus", D("league", 3, "score", score, "goldMedals", 2), "roundStatus", D("stageId", 1), "opponent", Opponent("Kim", "Buggy", 90, 0f),
						"leaderboard", D("players", Players(3, score), "rewards", new List<object>()));
				case "api/game/tournament/startrace":
					return D("raceToken", "t1");
				case "api/game/tournament/endRace":
					// score += 25 both answers 275 and raises the score that the next sync
					// reports, so the PvP screen shows 275 after the race.
					return D("result", D("score", 25, "total", 25), "score", score += 25);
				case "api/tournament/tournamentStatus":
					return D("status", "active");
				default:
					return null;
			}
		});
		// Once the tournament is unlocked and its status known, the top bar's PvP button leads there.
		Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
		UITopBar bar = FrontEndTests.Shown<UITopBar>();
		Assert.True(FramesUntil(() => bar.transform.Find("PvpButton").GetComponent<ZalnoviaButton>().IsInteractable()));
		FrontEndTests.Tap(bar, "PvpButton");
		UIPvpScreen pvp = OpenPvp(false);
		Assert.True(multiplayer.IsInMultiplayer);
		// League 3 is shown as Silver. The opponent's time of 0 makes the result show its
		// distance, 90m.
		Assert.Equal(new[] { "Silver", "250", "2", "Kim", "90m", "Buggy" }, new[] { "League", "Score", "Medals/Gold", "Opponent/Name", "Opponent/Result", "Opponent/Vehicle" }.Select(path => Text(pvp, path)));
		// Four rows: three rivals and the player.
		Assert.Equal(4, pvp.GetComponentsInChildren<UIMultiplayerLeaderboardScrollerItem>().Length);

		// Race, then the garage's race: the challenge on the PvP HUD, whose pause button pauses it.
		UIPVPHudScreen hud = StartChallenge(multiplayer, pvp);
		Race.Click(hud, "Pause");
		Race.Click(Race.Popup<UIPausePopup>(), "Resume");
		Truck truck = Game.Player.LoadedTruck;
		MoveTo(truck, 120f);
		truck.TruckController.TriggerOutOfFuelDeath();
		Frames(10);
		Race.Click(Assert.IsType<UIMultiplayerResultsScreen2>(Game.ScreenManager.CurrentScreen), "ContinueButton");
		Assert.Equal("275", Text(OpenPvp(false), "Score"));
	}

	[Fact]
	public void PvpScreenRefreshesTheOpponentShowsTheCooldownAndIsWhereTheGarageGoesBackTo()
	{
		MultiplayerManager multiplayer = BootWithServer(request =>
		{
			switch (request.EndPoint)
			{
				case "api/tournament/sync":
					return D("roundStatus", D("stageId", 1, "refreshOpponentCost", 30), "opponent", Opponent("Kim", "Micro", 152, 45f),
						"vehicleCooldowns", new List<object> { D("vehicleName", "Micro", "prestigeLevel", "0", "cooldown", Game.ServerTime.AddHours(3).ToString(TimeUtils.JavaScriptISOTimeFormat)) });
				case "api/game/tournament/refreshopponent":
					return D("opponent", Opponent("Lee", "Buggy", 90, 0f));
				default:
					return null;
			}
		});
		UIPvpScreen pvp = OpenPvp();
		Assert.Equal("0:45.00", Text(pvp, "Opponent/Result"));
		Assert.StartsWith("02:59:", Text(pvp, "Cooldown/Timer"));
		Assert.Equal("30", Text(pvp, "RefreshButton/Cost"));
		// Short of Premium the refresh asks for what is missing and sends nothing.
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 20));
		Race.Click(pvp, "RefreshButton");
		UINotEnoughPopup missing = Race.Popup<UINotEnoughPopup>();
		Assert.Equal("10", Text(missing, "Amount"));
		Race.Click(missing, "CancelButton");
		Assert.DoesNotContain(m_requests, request => request.EndPoint == "api/game/tournament/refreshopponent");
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 10));
		Race.Click(pvp, "RefreshButton");
		Assert.True(FramesUntil(() => Text(pvp, "Opponent/Name") == "Lee"));
		Assert.Equal("90m", Text(pvp, "Opponent/Result"));

		// The garage's bar in the tournament has no tab that leaves it; its back (once the start's Facebook popup is
		// closed) returns to the PvP screen, whose back leaves the tournament.
		Race.Click(pvp, "RaceButton");
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIVehicleSelectScreen));
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.Back);
		UITopBar bar = FrontEndTests.Shown<UITopBar>();
		// Inside the tournament the garage's top bar has no levels tab.
		Assert.Null(bar.transform.Find("LevelsButton"));
		FrontEndTests.Tap(bar, "BackButton");
		Assert.Same(pvp, OpenPvp(false));
		Race.Click(pvp, "BackButton");
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		Assert.False(multiplayer.IsInMultiplayer);
	}

	[Fact]
	public void PvpScreenOpensTheFreeStaminaPopupThatTheSyncOffers()
	{
		// A sync reports free stamina, any other tournament endpoint answers with only the server
		// time, and every other endpoint fails.
		BootWithServer(request => request.EndPoint == "api/tournament/sync" ? D("playerMultiplayerStatus", D("freeStamina", true)) : request.EndPoint.Contains("tournament") ? Done() : null);
		OpenPvp();
		Race.Click(Race.Popup<UIMultiplayerFreeStaminaPopup>(), "ConfirmButton");
		Assert.True(FramesUntil(() => m_requests.Any(request => request.EndPoint == "api/game/tournament/claimFreeStamina")));
	}

	[Fact]
	public void PvpScreenClaimsTheRewardOfAnEndedSeasonOnceAndShowsIt()
	{
		string season = "s1";
		// Endpoints outside the tournament fail, tournament endpoints other than sync answer with
		// only the server time, and sync answers with the season and league that season currently
		// gives.
		BootWithServer(request => !request.EndPoint.Contains("tournament") ? null : request.EndPoint != "api/tournament/sync" ? Done() : D("seasonId", season, "playerMultiplayerStatus", D("league", season == "s1" ? 2 : 3),
			"leaderboard", D("players", Players(1, 900), "rewards", new List<object> { D("premiumReward", 100), D("premiumReward", 50, "workshopReward", 20, "prestigeReward", 5) })));
		// The first visit records season s1. Back leaves, and the season then changes, so the next
		// visit finds the old season ended.
		Race.Click(OpenPvp(), "BackButton");
		season = "s2";
		OpenPvp();
		UIConfirmPopup ended = ConfirmPopup();
		Assert.Equal("The tournament has ended. Your reward: 50 Premium, 20 Workshop, 5 Prestige. Your league: Silver.", Text(ended, "Body"));
		Race.Click(ended, "ConfirmButton");
		// Confirming the ended-season popup returns to the main screen rather than staying on the
		// PvP screen.
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);

		// A later visit opens no popup, and the claim for s1 was sent exactly once.
		OpenPvp();
		Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.ConfirmPopup));
		Assert.Equal("s1", m_requests.Single(request => request.EndPoint == "api/game/tournament/claimReward").Payload["seasonId"]);
	}

	[Fact]
	public void PvpScreenOffLineOrSignedOutShowsTheFailureAndPvpStaysOff()
	{
		// Boot.Start installs no handler and leaves Connected unset, so routing to the PvP screen
		// below shows the no-network popup.
		Boot.Start();
		Game.SetLibrary.FindStageById(2).DebugSetCompleted(true);
		MultiplayerManager multiplayer = Game.MultiplayerManager;
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.Pvp);
		Race.Click(Race.Popup<UINoNetworkPopup>(), "CancelButton");
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		Assert.False(multiplayer.IsInMultiplayer);

		// On line but signed out nothing is sent: no sync, race start or posted result.
		ZalnoviaBackend.Connected = true;
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.Pvp);
		Assert.Equal("Connection error", Text(ConfirmPopup(), "Title"));
		Assert.Equal(ScreenNames.MainScreen, Game.ScreenManager.CurrentScreen.ScreenName);
		Assert.False(multiplayer.IsInMultiplayer || multiplayer.IsEnabled);
		Assert.False(Run(done => multiplayer.UpdateChallengeReplays(1, done)));
		Assert.False(Run(done => multiplayer.StartCoroutine(multiplayer.PostResultToServer(done))));

		// Nor a status sync, which leaves the top bar's PvP button off; a cooldown, a reward or a free stamina
		// asked for stays waiting.
		Assert.False(Run(multiplayer.SyncStatus));
		Assert.False(FrontEndTests.Shown<UITopBar>().transform.Find("PvpButton").GetComponent<ZalnoviaButton>().IsInteractable());
		multiplayer.SetVehicleCooldown("Micro", 0, TimeSpan.FromHours(1));
		Assert.False(Run(done => multiplayer.RemoveVehicleCooldown("Micro", 0, MultiplayerManager.RemoveCooldownType.Premium, (removed, ended) => done(removed))));
		Assert.True(multiplayer.HasCooldown("Micro", 0));
		// A pending reward is placed by reflection because no sync can run while signed out. It
		// has to stay pending after the refused claim.
		typeof(MultiplayerManager).GetField("m_pendingReward", k_private).SetValue(multiplayer, new MultiplayerManager.TournamentReward("s1", 0, 50, 0, 0, MultiplayerManager.League.Stone, MultiplayerManager.League.Wood));
		Assert.False(Run(multiplayer.ClaimReward));
		Assert.Equal("s1", multiplayer.PendingReward.m_seasonId);
		Assert.False(Run(multiplayer.ClaimFreeStamina));
	}
}
