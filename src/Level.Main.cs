using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The main part of the level: its settings and state, the tasks that build the track from its
/// sections, the race (player, opponent ghost, time, checkpoints, finish, death) and the helpers
/// that place each kind of section. The other pieces of the class build the pooled pieces.
/// </summary>
public partial class Level : MonoBehaviour
{
	#region Constants and types

	/// <summary>
	/// How far below the track the start line prefab is lowered.
	/// </summary>
	public const float LEVEL_YCOORD_ADJUSTMENT = 0.0f;
	/// <summary>
	/// The z of the opponent's lane; the player's lane is at minus this.
	/// </summary>
	public const float Z_LANE_OFFSET = 3.9f;

	/// <summary>
	/// Where the trucks are spawned along x; the start line is at 0.
	/// </summary>
	private const float k_spawnX = -5.0f;
	/// <summary>
	/// Coins, fuel and props within this distance behind or ahead of the player are active.
	/// </summary>
	private const float k_activeDistanceBehind = 20.0f;
	private const float k_activeDistanceAhead = 60.0f;
	/// <summary>
	/// Sections of one kind beyond this count are pooled and moved ahead of the player, unless
	/// the track is pre-built.
	/// </summary>
	private const int k_maxPooledInstances = 3;
	/// <summary>
	/// Depth of the hill mesh below the ground line.
	/// </summary>
	private const float k_hillDepth = 30.0f;
	/// <summary>
	/// Half the width of the hill mesh across the two lanes.
	/// </summary>
	private const float k_hillHalfWidth = 6.0f;

	public enum EnvironmentType
	{
		Tropical,
		TropicalNight,
		TropicalSunset,
		Canyon,
		CanyonNight,
		Snow,
		SnowNight,
		SnowSunset,
		Custom
	}

	/// <summary>
	/// The kind of stage, shown on its unlock popup ("UI_" plus the upper-cased name).
	/// </summary>
	public enum Type
	{
		None,
		Challenge,
		Bonus
	}

	#endregion

	#region Serialized settings

	public EnvironmentType m_environmentType = EnvironmentType.Tropical;

	[SerializeField] private List<LevelSection> m_levelSections = new List<LevelSection>();

	/// <summary>
	/// Builds every piece of the track at load instead of pooling three of each kind.
	/// </summary>
	[SerializeField] private bool m_preBuildTrack;
	/// <summary>
	/// Loads the track's art and pieces; off leaves only the section data.
	/// </summary>
	[SerializeField] private bool m_render = true;

	[SerializeField] private GameObject m_startLinePrefab;
	[SerializeField] private LevelSection.SurfaceType m_startlineSurfaceType = LevelSection.SurfaceType.Tarmac;
	[SerializeField] private bool m_useLauncher;
	[SerializeField] private float m_launcherDuration = 1.0f;
	[SerializeField] private float m_backgroundHeightOffset;

	/// <summary>
	/// The coin and fuel prefabs are "Coin" and "Fuel" plus these.
	/// </summary>
	[SerializeField] private string m_coinType = string.Empty;
	[SerializeField] private string m_fuelType = string.Empty;
	[SerializeField] private int m_coinPoolSize = 30;
	[SerializeField] private int m_fuelPoolSize = 3;

	/// <summary>
	/// Length of one rope bridge plank and of one crumble bridge piece.
	/// </summary>
	[SerializeField] private float m_bridgeSectionLength = 1.0f;
	[SerializeField] private float m_bridgeCrumbleLength = 2.0f;

	/// <summary>
	/// The player's lane offset; props are placed at plus it for the player and minus it for the
	/// opponent.
	/// </summary>
	[SerializeField] private Vector3 m_playerOffset = new Vector3(0f, 0f, -Z_LANE_OFFSET);

	#endregion

	#region Track state

	private bool m_preBuildTrackOn;
	private bool m_rendering;

	// Indices into m_levelSections, by kind.
	private List<int> m_hillLevelSections = new List<int>();
	private List<int> m_hillWaterLevelSections = new List<int>();
	private List<int> m_finshLineLevelSections = new List<int>();
	private List<int> m_carCrushingLevelSections = new List<int>();
	private List<int> m_ravineLevelSections = new List<int>();
	private List<int> m_bridgeLevelSections = new List<int>();
	private List<int> m_bridgeCrumbleLevelSections = new List<int>();
	private List<int> m_bridgePlatformLevelSections = new List<int>();
	private List<int> m_drawbridgeLevelSections = new List<int>();
	private List<int> m_loopLevelSections = new List<int>();
	private List<int> m_loopSplitLevelSections = new List<int>();
	private List<int> m_loopDoubleLevelSections = new List<int>();
	private List<int> m_boosterLevelSections = new List<int>();
	private List<int> m_flipFlapLevelSections = new List<int>();
	private List<int> m_switchbackLevelSections = new List<int>();
	private List<int> m_seeSawLevelSections = new List<int>();
	private List<int> m_powerPulleyLevelSections = new List<int>();
	private List<int> m_boulderBashLevelSections = new List<int>();
	private List<int> m_seeSawSmashLevelSections = new List<int>();
	private List<int> m_wreckingBallLevelSections = new List<int>();
	private List<int> m_doorDropLevelSections = new List<int>();
	private List<int> m_catapultLevelSections = new List<int>();
	private List<int> m_checkpointLevelSections = new List<int>();
	private List<int> m_waterPoolLevelSections = new List<int>();

	// The last section of each kind whose pooled piece was placed; -1 starts again from the first.
	private int m_previousHillSection = -1;
	private int m_previousRavineSection = -1;
	private int m_previousBridgeSection = -1;
	private int m_previousBridgeCrumbleSection = -1;
	private int m_previousBridgePlatformSection = -1;
	private int m_previousDrawbridgeSection = -1;
	private int m_previousCarCrushingSection = -1;
	private int m_previousLoopSection = -1;
	private int m_previousLoopSplitSection = -1;
	private int m_previousLoopDoubleSection = -1;
	private int m_previousBoosterSection = -1;
	private int m_previousFlipFlapSection = -1;
	private int m_previousSwitchbackSection = -1;
	private int m_previousSeeSawSection = -1;
	private int m_previousPowerPulleySection = -1;
	private int m_previousBoulderBashSection = -1;
	private int m_previousSeeSawSmashSection = -1;
	private int m_previousWreckingBallSection = -1;
	private int m_previousDoorDropSection = -1;
	private int m_previousCatapultSection = -1;
	private int m_previousCheckpointSection = -1;
	private int m_currentSectionLastFrame = -1;

	// Pool sizes worked out from the widest ravine of each bridge kind.
	private int m_bridgeSectionPoolSize;
	private int m_bridgeCrumblePoolSize;

	// Hill source tiles, one set per surface type (A tarmac to F rock).
	private Mesh m_tileASourceMesh, m_tileAStartSourceMesh, m_tileAEndSourceMesh;
	private Mesh m_tileBSourceMesh, m_tileBStartSourceMesh, m_tileBEndSourceMesh;
	private Mesh m_tileCSourceMesh, m_tileCStartSourceMesh, m_tileCEndSourceMesh;
	private Mesh m_tileDSourceMesh, m_tileDStartSourceMesh, m_tileDEndSourceMesh;
	private Mesh m_tileESourceMesh, m_tileEStartSourceMesh, m_tileEEndSourceMesh;
	private Mesh m_tileFSourceMesh, m_tileFStartSourceMesh, m_tileFEndSourceMesh;
	private Material m_tileASourceMaterial;
	private Material m_tileBSourceMaterial;
	private Material m_tileCSourceMaterial;
	private Material m_tileDSourceMaterial;
	private Material m_tileESourceMaterial;
	private Material m_tileFSourceMaterial;

	// Hill parts.
	private Material[] m_hillMaterials;
	private Mesh[] m_hillMeshes;
	private MeshRenderer[] m_hillMeshRenderers;
	private EdgeCollider2D[] m_hillColliders;
	private EdgeCollider2D[] m_hillEffectorColliders;
	private AreaEffector2D[] m_hillEffectors;
	private int[] m_hillIDs;
	private bool[] m_hillPartBuilt;

	// Background, start line and finish line.
	private GameObject m_backgroundInstance;
	private float m_lowestPointInLevel;
	private GameObject m_startlineInstance;
	private Collider2D m_startlineCollider;
	private AreaEffector2D m_launcherEffector;
	private float m_launcherBaseForce;
	private float m_launcherTimer;
	private GameObject m_finishLineInstance;
	private FinishLineSection m_finishLineSection;
	private Mesh m_endMesh;
	private Material m_finishMaterial;
	private Material m_endMaterial;

