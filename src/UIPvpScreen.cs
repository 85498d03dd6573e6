using UnityEngine;

/// <summary>
/// The PvP tournament's home screen. Opening it enters the tournament and syncs it with the backend;
/// it then shows the player's league, score and medals, the round's opponent, the loaded truck's
/// cooldown and the league leaderboard. Its race button goes to the garage, which starts the
/// challenge; back leaves the tournament.
/// </summary>
public class UIPvpScreen : ZalnoviaScreenBase
{
	private const float k_connectionTimeout = 30f;

	#region Serialized Variables

	[SerializeField] private ZalnoviaText m_leagueText;
	[SerializeField] private ZalnoviaText m_scoreText;
	/// <summary>
	/// One text a medal, in the order of MultiplayerManager.Medals.
	/// </summary>
	[SerializeField] private ZalnoviaText[] m_medalCountTexts = new ZalnoviaText[0];
	[SerializeField] private ZalnoviaText m_opponentNameText;
	[SerializeField] private ZalnoviaText m_opponentResultText;
	[SerializeField] private ZalnoviaText m_opponentVehicleText;
	[SerializeField] private GameObject m_cooldownPanel;
	[SerializeField] private ZalnoviaText m_cooldownText;
	[SerializeField] private ZalnoviaText m_refreshCostText;
	[SerializeField] private UIMultiplayerLeaderboard m_leaderboard;

	#endregion // Serialized Variables

