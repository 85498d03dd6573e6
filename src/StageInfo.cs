using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One stage of the game: its identity and level prefab, when it unlocks, the built-in ghosts, and
/// the player's record on it (runs, completion, personal best and the best of each truck), kept in
/// the save (Save.StageData). The set library numbers the stages and calls Init before anything reads them.
/// </summary>
public class StageInfo : MonoBehaviour
{
	/// <summary>
	/// Failed runs in a row after which the results offer the recommended truck.
	/// </summary>
	private const int k_failuresBeforeSignpost = 3;

	/// <summary>
	/// A built-in opponent of the stage, raced through the leaderboard.
	/// </summary>
	[Serializable]
	public class Ghost
	{
		public string m_truckType = Truck.k_defaultTruckType;
		public int m_prestigeLevel;
		public int m_distance;
		public float m_time;
		public bool m_completedStage;
		/// <summary>
		/// The recorded run that the ghost races, in the form of ReplayManager's saved runs.
		/// </summary>
		public TextAsset m_ghostReplay;
	}

	/// <summary>
	/// The best run of one truck at one prestige level on the stage.
	/// </summary>
	[Serializable]
	public class TruckBest
	{
		public VehicleType m_vehicle;
		public int m_prestigeLevel;
		public int m_distance;
		public float m_time;
		public bool m_finished;
	}

	public int m_id;
	public string m_name = string.Empty;
	/// <summary>
	/// The Level prefab loaded for the stage.
	/// </summary>
	public string m_levelName = string.Empty;
	public string m_leaderboardName = string.Empty;
	public Level.EnvironmentType m_environmentType;
	public Level.Type m_levelType;
	public int m_levelDistance;
	public int m_trackVersion;
	public Game.GameState m_availableGameStates = Game.GameState.Beta | Game.GameState.Soft | Game.GameState.Global;
	/// <summary>
	/// Unlocking this stage in multiplayer unlocks its set there.
	/// </summary>
	public bool m_unlockSetInMultiplayer;
	/// <summary>
	/// The stage unlocks once every criterion is met; a stage without any starts unlocked.
	/// </summary>
	public List<UnlockCriterion> m_unlockCriteria = new List<UnlockCriterion>();
	/// <summary>
	/// The truck offered after repeated failures.
	/// </summary>
	public string m_recommendedTruck = string.Empty;
	public Ghost[] m_ghosts = new Ghost[0];

	private int m_levelIndex;
	private bool m_initialized;
	private Save.StageData m_save;
	private Leaderboard m_leaderboard;
	private Leaderboard m_rosterLeaderboard;
	private readonly List<IUnlockable> m_goals = new List<IUnlockable>();

	#region Identity

	public bool Initialized
	{
		get { return m_initialized; }
	}

	/// <summary>
	/// The stage's number in play order, from 1.
	/// </summary>
	public int LevelIndex
	{
		get { return m_levelIndex; }
	}

	public string LocalisedName
	{
		get { return ZalnoviaCore.Localise(m_name); }
	}

	public string LevelImageName
	{
		get { return m_name + "Image"; }
	}

	public string LevelIconName
	{
		get { return m_name + "Icon"; }
	}

	public bool IsNight
	{
		get
		{
			return m_environmentType == Level.EnvironmentType.TropicalNight || m_environmentType == Level.EnvironmentType.CanyonNight
				|| m_environmentType == Level.EnvironmentType.SnowNight;
		}
	}

	public bool IsSunset
	{
		get { return m_environmentType == Level.EnvironmentType.TropicalSunset || m_environmentType == Level.EnvironmentType.SnowSunset; }
	}

	/// <summary>
	/// Shows the stage's entry open in the debug panel.
	/// </summary>
	public bool ExpandDebug { get; set; }

	public void AddGoal(IUnlockable goal)
	{
		if (!m_goals.Contains(goal))
		{
			m_goals.Add(goal);
		}
	}

	#endregion

	#region Init

	/// <summary>
	/// Numbers the stage, binds it to its save record and builds its leaderboards: the saved
	/// one (or the built-in ghosts when none is saved) and the roster of the player's trucks.
	/// </summary>
	public void Init(int levelIndex)
	{
		m_levelIndex = levelIndex;
		m_save = ZalnoviaSaveManager<Save>.Current.GetDataForStage(m_id);

		if (m_unlockCriteria.Count == 0 && !m_save.m_isUnlocked)
		{
			m_save.m_isUnlocked = true;
		}

		m_leaderboard = new Leaderboard(this);
		if (!m_leaderboard.Load())
		{
			AddGhostEntries();
			if (HasBest)
			{
				m_leaderboard.UpdatePlayerEntry(CreateBestEntry(), false);
			}
		}
		BuildRosterLeaderboard();

		m_initialized = true;
	}