	// Pooled pieces.
	private GameObject[] m_carCrushingInstances;
	private CarCrushingSection[] m_carCrushingSections;
	private List<CarCrushController> m_carCrushingControllers;
	private GameObject[] m_ravineInstances;
	private RavineSection[] m_ravineSections;
	private float m_bridgeOffset;
	private EdgeCollider2D[] m_ravineTriggers;
	private GameObject m_ravineTriggerObject;
	private RopeBridgeSection[] m_bridgeSectionsPlayer;
	private RopeBridgeSection[] m_bridgeSectionsOpponent;
	private CrumbleBridgeSection[] m_crumbleSectionsPlayer;
	private CrumbleBridgeSection[] m_crumbleSectionsOpponent;
	private GameObject[] m_platformInstances;
	private GameObject[] m_drawbridgeInstances;
	private DrawBridgeSection[] m_drawbridgesPlayer;
	private DrawBridgeSection[] m_drawbridgesOpponent;
	private EdgeCollider2D[] m_drawbridgeTriggersPlayer;
	private EdgeCollider2D[] m_drawbridgeTriggersOpponent;
	private GameObject[] m_loopInstances;
	private LoopSection[] m_loopSections;
	private GameObject[] m_loopSplitInstances;
	private GameObject[] m_loopDoubleInstances;
	private LoopSection[] m_loopDoubleSections;
	private List<LoopSection> m_allLoopSections;
	private GameObject[] m_boosterInstances;
	private BoosterSection[] m_boosterSections;
	private GameObject[] m_flipFlapInstances;
	private GameObject[] m_switchbackInstances;
	private GameObject[] m_seeSawInstances;
	private GameObject[] m_powerPulleyInstances;
	private GameObject[] m_boulderBashInstances;
	private GameObject[] m_seeSawSmashInstances;
	private GameObject[] m_wreckingBallInstances;
	private GameObject[] m_doorDropInstances;
	private GameObject[] m_catapultInstances;
	private float[] m_catapultBaseForces;
	private GameObject[] m_checkpointInstances;
	private GameObject[] m_waterPoolInstances;

	// Pickups and props.
	private CoinObject[] m_coins;
	private FuelObject[] m_fuel;
	private List<PropObject> m_props;
	private readonly Dictionary<CoinObject, LevelSection.Coin> m_coinAssignments = new Dictionary<CoinObject, LevelSection.Coin>();
	private readonly Dictionary<FuelObject, LevelSection.Fuel> m_fuelAssignments = new Dictionary<FuelObject, LevelSection.Fuel>();
	private readonly Dictionary<PropObject, bool> m_propActive = new Dictionary<PropObject, bool>();

	#endregion

	#region Race state

	private StageInfo m_stageInfo;
	private TruckController m_truckController;
	private Truck m_opponentTruck;
	private RaceRecorder m_playerRaceRecorder;
	private RaceRecorder m_opponentRaceRecorder;
	private ReplayDescription m_opponentReplayDesc;

	/// <summary>
	/// Seconds since the race started; -1 before the first pedal.
	/// </summary>
	private float m_raceTime = -1f;
	private bool m_isInRace;
	private bool m_raceEnded;
	private bool m_deathHandled;
	private bool m_playerWasDebugMoved;
	private bool m_isWaitingForRespawnStart;
	private int m_numRespawns;
	private int m_numBoosts;
	private int m_normalCurrencyCollected;
	private int m_premiumCurrencyCollected;
	private LevelSection m_furthestCheckpointPassed;

	/// <summary>
	/// Where the player's and the opponent's trucks are along x.
	/// </summary>
	public float m_playerPosition = k_spawnX;
	private float m_opponentPosition = k_spawnX;

	public StageInfo StageInfo
	{
		get { return m_stageInfo; }
		set { m_stageInfo = value; }
	}

	/// <summary>
	/// True from the first pedal (StartRace) until the level is reset.
	/// </summary>
	public bool HasRaceStarted
	{
		get { return m_raceTime >= 0f; }
	}

	/// <summary>
	/// Set while a race screen is open.
	/// </summary>
	public bool IsInRace
	{
		get { return m_isInRace; }
		set { m_isInRace = value; }
	}

	public bool PlayerHasFinished
	{
		get { return m_truckController != null && m_truckController.HasFinished; }
	}

	public bool PlayerIsDead
	{
		get { return m_truckController != null && m_truckController.IsDead; }
	}

	/// <summary>
	/// The race time in seconds; 0 before the race starts.
	/// </summary>
	public float RaceTime
	{
		get { return Mathf.Max(0f, m_raceTime); }
	}

	public int NumRespawns
	{
		get { return m_numRespawns; }
	}

	public int NumBoostsUsed
	{
		get { return m_numBoosts; }
		set { m_numBoosts = value; }
	}

	/// <summary>
	/// After a respawn the truck waits at the checkpoint until the next pedal.
	/// </summary>
	public bool IsWaitingForRespawnStart
	{
		get { return m_isWaitingForRespawnStart; }
	}

	public int NormalCurrencyCollected
	{
		get { return m_normalCurrencyCollected; }
		set { m_normalCurrencyCollected = value; }
	}

	public int PremiumCurrencyCollected
	{
		get { return m_premiumCurrencyCollected; }
		set { m_premiumCurrencyCollected = value; }
	}

	public Truck OpponentTruck
	{
		get { return m_opponentTruck; }
	}

	public TruckController OpponentTruckController
	{
		get { return m_opponentTruck != null ? m_opponentTruck.TruckController : null; }
	}

	public ReplayDescription OpponentReplayDesc
	{
		get { return m_opponentReplayDesc; }
	}

	public float OpponentPosition
	{
		get { return m_opponentPosition; }
	}

	public RaceRecorder PlayerRaceRecorder
	{
		get { return m_playerRaceRecorder; }
	}

	/// <summary>
	/// Marks the run as not counting for records, after a debug tool moved the player's truck.
	/// </summary>
	public bool PlayerWasDebugMoved
	{
		get { return m_playerWasDebugMoved; }
		set { m_playerWasDebugMoved = value; }
	}

	public List<LevelSection> LevelSections
	{
		get { return m_levelSections; }
	}

