/*
 * Builds, resets, starts and finishes a race on a track made of a list of level sections, each
 * with a type, a hill curve, positions and optional objects. CreateLoadSectionsTasks returns an
 * ordered queue of named load steps: the sections are sorted by type into index lists, laid end to
 * end, given water, and then turned into meshes and obstacle instances. LoadCoins, LoadFuel and
 * LoadProps fill pools of hidden, inactive instances. SetupRace and StartRace prepare and launch
 * the player's and opponent's trucks, and the race recorders play back or capture runs. Reset
 * rewinds the run to the start or to the last checkpoint, and FinishRace scores the run against
 * the opponent's replay. The filtered index lists and the m_previous*Section markers are shared
 * state that the load tasks, Reset and the per-section update code all read and write.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public partial class Level : MonoBehaviour
{
	/// <summary>
	/// Returns a new array rotated left by shift, so result[i] = array[i + shift], wrapping once in
	/// either direction. For [a,b,c,d] with shift 1 the result is [b,c,d,a], and with shift -1 it
	/// is [d,a,b,c]. There is only a single wrap, so shift must lie within -Length..Length. An
	/// empty array gives an empty result, and the input is left unchanged.
	/// </summary>
	public T[] ReorderArray<T>(T[] array, int shift) where T : UnityEngine.Object
	{
		T[] result = new T[array.Length];
		for (var i = 0; i < array.Length; i++)
		{
			var j = i + shift;

			// Indices past the end wrap back to the front by one array length.
			if (j > array.Length - 1)
				j -= array.Length;

			// A negative shift can push j below zero, so it is wrapped to the back by one array
			// length.
			if (j < 0)
				j += array.Length;

			result[i] = array[j];
		}
		return result;
	}

	/// <summary>
	/// Integer twin of the generic overload, using the same single wrap and the same shift range.
	/// For example, [10,20,30] with shift 2 gives [30,10,20].
	/// </summary>
	public int[] ReorderArray(int[] array, int shift)
	{
		var result = new int[array.Length];
		for (var i = 0; i < array.Length; i++)
		{
			var j = i + shift;

			if (j > array.Length - 1)
				j -= array.Length;

			if (j < 0)
				j += array.Length;
			result[i] = array[j];
		}
		return result;
	}

	// Reset the level to the original state.
	public void Reset(bool resetToLastRespawnLocation = false)
	{
		// Reset coins
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			// Collected flags are cleared in both reset modes, so respawning at a checkpoint makes
			// the coins and fuel already taken collectible again.
			for (int j = 0; j < m_levelSections[i].m_coins.Count; ++j)
			{
				m_levelSections[i].m_coins[j].m_collected = false;
			}

			for (int j = 0; j < m_levelSections[i].m_fuel.Count; ++j)
			{
				m_levelSections[i].m_fuel[j].m_collected = false;
			}
		}

		// If we just want to reset to the last respawn location we have less to do here.
		if (resetToLastRespawnLocation)
		{
			// A respawn only counts itself. Boosts, currency, stunt XP and the race clock all keep
			// their values.
			m_numRespawns++;
		}
		else
		{
			// A full reset clears every run statistic, so the next run starts from zero.
			m_numRespawns = 0;
			m_numBoosts = 0;
			m_playerWasDebugMoved = false;

			MultiplayerManager multiplayerManager = Game.MultiplayerManager;
			bool isInMultiplayer = multiplayerManager.IsInMultiplayer;

			// Refreshes whichever race screen is showing; the multiplayer flag picks which screen
			// name receives the event.
			EventRouter.Global.RouteEvent(
				ZalnoviaUIEventCode.RefreshContent,
				isInMultiplayer ? ScreenNames.MultiplayerInEvent : ScreenNames.RaceEvent,
				null);

			m_normalCurrencyCollected = 0;
			m_premiumCurrencyCollected = 0;

			// Stunt progress for the level is cleared together with the currency counters.
			Game.Player.StuntTracker.LevelXP = 0;
			Game.Player.StuntTracker.FlipCount = 0;

			// Clearing the checkpoint here means the placement branch below always sends a full
			// reset back to the start line.
			m_furthestCheckpointPassed = null;
			// Set to -1 here; StartRace sets it to 0, so a negative value stands for a race that
			// has not started yet.
			m_raceTime = -1f;

			SetupPlayer();

			// The opponent recorder is switched off before SetupOpponent. StartRace later either
			// restarts it or turns it on when it holds data.
			m_opponentRaceRecorder.enabled = false;
			SetupOpponent();
			if (m_opponentTruck != null && m_opponentTruck.TruckController != null)
			{
				// The opponent is placed at the same spawn x as the player, at the player truck's
				// spawn height.
				m_opponentTruck.TruckController.ResetPosition(new Vector2(k_spawnX, m_truckController.m_spawnHeight), true);

				// With recorded data, the playback is pointed at the opponent truck and rewound,
				// so it replays from the start.
				if (m_opponentRaceRecorder.HasData)
				{
					m_opponentRaceRecorder.Target = m_opponentTruck;
					m_opponentRaceRecorder.Restart();
				}

				m_opponentTruck.TruckController.ResetWheelPositions();
				// Forward input is cleared so the opponent waits at the line; StartRace sets it
				// back to true when a replay drives it.
				m_opponentTruck.TruckController.RightInput = false;
				m_opponentPosition = k_spawnX;
			}
		}

		if (m_truckController != null)
		{
			// If we died after having passed a checkpoint, we move the player to the latest checkpoint,
			// otherwise we move the player all the way back to the beginning of the track.
			if (resetToLastRespawnLocation && m_furthestCheckpointPassed != null)
			{
			    // The respawn point is the checkpoint midpoint raised by the spawn height; the
			    // cast to Vector2 drops z. For example, start (100,5) and end (110,9) give the
			    // midpoint (105,7), and a spawn height of 2 gives (105,9).
			    var spawn = (Vector2)(0.5f*(m_furthestCheckpointPassed.m_endPos + m_furthestCheckpointPassed.m_startPos)) +
			                m_truckController.m_spawnHeight*Vector2.up;
				m_truckController.ResetPosition(spawn);
				// The truck then waits at the checkpoint until RespawnStart clears this flag.
				m_isWaitingForRespawnStart = true;
				m_playerPosition = spawn.x;
			}
			else
			{
				m_truckController.ResetPosition(new Vector2(k_spawnX, m_truckController.m_spawnHeight));
				m_furthestCheckpointPassed = null;
				m_playerPosition = k_spawnX;
			}
		}

		// Reset props
		if (m_props != null) {
			for (int i=0; i<m_props.Count; i++)
				m_props[i].ResetProp();
		}

		m_currentSectionLastFrame = -1;
		// Bridges are all repositioned at once only when every instance has its own pooled object,
		// or when the track is prebuilt. Otherwise the placed-section marker goes back to -1, like
		// the other markers below.
		if (m_bridgeLevelSections.Count <= k_maxPooledInstances || m_preBuildTrackOn)
		{
			for (int i = 0; i < m_bridgeLevelSections.Count; i++)
			{
				// Each bridge gets two copies, one on each side of the track in z: the player lane
				// at -Z_LANE_OFFSET and the opponent lane at +Z_LANE_OFFSET.
				PositionRopeBridge(m_bridgeSectionsPlayer, i, m_levelSections[m_bridgeLevelSections[i]], -Z_LANE_OFFSET);
				PositionRopeBridge(m_bridgeSectionsOpponent, i, m_levelSections[m_bridgeLevelSections[i]], Z_LANE_OFFSET);
			}
		}
		else
		{
			m_previousBridgeSection = -1;
		}

		if (m_bridgeCrumbleLevelSections.Count <= k_maxPooledInstances || m_preBuildTrackOn)
		{
			for (int i = 0; i < m_bridgeCrumbleLevelSections.Count; i++)
			{
				PositionCrumbleBridge(m_crumbleSectionsPlayer, i, m_levelSections[m_bridgeCrumbleLevelSections[i]], -Z_LANE_OFFSET);
				PositionCrumbleBridge(m_crumbleSectionsOpponent, i, m_levelSections[m_bridgeCrumbleLevelSections[i]], Z_LANE_OFFSET);
			}
		}
		else
		{
			m_previousBridgeCrumbleSection = -1;
		}

		// Platforms have a single instance per section, not one per lane, and they also need the
		// instance array to exist.
		if (m_platformInstances != null && (m_bridgePlatformLevelSections.Count <= k_maxPooledInstances || m_preBuildTrackOn))
		{
			for (int i = 0; i < m_bridgePlatformLevelSections.Count; i++)
				PositionBridgePlatform(m_platformInstances[i],m_levelSections[m_bridgePlatformLevelSections[i]]);
		}
		else
		{
			m_previousBridgePlatformSection = -1;
		}

		// Switching each obstacle off and on runs its OnDisable and OnEnable, which puts it back
		// into its starting state.
		ToggleActiveState(m_drawbridgeInstances);
        ToggleActiveState(m_carCrushingInstances);
		ToggleActiveState(m_seeSawInstances);
		ToggleActiveState(m_powerPulleyInstances);
		ToggleActiveState(m_boulderBashInstances);
		ToggleActiveState(m_seeSawSmashInstances);
		ToggleActiveState(m_wreckingBallInstances);
		ToggleActiveState(m_doorDropInstances);
		ToggleActiveState(m_catapultInstances);
        ToggleActiveState(m_flipFlapInstances);
		ToggleActiveState(m_checkpointInstances);

		// The finish line is toggled for the same reason, and without a null check, so it must
		// exist before Reset runs.
		m_finishLineInstance.SetActive(false);
		m_finishLineInstance.SetActive(true);

		// Marks each obstacle type as having no section placed yet. The load tasks leave these set
		// to the last section of each type.
		m_previousDrawbridgeSection = -1;
        m_previousCarCrushingSection = -1;
		m_previousSeeSawSection = -1;
		m_previousPowerPulleySection = -1;
		m_previousBoulderBashSection = -1;
		m_previousSeeSawSmashSection = -1;
		m_previousWreckingBallSection = -1;
		m_previousDoorDropSection = -1;
		m_previousCatapultSection = -1;
        m_previousFlipFlapSection = -1;

		m_previousCheckpointSection = -1;
		// Streamed sections are reset only after every marker above is cleared, and Level_Reset is
		// sent last so that listeners see the finished state.
		ResetStreamedSections();

		EventRouter.Global.RouteEvent(

			GameEventCode.Level_Reset);
		
	}

	// Loop through the array and set the active state to false/true sequentially for each,
	// this does the job of calling 'OnDisable()' and 'OnEnable()'.
	public void ToggleActiveState(GameObject[] array)
	{
		// A null array is skipped without error.
		if (array != null)
		{
			// Make sure we aren't going to double up when we are also pre-building.
			if (array.Length <= k_maxPooledInstances || m_preBuildTrack)
			{
				// Every object is toggled off and then on, which fires both callbacks even if it
				// was already active.
				for (int i = 0; i < array.Length; i++)
				{
					array[i].SetActive(false);
					array[i].SetActive(true);
				}
			}
		}
	}

	// Setup both the player's truck and opponent's truck for race start.
	public void SetupRace()
	{
		// The player truck is set up before the opponent's truck.
		SetupPlayer();
		SetupOpponent();
	}

	/// <summary>
	/// Launches the run. The player's recorder either records or, when Replay is set, applies a
	/// saved run to the player's truck. It also starts the opponent's playback, starts the race
	/// clock and pauses cloud sync until FinishRace.
	/// </summary>
	public void StartRace()
	{
		// The recorder stays off while its settings change and is turned back on only after
		// Restart.
		m_playerRaceRecorder.enabled = false;

        m_stageInfo.Leaderboard.GetSocialLeaderboard(false);

		bool isReplaying = m_playerRaceRecorder.Replay;

		// The controller is fetched again from the loaded truck, so a truck swapped in since Reset
		// is the one that races.
		m_truckController = Game.Player.LoadedTruck.TruckController;
		// While replaying, both rigid bodies are kinematic, so the recorded data moves the truck
		// instead of physics, and the camera follows the truck.
		m_truckController.RigidBodyNear.isKinematic = isReplaying;
		m_truckController.RigidBodyFar.isKinematic = isReplaying;
		if (m_truckController.m_touchLook) m_truckController.m_touchLook.m_trackingMode = isReplaying ? TouchLook.TrackingMode.TrackingTruck : TouchLook.TrackingMode.None;

		// SelfApply is true only for a replay; otherwise the recorder captures the run.
		m_playerRaceRecorder.SelfApply = isReplaying;
		m_playerRaceRecorder.Restart();
		m_playerRaceRecorder.enabled = true;
		if (isReplaying)
		{
			// Forward input is held on during a replay.
			m_truckController.RightInput = true;
		}

		// Get opponent starting and check if it has data.
		m_opponentRaceRecorder.Target = m_opponentTruck;
		
		// This is meant to handle if the opponent is curren controlled by game and important for opponent to
		// start after the player hits the race button
		if (m_opponentRaceRecorder.enabled)
		{
			// A recorder that is already running, with the game controlling the opponent, is only
			// rewound so it starts at the same moment as the player.
			m_opponentRaceRecorder.Restart();
		}
		// Check if the race recorder had data recorded to begin with
		else if (m_opponentRaceRecorder.HasData && m_opponentTruck != null && m_opponentTruck.TruckController != null)
		{
			// Otherwise a recorder holding data is switched on to drive the opponent truck and
			// hold its forward input. With no data, or no truck, the opponent stays idle.
			m_opponentRaceRecorder.enabled = true;
			m_opponentRaceRecorder.SelfApply = true;
			m_opponentTruck.TruckController.RightInput = true;
		}

		// The clock starts at zero; Reset leaves it at -1 until this point.
		m_raceTime = 0f;
		if (m_useLauncher)
		{
			m_launcherTimer = m_launcherDuration;
		}

		ZalnoviaSingleton<AnalyticsCollector>.Get.RaceStarted();

		// Cloud sync stays paused for the whole run and FinishRace resumes it.
		Game.CloudProfileManager.SyncPaused = true;
		Game.Player.StuntBarFullAtLevelStart = Game.Player.StuntTracker.IsBarFull;
		
		if (Game.Player.LoadedTruck.HasLotsOfUpgradesAvailable()) {
			// Counts a race started while the loaded truck has many upgrades available.
			ZalnoviaSaveManager<Save>.Current.m_racesWithoutUpgrading++;
		}
		
	}

	//starting after respawn
	public void RespawnStart()
	{
		// Clears the wait flag that Reset sets when it places the truck at a checkpoint.
		m_isWaitingForRespawnStart = false;

		// Let the recorder know it should start recording wherever we are returning it to.
		m_playerRaceRecorder.AddRestartEvent(m_raceTime);
	}

	/// <summary>
	/// Ends a run: stops recording, marks the opponent's replay as beaten when the player did
	/// better, reports the run, advances onboarding, sends Level_Finished and resumes cloud sync.
	/// </summary>
	public void FinishRace()
	{
		m_playerRaceRecorder.enabled = false;

		// Check if the opponent has been newly beaten.
		if (m_opponentReplayDesc != null)
		{
			// Take an opponent replay covering 500 units in 40 seconds. A player who finished
			// beats it by going further than 500 or by taking less than 40 seconds. A player who
			// did not finish beats it by going further than 500, or by reaching exactly 500 in
			// less than 40 seconds.
			float playerDist = m_truckController.CourseDistance;
			bool isBigger = playerDist > m_opponentReplayDesc.distanceCovered;
			if (PlayerHasFinished)
			{
				isBigger |= m_raceTime < m_opponentReplayDesc.timeTaken;
			}
			else
			{
				isBigger |= playerDist == m_opponentReplayDesc.distanceCovered && m_raceTime < m_opponentReplayDesc.timeTaken;
			}
			if (isBigger)
			{
				// The beaten flag is only ever set here, never cleared, so a later weaker run does
				// not unmark it.
				m_opponentReplayDesc.wasBeaten = true;
			}
		}

        // A run counts as valid only if the truck was never debug-moved; Reset clears that flag on
        // a full reset.
        this.StageInfo.OnRunCompleted(!m_playerWasDebugMoved);

		// The onboarding's race is over: the intro's test drive once finished (else the intro is raced
		// again), or the race that gave the pedal tips.
		Save save = ZalnoviaSaveManager<Save>.Current;
		// The intro step moves on only when the player reached the finish, so an unfinished intro
		// run is raced again.
		if (save.m_onboardingStep == OnBoardingStep.Intro && PlayerHasFinished)
		{
			save.m_onboardingStep = OnBoardingStep.StealTruck;
		}
		else if (save.m_onboardingStep == OnBoardingStep.Pedals3Pending)
		{
			save.m_onboardingStep = OnBoardingStep.Upgrade;
		}
		
		EventRouter.Global.RouteEvent(GameEventCode.Level_Finished);

		// Resume cloud sync
		Game.CloudProfileManager.SyncPaused = false;
	}

	/// <summary>
	/// Sorts the section list into index lists by type, holding positions in m_levelSections, not
	/// the sections themselves. Every list is cleared first, so calling this again gives the same
	/// lists and no duplicates. Sections of types with no case below are put in no list.
	/// </summary>
	public void UpdateLevelSectionFilters()
	{
		m_hillLevelSections.Clear();
		m_hillWaterLevelSections.Clear();
		m_finshLineLevelSections.Clear();
        m_carCrushingLevelSections.Clear();
		m_ravineLevelSections.Clear();
		m_bridgeLevelSections.Clear();
		m_bridgeCrumbleLevelSections.Clear();
		m_bridgePlatformLevelSections.Clear();
		m_drawbridgeLevelSections.Clear();
		m_loopLevelSections.Clear();
		m_loopSplitLevelSections.Clear();
		m_loopDoubleLevelSections.Clear();
		m_boosterLevelSections.Clear();
        m_flipFlapLevelSections.Clear();
		m_switchbackLevelSections.Clear();
		m_seeSawLevelSections.Clear();
		m_powerPulleyLevelSections.Clear();
		m_boulderBashLevelSections.Clear();
		m_seeSawSmashLevelSections.Clear();
		m_wreckingBallLevelSections.Clear();
		m_doorDropLevelSections.Clear();
		m_catapultLevelSections.Clear();
		m_checkpointLevelSections.Clear();

		m_waterPoolLevelSections.Clear();

		if (m_levelSections.Count > 0)
		{
			for (int i=0; i<m_levelSections.Count; i++)
			{
				switch (m_levelSections[i].m_type)
				{
					case LevelSection.LevelSectionType.Hill:
						{
							m_hillLevelSections.Add(i);
							// Water pools exist only on hill sections, and such a hill is listed
							// in both lists.
							if (m_levelSections[i].m_waterPool)
								m_waterPoolLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.FinishLine:
						{
							m_finshLineLevelSections.Add(i);
							break;
						}
                    case LevelSection.LevelSectionType.CarCrushing:
                        {
                            m_carCrushingLevelSections.Add(i);
                            break;
                        }
					case LevelSection.LevelSectionType.Ravine:
						{
							m_ravineLevelSections.Add(i);
							// A ravine is always listed as a ravine, and additionally in the list
							// matching its bridge type.
							switch (m_levelSections[i].m_bridgeType)
							{
								case LevelSection.BridgeType.Rope:
									// Rope bridges are listed only when the bridge pool size is
									// above 3, so UpdateBridgeSectionPoolSize must run before
									// this; the load tasks keep that order.
									if (m_bridgeSectionPoolSize > 3)
											m_bridgeLevelSections.Add(i);
									break;
								case LevelSection.BridgeType.Crumble:
									m_bridgeCrumbleLevelSections.Add(i);
									break;
								case LevelSection.BridgeType.Platform:
									m_bridgePlatformLevelSections.Add(i);
									break;
							}
							break;
						}
					case LevelSection.LevelSectionType.Drawbridge:
						{
							m_drawbridgeLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.Loop:
						{
							// Loops go only into their subtype's list; there is no list of all
							// loops.
							switch (m_levelSections[i].m_loopType)
								{
                                case LevelSection.LoopType.Full:    m_loopLevelSections.Add(i); break;
								case LevelSection.LoopType.Double:  m_loopDoubleLevelSections.Add(i); break;
								case LevelSection.LoopType.Split:  m_loopSplitLevelSections.Add(i); break;
							}
							break;
						}
					case LevelSection.LevelSectionType.Booster:
						{
							m_boosterLevelSections.Add(i);
							break;
						}
                    case LevelSection.LevelSectionType.FlipFlaps:
                        {
                            m_flipFlapLevelSections.Add(i);
                            break;
                        }
					case LevelSection.LevelSectionType.Switchback:
						{
							m_switchbackLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.SeeSaw:
						{
							m_seeSawLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.PowerPulley:
						{
							m_powerPulleyLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.BoulderBash:
						{
							m_boulderBashLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.SeeSawSmash:
						{
							m_seeSawSmashLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.WreckingBall:
						{
							m_wreckingBallLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.DoorDrop:
						{
							m_doorDropLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.Catapult:
						{
							m_catapultLevelSections.Add(i);
							break;
						}
					case LevelSection.LevelSectionType.Checkpoint:
						{
							m_checkpointLevelSections.Add(i);
							break;
						}
				}
			}
		}
	}

	/// <summary>
	/// Recomputes start and end positions from firstSection to the end of the list, in order,
	/// leaving earlier sections untouched.
	/// </summary>
	public void UpdateLevelSectionPositions(int firstSection = 0)
	{
		// Place each section sequentially.
		if (m_levelSections.Count > 0)
		{
			for (int i=firstSection; i<m_levelSections.Count; i++)
			{
				// The start position comes from GetSectionStartPos before the end position is
				// written, so later sections can be placed after earlier ones in the same pass.
				m_levelSections[i].m_startPos = GetSectionStartPos(m_levelSections[i]);

				Vector3 endPos = Vector3.zero;
				AnimationCurve curve = m_levelSections[i].HillCurve;
				endPos = m_levelSections[i].m_startPos;
				// The end is the start plus the curve's span: the time between the first and last
				// keys in x, and the value difference between them in y. Keys at times 0 and 20
				// with values 3 and 8 move the end by (20,5,0). Each hill curve needs at least one
				// key.
				endPos.x += curve.keys[curve.keys.Length - 1].time - curve.keys[0].time;
				endPos.y += curve.Evaluate(curve.keys[curve.keys.Length - 1].time) - curve.Evaluate(curve.keys[0].time);
				
				m_levelSections[i].m_endPos = endPos;
			}
		}
	}

	public void UpdateWaterPoolValues()
	{
		if (m_levelSections.Count > 0)
		{
			for (int i=0; i<m_levelSections.Count; i++)
			{
				// Only sections flagged as water pools have their pool values calculated.
				if (m_levelSections[i].m_waterPool)
				{
					m_levelSections[i].CalculateWaterPoolValues();
				}
			}
		}
	}

	// Generate the water surface using a custom grid mesh.
	public void GenerateWaterSurface()
	{
		if (m_levelSections.Count > 0)
		{
			for (int i=0; i<m_levelSections.Count; i++)
			{
					// Every section is called, not just those with water pools.
					m_levelSections[i].GenerateWaterSurface();
			}
		}
	}

	// Create loading tasks that dynamically create the level, sub-divided into sections for progress tracking.
	public DelayableScheduler.TaskQueue CreateLoadSectionsTasks()
	{
		// Nothing is built here. Each step is a closure appended to the queue with a progress
		// label, and the queue runs them in order later. Later steps read the index lists and
		// positions made by earlier ones, so the order of appends matters.
		var stopwatch = new System.Diagnostics.Stopwatch();

		var tasks = new DelayableScheduler.TaskQueue();

		// Both environment paths are computed once and captured by the closures below. Only the
		// fallback path is used in the steps shown.
		var fallbackEnvironment = Game.GetFallbackPath(m_environmentType.ToString(), false);
		var defaultEnvironment = Game.GetFallbackPath(m_environmentType.ToString(), true);

		tasks.AppendTask(() =>
			{
				// Update environmental lighting.
				Game.SetupLighting(m_environmentType);
			},
			"Setting up lighting");

		// This step must come before UpdateLevelSectionFilters, because the rope-bridge filter
		// reads the pool size.
		tasks.AppendTask(() =>
			{
				// Count number of bridge sections in level to create enough for a full screen bridge (or one on each side for the pre-built option).
				UpdateBridgeSectionPoolSize();
			},
			"UpdateBridgeSectionPoolSize");

		tasks.AppendTask(() =>
			{
				// Add level sections of the same type together to avoid instantiating/destroying many times per frame.
				UpdateLevelSectionFilters();
			},
			"UpdateLevelSectionFilters");

		tasks.AppendTask(() =>
			{
				// Position the level sections in a chain one-by-one
				UpdateLevelSectionPositions();
			},
			"UpdateLevelSectionPositions");

		// Pool values are calculated before the surface mesh is generated from them.
		tasks.AppendTask(() =>
			{
				// Update water pool values
				UpdateWaterPoolValues();
			},
			"UpdateWaterPoolValues");

		tasks.AppendTask(() =>
			{
				// Create the water surface grid-mesh for each section
				GenerateWaterSurface();
			},
			"GenerateWaterSurface");

		tasks.AppendTask(() =>
			{
				// Setup the curves for the ground equalizing
				Game.CalculateEqualiseCurves();
			},
			"Calculating equalise curves");

		tasks.AppendTask(() =>
			{
				// Setup the physics material
				Game.SetupPhysicsMaterial(m_environmentType);
			},
			"Loading surface physics");

		tasks.AppendTask(() =>
			{
				// Update new level values
				for (int i = 0; i < m_levelSections.Count; i++)
				{
					// For a finish line section, UpdateFinishLineMesh runs first and then
					// m_endMesh and the finish materials are copied onto that section, but only if
					// m_endMesh is set.
					m_levelSections[i].UpdateEdges();

					if (m_levelSections[i].m_type == LevelSection.LevelSectionType.FinishLine)
					{
						//Instantiate the end sign on top of the last hill
						UpdateFinishLineMesh(m_levelSections[i]);

						if (m_endMesh != null)
						{
							m_levelSections[i].m_endMesh = m_endMesh;
							m_levelSections[i].m_checkerMaterial = m_finishMaterial;
							m_levelSections[i].m_endMaterial = m_endMaterial;
						}
					}
				}
			},
			"Creating hill sections");

		tasks.AppendTask(() =>
			{
				// If not using custom environment, but have a fallback one then use that for the static props.
				GameObject environment = null;
				// A custom environment skips loading the finish tile prefab, so environment stays
				// null and nothing is instantiated.
				if (m_environmentType != Level.EnvironmentType.Custom)
					environment = (GameObject)Resources.Load(fallbackEnvironment + "LevelTileFinish" + "/LevelTileFinish", typeof(GameObject));

				if (environment)
				{
					// The loaded prefab asset is itself set inactive, tagged and hidden before it
					// is copied, so the instance starts the same way.
					environment.SetActive(false);
					environment.tag = "LevelAsset";
					environment.hideFlags = HideFlags.HideAndDontSave;

					UnityEngine.Object.Instantiate(environment, Vector3.zero, Quaternion.identity);
				}

				var background = Game.FindGameObjectWithTagOrName("Background");

				// The background, cloud spawner and results objects that exist are each switched
				// off and on to rerun their enable logic; missing ones are skipped.
				if (background)
				{
					background.SetActive(false);
					background.SetActive(true);
				}

				//Attempt to find the cloud spawner
				var cloudSpawn = GameObject.Find("CloudSpawner");

				if (cloudSpawn)
				{
					cloudSpawn.SetActive(false);
					cloudSpawn.SetActive(true);
				}

				var resultsBackground = GameObject.Find("ResultsBackground");

				if (resultsBackground)
				{
					resultsBackground.SetActive(false);
					resultsBackground.SetActive(true);
				}

				var resultsAnimation = GameObject.Find("ResultsAnimation");

				if (resultsAnimation)
				{
					resultsAnimation.SetActive(false);
					resultsAnimation.SetActive(true);
				}

				var startLine = Instantiate(m_startLinePrefab, Vector3.zero, Quaternion.identity);
				if (startLine == null)
				{
					Debug.LogError("startLine not found in " + m_startLinePrefab.name);
				}

				//Adjust the y-coordinate based on the spawn height
				startLine.transform.position -= new Vector3(0, LEVEL_YCOORD_ADJUSTMENT, Z_LANE_OFFSET);
				startLine.transform.rotation = m_levelSections[0].transform.rotation;

			},
			"Background and Startline");

		tasks.AppendTask(() =>
			{
				// Update the more complex level sections.
				for (int i = 0; i < m_finshLineLevelSections.Count; i++)
				{
					// This runs UpdateFinishLineMesh for every finish section a second time, after
					// the hill-creation step has already run it once.
					UpdateFinishLineMesh(m_levelSections[m_finshLineLevelSections[i]]);
				}
			},
			"Creating finish line tile");

		tasks.AppendTask(() =>
		  {
            for (int i = 0; i < m_carCrushingLevelSections.Count; i++)
            {
                UpdateCrushingCarsMesh(m_levelSections[m_carCrushingLevelSections[i]]);
                // After the loop the marker holds the index of the last car-crushing section; with
                // none it keeps its earlier value.
                m_previousCarCrushingSection = m_carCrushingLevelSections[i];
            }
            
          },
          "Creating car crushing tile");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_ravineLevelSections.Count; i++)
				{
					UpdateRavine(m_levelSections[m_ravineLevelSections[i]]);
				}
			},
			"Creating ravine tile");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_drawbridgeLevelSections.Count; i++)
				{
					UpdateDrawbridge(m_levelSections[m_drawbridgeLevelSections[i]]);
				}

				// An existing SubmitScoreController is reactivated. Otherwise one is created from
				// the Resources prefab if that prefab loads.
				var submitScoreController = FindObjectOfType(typeof(SubmitScoreController)) as SubmitScoreController;


				if(submitScoreController != null)
				{
					submitScoreController.gameObject.SetActive(true);
				}
				else
				{
					var preRunSubmitScoreControllerPrefab = Resources.Load("SubmitScoreController") as GameObject;

					if (preRunSubmitScoreControllerPrefab != null)
					{
						Instantiate(preRunSubmitScoreControllerPrefab);
					}
				}
				
			},
			"Creating drawbridge");

		tasks.AppendTask(() =>
			{
				// Update all loop sections.
				for (int i = 0; i < m_loopLevelSections.Count; i++)
				{
					UpdateLoopMesh(m_levelSections[m_loopLevelSections[i]]);
				}
			},
			"Creating loop tile");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_loopSplitLevelSections.Count; i++)
				{
					UpdateLoopSplitMesh(m_levelSections[m_loopSplitLevelSections[i]]);
				}
			},
			"Creating loop split tile");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_loopDoubleLevelSections.Count; i++)
				{
					UpdateLoopDoubleMesh(m_levelSections[m_loopDoubleLevelSections[i]]);
				}
			},
			"Creating loop double tile");

		tasks.AppendTask(() =>
			{
				// Collect loop sections.
				List<List<LevelSection>> loopSections = new List<List<LevelSection>>();
				// Groups runs of neighbouring Loop sections together. For types Hill, Loop, Loop,
				// Hill, Loop the groups are [1,2] and [4], with i skipping past each run so no
				// section is grouped twice. The groups live only in this closure.
				if (m_loopLevelSections.Count > 0 || m_loopDoubleLevelSections.Count > 0 | m_loopSplitLevelSections.Count > 0)
				{
					for (int i=0; i<m_levelSections.Count; i++)
					{
						if (m_levelSections[i].m_type == LevelSection.LevelSectionType.Loop)
						{
							loopSections.Add(new List<LevelSection>());
							loopSections[loopSections.Count-1].Add(m_levelSections[i]);
							
							//Add following loop sections to the same section for walls and barrels
							while (i+1 < m_levelSections.Count && m_levelSections[i+1].m_type == LevelSection.LevelSectionType.Loop)
							{
								loopSections[loopSections.Count-1].Add(m_levelSections[i+1]);
								i += 1;
							}
						}
					}
				}
			},
			"Collecting loop sections");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_boosterLevelSections.Count; i++)
				{
					UpdateBooster(m_levelSections[m_boosterLevelSections[i]]);
				}
			},
			"Creating booster tiles");

		tasks.AppendTask(() =>
			{
				for (int i = 0; i < m_boosterLevelSections.Count; i++)
				{
					// Each booster is linked to the booster of the next booster section in list
					// order; the last booster keeps its own NextBooster.
					BoosterBehaviour booster = m_levelSections[m_boosterLevelSections[i]].m_booster.GetComponent<BoosterBehaviour>();
					if (i + 1 < m_boosterLevelSections.Count)
					{
						    BoosterBehaviour nextBooster = m_levelSections[m_boosterLevelSections[i + 1]].m_booster.GetComponent<BoosterBehaviour>();
						    booster.NextBooster = nextBooster;
                            // Debug - show the originial booster distances
						    booster.WorldSpaceBoosterDistance = (booster.m_parentSction.EndPos - booster.transform.position).magnitude;
						    nextBooster.m_distanceFromPreviousBooster = (booster.m_parentSction.EndPos - nextBooster.transform.position).magnitude;
					}
				}

				// Check boosters - if any are within the calculated booster placement distance, remove the 2nd one.				
				foreach (var sectionIndex in m_boosterLevelSections)
				{
				    BoosterBehaviour booster = m_levelSections[sectionIndex].m_booster.GetComponent<BoosterBehaviour>();
				    if (booster.NextBooster != null)
				    {
				        BoosterBehaviour nextBooster = booster.NextBooster;
				        // A next booster within the placement distance plus 5 of the previous one
				        // is a candidate for removal. With a placement distance of 30, a next
				        // booster at 20 qualifies.
				        if (nextBooster.m_distanceFromPreviousBooster <= BoosterBehaviour.boosterPlacementDistance + 5f)
				        {
				            if (nextBooster.NextBooster != null)
				            {
				                // When a third booster follows, the middle one is deactivated only
				                // if the third one's stored distance, plus its distance from the
				                // first booster's section end, plus 5, still reaches the placement
				                // distance.
				                if ((nextBooster.NextBooster.m_distanceFromPreviousBooster + ((booster.m_parentSction.EndPos - nextBooster.NextBooster.transform.position).magnitude)) + 5f >= BoosterBehaviour.boosterPlacementDistance)
				                {
				                    // With removing this booster, can we place the next booster?  If not, leave it in place.
				                    nextBooster.m_shouldBeActive = false;
				                }
				            }
				            else
				            {
				                // A close booster that is the last in the chain is always
				                // deactivated.
				                nextBooster.m_shouldBeActive = false;
				            }
				        }   
				    }
				}



			},
			"Updating booster values");

		tasks.AppendTask(() =>
			{
				// Assets no longer referenced are unloaded before the flip flaps are built.
				Resources.UnloadUnusedAssets();

				for (int i = 0; i < m_flipFlapLevelSections.Count; i++)
				{
					UpdateFlipFlap(m_levelSections[m_flipFlapLevelSections[i]]);
					m_previousFlipFlapSection = m_flipFlapLevelSections[i];
				}
			},
			"Creating flip flap tiles");

		tasks.AppendTask(() =>
			{
				// Update switchback
				for (int i = 0; i < m_switchbackLevelSections.Count; i++)
				{
					// For each side, prefabs missing from the switchback are loaded from the
					// fallback path and stored back on the section, so later loads find them
					// already set.
					GameObject mainPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftMainPrefab;
					GameObject startPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftStartPrefab;
					GameObject endPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftEndPrefab;
					if (mainPrefab == null)
					{
						LoadLevelAssetPrefab(out mainPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "Main");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftMainPrefab = mainPrefab;
					}
					if (startPrefab == null)
					{
						LoadLevelAssetPrefab(out startPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "Start");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftStartPrefab = startPrefab;
					}
					if (endPrefab == null)
					{
						LoadLevelAssetPrefab(out endPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "End");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_leftEndPrefab = endPrefab;
					}

					// The left set rebuilds the section's edges, and the right set below is passed
					// to CreateSwitchback.
					m_levelSections[m_switchbackLevelSections[i]].UpdateEdges(mainPrefab, startPrefab, endPrefab);

					// Right Side
					mainPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightMainPrefab;
					startPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightStartPrefab;
					endPrefab = m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightEndPrefab;
					if (mainPrefab == null)
					{
						LoadLevelAssetPrefab(out mainPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "Main");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightMainPrefab = mainPrefab;
					}
					if (startPrefab == null)
					{
						LoadLevelAssetPrefab(out startPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "Start");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightStartPrefab = startPrefab;
					}
					if (endPrefab == null)
					{
						LoadLevelAssetPrefab(out endPrefab, fallbackEnvironment + "LevelTileSwitchback" + "/", "LevelTileSwitchback", "End");
						m_levelSections[m_switchbackLevelSections[i]].m_switchback.m_rightEndPrefab = endPrefab;
					}

					m_levelSections[m_switchbackLevelSections[i]].CreateSwitchback(mainPrefab, startPrefab, endPrefab);
				}
			},
			"Creating switchback tiles");

		tasks.AppendTask(() =>
			{
				// Update see saws
				for (int i = 0; i < m_seeSawLevelSections.Count; i++)
				{
					// As with car crushing, each obstacle type leaves its marker on the last
					// section of that type.
					UpdateSeeSaw(m_levelSections[m_seeSawLevelSections[i]]);
					m_previousSeeSawSection = m_seeSawLevelSections[i];
				}
			},
			"Creating see saw tiles");

		tasks.AppendTask(() =>
			{
				// Update power pulleys
				for (int i = 0; i < m_powerPulleyLevelSections.Count; i++)
				{
					UpdatePowerPulley(m_levelSections[m_powerPulleyLevelSections[i]]);
					m_previousPowerPulleySection = m_powerPulleyLevelSections[i];
				}
			},
			"Creating power pulley tiles");

		tasks.AppendTask(() =>
			{
				// Update boulder bashes
				for (int i = 0; i < m_boulderBashLevelSections.Count; i++)
				{
					UpdateBoulderBash(m_levelSections[m_boulderBashLevelSections[i]]);
					m_previousBoulderBashSection = m_boulderBashLevelSections[i];
				}
			},
			"Creating boulder bash tiles");

		tasks.AppendTask(() =>
			{
				// Update see saw smashes
				for (int i = 0; i < m_seeSawSmashLevelSections.Count; i++)
				{
					UpdateSeeSawSmash(m_levelSections[m_seeSawSmashLevelSections[i]]);
					m_previousSeeSawSmashSection = m_seeSawSmashLevelSections[i];
				}
			},
			"Creating see saw smash tiles");

		tasks.AppendTask(() =>
			{
				// Update wrecking balls
				for (int i = 0; i < m_wreckingBallLevelSections.Count; i++)
				{
					UpdateWreckingBall(m_levelSections[m_wreckingBallLevelSections[i]]);
					m_previousWreckingBallSection = m_wreckingBallLevelSections[i];
				}
			},
			"Creating wrecking ball tiles");

		tasks.AppendTask(() =>
			{
				// Update door drop
				for (int i = 0; i < m_doorDropLevelSections.Count; i++)
				{
					UpdateDoorDrop(m_levelSections[m_doorDropLevelSections[i]]);
					m_previousDoorDropSection = m_doorDropLevelSections[i];
				}
			},
			"Creating door drop tiles");

		tasks.AppendTask(() =>
			{
				// Update catapult
				for (int i = 0; i < m_catapultLevelSections.Count; i++)
				{
					UpdateCatapult(m_levelSections[m_catapultLevelSections[i]]);
					m_previousCatapultSection = m_catapultLevelSections[i];
				}
			},
			"Creating catapult tiles");

		tasks.AppendTask(() =>
			{
				// Update checkpoint
				for (int i = 0; i < m_checkpointLevelSections.Count; i++)
				{
					UpdateCheckpoint(m_levelSections[m_checkpointLevelSections[i]]);
					m_previousCheckpointSection = m_checkpointLevelSections[i];
				}
			},
			"Creating checkpoint tiles");

		tasks.AppendTask(() =>
			{
				// Update water pool sections
				for (int i = 0; i < m_waterPoolLevelSections.Count; i++)
				{
					// Water pool meshes are built last, using the pool list filled from hill
					// sections.
					UpdateWaterPool(m_levelSections[m_waterPoolLevelSections[i]]);
				}
			},
			"Creating water pool tiles");

        return tasks;
	}

	/// <summary>
	/// Fills the given mesh slots from the source's children named surface + Main, Start and End. A
	/// missing child leaves that slot as the caller passed it. The material is always read from the
	/// Main child's renderer, so that child must exist.
	/// </summary>
	private void GetTileAssets(GameObject source, ref Mesh main, ref Mesh start, ref Mesh end, ref Material material, string surface)
	{
		// Find the object from the source and either load the main mesh as a resource, or attempt to obtain it normally.
		Transform mainTransform = source.transform.Find(surface + "Main");
		Transform startTransform = source.transform.Find(surface + "Start");
		Transform endTransform = source.transform.Find(surface + "End");

		if (mainTransform)
		{
			main = mainTransform.GetComponent<MeshFilter>().sharedMesh;
		}

		if (startTransform)
		{
			start = startTransform.GetComponent<MeshFilter>().sharedMesh;
		}

		if (endTransform)
		{
			end = endTransform.GetComponent<MeshFilter>().sharedMesh;
		}

		material = source.transform.Find(surface + "Main").GetComponent<MeshRenderer>().sharedMaterial;
	}

	#region Object load methods

	// Load coins.
	public void LoadCoins()
	{
		// The prefab name is "Coin" followed by the coin type. If it does not load, nothing
		// happens and m_coins is left unchanged.
		GameObject coinPrefab = Resources.Load("Coin" + m_coinType, typeof(GameObject)) as GameObject;
		if (coinPrefab)
		{
			if (!coinPrefab.GetComponent<CoinObject>())
			{
				Debug.LogWarning("Coin object does not have a CoinObject script attached.");
				return;
			}

			// Create full pool of inactive remaining coins.
			m_coins = new CoinObject[m_coinPoolSize];
			for (int i=0; i<m_coinPoolSize; i++)
			{
				GameObject tag = GameObject.Instantiate(coinPrefab, Vector3.zero, Quaternion.identity);
				tag.tag = "LevelAsset";
				tag.hideFlags = HideFlags.HideInHierarchy;
				tag.SetActive(false);
				m_coins[i] = tag.GetComponent<CoinObject>();
			}
		}
	}

	// Load fuel cans.
	public void LoadFuel()
	{
		// Same pattern as LoadCoins, using the fuel type, the fuel pool size and FuelObject.
		GameObject fuelPrefab = Resources.Load("Fuel" + m_fuelType, typeof(GameObject)) as GameObject;
		if (fuelPrefab)
		{
			if (!fuelPrefab.GetComponent<FuelObject>())
			{
				Debug.LogWarning("Fuel object does not have a FuelObject script attached.");
				return;
			}

			// Create full pool of inactive remaining fuel cans.
			m_fuel = new FuelObject[m_fuelPoolSize];
			for (int i=0; i<m_fuelPoolSize; i++)
			{
				GameObject tag = GameObject.Instantiate(fuelPrefab, Vector3.zero, Quaternion.identity);
				tag.tag = "LevelAsset";
				tag.hideFlags = HideFlags.HideInHierarchy;
				tag.SetActive(false);
				m_fuel[i] = tag.GetComponent<FuelObject>();
			}
		}
	}

	// Load props and create their instances.
	public void LoadProps()
	{
		// The prop list is rebuilt from scratch on every call.
		m_props = new List<PropObject>();
		
		// Load each prop
		for (int i=0; i<m_levelSections.Count; i++)
		{
			LevelSection ls = m_levelSections[i];
			// The first key of the hill curve is subtracted below, which moves each prop from
			// curve coordinates to a position relative to the section start.
			Vector3 diff = new Vector3(ls.HillCurve.keys[0].time, ls.HillCurve.keys[0].value, 0f);
			if (ls.m_props != null)
			{
				for (int j=0; j<ls.m_props.Count; j++)
				{
					GameObject propPrefab = Resources.Load("Prop" + ls.m_props[j].m_type.ToString(), typeof(GameObject)) as GameObject;
					if (!propPrefab)
					{
						Debug.LogWarning("No prop found with name Prop" + ls.m_props[j].m_type.ToString() + ".");
						continue;
					}

					GameObject po = GameObject.Instantiate(propPrefab, Vector3.zero, Quaternion.identity);
					po.tag = "LevelAsset";
					po.hideFlags = HideFlags.HideInHierarchy;
					// Player position = section start + prop position - handle offset +
					// m_playerOffset - first curve key. A section at (50,2), a prop at (5,3) with
					// zero handle offset, a zero player offset and a first key at (0,1) give
					// (55,4,0).
					po.transform.position = ls.m_startPos + ls.m_props[j].m_position - ls.m_props[j].HandleOffset + m_playerOffset - diff;
					
					ls.m_props[j].m_propInstancePlayer = po.GetComponent<PropObject>();
					ls.m_props[j].m_propInstancePlayer.m_waitForTrigger = ls.m_props[j].m_waitForTrigger;
					ls.m_props[j].m_propInstancePlayer.m_triggerDistance = ls.m_props[j].m_triggerDistance;
					ls.m_props[j].m_propInstancePlayer.m_windForce = ls.m_props[j].m_windForce;
					ls.m_props[j].m_propInstancePlayer.m_windDistance = ls.m_props[j].m_windDistance;
					ls.m_props[j].m_propInstancePlayer.transform.eulerAngles = new Vector3(0, 0, ls.m_props[j].m_rotation);
					
					m_props.Add(ls.m_props[j].m_propInstancePlayer);

					// Props are created with rendering and physics off, so they stay inert until
					// something switches them on.
					ls.m_props[j].m_propInstancePlayer.EnableRendering(false);
					ls.m_props[j].m_propInstancePlayer.EnablePhysics(false, false);

					// An opponent copy is made only when the track is prebuilt, or when the prop
					// type's name contains "Platform". It is placed with the player offset
					// subtracted instead of added.
					if (m_preBuildTrackOn || ls.m_props[j].m_type.ToString().Contains("Platform"))
					{
						po = GameObject.Instantiate(propPrefab, Vector3.zero, Quaternion.identity);
						po.tag = "LevelAsset";
						po.hideFlags = HideFlags.HideInHierarchy;
						po.transform.position = ls.m_startPos + ls.m_props[j].m_position - ls.m_props[j].HandleOffset - m_playerOffset - diff;
						

						ls.m_props[j].m_propInstanceOpponent = po.GetComponent<PropObject>();
						ls.m_props[j].m_propInstanceOpponent.m_waitForTrigger = ls.m_props[j].m_waitForTrigger;
						ls.m_props[j].m_propInstanceOpponent.m_triggerDistance = ls.m_props[j].m_triggerDistance;
						ls.m_props[j].m_propInstanceOpponent.m_windForce = ls.m_props[j].m_windForce;
						ls.m_props[j].m_propInstanceOpponent.m_windDistance = ls.m_props[j].m_windDistance;
						ls.m_props[j].m_propInstanceOpponent.transform.eulerAngles = new Vector3(0, 0, ls.m_props[j].m_rotation);
						// Props flagged for inversion are mirrored in z on the opponent side.
						if (ls.m_props[j].m_propInstanceOpponent.m_invertForOpponent)
							ls.m_props[j].m_propInstanceOpponent.transform.localScale = new Vector3(1,1,-1);
						ls.m_props[j].m_propInstanceOpponent.PlayerType = Truck.PlayerType.Opponent;

						m_props.Add(ls.m_props[j].m_propInstanceOpponent);

						ls.m_props[j].m_propInstanceOpponent.EnableRendering(false);
						ls.m_props[j].m_propInstanceOpponent.EnablePhysics(false, false);
					}
				}
			}
		}

		// Load startline explosives
		GameObject propExplosivePrefab = Resources.Load("PropExplosiveStartline", typeof(GameObject)) as GameObject;
		if (propExplosivePrefab)
		{
			GameObject po = GameObject.Instantiate(propExplosivePrefab, Vector3.zero, Quaternion.identity);
			po.tag = "LevelAsset";
			po.hideFlags = HideFlags.HideInHierarchy;
			// The startline explosives are placed as a pair: the player's at -Z_LANE_OFFSET and a
			// z-mirrored opponent copy at +Z_LANE_OFFSET.
			po.transform.position = new Vector3(-18f, 1f, -Z_LANE_OFFSET);

			PropObject prop = po.GetComponent<PropObject>();
			m_props.Add(prop);
			prop.EnableRendering(false);
			prop.EnablePhysics(false, false);

			po = GameObject.Instantiate(propExplosivePrefab, Vector3.zero, Quaternion.identity);
			po.tag = "LevelAsset";
			po.hideFlags = HideFlags.HideInHierarchy;
			po.transform.position = new Vector3(-18f, 1f, Z_LANE_OFFSET);
			po.transform.localScale = new Vector3(1,1,-1);

			prop = po.GetComponent<PropObject>();
			prop.PlayerType = Truck.PlayerType.Opponent;
			m_props.Add(prop);
			prop.EnableRendering(false);
			prop.EnablePhysics(false, false);
		}

		// Update race placement color
		UpdatePerTruckPropValues();
	}

	#endregion


	/// <summary>
	/// Releases sections, coins, fuel and props in that order, then turns off the rendering flag.
	/// </summary>
	public void UnloadAll()
	{
		UnloadSections();
		UnloadCoins();
		UnloadFuel();
		UnloadProps();

		m_rendering = false;
	}
}
