using System;
using System.Collections.Generic;

/// <summary>
/// The game's saved record, kept by ZalnoviaSaveManager&lt;Save&gt; under Game.k_saveName: the onboarding step, the
/// record of each truck (Truck.SaveData, by VehicleType) and of each stage (by stage id), the multiplayer record, and
/// the counters and first-time flags that the screens read. A new Save is the record of a player who has not started.
/// </summary>
[Serializable]
public class Save : ZalnoviaSave
{
	/// <summary>
	/// What a stage keeps between runs: unlocked, completed, runs and failures, the personal best and the truck that
	/// set it.
	/// </summary>
	[Serializable]
	public class StageData : ZalnoviaSave
	{
		public bool m_isUnlocked = false;
		public bool m_isCompleted = false;
		public int m_runs = 0;
		public int m_failureCount = 0;

		/// <summary>
		/// The best finishing time in seconds; 0 while the stage has never been finished.
		/// </summary>
		public float m_personalBest = 0.0f;
		public VehicleType m_bestVehicle = VehicleType.None;
		public int m_bestVehiclePrestigeLevel = 0;
		public int m_bestDistance = 0;
		public List<StageInfo.TruckBest> m_truckBests = new List<StageInfo.TruckBest>();
	}

	/// <summary>
	/// What the multiplayer tournament keeps on the device.
	/// </summary>
	[Serializable]
	public class MultiplayerData : ZalnoviaSave
	{
		public bool m_tutorialShown = false;
	}

	public OnBoardingStep m_onboardingStep = OnBoardingStep.NotStarted;

	/// <summary>
	/// Which first stage the player gets (0, 1 or 2: the A/B cohort of SetLibrary).
	/// </summary>
	public int m_firstLevelCohort = 0;

	public int m_racesWithoutUpgrading = 0;
	public int m_numProductsPurchased = 0;
	public int m_metresTravelled = 0;

	public bool m_hasSeenHtwFtue = false;
	public bool m_hasFlippedLatestHtwCard = false;
	public bool m_hasSeenCustomisationFtue = false;
	public bool m_seenMascotWarning = false;

	public MultiplayerData m_multiplayerSave = new MultiplayerData();

	public Dictionary<VehicleType, Truck.SaveData> m_trucks = new Dictionary<VehicleType, Truck.SaveData>();
	public Dictionary<int, StageData> m_stages = new Dictionary<int, StageData>();

	/// <summary>
	/// The record of the truck of this type; a truck met for the first time gets a new, locked record.
	/// </summary>
	public Truck.SaveData GetDataForTruck(VehicleType type)
	{
		Truck.SaveData data;
		if (!m_trucks.TryGetValue(type, out data) || data == null)
		{
			data = new Truck.SaveData();
			m_trucks[type] = data;
		}
		return data;
	}

	/// <summary>
	/// The record of the stage with this id; a stage met for the first time gets a new, locked record.
	/// </summary>
	public StageData GetDataForStage(int stageId)
	{
		StageData data;
		if (!m_stages.TryGetValue(stageId, out data) || data == null)
		{
			data = new StageData();
			m_stages[stageId] = data;
		}
		return data;
	}

	public int CountNumLevelsUnlocked()
	{
		int count = 0;
		foreach (StageData stage in m_stages.Values)
		{
			if (stage != null && stage.m_isUnlocked)
			{
				++count;
			}
		}
		return count;
	}

	public int CountNumTrucksUnlocked()
	{
		int count = 0;
		foreach (Truck.SaveData truck in m_trucks.Values)
		{
			if (truck != null && truck.m_isUnlocked)
			{
				++count;
			}
		}
		return count;
	}
}