	public LevelSection FurthestCheckpointPassed
	{
		get { return m_furthestCheckpointPassed; }
	}

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		// The player's run is recorded, the opponent's ghost replayed; both start switched off.
		RaceRecorder[] recorders = GetComponents<RaceRecorder>();
		m_playerRaceRecorder = recorders.Length > 0 ? recorders[0] : gameObject.AddComponent<RaceRecorder>();
		m_opponentRaceRecorder = recorders.Length > 1 ? recorders[1] : gameObject.AddComponent<RaceRecorder>();
		m_playerRaceRecorder.enabled = false;
		m_opponentRaceRecorder.enabled = false;
	}

	/// <summary>
	/// After a reset (a new race or a respawn) the streamed pieces are placed again from the
	/// player's section and the props' states are read afresh, since a reset shows them all.
	/// </summary>
	private void ResetStreamedSections()
	{
		m_propActive.Clear();
		m_previousRavineSection = -1;
		m_previousLoopSection = -1;
		m_previousLoopSplitSection = -1;
		m_previousLoopDoubleSection = -1;
		m_previousBoosterSection = -1;
		m_previousSwitchbackSection = -1;
	}

	private void Update()
	{
		if (!Application.isPlaying || m_truckController == null)
		{
			return;
		}

		m_playerPosition = m_truckController.PlayerPosition;
		TruckController opponent = OpponentTruckController;
		if (opponent != null)
		{
			m_opponentPosition = opponent.PlayerPosition;
		}

		UpdateStreamedSections();
		UpdatePickups();
		UpdatePropActivation();
		UpdateRace(Time.deltaTime);
	}

	private void OnDestroy()
	{
		if (m_opponentTruck != null)
		{
			m_opponentTruck.DestroyController();
			Destroy(m_opponentTruck.gameObject);
			m_opponentTruck = null;
		}
		UnloadAll();
	}

	#endregion

	#region Tasks

	/// <summary>
	/// Places the sections one after another and loads the pieces of the track: hills,
	/// background, start and finish lines, the pooled obstacles, coins, fuel and props.
	/// </summary>
	public DelayableScheduler.TaskQueue CreateInitializeTasks()
	{
		DelayableScheduler.TaskQueue tasks = new DelayableScheduler.TaskQueue();

		tasks.AppendTask(() =>
			{
				// The editor's preview never pre-builds.
				m_preBuildTrackOn = m_preBuildTrack && Application.isPlaying;
				m_rendering = true;
				UpdateBridgeSectionPoolSize();
				UpdateLevelSectionFilters();
				UpdateLevelSectionPositions();
				UpdateWaterPoolValues();
				for (int i = 0; i < m_levelSections.Count; ++i)
				{
					m_levelSections[i].UpdateEdges();
				}
			},
			"Placing level sections");

		tasks.AppendTask(OnSpawnerResourcesLoaded, "Loading level pieces");

		tasks.AppendTask(() =>
			{
				LoadCoins();
				LoadFuel();
			},
			"Loading coins and fuel");

		tasks.AppendTask(LoadProps, "Loading props");

		return tasks;
	}

	/// <summary>
	/// Lays out the track (CreateLoadSectionsTasks) and then sets up the player's truck and the
	/// opponent for a fresh race.
	/// </summary>
	public DelayableScheduler.TaskQueue CreateStartTasks()
	{
		DelayableScheduler.TaskQueue tasks = CreateLoadSectionsTasks();

		tasks.AppendTask(() =>
			{
				Reset(false);
			},
			"Setting up player and opponent");

		return tasks;
	}

	#endregion

	#region Race

	/// <summary>
	/// Takes the loaded truck as the player's: back to the start, pedals up, recorded by the
	/// player's recorder, its coins set up.
	/// </summary>
	private void SetupPlayer()
	{
		Truck truck = Game.Player.LoadedTruck;
		m_truckController = truck.TruckController;
		m_raceEnded = false;
		m_deathHandled = false;
		m_isWaitingForRespawnStart = false;

		m_truckController.RightInput = false;
		m_truckController.LeftInput = false;
		m_truckController.HasSetNewRecord = false;
		m_truckController.ResetPosition(new Vector2(k_spawnX, m_truckController.m_spawnHeight));
		m_playerPosition = k_spawnX;

		m_playerRaceRecorder.enabled = false;
		m_playerRaceRecorder.Target = truck;

		SetupCoinsForPlayerTruck();
	}

	/// <summary>
	/// Picks the run to race against: the challenge opponent's in multiplayer, otherwise the
	/// best ghost of the stage (a friend's, the personal best, else its first). Its truck is loaded into the
	/// opponent's lane and its recording handed to the opponent's recorder. Without one there is no
	/// opponent.
	/// </summary>
	private void SetupOpponent()
	{
		MultiplayerManager multiplayerManager = Game.MultiplayerManager;
		string truckType = null;
		if (multiplayerManager != null && multiplayerManager.IsInChallenge)
		{
			m_opponentReplayDesc = multiplayerManager.OpponentReplay;
			truckType = multiplayerManager.OpponentVehicle;
		}
		else
		{
			m_opponentReplayDesc = m_stageInfo != null ? Game.ReplayManager.GetGhostReplay(m_stageInfo.m_id) ?? Game.ReplayManager.GetStageGhostReplay(m_stageInfo, 0) : null;
		}

		m_opponentRaceRecorder.Clear();
		if (m_opponentReplayDesc != null && m_opponentReplayDesc.ghostData != null)
		{
			m_opponentRaceRecorder.LoadData(m_opponentReplayDesc.ghostData);
			truckType = RaceRecorder.ExtractData(m_opponentReplayDesc.ghostData, false).m_truckType;
		}

		Truck source = m_opponentReplayDesc != null && !string.IsNullOrEmpty(truckType) ? Game.TruckLibrary.GetTruck(truckType) : null;
		if (m_opponentTruck != null && (source == null || m_opponentTruck.m_name != source.m_name))
		{
			m_opponentTruck.DestroyController();
			Destroy(m_opponentTruck.gameObject);
			m_opponentTruck = null;
		}

		if (source == null)
		{
			m_opponentReplayDesc = null;
			m_opponentRaceRecorder.Target = null;
			return;
		}

		if (m_opponentTruck == null)
		{
			// The opponent gets its own copy of the library's truck, so racing the same truck as
			// the player does not share one controller.
			m_opponentTruck = Instantiate(source);
			m_opponentTruck.name = "Opponent" + source.m_name;
			m_opponentTruck.LoadController(source.m_name, false);
		}
		m_opponentRaceRecorder.Target = m_opponentTruck;
		m_opponentPosition = k_spawnX;
		UpdatePerTruckValuesForAll();
	}

	/// <summary>
	/// Leaves the race from the pause popup: the run ends without a result, cloud sync resumes, the
	/// level is reset for the next race and the player goes back to the vehicle select (or the
	/// tournament screen in multiplayer).
	/// </summary>
	public void OnQuit()
	{
		m_playerRaceRecorder.enabled = false;
		m_opponentRaceRecorder.enabled = false;

		if (HasRaceStarted)
		{
			ZalnoviaSingleton<AnalyticsCollector>.Get.RaceFinished(Player.CauseOfDeath.Quit);
			Game.CloudProfileManager.SyncPaused = false;
		}

		EventRouter.Global.RouteEvent(GameEventCode.Level_Quit);

		Reset(false);

		bool isInMultiplayer = Game.MultiplayerManager.IsInMultiplayer;
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, isInMultiplayer ? ScreenNames.Pvp : ScreenNames.VehicleSelect);
	}

	/// <summary>
	/// The race clock, the launcher, checkpoints and the end of the race. A finish records the run
	/// and shows the results; a death in single player offers a respawn. In multiplayer either ends
	/// the race for the tournament screens.
	/// </summary>
	private void UpdateRace(float deltaTime)
	{
		if (!HasRaceStarted || m_raceEnded)
		{
			return;
		}

		if (m_launcherTimer > 0f)
		{
			m_launcherTimer -= deltaTime;
		}
		if (m_launcherEffector)
		{
			m_launcherEffector.enabled = m_launcherTimer > 0f;
		}

		if (PlayerHasFinished)
		{
			m_raceEnded = true;
			if (m_finishLineSection)
			{
				m_finishLineSection.PlaySuccessEffect();
			}
			FinishRace();
			if (!Game.MultiplayerManager.IsInMultiplayer)
			{
				EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.ResultsSP2);
			}
			return;
		}

		// A death is handled once; a respawn (Reset(true)) brings the truck back to life.
		if (PlayerIsDead)
		{
			if (!m_deathHandled)
			{
				m_deathHandled = true;
				if (Game.MultiplayerManager.IsInMultiplayer)
				{
					m_raceEnded = true;
					FinishRace();
				}
				else
				{
					ZalnoviaScreenManager.OpenPopup(PopupNames.RespawnPopup);
				}
			}
			return;
		}
		m_deathHandled = false;

		if (m_isWaitingForRespawnStart)
		{
			return;
		}

		m_raceTime += deltaTime;

		// The furthest checkpoint passed is where a respawn puts the truck.
		for (int i = 0; i < m_checkpointLevelSections.Count; ++i)
		{
			LevelSection checkpoint = m_levelSections[m_checkpointLevelSections[i]];
			bool isFurther = m_furthestCheckpointPassed == null || checkpoint.m_startPos.x > m_furthestCheckpointPassed.m_startPos.x;
			if (isFurther && m_playerPosition >= checkpoint.m_startPos.x)
			{
				m_furthestCheckpointPassed = checkpoint;
				EventRouter.Global.RouteEvent(GameEventCode.Checkpoint_Reached);
			}
		}
	}

	/// <summary>
	/// The length of the race: from the start line (x = 0) to the finish line, or to the end of
	/// the last section when there is no finish line.
	/// </summary>
	public float GetLevelDistance()
	{
		if (m_levelSections.Count == 0)
		{
			return 0f;
		}
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			if (m_levelSections[i].m_type == LevelSection.LevelSectionType.FinishLine)
			{
				return m_levelSections[i].m_startPos.x;
			}
		}
		return m_levelSections[m_levelSections.Count - 1].m_endPos.x;
	}

	/// <summary>
	/// The index of the section under x: -1 before the first, the last one past the end.
	/// </summary>
	public int GetSectionIndexFromPosition(float x)
	{
		if (m_levelSections.Count == 0 || x < m_levelSections[0].m_startPos.x)
		{
			return -1;
		}
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			if (x < m_levelSections[i].m_endPos.x)
			{
				return i;
			}
		}
		return m_levelSections.Count - 1;
	}

	/// <summary>
	/// The surface of the ground at x and the distance from x to the nearest edge of that surface.
	/// Before the first section the ground is the start line's.
	/// </summary>
	public LevelSection.SurfaceType GetSurfaceTypeFromPosition(float x, out float distanceToEdge)
	{
		int index = GetSectionIndexFromPosition(x);
		if (index < 0)
		{
			distanceToEdge = m_levelSections.Count > 0 ? m_levelSections[0].m_startPos.x - x : 1000.0f;
			return m_startlineSurfaceType;
		}

		LevelSection.SurfaceType surface = m_levelSections[index].m_surfaceType;

		// The surface runs on over the neighbouring sections of the same type.
		int first = index;
		while (first > 0 && m_levelSections[first - 1].m_surfaceType == surface)
		{
			--first;
		}
		int last = index;
		while (last < m_levelSections.Count - 1 && m_levelSections[last + 1].m_surfaceType == surface)
		{
			++last;
		}
		distanceToEdge = Mathf.Min(x - m_levelSections[first].m_startPos.x, m_levelSections[last].m_endPos.x - x);
		return surface;
	}

	/// <summary>
	/// The surface index of a section (as RavineSection takes it); -1, which shows as tarmac, for
	/// an index outside the track.
	/// </summary>
	private int GetSurfaceTypeID(int sectionIndex)
	{
		if (sectionIndex < 0 || sectionIndex >= m_levelSections.Count)
		{
			return -1;
		}
		return (int)m_levelSections[sectionIndex].m_surfaceType;
	}

	#endregion

	#region Per-truck values

	private Truck PlayerTruck
	{
		get { return Game.Player != null ? Game.Player.LoadedTruck : null; }
	}

	/// <summary>
	/// The truck whose values apply to a piece of a lane: the loaded truck for the player's lane,
	/// the opponent's truck (or else the loaded truck) for the other.
	/// </summary>
	private Truck TruckForLane(bool isPlayer)
	{
		return isPlayer || m_opponentTruck == null ? PlayerTruck : m_opponentTruck;
	}

	private void UpdatePerTruckValuesForAll()
	{
		UpdatePerTruckPropValues();
		UpdatePerTruckDrawbridgeValues();
		UpdatePerTruckCrumbleValues();
		UpdatePerTruckSeeSawSmashValues();
		UpdatePerTruckDoorDropValues();
	}

	/// <summary>
	/// Gives every prop the blast, wind, break and collision scales of the truck of its lane, and
	/// its collision layers.
	/// </summary>
	public void UpdatePerTruckPropValues()
	{
		if (m_props == null)
		{
			return;
		}
		for (int i = 0; i < m_props.Count; ++i)
		{
			PropObject prop = m_props[i];
			Truck truck = TruckForLane(prop.PlayerType == Truck.PlayerType.Player);
			if (truck == null)
			{
				continue;
			}
			bool snowSpeciality = (truck.TerrainSpecialties & SurfaceTypeFlags.Snow) != 0;
			prop.UpdatePerTruckValues(truck.PropBlastForceScale, truck.PropWindForceScale, truck.PropBreakForceScale, truck.PropCollisionForceScale, truck.PropBreakTimerScale, truck.SnowDragScale, snowSpeciality);
			prop.SetCollisionLayers();
		}
	}

	public void UpdatePerTruckDrawbridgeValues()
	{
		UpdateTruckTypes(m_drawbridgesPlayer, true, (bridge, name) => bridge.UpdateTruckType(name));
		UpdateTruckTypes(m_drawbridgesOpponent, false, (bridge, name) => bridge.UpdateTruckType(name));
	}

	public void UpdatePerTruckCrumbleValues()
	{
		UpdateTruckTypes(m_crumbleSectionsPlayer, true, (piece, name) => piece.UpdateTruckName(name));
		UpdateTruckTypes(m_crumbleSectionsOpponent, false, (piece, name) => piece.UpdateTruckName(name));
	}

	private void UpdateTruckTypes<T>(T[] pieces, bool isPlayer, Action<T, string> update) where T : Component
	{
		Truck truck = TruckForLane(isPlayer);
		if (pieces == null || truck == null)
		{
			return;
		}
		for (int i = 0; i < pieces.Length; ++i)
		{
			if (pieces[i] != null)
			{
				update(pieces[i], truck.m_name);
			}
		}
	}

	public void UpdatePerTruckBoosterValues()
	{
		Truck truck = PlayerTruck;
		if (m_boosterSections == null || truck == null)
		{
			return;
		}
		for (int i = 0; i < m_boosterSections.Length; ++i)
		{
			m_boosterSections[i].BoostForceScale = truck.BoosterForceScale;
		}
	}

	public void UpdatePerTruckSeeSawSmashValues()
	{
		ForEachInstance<SeeSawSmashSection>(m_seeSawSmashInstances, smash =>
			{
				smash.PlayerRotateForceScale = TruckForLane(true).SeeSawSmashRotateForceScale;
				smash.OpponentRotateForceScale = TruckForLane(false).SeeSawSmashRotateForceScale;
			});
	}

	public void UpdatePerTruckDoorDropValues()
	{
		ForEachInstance<DoorDropSection>(m_doorDropInstances, door =>
			{
				door.BreakForceScalePlayer = TruckForLane(true).DoorDropBreakForceScale;
				door.BreakForceScaleOpponent = TruckForLane(false).DoorDropBreakForceScale;
			});
	}

	/// <summary>
	/// A catapult throws with its own force times the truck's catapult scale; its flap is raised
	/// by the truck's flap height.
	/// </summary>
	public void UpdatePerTruckCatapultValues()
	{
		Truck truck = PlayerTruck;
		if (m_catapultInstances == null || truck == null)
		{
			return;
		}
		for (int i = 0; i < m_catapultInstances.Length; ++i)
		{
			AreaEffector2D effector = m_catapultInstances[i].GetComponentInChildren<AreaEffector2D>(true);
			if (effector)
			{
				effector.forceMagnitude = m_catapultBaseForces[i] * truck.CatapultForceScale;
			}
			Transform flap = m_catapultInstances[i].transform.Find("Flap");
			if (flap)
			{
				flap.localPosition = new Vector3(flap.localPosition.x, truck.CatapultFlapHeight, flap.localPosition.z);
			}
		}
	}

	/// <summary>
	/// Floating pieces in the level's water pools float at their pool's water line.
	/// </summary>
	public void UpdatePerTruckBuoyancyValues()
	{
		if (m_waterPoolInstances == null)
		{
			return;
		}
		for (int i = 0; i < m_waterPoolInstances.Length && i < m_waterPoolLevelSections.Count; ++i)
		{
			float waterLevel = m_levelSections[m_waterPoolLevelSections[i]].WaterLevel;
			foreach (Buoyancy buoyancy in m_waterPoolInstances[i].GetComponentsInChildren<Buoyancy>(true))
			{
				buoyancy.m_fWaterLevelOffset = waterLevel;
			}
		}
	}

	/// <summary>
	/// The launcher at the start line pushes with its own force times the truck's launcher scale.
	/// </summary>
	public void UpdateLauncherForceScale()
	{
		Truck truck = PlayerTruck;
		if (!m_useLauncher || !m_startlineInstance || truck == null)
		{
			return;
		}
		if (m_launcherEffector == null)
		{
			m_launcherEffector = m_startlineInstance.GetComponentInChildren<AreaEffector2D>(true);
			if (m_launcherEffector == null)
			{
				return;
			}
			m_launcherBaseForce = m_launcherEffector.forceMagnitude;
			m_launcherEffector.enabled = false;
		}
		m_launcherEffector.forceMagnitude = m_launcherBaseForce * truck.LauncherForceScale;
	}

	/// <summary>
	/// Gives each built hill part the physics material of its section's surface.
	/// </summary>
	public void UpdateHillPhysics()
	{
		if (m_hillIDs == null || m_hillColliders == null)
		{
			return;
		}
		for (int i = 0; i < m_hillIDs.Length; ++i)
		{
			if (m_hillIDs[i] < 0 || m_hillIDs[i] >= m_levelSections.Count)
			{
				continue;
			}
			LevelSection.SurfaceType surface = m_levelSections[m_hillIDs[i]].m_surfaceType;
			SetColliderMaterial(m_hillColliders[i * 2], GetHillPhysicsMaterial(surface, false));
			SetColliderMaterial(m_hillColliders[i * 2 + 1], GetHillPhysicsMaterial(surface, true));
		}
	}

	private static void SetColliderMaterial(Collider2D collider, PhysicsMaterial2D material)
	{
		// The collider is switched off while its material changes, so the change takes effect.
		collider.enabled = false;
		collider.sharedMaterial = material;
		collider.enabled = true;
	}

	/// <summary>
	/// The physics material of a surface, as Game.SetupPhysicsMaterial loaded it for the
	/// environment. Props are not slowed by the ground and always get the tarmac one.
	/// </summary>
	private PhysicsMaterial2D GetHillPhysicsMaterial(LevelSection.SurfaceType surfaceType, bool isPlayer)
	{
		PhysicsMaterial2D[] materials = Game.HillPhysicsMaterials;
		if (materials == null)
		{
			return null;
		}
		return materials[(int)(isPlayer ? surfaceType : LevelSection.SurfaceType.Tarmac)];
	}

	/// <summary>
	/// Every pooled coin takes the currency, colour and icon of the loaded truck.
	/// </summary>
	public void SetupCoinsForPlayerTruck()
	{
		Truck truck = PlayerTruck;
		if (m_coins == null || truck == null)
		{
			return;
		}
		for (int i = 0; i < m_coins.Length; ++i)
		{
			m_coins[i].CurrencyName = truck.CurrencyName;
			m_coins[i].Colour = truck.Colour;
			m_coins[i].IconTexture = truck.CoinTexture;
			m_coins[i].ResetCoin();
		}
	}

	#endregion

	#region Pickups and props

	/// <summary>
	/// Hands the pooled coins and fuel cans to the pickups near the player. A piece stays with its
	/// pickup while that is in range (a collected coin keeps it for its pickup sound); a free piece
	/// goes to the next uncollected pickup without one, in track order; pieces whose pickup left the
	/// range are switched off.
	/// </summary>
	private void UpdatePickups()
	{
		float from = m_playerPosition - k_activeDistanceBehind;
		float to = m_playerPosition + k_activeDistanceAhead;

		List<KeyValuePair<LevelSection.Coin, Vector3>> coins = new List<KeyValuePair<LevelSection.Coin, Vector3>>();
		List<KeyValuePair<LevelSection.Fuel, Vector3>> fuel = new List<KeyValuePair<LevelSection.Fuel, Vector3>>();
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			LevelSection section = m_levelSections[i];
			if (section.m_endPos.x < from || section.m_startPos.x > to)
			{
				continue;
			}
			foreach (LevelSection.Coin coin in section.m_coins)
			{
				AddIfInRange(coins, coin, section.GetWorldPosition(coin.m_position) + m_playerOffset, from, to);
			}
			foreach (LevelSection.Fuel can in section.m_fuel)
			{
				AddIfInRange(fuel, can, section.GetWorldPosition(can.m_position) + m_playerOffset, from, to);
			}
		}

		UpdatePool(m_coins, m_coinAssignments, coins, coin => coin.m_collected, (coinObject, coin, position) =>
			{
				coinObject.StopAllCoroutines();
				coinObject.transform.position = position;
				coinObject.Coin = coin;
				coinObject.Value = coin.m_value;
				coinObject.ResetCoin();
			});
		UpdatePool(m_fuel, m_fuelAssignments, fuel, can => can.m_collected, (fuelObject, can, position) =>
			{
				fuelObject.transform.position = position;
				fuelObject.Fuel = can;
			});
	}

	private static void AddIfInRange<T>(List<KeyValuePair<T, Vector3>> pickups, T pickup, Vector3 position, float from, float to)
	{
		if (position.x >= from && position.x <= to)
		{
			pickups.Add(new KeyValuePair<T, Vector3>(pickup, position));
		}
	}

	private static void UpdatePool<TObject, TPickup>(TObject[] pool, Dictionary<TObject, TPickup> assignments, List<KeyValuePair<TPickup, Vector3>> inRange,
		Func<TPickup, bool> isCollected, Action<TObject, TPickup, Vector3> assign) where TObject : Component where TPickup : class
	{
		if (pool == null)
		{
			return;
		}

		HashSet<TPickup> assigned = new HashSet<TPickup>();
		foreach (TObject piece in pool)
		{
			TPickup pickup;
			if (!assignments.TryGetValue(piece, out pickup))
			{
				continue;
			}
			if (inRange.Exists(x => x.Key == pickup))
			{
				assigned.Add(pickup);
			}
			else
			{
				assignments.Remove(piece);
				piece.gameObject.SetActive(false);
			}
		}

		int free = 0;
		foreach (KeyValuePair<TPickup, Vector3> pickup in inRange)
		{
			if (assigned.Contains(pickup.Key) || isCollected(pickup.Key))
			{
				continue;
			}
			while (free < pool.Length && assignments.ContainsKey(pool[free]))
			{
				++free;
			}
			if (free == pool.Length)
			{
				break;
			}
			assignments[pool[free]] = pickup.Key;
			assign(pool[free], pickup.Key, pickup.Value);
			pool[free].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Props near the player are drawn and simulated; the others are switched off.
	/// </summary>
	private void UpdatePropActivation()
	{
		if (m_props == null)
		{
			return;
		}
		for (int i = 0; i < m_props.Count; ++i)
		{
			PropObject prop = m_props[i];
			float x = prop.transform.position.x;
			float range = prop.ExtendDeactivateRange;
			bool active = x >= m_playerPosition - k_activeDistanceBehind - range && x <= m_playerPosition + k_activeDistanceAhead + range;
			bool wasActive;
			if (m_propActive.TryGetValue(prop, out wasActive) && wasActive == active)
			{
				continue;
			}
			m_propActive[prop] = active;
			prop.EnableRendering(active);
			prop.EnablePhysics(active, false);
		}
	}

	#endregion

	#region Streamed sections

	/// <summary>
	/// When the player enters another section, the pooled pieces of each kind that has more
	/// sections than pieces move on to the next sections of that kind.
	/// </summary>
	private void UpdateStreamedSections()
	{
		int current = Mathf.Max(0, GetSectionIndexFromPosition(m_playerPosition));
		if (current == m_currentSectionLastFrame)
		{
			return;
		}
		m_currentSectionLastFrame = current;

		if (m_preBuildTrackOn)
		{
			return;
		}

		StreamHills(current);
		StreamSections(m_carCrushingLevelSections, m_carCrushingInstances, ref m_previousCarCrushingSection, current, UpdateCrushingCarsMesh);
		StreamSections(m_ravineLevelSections, m_ravineSections != null ? m_ravineSections.Length / 2 : 0, ref m_previousRavineSection, current, UpdateRavine);
		StreamSections(m_drawbridgeLevelSections, m_drawbridgeInstances, ref m_previousDrawbridgeSection, current, UpdateDrawbridge);
		StreamSections(m_loopLevelSections, m_loopInstances, ref m_previousLoopSection, current, UpdateLoopMesh);
		StreamSections(m_loopSplitLevelSections, m_loopSplitInstances, ref m_previousLoopSplitSection, current, UpdateLoopSplitMesh);
		StreamSections(m_loopDoubleLevelSections, m_loopDoubleInstances, ref m_previousLoopDoubleSection, current, UpdateLoopDoubleMesh);
		StreamSections(m_boosterLevelSections, m_boosterInstances, ref m_previousBoosterSection, current, UpdateBooster);
		StreamSections(m_flipFlapLevelSections, m_flipFlapInstances, ref m_previousFlipFlapSection, current, UpdateFlipFlap);
		StreamSections(m_switchbackLevelSections, m_switchbackInstances, ref m_previousSwitchbackSection, current, UpdateSwitchback);
		StreamSections(m_seeSawLevelSections, m_seeSawInstances, ref m_previousSeeSawSection, current, UpdateSeeSaw);
		StreamSections(m_powerPulleyLevelSections, m_powerPulleyInstances, ref m_previousPowerPulleySection, current, UpdatePowerPulley);
		StreamSections(m_boulderBashLevelSections, m_boulderBashInstances, ref m_previousBoulderBashSection, current, UpdateBoulderBash);
		StreamSections(m_seeSawSmashLevelSections, m_seeSawSmashInstances, ref m_previousSeeSawSmashSection, current, UpdateSeeSawSmash);
		StreamSections(m_wreckingBallLevelSections, m_wreckingBallInstances, ref m_previousWreckingBallSection, current, UpdateWreckingBall);
		StreamSections(m_doorDropLevelSections, m_doorDropInstances, ref m_previousDoorDropSection, current, UpdateDoorDrop);
		StreamSections(m_catapultLevelSections, m_catapultInstances, ref m_previousCatapultSection, current, UpdateCatapult);
		StreamSections(m_checkpointLevelSections, m_checkpointInstances, ref m_previousCheckpointSection, current, UpdateCheckpoint);
		StreamSections(m_bridgePlatformLevelSections, m_platformInstances, ref m_previousBridgePlatformSection, current,
			section => PositionBridgePlatform(m_platformInstances[m_bridgePlatformLevelSections.IndexOf(m_levelSections.IndexOf(section)) % m_platformInstances.Length], section));
	}

	private void StreamSections(List<int> filter, GameObject[] pool, ref int previous, int current, Action<LevelSection> place)
	{
		StreamSections(filter, pool != null ? pool.Length : 0, ref previous, current, place);
	}

	/// <summary>
	/// Places the pieces of the pool (slot = position in the filter modulo the pool size) on the
	/// sections of the filter from the first one the player has not passed, continuing after the
	/// last one placed.
	/// </summary>
	private void StreamSections(List<int> filter, int poolSize, ref int previous, int current, Action<LevelSection> place)
	{
		if (poolSize <= 0 || filter.Count <= poolSize)
		{
			return;
		}
		int first = 0;
		while (first < filter.Count && filter[first] < current)
		{
			++first;
		}
		int last = Mathf.Min(first + poolSize, filter.Count) - 1;
		int next = Mathf.Max(first, filter.IndexOf(previous) + 1);
		for (int i = next; i <= last; ++i)
		{
			place(m_levelSections[filter[i]]);
			previous = filter[i];
		}
	}

	/// <summary>
	/// Rebuilds the pooled hill parts for the hill sections from the one the player is on.
	/// </summary>
	private void StreamHills(int current)
	{
		if (m_hillIDs == null || m_hillLevelSections.Count <= m_hillIDs.Length)
		{
			return;
		}
		int first = 0;
		while (first < m_hillLevelSections.Count && m_hillLevelSections[first] < current)
		{
			++first;
		}
		int last = Mathf.Min(first + m_hillIDs.Length, m_hillLevelSections.Count) - 1;
		if (m_hillPartBuilt == null || m_hillPartBuilt.Length != m_hillIDs.Length)
		{
			m_hillPartBuilt = new bool[m_hillIDs.Length];
		}
		for (int i = first; i <= last; ++i)
		{
			int part = i % m_hillIDs.Length;
			if (m_hillPartBuilt[part] && m_hillIDs[part] == m_hillLevelSections[i])
			{
				continue;
			}
			m_hillPartBuilt[part] = true;
			m_hillMaterials[i] = m_hillMaterials[i] ?? CreateHillMaterial(m_hillLevelSections[i]);
			PrepareMesh(m_hillMeshes[part], m_hillMeshRenderers[part], i);
			DeformMesh(m_hillMeshes[part], m_hillLevelSections[i]);
			GenerateHillCollider(m_hillColliders[part * 2], m_hillColliders[part * 2 + 1], m_hillLevelSections[i]);
			GenerateHillEffector(m_hillEffectorColliders[part * 2], m_hillEffectorColliders[part * 2 + 1], m_hillLevelSections[i]);
			m_hillIDs[part] = m_hillLevelSections[i];
			m_previousHillSection = m_hillLevelSections[i];
		}
		UpdateHillPhysics();
	}

	#endregion

	#region Section placement

	/// <summary>
	/// A section starts where the one before it ends; the first starts at the start line (0, 0).
	/// </summary>
	private Vector3 GetSectionStartPos(LevelSection section)
	{
		int index = m_levelSections.IndexOf(section);
		return index > 0 ? m_levelSections[index - 1].m_endPos : Vector3.zero;
	}

	/// <summary>
	/// The number of planks a rope bridge needs to span the widest rope ravine (plus its anchor),
	/// and of pieces a crumble bridge needs for the widest crumble ravine. Runs before the
	/// sections are placed, so widths come from the curves.
	/// </summary>
	private void UpdateBridgeSectionPoolSize()
	{
		float widestRope = 0f;
		float widestCrumble = 0f;
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			LevelSection section = m_levelSections[i];
			if (section.m_type != LevelSection.LevelSectionType.Ravine)
			{
				continue;
			}
			Keyframe[] keys = section.HillCurve.keys;
			float width = keys[keys.Length - 1].time - keys[0].time;
			if (section.m_bridgeType == LevelSection.BridgeType.Rope)
			{
				widestRope = Mathf.Max(widestRope, width);
			}
			else if (section.m_bridgeType == LevelSection.BridgeType.Crumble)
			{
				widestCrumble = Mathf.Max(widestCrumble, width);
			}
		}
		m_bridgeSectionPoolSize = widestRope > 0f ? Mathf.CeilToInt(widestRope / m_bridgeSectionLength) + 1 : 0;
		m_bridgeCrumblePoolSize = widestCrumble > 0f ? Mathf.CeilToInt(widestCrumble / m_bridgeCrumbleLength) : 0;
	}

	/// <summary>
	/// Lays the planks of one pooled rope bridge across a ravine in a lane: the first and last
	/// planks are fixed anchors, the planks beyond the ravine's width are switched off.
	/// </summary>
	private void PositionRopeBridge(RopeBridgeSection[] planks, int bridgeIndex, LevelSection section, float z)
	{
		if (planks == null || m_bridgeSectionPoolSize <= 0)
		{
			return;
		}
		int bridges = planks.Length / m_bridgeSectionPoolSize;
		int first = (bridgeIndex % bridges) * m_bridgeSectionPoolSize;
		Vector3 start = new Vector3(section.m_startPos.x + m_bridgeOffset, section.m_startPos.y, z);
		Vector3 end = new Vector3(section.m_endPos.x - m_bridgeOffset, section.m_endPos.y, z);
		int count = Mathf.Clamp(Mathf.CeilToInt((end.x - start.x) / m_bridgeSectionLength) + 1, 2, m_bridgeSectionPoolSize);

		for (int k = 0; k < m_bridgeSectionPoolSize; ++k)
		{
			RopeBridgeSection plank = planks[first + k];
			plank.gameObject.SetActive(false);
			if (k >= count)
			{
				continue;
			}
			plank.transform.position = Vector3.Lerp(start, end, k / (count - 1f));
			plank.transform.rotation = Quaternion.identity;
			plank.m_rigidbody.velocity = Vector2.zero;
			plank.m_rigidbody.angularVelocity = 0f;
			plank.m_rigidbody.isKinematic = k == 0 || k == count - 1;
			plank.gameObject.SetActive(true);
		}
		m_previousBridgeSection = m_levelSections.IndexOf(section);
	}

	/// <summary>
	/// Lays the pieces of one pooled crumble bridge across a ravine in a lane, each whole again.
	/// </summary>
	private void PositionCrumbleBridge(CrumbleBridgeSection[] pieces, int bridgeIndex, LevelSection section, float z)
	{
		if (pieces == null || m_bridgeCrumblePoolSize <= 0)
		{
			return;
		}
		int bridges = pieces.Length / m_bridgeCrumblePoolSize;
		int first = (bridgeIndex % bridges) * m_bridgeCrumblePoolSize;
		float startX = section.m_startPos.x + m_bridgeOffset;
		float width = section.m_endPos.x - m_bridgeOffset - startX;
		int count = Mathf.Clamp(Mathf.CeilToInt(width / m_bridgeCrumbleLength), 1, m_bridgeCrumblePoolSize);

		for (int k = 0; k < m_bridgeCrumblePoolSize; ++k)
		{
			CrumbleBridgeSection piece = pieces[first + k];
			piece.gameObject.SetActive(false);
			if (k >= count)
			{
				continue;
			}
			float t = (k + 0.5f) / count;
			piece.transform.position = new Vector3(startX + width * t, Mathf.Lerp(section.m_startPos.y, section.m_endPos.y, t), z);
			piece.transform.rotation = Quaternion.identity;
			piece.gameObject.SetActive(true);
			piece.enabled = true;
			piece.ResetCrumbleBridge();
		}
		m_previousBridgeCrumbleSection = m_levelSections.IndexOf(section);
	}

	/// <summary>
	/// Puts a platform bridge over a ravine and sizes it to the ravine's width.
	/// </summary>
	private void PositionBridgePlatform(GameObject platform, LevelSection section)
	{
		PlatformBridgeSection bridge = platform.GetComponent<PlatformBridgeSection>();
		platform.SetActive(false);
		platform.transform.position = section.m_startPos;
		if (bridge)
		{
			bridge.SetLength(section.m_endPos.x - section.m_startPos.x);
		}
		platform.SetActive(true);
		m_previousBridgePlatformSection = m_levelSections.IndexOf(section);
	}

	private void SetDrawbridgeValues(DrawBridgeSection drawbridge, LevelSection section)
	{
		LevelSection.Drawbridge values = section.m_drawbridge;
		drawbridge.m_length = values.m_length;
		drawbridge.m_hingeFromRight = values.m_hingeFromRight;
		drawbridge.m_startOpen = values.m_startOpen;
		drawbridge.m_waitForTrigger = values.m_waitForTrigger;
		drawbridge.m_instantRotate = values.m_instantRotate;
		drawbridge.m_triggerDistance = values.m_triggerDistance;
		drawbridge.m_openingTime = values.m_openingTime;
		drawbridge.m_openTime = values.m_openTime;
		drawbridge.m_closingTime = values.m_closingTime;
		drawbridge.m_closedTime = values.m_closedTime;
		drawbridge.m_openAngle = values.m_openAngle;
	}

	/// <summary>
	/// The slot of a pool that a section of a kind uses: its position among the sections of that
	/// kind, modulo the pool size.
	/// </summary>
	private int GetPoolSlot(List<int> filter, LevelSection section, int poolSize)
	{
		return Mathf.Max(0, filter.IndexOf(m_levelSections.IndexOf(section))) % poolSize;
	}

	/// <summary>
	/// Moves a pooled piece to the start of a section; it is switched off while it moves, so it
	/// starts there afresh.
	/// </summary>
	private static void PlaceInstance(GameObject instance, Vector3 position)
	{
		instance.SetActive(false);
		instance.transform.position = position;
		instance.SetActive(true);
	}

	/// <summary>
	/// The pooled piece of a section for the kinds that no generator builds: the pool is loaded
	/// on first use (the environment's asset, else the fallbacks), up to three pieces unless the
	/// track is pre-built.
	/// </summary>
	private GameObject GetPooledInstance(ref GameObject[] pool, List<int> filter, LevelSection section, string assetName)
	{
		if (!m_render)
		{
			return null;
		}
		if (pool == null)
		{
			string path = m_environmentType + assetName;
			GameObject resource = ResourceManager.LoadResource<GameObject>(path, false, Game.GetFallbackPath(path, false), Game.GetFallbackPath(path, true));
			if (!resource)
			{
				Debug.LogWarning("No " + assetName + " found with name " + path + ".");
				pool = new GameObject[0];
				return null;
			}
			int count = m_preBuildTrackOn ? filter.Count : Mathf.Min(filter.Count, k_maxPooledInstances);
			pool = new GameObject[count];
			for (int i = 0; i < count; ++i)
			{
				pool[i] = Instantiate(resource, Vector3.zero, Quaternion.identity);
				pool[i].tag = "LevelAsset";
				pool[i].hideFlags = HideFlags.HideInHierarchy;
			}
		}
		if (pool.Length == 0)
		{
			return null;
		}
		GameObject instance = pool[GetPoolSlot(filter, section, pool.Length)];
		PlaceInstance(instance, section.m_startPos);
		return instance;
	}

	/// <summary>
	/// Loads one part of a level asset: the prefab named name plus part in the folder path.
	/// </summary>
	private void LoadLevelAssetPrefab(out GameObject prefab, string path, string name, string part)
	{
		prefab = Resources.Load<GameObject>(path + name + part);
		if (prefab == null)
		{
			Debug.LogWarning("No level asset found with name " + path + name + part + ".");
		}
	}

	private void ForEachInstance<T>(GameObject[] pool, Action<T> action) where T : Component
	{
		if (pool == null || PlayerTruck == null)
		{
			return;
		}
		for (int i = 0; i < pool.Length; ++i)
		{
			T component = pool[i].GetComponentInChildren<T>(true);
			if (component)
			{
				action(component);
			}
		}
	}

	/// <summary>
	/// Puts the finish line on the section and takes the end sign's mesh and the checker and sign
	/// materials from the environment's finish tile.
	/// </summary>
	private void UpdateFinishLineMesh(LevelSection section)
	{
		if (m_finishLineInstance)
		{
			m_finishLineInstance.transform.position = section.m_startPos;
		}
		if (m_endMesh != null)
		{
			return;
		}
		string path = m_environmentType + "LevelTileFinish/LevelTileFinish";
		GameObject tile = ResourceManager.LoadResource<GameObject>(path, false, Game.GetFallbackPath(path, false), Game.GetFallbackPath(path, true));
		if (!tile)
		{
			return;
		}
		Transform end = tile.transform.Find("End");
		if (end)
		{
			m_endMesh = end.GetComponent<MeshFilter>().sharedMesh;
			m_endMaterial = end.GetComponent<MeshRenderer>().sharedMaterial;
		}
		Transform checker = tile.transform.Find("Checker");
		if (checker)
		{
			m_finishMaterial = checker.GetComponent<MeshRenderer>().sharedMaterial;
		}
	}

	private void UpdateCrushingCarsMesh(LevelSection section)
	{
		if (m_carCrushingInstances == null || m_carCrushingInstances.Length == 0)
		{
			return;
		}
		int slot = GetPoolSlot(m_carCrushingLevelSections, section, m_carCrushingInstances.Length);
		m_carCrushingInstances[slot].SetActive(false);
		m_carCrushingSections[slot].SetConfiguration(section.m_configID);
		PlaceInstance(m_carCrushingInstances[slot], section.m_startPos);
		m_previousCarCrushingSection = m_levelSections.IndexOf(section);
	}

	/// <summary>
	/// Puts a ravine's two edge tiles on its sides (each showing the surface of its neighbour),
	/// shapes its death trigger and lays its bridge.
	/// </summary>
	private void UpdateRavine(LevelSection section)
	{
		if (m_ravineSections == null || m_ravineSections.Length == 0)
		{
			return;
		}
		int index = m_levelSections.IndexOf(section);
		int slot = GetPoolSlot(m_ravineLevelSections, section, m_ravineSections.Length / 2);
		m_ravineInstances[slot * 2].transform.position = section.m_startPos;
		m_ravineInstances[slot * 2 + 1].transform.position = section.m_endPos;
		m_ravineSections[slot * 2].SetSurfaceType(GetSurfaceTypeID(index - 1));
		m_ravineSections[slot * 2 + 1].SetSurfaceType(section.m_ravineWidth < 0.3f ? -2 : GetSurfaceTypeID(index + 1));
		if (m_ravineTriggers != null && slot < m_ravineTriggers.Length && m_ravineTriggers[slot] != null)
		{
			GenerateHillCollider(m_ravineTriggers[slot], null, index);
		}

		int bridge = m_bridgeLevelSections.IndexOf(index);
		if (bridge >= 0)
		{
			PositionRopeBridge(m_bridgeSectionsPlayer, bridge, section, -Z_LANE_OFFSET);
			PositionRopeBridge(m_bridgeSectionsOpponent, bridge, section, Z_LANE_OFFSET);
		}
		int crumble = m_bridgeCrumbleLevelSections.IndexOf(index);
		if (crumble >= 0)
		{
			PositionCrumbleBridge(m_crumbleSectionsPlayer, crumble, section, -Z_LANE_OFFSET);
			PositionCrumbleBridge(m_crumbleSectionsOpponent, crumble, section, Z_LANE_OFFSET);
		}
		int platform = m_bridgePlatformLevelSections.IndexOf(index);
		if (platform >= 0 && m_platformInstances != null && m_platformInstances.Length > 0)
		{
			PositionBridgePlatform(m_platformInstances[platform % m_platformInstances.Length], section);
		}
		m_previousRavineSection = index;
	}

	private void UpdateDrawbridge(LevelSection section)
	{
		if (m_drawbridgeInstances == null || m_drawbridgeInstances.Length == 0)
		{
			return;
		}
		int index = m_levelSections.IndexOf(section);
		int slot = GetPoolSlot(m_drawbridgeLevelSections, section, m_drawbridgeInstances.Length);
		SetDrawbridgeValues(m_drawbridgesPlayer[slot], section);
		SetDrawbridgeValues(m_drawbridgesOpponent[slot], section);
		PlaceInstance(m_drawbridgeInstances[slot], section.m_startPos);
		GenerateHillCollider(m_drawbridgeTriggersPlayer[slot], null, index);
		GenerateHillCollider(m_drawbridgeTriggersOpponent[slot], null, index);
		m_previousDrawbridgeSection = index;
	}

	private void UpdateLoopMesh(LevelSection section)
	{
		UpdateLoop(m_loopInstances, m_loopSections, m_loopLevelSections, section);
		m_previousLoopSection = m_levelSections.IndexOf(section);
	}

	private void UpdateLoopSplitMesh(LevelSection section)
	{
		UpdateLoop(m_loopSplitInstances, null, m_loopSplitLevelSections, section);
		m_previousLoopSplitSection = m_levelSections.IndexOf(section);
	}

	private void UpdateLoopDoubleMesh(LevelSection section)
	{
		UpdateLoop(m_loopDoubleInstances, m_loopDoubleSections, m_loopDoubleLevelSections, section);
		m_previousLoopDoubleSection = m_levelSections.IndexOf(section);
	}

	private void UpdateLoop(GameObject[] instances, LoopSection[] loops, List<int> filter, LevelSection section)
	{
		if (instances == null || instances.Length == 0)
		{
			return;
		}
		int slot = GetPoolSlot(filter, section, instances.Length);
		PlaceInstance(instances[slot], section.m_startPos);
		if (loops != null)
		{
			loops[slot].StartPos = section.m_startPos;
			loops[slot].EndPos = section.m_endPos;
		}
	}

	/// <summary>
	/// Puts a booster on its section with the section's force; the section keeps the booster, and
	/// the booster its section, for the spacing of boosters along the track.
	/// </summary>
	private void UpdateBooster(LevelSection section)
	{
		GameObject booster;
		if (m_boosterInstances != null && m_boosterInstances.Length > 0)
		{
			int slot = GetPoolSlot(m_boosterLevelSections, section, m_boosterInstances.Length);
			booster = m_boosterInstances[slot];
			PlaceInstance(booster, section.m_startPos);
			m_boosterSections[slot].BoostForce = section.m_boostForce;
		}
		else
		{
			booster = section.m_booster ? section.m_booster : new GameObject("Booster");
			booster.tag = "LevelAsset";
			booster.transform.position = section.m_startPos;
		}

		BoosterBehaviour behaviour = booster.GetComponent<BoosterBehaviour>();
		if (behaviour == null)
		{
			behaviour = booster.AddComponent<BoosterBehaviour>();
		}
		behaviour.m_parentSction = section;
		section.m_booster = booster;
		m_previousBoosterSection = m_levelSections.IndexOf(section);
	}

	private void UpdateFlipFlap(LevelSection section)
	{
		PlaceFromPool(m_flipFlapInstances, m_flipFlapLevelSections, section);
		m_previousFlipFlapSection = m_levelSections.IndexOf(section);
	}

	private void UpdateSwitchback(LevelSection section)
	{
		PlaceFromPool(m_switchbackInstances, m_switchbackLevelSections, section);
		m_previousSwitchbackSection = m_levelSections.IndexOf(section);
	}

	private void PlaceFromPool(GameObject[] pool, List<int> filter, LevelSection section)
	{
		if (pool != null && pool.Length > 0)
		{
			PlaceInstance(pool[GetPoolSlot(filter, section, pool.Length)], section.m_startPos);
		}
	}

	private void UpdateSeeSaw(LevelSection section)
	{
		GetPooledInstance(ref m_seeSawInstances, m_seeSawLevelSections, section, "SeeSaw");
	}

	private void UpdatePowerPulley(LevelSection section)
	{
		GetPooledInstance(ref m_powerPulleyInstances, m_powerPulleyLevelSections, section, "PowerPulley");
	}

	private void UpdateBoulderBash(LevelSection section)
	{
		GameObject instance = GetPooledInstance(ref m_boulderBashInstances, m_boulderBashLevelSections, section, "BoulderBash");
		BoulderBashSection boulderBash = instance ? instance.GetComponent<BoulderBashSection>() : null;
		if (boulderBash)
		{
			boulderBash.RavineWidth = section.m_ravineWidth;
		}
	}

	private void UpdateSeeSawSmash(LevelSection section)
	{
		GetPooledInstance(ref m_seeSawSmashInstances, m_seeSawSmashLevelSections, section, "SeeSawSmash");
		UpdatePerTruckSeeSawSmashValues();
	}

	private void UpdateWreckingBall(LevelSection section)
	{
		GetPooledInstance(ref m_wreckingBallInstances, m_wreckingBallLevelSections, section, "WreckingBall");
	}

	private void UpdateDoorDrop(LevelSection section)
	{
		GetPooledInstance(ref m_doorDropInstances, m_doorDropLevelSections, section, "DoorDrop");
		UpdatePerTruckDoorDropValues();
	}

	private void UpdateCatapult(LevelSection section)
	{
		bool isNewPool = m_catapultInstances == null;
		GetPooledInstance(ref m_catapultInstances, m_catapultLevelSections, section, "Catapult");
		if (isNewPool)
		{
			// The catapults' own forces, which the truck's scale multiplies.
			m_catapultBaseForces = new float[m_catapultInstances.Length];
			for (int i = 0; i < m_catapultInstances.Length; ++i)
			{
				AreaEffector2D effector = m_catapultInstances[i].GetComponentInChildren<AreaEffector2D>(true);
				m_catapultBaseForces[i] = effector ? effector.forceMagnitude : 0f;
			}
		}
		UpdatePerTruckCatapultValues();
	}

	private void UpdateCheckpoint(LevelSection section)
	{
		GetPooledInstance(ref m_checkpointInstances, m_checkpointLevelSections, section, "Checkpoint");
	}

	/// <summary>
	/// Puts a water pool piece at the water line of a pool section, from where the water starts.
	/// </summary>
	private void UpdateWaterPool(LevelSection section)
	{
		GameObject instance = GetPooledInstance(ref m_waterPoolInstances, m_waterPoolLevelSections, section, "WaterPool");
		if (instance)
		{
			PlaceInstance(instance, new Vector3(section.WaterStartX, section.WaterLevel, 0f));
			WaterPoolSection pool = instance.GetComponent<WaterPoolSection>();
			if (pool)
			{
				pool.SetWaterHeight();
			}
		}
		UpdatePerTruckBuoyancyValues();
	}

	#endregion

	#region Hills

	/// <summary>
	/// The tiles (main, start, end meshes and material) of a surface type.
	/// </summary>
	private void GetSourceTiles(LevelSection.SurfaceType surface, out Mesh main, out Material material)
	{
		switch (surface)
		{
			case LevelSection.SurfaceType.Sand: main = m_tileBSourceMesh; material = m_tileBSourceMaterial; break;
			case LevelSection.SurfaceType.Ice: main = m_tileCSourceMesh; material = m_tileCSourceMaterial; break;
			case LevelSection.SurfaceType.Snow: main = m_tileDSourceMesh; material = m_tileDSourceMaterial; break;
			case LevelSection.SurfaceType.Mud: main = m_tileESourceMesh; material = m_tileESourceMaterial; break;
			case LevelSection.SurfaceType.Rock: main = m_tileFSourceMesh; material = m_tileFSourceMaterial; break;
			default: main = m_tileASourceMesh; material = m_tileASourceMaterial; break;
		}
	}

	/// <summary>
	/// A material of its own for a hill section, copied from its surface's tile material.
	/// </summary>
	private Material CreateHillMaterial(int sectionIndex)
	{
		Mesh main;
		Material source;
		GetSourceTiles(m_levelSections[sectionIndex].m_surfaceType, out main, out source);
		if (source == null)
		{
			return null;
		}
		Material material = new Material(source);
		material.name = source.name + "_" + sectionIndex;
		return material;
	}

	/// <summary>
	/// Readies a hill part to show the hill at position hillIndex of the hill list: its renderer
	/// takes that hill's material and its mesh is emptied.
	/// </summary>
	private void PrepareMesh(Mesh mesh, MeshRenderer meshRenderer, int hillIndex)
	{
		mesh.Clear();
		meshRenderer.sharedMaterial = m_hillMaterials[hillIndex];
	}

	/// <summary>
	/// Shapes a hill mesh to a section: a strip following the ground across both lanes, with a
	/// face down to the hill's depth in front.
	/// </summary>
	private void DeformMesh(Mesh mesh, int sectionIndex)
	{
		List<Vector2> edge = m_levelSections[sectionIndex].EdgePoints;
		int columns = edge.Count;
		Vector3[] vertices = new Vector3[columns * 3];
		Vector2[] uvs = new Vector2[vertices.Length];
		int[] triangles = new int[(columns - 1) * 12];
		for (int i = 0; i < columns; ++i)
		{
			Vector2 point = edge[i];
			float u = point.x / LevelSection.k_edgeStep;
			vertices[i * 3] = new Vector3(point.x, point.y, k_hillHalfWidth);
			vertices[i * 3 + 1] = new Vector3(point.x, point.y, -k_hillHalfWidth);
			vertices[i * 3 + 2] = new Vector3(point.x, point.y - k_hillDepth, -k_hillHalfWidth);
			uvs[i * 3] = new Vector2(u, 1f);
			uvs[i * 3 + 1] = new Vector2(u, 0f);
			uvs[i * 3 + 2] = new Vector2(u, -1f);
			if (i < columns - 1)
			{
				int t = i * 12;
				int v = i * 3;
				// Top face.
				triangles[t] = v; triangles[t + 1] = v + 3; triangles[t + 2] = v + 1;
				triangles[t + 3] = v + 1; triangles[t + 4] = v + 3; triangles[t + 5] = v + 4;
				// Front face.
				triangles[t + 6] = v + 1; triangles[t + 7] = v + 4; triangles[t + 8] = v + 2;
				triangles[t + 9] = v + 2; triangles[t + 10] = v + 4; triangles[t + 11] = v + 5;
			}
		}
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Gives the colliders the ground line of a section, in each collider's own space (a
	/// drawbridge's trigger stands on the placed drawbridge); the player's collider may be null (a
	/// ravine's or drawbridge's trigger has only one).
	/// </summary>
	private void GenerateHillCollider(EdgeCollider2D propsCollider, EdgeCollider2D playerCollider, int sectionIndex)
	{
		Vector2[] points = m_levelSections[sectionIndex].EdgePoints.ToArray();
		if (propsCollider)
		{
			propsCollider.points = Array.ConvertAll(points, p => (Vector2)propsCollider.transform.InverseTransformPoint(p));
		}
		if (playerCollider)
		{
			playerCollider.points = Array.ConvertAll(points, p => (Vector2)playerCollider.transform.InverseTransformPoint(p));
		}
	}

	/// <summary>
	/// The effector triggers follow the same ground line as the colliders.
	/// </summary>
	private void GenerateHillEffector(EdgeCollider2D propsCollider, EdgeCollider2D playerCollider, int sectionIndex)
	{
		GenerateHillCollider(propsCollider, playerCollider, sectionIndex);
	}

	/// <summary>
	/// The lowest ground height of the whole track.
	/// </summary>
	private float GetBackgroundHeightOffset()
	{
		float lowest = 0f;
		for (int i = 0; i < m_levelSections.Count; ++i)
		{
			List<Vector2> edge = m_levelSections[i].EdgePoints;
			for (int j = 0; j < edge.Count; ++j)
			{
				lowest = Mathf.Min(lowest, edge[j].y);
			}
		}
		return lowest;
	}

	#endregion

	#region Unload

	/// <summary>
	/// Destroys the pieces built for the sections.
	/// </summary>
	private void UnloadSections()
	{
		DestroyAll(m_hillMeshRenderers);
		DestroyAll(m_hillColliders);
		DestroyAll(m_hillEffectors);
		m_hillMeshRenderers = null;
		m_hillColliders = null;
		m_hillEffectorColliders = null;
		m_hillEffectors = null;
		m_hillIDs = null;
		m_hillPartBuilt = null;
		m_hillMaterials = null;

		DestroyObject(m_backgroundInstance);
		DestroyObject(m_startlineInstance);
		DestroyObject(m_finishLineInstance);
		DestroyObject(m_ravineTriggerObject);
		m_launcherEffector = null;

		GameObject[][] pools =
		{
			m_carCrushingInstances, m_ravineInstances, m_platformInstances, m_drawbridgeInstances, m_loopInstances,
			m_loopSplitInstances, m_loopDoubleInstances, m_boosterInstances, m_flipFlapInstances, m_switchbackInstances,
			m_seeSawInstances, m_powerPulleyInstances, m_boulderBashInstances, m_seeSawSmashInstances, m_wreckingBallInstances,
			m_doorDropInstances, m_catapultInstances, m_checkpointInstances, m_waterPoolInstances
		};
		foreach (GameObject[] pool in pools)
		{
			DestroyAll(pool);
		}
		DestroyParents(m_bridgeSectionsPlayer);
		DestroyParents(m_crumbleSectionsPlayer);

		m_carCrushingInstances = m_ravineInstances = m_platformInstances = m_drawbridgeInstances = m_loopInstances = null;
		m_loopSplitInstances = m_loopDoubleInstances = m_boosterInstances = m_flipFlapInstances = m_switchbackInstances = null;
		m_seeSawInstances = m_powerPulleyInstances = m_boulderBashInstances = m_seeSawSmashInstances = m_wreckingBallInstances = null;
		m_doorDropInstances = m_catapultInstances = m_checkpointInstances = m_waterPoolInstances = null;
		m_carCrushingSections = null;
		m_ravineSections = null;
		m_drawbridgesPlayer = m_drawbridgesOpponent = null;
		m_loopSections = m_loopDoubleSections = null;
		m_boosterSections = null;
		m_bridgeSectionsPlayer = m_bridgeSectionsOpponent = null;
		m_crumbleSectionsPlayer = m_crumbleSectionsOpponent = null;
	}

	private void UnloadCoins()
	{
		DestroyAll(m_coins);
		m_coins = null;
		m_coinAssignments.Clear();
	}

	private void UnloadFuel()
	{
		DestroyAll(m_fuel);
		m_fuel = null;
		m_fuelAssignments.Clear();
	}

	private void UnloadProps()
	{
		if (m_props != null)
		{
			DestroyAll(m_props.ToArray());
		}
		m_props = null;
	}

	private static void DestroyObject(GameObject instance)
	{
		if (instance)
		{
			Destroy(instance);
		}
	}

	private static void DestroyAll(Object[] objects)
	{
		if (objects == null)
		{
			return;
		}
		foreach (Object item in objects)
		{
			Component component = item as Component;
			DestroyObject(component ? component.gameObject : item as GameObject);
		}
	}

	/// <summary>
	/// The bridge pieces of both lanes hang under one parent.
	/// </summary>
	private static void DestroyParents(Component[] pieces)
	{
		if (pieces != null && pieces.Length > 0 && pieces[0] && pieces[0].transform.parent)
		{
			Destroy(pieces[0].transform.parent.gameObject);
		}
	}

	#endregion

	/// <summary>
	/// The rest of the spawner: the ravines, bridges, drawbridges, loops, boosters, flip flaps and
	/// switchbacks, loaded from the same environments as the rest.
	/// </summary>
	private sealed partial class cz
	{
		internal Level aez;
		internal string fallbackEnvironment;
		internal string defaultEnvironment;

		internal void GenerateAll()
		{
			GenerateRavineObstacles();
			GenerateDrawBridgeObjects();
			GenerateLoopObjects();
			GenerateLoopSplitObjects();
			GenerateLoopDoubleObjects();
			SetAllLoopSectionsVar();
			GenerateBoosterObjects();
			SetBoosterObjectsByTruck();
			GenerateFlipFlapObjects();
			GenerateSwitchbackObjects();
		}
	}
}