	#region Overrides

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();
		Game.MultiplayerManager.IsInMultiplayer = true;
		SyncTournament();
	}

	/// <summary>
	/// Back leaves the tournament for the main screen.
	/// </summary>
	public override void OnBackButton()
	{
		Game.MultiplayerManager.ReturnToMainScreen();
	}

	#endregion // Overrides

	#region Buttons

	/// <summary>
	/// Asks the backend for another opponent, at the refresh cost that the button shows; short of Premium, the
	/// not-enough popup shows what is missing and offers the store instead.
	/// </summary>
	public void OnRefreshOpponentButton()
	{
		int cost = Game.MultiplayerManager.RefreshOpponentCost;
		int premium = Game.Currency.GetBalance("Premium");
		if (premium < cost)
		{
			UINotEnoughPopup.Data data = new UINotEnoughPopup.Data(LocalisationKeys.POPUP_YOU_NEED, LocalisationKeys.None, true, cost - premium);
			data.SetConfirmationText(LocalisationKeys.BUTTON_GOTO_STORE);
			data.m_goToStore = true;
			OpenPopup(PopupNames.NotEnoughPopup, data);
			return;
		}

		UILoadingOverlay.Show();
		Game.MultiplayerManager.RefreshOpponent(OnOpponentRefreshed);
	}

	#endregion // Buttons

	private void Update()
	{
		if (IsOpen)
		{
			RefreshCooldown();
		}
	}

	/// <summary>
	/// Off line the no-network popup offers to try again or to leave.
	/// </summary>
	private void SyncTournament()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		if (!Game.CheckConnection(true, k_connectionTimeout, SyncTournament, () => multiplayerManager.ReturnToMainScreen()))
		{
			return;
		}

		UILoadingOverlay.Show();
		multiplayerManager.Sync(OnSynced);
	}

	/// <summary>
	/// A season that has ended with a reward waiting has it claimed; one that has ended without a reward
	/// says so.
	/// </summary>
	private void OnSynced(bool success)
	{
		UILoadingOverlay.Hide();
		if (!IsOpen)
		{
			return;
		}
		if (!success)
		{
			LeaveWithError();
			return;
		}

		RefreshView();
		m_leaderboard.RefreshEntries();

		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		MultiplayerManager.TournamentReward reward = multiplayerManager.PendingReward;
		if (reward != null)
		{
			UILoadingOverlay.Show();
			multiplayerManager.ClaimReward(claimed => OnRewardClaimed(claimed, reward));
		}
		else
		{
			multiplayerManager.CheckTournamentHasEnded(() => multiplayerManager.ReturnToMainScreen(true));
		}
	}

	/// <summary>
	/// The tournament-ended popup shows what was claimed; its button leaves the tournament that has ended.
	/// A reward that could not be claimed stays waiting for the next visit.
	/// </summary>
	private void OnRewardClaimed(bool success, MultiplayerManager.TournamentReward reward)
	{
		UILoadingOverlay.Hide();
		if (!success)
		{
			LeaveWithError();
			return;
		}

		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		string body = ZalnoviaText.Localise(LocalisationKeys.PVP_TOURNAMENT_ENDED, reward.m_premiumCurrency, reward.m_workshopCurrency, reward.m_prestigeCurrency, ZalnoviaText.Localise(LeagueKey(reward.m_newLeague)));
		UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.PVP_POPUP_TOURNAMENT_ENDED_TITLE, body, () => multiplayerManager.ReturnToMainScreen(true));
		data.SetOneButton(true);
		OpenPopup(PopupNames.ConfirmPopup, data);
	}

	private void OnOpponentRefreshed(bool success)
	{
		UILoadingOverlay.Hide();
		if (success)
		{
			RefreshView();
			return;
		}

		UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.FAIL_TO_REFRESH_OPPONENT);
		data.SetOneButton(true);
		OpenPopup(PopupNames.ConfirmPopup, data);
	}

	/// <summary>
	/// Leaves the tournament and tells the player that the backend could not be reached.
	/// </summary>
	private void LeaveWithError()
	{
		Game.MultiplayerManager.ReturnToMainScreen();
		UIConfirmPopup.Data data = new UIConfirmPopup.Data(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.CONNECTION_TO_SERVER_FAILED);
		data.SetOneButton(true);
		OpenPopup(PopupNames.ConfirmPopup, data);
	}

	private void RefreshView()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		m_leagueText.LocalisationKey = LeagueKey(multiplayerManager.PlayerLeague);
		m_scoreText.text = multiplayerManager.Score.ToString();
		for (int i = 0; i < m_medalCountTexts.Length; ++i)
		{
			m_medalCountTexts[i].text = multiplayerManager.GetMedalCount((MultiplayerManager.Medals)i).ToString();
		}

		// A finished run shows its time, another the distance reached, as the ghost label does.
		m_opponentNameText.text = multiplayerManager.OpponentAliasName;
		int distance = multiplayerManager.OpponentDistance;
		float time = multiplayerManager.OpponentTime;
		StageInfo stage = Game.SetLibrary.FindStageById(multiplayerManager.StageId);
		bool finished = stage != null && distance >= stage.m_levelDistance;
		m_opponentResultText.text = finished ? string.Format("{0}:{1:00.00}", (int)time / 60, time % 60f) : distance + Game.Player.GetDistanceCharacterString;
		string vehicle = multiplayerManager.OpponentVehicle;
		m_opponentVehicleText.text = string.IsNullOrEmpty(vehicle) ? string.Empty : Game.TruckLibrary.GetTruck(vehicle).LocalisedNameForPrestigeLevel(multiplayerManager.OpponentPrestigeLevel);

		m_refreshCostText.text = multiplayerManager.RefreshOpponentCost.ToString();
		RefreshCooldown();
	}

	/// <summary>
	/// The loaded truck's cooldown, while it has one.
	/// </summary>
	private void RefreshCooldown()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		Truck truck = Game.Player.LoadedTruck;
		string vehicleName = truck.Type.ToString();
		int prestigeLevel = truck.SelectedPrestigeLevel;
		bool onCooldown = multiplayerManager.HasCooldown(vehicleName, prestigeLevel);
		m_cooldownPanel.SetActive(onCooldown);
		if (onCooldown)
		{
			m_cooldownText.text = multiplayerManager.GetCooldownAsString(vehicleName, prestigeLevel);
		}
	}

	private static LocalisationKeys LeagueKey(MultiplayerManager.League league)
	{
		return (LocalisationKeys)System.Enum.Parse(typeof(LocalisationKeys), "PVP_LEAGUE_" + league.ToString().ToUpperInvariant());
	}
}