	/// <summary>
	/// Forgets the player's record on the stage: the save record and both leaderboards start over.
	/// </summary>
	public void Reset()
	{
		m_save = ZalnoviaSaveManager<Save>.Current.GetDataForStage(m_id);
		m_save.m_isUnlocked = m_unlockCriteria.Count == 0;
		m_save.m_isCompleted = false;
		m_save.m_runs = 0;
		m_save.m_failureCount = 0;
		m_save.m_personalBest = 0f;
		m_save.m_bestDistance = 0;
		m_save.m_bestVehicle = VehicleType.None;
		m_save.m_bestVehiclePrestigeLevel = 0;
		m_save.m_truckBests.Clear();

		m_leaderboard = new Leaderboard(this);
		AddGhostEntries();
		m_leaderboard.Save();
		BuildRosterLeaderboard();
	}

	private void AddGhostEntries()
	{
		for (int i = 0; i < m_ghosts.Length; ++i)
		{
			m_leaderboard.AddEntry(new Leaderboard.LeaderboardEntry(m_ghosts[i], i));
		}
		m_leaderboard.SortEntries();
	}

	private void BuildRosterLeaderboard()
	{
		m_rosterLeaderboard = new Leaderboard(this);
		foreach (TruckBest best in m_save.m_truckBests)
		{
			Truck truck = Game.TruckLibrary.GetTruckByType(best.m_vehicle);
			m_rosterLeaderboard.AddEntry(new Leaderboard.LeaderboardEntry(truck.LocalisedName, best.m_time, best.m_distance, false, -1, best.m_finished, string.Empty, truck, best.m_prestigeLevel));
		}
		m_rosterLeaderboard.SortEntries();
	}

	/// <summary>
	/// The personal best as the player's leaderboard entry.
	/// </summary>
	private Leaderboard.LeaderboardEntry CreateBestEntry()
	{
		return CreatePlayerEntry(m_save.m_bestDistance, m_save.m_personalBest, IsBestFinished, Game.TruckLibrary.GetTruckByType(m_save.m_bestVehicle), m_save.m_bestVehiclePrestigeLevel);
	}

	private static Leaderboard.LeaderboardEntry CreatePlayerEntry(int distance, float time, bool finished, Truck truck, int prestigeLevel)
	{
		return new Leaderboard.LeaderboardEntry(ZalnoviaCore.Localise("MP_YOU"), time, distance, true, -1, finished, string.Empty, truck, prestigeLevel);
	}

	#endregion

	#region Unlock

	public bool IsUnlocked
	{
		get { return m_save != null && m_save.m_isUnlocked; }
		set { m_save.m_isUnlocked = value; }
	}

	/// <summary>
	/// Every unlock criterion is met and the stage is available in this build.
	/// </summary>
	public bool CanUnlock
	{
		get
		{
			for (int i = 0; i < m_unlockCriteria.Count; ++i)
			{
				if (!m_unlockCriteria[i].IsSatisfied())
				{
					return false;
				}
			}
			return IsAvailableInCurrentGameState;
		}
	}

	public bool IsAvailableInGameState(Game.GameState gameState)
	{
		return (m_availableGameStates & gameState) != 0;
	}

	public bool IsAvailableInCurrentGameState
	{
		get { return IsAvailableInGameState(Game.State); }
	}

	#endregion

	#region Runs and records

	public int Runs
	{
		get { return m_save.m_runs; }
	}

	public bool IsCompleted
	{
		get { return m_save != null && m_save.m_isCompleted; }
	}

	public void DebugSetCompleted(bool completed)
	{
		m_save.m_isCompleted = completed;
	}

	/// <summary>
	/// A run has been recorded as the personal best (its truck is kept with it).
	/// </summary>
	private bool HasBest
	{
		get { return m_save.m_bestVehicle != VehicleType.None; }
	}

	/// <summary>
	/// The personal best finished the stage; it has a time then.
	/// </summary>
	private bool IsBestFinished
	{
		get { return m_save.m_personalBest > 0f; }
	}

	public VehicleType BestVehicle
	{
		get { return m_save.m_bestVehicle; }
	}

	public int BestVehiclePrestigeLevel
	{
		get { return m_save.m_bestVehiclePrestigeLevel; }
	}

	/// <summary>
	/// The personal best as shown: a finished best as a time ("1:05.50"), otherwise the distance
	/// with the player's distance unit ("120m"), "0" and the unit with no run yet.
	/// </summary>
	public string PbAsString
	{
		get
		{
			if (IsBestFinished)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00.00}", (int)m_save.m_personalBest / 60, m_save.m_personalBest % 60f);
			}
			return m_save.m_bestDistance + Game.Player.GetDistanceCharacterString;
		}
	}

	/// <summary>
	/// The player's ranking among the built-in ghosts and friends.
	/// </summary>
	public Leaderboard Leaderboard
	{
		get { return m_leaderboard; }
	}

	/// <summary>
	/// The best run of each truck the player raced the stage with.
	/// </summary>
	public Leaderboard RosterLeaderboard
	{
		get { return m_rosterLeaderboard; }
	}

	public void ClearPlayerLeaderboardEntry()
	{
		m_leaderboard.ClearPlayerEntry();
	}

	/// <summary>
	/// The truck suggested to a player who keeps failing the stage.
	/// </summary>
	public Truck RecommendedTruck
	{
		get { return string.IsNullOrEmpty(m_recommendedTruck) ? null : Game.TruckLibrary.GetTruck(m_recommendedTruck); }
	}

	/// <summary>
	/// After k_failuresBeforeSignpost failed runs in a row, a recommended truck that the player
	/// does not have yet is shown.
	/// </summary>
	public bool ShouldShowVehicleSignpost
	{
		get
		{
			Truck truck = RecommendedTruck;
			return m_save.m_failureCount >= k_failuresBeforeSignpost && truck != null && !truck.IsUnlocked;
		}
	}

	public void ResetFailureCount()
	{
		m_save.m_failureCount = 0;
	}

	/// <summary>
	/// Records the run that the level has just ended: a run and, when it did not finish, a failure;
	/// a finish completes the stage. A valid run adds its distance to the save's metres travelled.
	/// A valid run that beats the personal best becomes the new best
	/// (and the ghost to race next), moves the player up the leaderboard, flagging the entries
	/// overtaken for their rewards, and marks the truck's run as a new record. The truck's own best
	/// on the roster is updated too.
	/// </summary>
	public void OnRunCompleted(bool isValidRun)
	{
		Level level = Game.Level;
		Truck truck = Game.Player.LoadedTruck;
		TruckController controller = truck.TruckController;

		bool finished = level.PlayerHasFinished;
		float time = level.RaceTime;
		int distance = finished ? (int)level.GetLevelDistance() : (int)controller.CourseDistance;
		int prestigeLevel = truck.SelectedPrestigeLevel;

		++m_save.m_runs;
		if (finished)
		{
			m_save.m_isCompleted = true;
			m_save.m_failureCount = 0;
		}
		else
		{
			++m_save.m_failureCount;
		}

		bool isNewRecord = false;
		if (isValidRun)
		{
			ZalnoviaSaveManager<Save>.Current.m_metresTravelled += distance;
			Leaderboard.LeaderboardEntry entry = CreatePlayerEntry(distance, time, finished, truck, prestigeLevel);
			Leaderboard.LeaderboardEntry best = HasBest ? CreateBestEntry() : null;
			isNewRecord = best == null || entry.BeatsEntry(best);
			if (isNewRecord)
			{
				m_save.m_bestDistance = distance;
				m_save.m_personalBest = finished ? time : 0f;
				m_save.m_bestVehicle = truck.Type;
				m_save.m_bestVehiclePrestigeLevel = prestigeLevel;

				m_leaderboard.UpdatePlayerEntry(entry, true);
				m_leaderboard.Save();

				RaceRecorder recorder = level.PlayerRaceRecorder;
				if (recorder != null && recorder.HasData)
				{
					Game.ReplayManager.SetReplay(new ReplayDescription(distance, time, "PB", ReplayManager.ReplayType.PersonalBest, m_trackVersion, recorder.GetData()), m_id);
				}
			}

			UpdateTruckBest(truck, prestigeLevel, entry);
		}

		controller.HasSetNewRecord = isNewRecord;
	}

	private void UpdateTruckBest(Truck truck, int prestigeLevel, Leaderboard.LeaderboardEntry entry)
	{
		TruckBest best = m_save.m_truckBests.Find(x => x.m_vehicle == truck.Type && x.m_prestigeLevel == prestigeLevel);
		Leaderboard.LeaderboardEntry oldEntry = m_rosterLeaderboard.FindEntry(truck, prestigeLevel);
		if (best != null && oldEntry != null && !entry.BeatsEntry(oldEntry))
		{
			return;
		}
		if (best == null)
		{
			best = new TruckBest { m_vehicle = truck.Type, m_prestigeLevel = prestigeLevel };
			m_save.m_truckBests.Add(best);
		}
		best.m_distance = entry.m_distance;
		best.m_time = entry.m_timeInSeconds;
		best.m_finished = entry.m_isFinished;
		BuildRosterLeaderboard();
	}

	#endregion
}
