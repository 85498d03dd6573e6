using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives one truck: the stats that Truck.ApplyUpgrades pushes in, gas and brake turned into wheel spin and air
/// rotation, fuel, boost, death and finish, the grounded state read from its GroundDetectors each physics step,
/// spawning and resetting, collision layers, cosmetics, the engine sound and the camera hookup. The same prefab
/// serves the player, the opponent ghost and the garage preview.
/// </summary>
public class TruckController : MonoBehaviour
{
	#region Constants

	/// <summary>The player's lane is nearer the camera than the opponent's; the lanes differ only in z.</summary>
	public const float k_playerLaneZ = -3.9f;
	public const float k_opponentLaneZ = 3.9f;

	private const string k_playerLayerWord = "Player";
	private const string k_opponentLayerWord = "Opponent";
	private const string k_defaultItemID = "Default";

	/// <summary>Slip speeds below this leave the wheel-slip particles off.</summary>
	private const float k_minSlipForParticles = 1.0f;
	/// <summary>Slip speed at which the particle size value reaches 1.</summary>
	private const float k_fullSlipSpeed = 10.0f;

	private static readonly string[] s_surfaceNames = { "Tarmac", "Sand", "Ice", "Mud", "Snow" };

	#endregion

	#region Inspector

	[Header("Bodies")]
	[SerializeField] private Rigidbody2D m_bodyNear;
	[SerializeField] private Rigidbody2D m_bodyFar;
	[SerializeField] private Rigidbody2D m_frontWheel;
	[SerializeField] private Rigidbody2D m_rearWheel;
	/// <summary>The suspension springs between the chassis and each wheel.</summary>
	[SerializeField] private SpringJoint2D m_frontSuspension;
	[SerializeField] private SpringJoint2D m_rearSuspension;

	/// <summary>The art that the ghost label and the camera look at.</summary>
	public Transform m_artShell;

	/// <summary>Height above the track at which the truck is spawned and shown in the garage.</summary>
	public float m_spawnHeight = 1.5f;

	/// <summary>The camera's touch look, found by ConnectToCamera.</summary>
	public TouchLook m_touchLook;

	[Header("Cosmetics")]
	[SerializeField] private Transform m_mascotMount;
	[SerializeField] private GameObject m_defaultMascot;
	[SerializeField] private Renderer[] m_paintRenderers = new Renderer[0];
	/// <summary>Parts shown per prestige level: element 0 for the base truck, 1 for GT, 2 for SX.</summary>
	[SerializeField] private GameObject[] m_prestigeObjects = new GameObject[0];
	[SerializeField] private Animator m_mascotAnimator;
	[SerializeField] private ParticleSystem m_coinParticles;
	[SerializeField] private ParticleSystem m_fuelParticles;

	[Header("Fuel")]
	/// <summary>Share of a full tank burnt per second while a pedal is held: 0.025 empties the tank in 40 seconds.</summary>
	[SerializeField] private float m_fuelBurnRate = 0.025f;

	[Header("Engine sound")]
	/// <summary>The engine's loop, whose volume and pitch follow the curve playing.</summary>
	[SerializeField] private AudioSource m_engineAudio;
	/// <summary>Played while no pedal is down.</summary>
	[SerializeField] private TruckAudioCurve m_engineIdle;
	/// <summary>Played while a pedal is down.</summary>
	[SerializeField] private TruckAudioCurve m_engineRev;

	#endregion

	#region Stats set by Truck.ApplyUpgrades

	public float m_forwardSpeed = 1000.0f;
	public float m_maxTorque = 1000.0f;
	public float m_throttleTime = 0.5f;
	public float m_midAirTorque = 300.0f;
	public float m_midAirMaxRotate = 200.0f;
	public float m_tarmacFrictionScale = 1.0f;
	public float m_iceFrictionScale = 1.0f;
	public float m_sandFrictionScale = 1.0f;
	public float m_sandDragScale = 1.0f;
	public float m_snowFrictionScale = 1.0f;
	public float m_snowDragScale = 1.0f;
	public float m_mudFrictionScale = 1.0f;
	public float m_mudDragScale = 1.0f;
	public float m_maxThrust = 0.0f;
	public float m_throttleTimeThrust = 0.5f;
	public float m_waterPoolBuoyancy = 0.0f;
	public float m_waterPoolLinearDrag = 0.0f;
	public float m_waterPoolAngularDrag = 0.0f;
	public float m_boostTime = 3.0f;

	#endregion

	#region State

	private bool m_isPlayer = true;
	private bool m_isInPreviewMode;
	private bool m_rightInput;
	private bool m_leftInput;
	private float m_throttle;
	private float m_thrust;
	private float m_fuelLevel = 1.0f;

	private bool m_isBoosting;
	private float m_boostTimer;

	private bool m_isDead;
	private bool m_hasFinished;
	private bool m_hasSetNewRecord;
	private Player.CauseOfDeath m_causeOfDeath;
	private float m_courseDistance;

	private bool m_isFrontWheelGrounded;
	private bool m_isRearWheelGrounded;
	private bool m_areShellsGrounded;
	private bool m_isInWater;

	private Vector2 m_centreOfMassOffset;
	private Vector2 m_centreOfMassBase;
	private float m_wheelFriction = 1.0f;
	private float m_suspensionStiffness;
	private float m_suspensionDamping;
	private float m_wheelMass = 1.0f;
	private float m_baseDrag;
	private float m_baseAngularDrag;

	private int m_prestigeLevel;
	private string m_environmentType = string.Empty;
	private string m_paintJobVehicle = string.Empty;
	private string m_paintJobID = k_defaultItemID;

	private GroundDetector m_frontWheelDetector;
	private GroundDetector m_rearWheelDetector;
	private GroundDetector m_nearShellDetector;
	private GroundDetector m_farShellDetector;
	private GroundDetector m_mascotDetector;
	private GroundDetector[] m_detectors = new GroundDetector[0];

	private GameObject m_mascotInstance;
	private readonly List<GameObject> m_hubInstances = new List<GameObject>();
	private readonly List<GameObject> m_wheelSlipInstances = new List<GameObject>();
	private GameCamera m_gameCamera;

	private readonly TruckAudioCurvePlayer m_engineCurves = new TruckAudioCurvePlayer();

	private Transform[] m_restTransforms = new Transform[0];
	private Vector3[] m_restPositions = new Vector3[0];
	private Quaternion[] m_restRotations = new Quaternion[0];

	#endregion

	#region Unity

	void Awake()
	{
		if (m_bodyNear == null)
		{
			m_bodyNear = GetComponent<Rigidbody2D>();
		}

		m_frontWheelDetector = m_frontWheel ? m_frontWheel.GetComponent<GroundDetector>() : null;
		m_rearWheelDetector = m_rearWheel ? m_rearWheel.GetComponent<GroundDetector>() : null;
		m_nearShellDetector = m_bodyNear ? m_bodyNear.GetComponent<GroundDetector>() : null;
		m_farShellDetector = m_bodyFar ? m_bodyFar.GetComponent<GroundDetector>() : null;

		if (m_frontWheelDetector)
		{
			m_frontWheelDetector.IsWheel = true;
		}
		if (m_rearWheelDetector)
		{
			m_rearWheelDetector.IsWheel = true;
		}

		if (m_bodyNear)
		{
			m_centreOfMassBase = m_bodyNear.centerOfMass;
			m_baseDrag = m_bodyNear.drag;
			m_baseAngularDrag = m_bodyNear.angularDrag;
		}

		// Each wheel gets its own friction material, so the surface under one wheel does not change the other.
		foreach (Rigidbody2D wheel in Wheels)
		{
			Collider2D collider = wheel.GetComponent<Collider2D>();
			if (collider)
			{
				collider.sharedMaterial = new PhysicsMaterial2D { name = wheel.name + "Friction" };
			}
		}

		// The rest pose of every body relative to the root: resets put the bodies back there.
		List<Transform> rest = new List<Transform>();
		foreach (Rigidbody2D body in GetComponentsInChildren<Rigidbody2D>(true))
		{
			if (body.transform != transform)
			{
				rest.Add(body.transform);
			}
		}
		m_restTransforms = rest.ToArray();
		m_restPositions = new Vector3[m_restTransforms.Length];
		m_restRotations = new Quaternion[m_restTransforms.Length];
		for (int i = 0; i < m_restTransforms.Length; ++i)
		{
			m_restPositions[i] = transform.InverseTransformPoint(m_restTransforms[i].position);
			m_restRotations[i] = Quaternion.Inverse(transform.rotation) * m_restTransforms[i].rotation;
		}

		FindMascotDetector();
		CollectDetectors();
		ShowPrestigeObjects();
	}

	void Start()
	{
		// The player's truck feeds the stunt tracker; opponents and garage previews do not.
		if (m_isPlayer && !m_isInPreviewMode && ZalnoviaSingleton<Game>.Exists && Game.Player != null && Game.Player.StuntTracker != null)
		{
			Game.Player.StuntTracker.SetTruckController(this);
		}
	}

	void FixedUpdate()
	{
		if (m_isInPreviewMode)
		{
			return;
		}

		float deltaTime = Time.fixedDeltaTime;

		// The detectors clear their flags in their own FixedUpdate and the physics callbacks set them again, so the
		// contacts of the last step are read here first, before they are cleared.
		ReadDetectors();
		UpdateWheelSlip();

		if (!m_isDead && !m_hasFinished)
		{
			CheckDeathTriggers();
		}

		bool canDrive = !m_isDead && !m_hasFinished;
		float target = 0.0f;
		if (canDrive)
		{
			target = (m_rightInput ? 1.0f : 0.0f) - (m_leftInput ? 1.0f : 0.0f);
			// An empty tank still lets the truck roll and brake, but the gas no longer pulls.
			if (m_fuelLevel <= 0.0f && target > 0.0f)
			{
				target = 0.0f;
			}
		}

		// The pedal reaches full throttle over m_throttleTime; 0 gives it at once.
		float throttleStep = m_throttleTime > 0.0f ? deltaTime / m_throttleTime : 1.0f;
		m_throttle += Mathf.Clamp(target - m_throttle, -throttleStep, throttleStep);

		if (m_isPlayer && canDrive && (m_rightInput || m_leftInput) && m_fuelLevel > 0.0f)
		{
			m_fuelLevel = Mathf.Max(0.0f, m_fuelLevel - m_fuelBurnRate * deltaTime);
		}

		DriveWheels();
		RotateInAir();
		ApplySurfaceAndWater(deltaTime);
		UpdateBoost(deltaTime);

		m_courseDistance = Mathf.Max(m_courseDistance, PlayerPosition);

		// Reaching the end of the course in a race finishes it.
		if (canDrive && ZalnoviaSingleton<Game>.Exists && Game.Level != null && Game.Level.HasRaceStarted && Game.Level.GetLevelDistance() > 0.0f && m_courseDistance >= Game.Level.GetLevelDistance())
		{
			m_hasFinished = true;
			RightInput = false;
			LeftInput = false;
		}
	}

	void Update()
	{
		UpdateEngineSound();
	}

	void OnDestroy()
	{
		if (m_gameCamera && m_gameCamera.Target == this)
		{
			m_gameCamera.Target = null;
		}
	}

	#endregion

	#region Driving

	private IEnumerable<Rigidbody2D> Wheels
	{
		get
		{
			if (m_frontWheel)
			{
				yield return m_frontWheel;
			}
			if (m_rearWheel)
			{
				yield return m_rearWheel;
			}
		}
	}

	private IEnumerable<Rigidbody2D> Shells
	{
		get
		{
			if (m_bodyNear)
			{
				yield return m_bodyNear;
			}
			if (m_bodyFar)
			{
				yield return m_bodyFar;
			}
		}
	}

	/// <summary>
	/// Gas turns the wheels clockwise (forward, to the right) with up to m_maxTorque until they spin at m_forwardSpeed,
	/// brake the other way; without a pedal the wheels roll freely.
	/// </summary>
	private void DriveWheels()
	{
		if (Mathf.Approximately(m_throttle, 0.0f))
		{
			return;
		}

		float targetSpeed = -m_throttle * m_forwardSpeed;
		foreach (Rigidbody2D wheel in Wheels)
		{
			wheel.AddTorque(TorqueTowards(wheel, targetSpeed, Mathf.Abs(m_throttle) * m_maxTorque));
		}
	}

	/// <summary>
	/// The torque that brings the body's spin towards targetSpeed (degrees a second) in one physics step, at most
	/// maxTorque, like a motor: it pushes no further once the spin is reached.
	/// </summary>
	private static float TorqueTowards(Rigidbody2D body, float targetSpeed, float maxTorque)
	{
		float needed = (targetSpeed - body.angularVelocity) * Mathf.Deg2Rad * body.inertia / Time.fixedDeltaTime;
		return Mathf.Clamp(needed, -maxTorque, maxTorque);
	}

	/// <summary>
	/// With neither wheels nor shells on the ground, gas turns the nose up (anticlockwise) and brake turns it down with
	/// up to m_midAirTorque, until the chassis turns at m_midAirMaxRotate.
	/// </summary>
	private void RotateInAir()
	{
		if (!m_bodyNear || AreWheelsGrounded || m_areShellsGrounded || Mathf.Approximately(m_throttle, 0.0f))
		{
			return;
		}

		m_bodyNear.AddTorque(TorqueTowards(m_bodyNear, m_throttle * m_midAirMaxRotate, Mathf.Abs(m_throttle) * m_midAirTorque));
	}

	/// <summary>
	/// Wheel friction follows the surface under each wheel; sand, snow and mud add drag to the shell; water swaps in
	/// the water drag, lifts the shell by its depth and lets thrust push it along.
	/// </summary>
	private void ApplySurfaceAndWater(float deltaTime)
	{
		ApplyWheelFriction(m_frontWheel, m_frontWheelDetector);
		ApplyWheelFriction(m_rearWheel, m_rearWheelDetector);

		if (!m_bodyNear)
		{
			return;
		}

		if (m_isInWater)
		{
			foreach (Rigidbody2D shell in Shells)
			{
				shell.drag = m_waterPoolLinearDrag;
				shell.angularDrag = m_waterPoolAngularDrag;
			}

			// The deeper the chassis, the harder the water lifts it.
			float depth = WaterBounds.z - TransformNear.position.y;
			if (depth > 0.0f)
			{
				m_bodyNear.AddForce(Vector2.up * m_waterPoolBuoyancy * depth);
			}

			// Thrust builds up to m_maxThrust over m_throttleTimeThrust.
			float thrustStep = m_throttleTimeThrust > 0.0f ? m_maxThrust * deltaTime / m_throttleTimeThrust : m_maxThrust;
			m_thrust += Mathf.Clamp(m_throttle * m_maxThrust - m_thrust, -thrustStep, thrustStep);
			m_bodyNear.AddForce((Vector2)TransformNear.right * m_thrust);
		}
		else
		{
			m_thrust = 0.0f;
			float dragScale = Mathf.Max(SurfaceDragScale(m_frontWheelDetector), SurfaceDragScale(m_rearWheelDetector));
			foreach (Rigidbody2D shell in Shells)
			{
				shell.drag = m_baseDrag * dragScale;
				shell.angularDrag = m_baseAngularDrag;
			}
		}
	}

	private void ApplyWheelFriction(Rigidbody2D wheel, GroundDetector detector)
	{
		if (!wheel)
		{
			return;
		}

		Collider2D collider = wheel.GetComponent<Collider2D>();
		if (collider && collider.sharedMaterial != null)
		{
			LevelSection.SurfaceType surface = detector ? detector.CurrentSurfaceType : LevelSection.SurfaceType.Tarmac;
			collider.sharedMaterial.friction = m_wheelFriction * SurfaceFrictionScale(surface);
		}
	}

	private float SurfaceFrictionScale(LevelSection.SurfaceType surface)
	{
		switch (surface)
		{
			case LevelSection.SurfaceType.Ice:
				return m_iceFrictionScale;
			case LevelSection.SurfaceType.Sand:
				return m_sandFrictionScale;
			case LevelSection.SurfaceType.Snow:
				return m_snowFrictionScale;
			case LevelSection.SurfaceType.Mud:
				return m_mudFrictionScale;
			default:
				return m_tarmacFrictionScale;
		}
	}

	private float SurfaceDragScale(GroundDetector detector)
	{
		if (!detector || !m_isFrontWheelGrounded && !m_isRearWheelGrounded)
		{
			return 1.0f;
		}

		switch (detector.CurrentSurfaceType)
		{
			case LevelSection.SurfaceType.Sand:
				return m_sandDragScale;
			case LevelSection.SurfaceType.Snow:
				return m_snowDragScale;
			case LevelSection.SurfaceType.Mud:
				return m_mudDragScale;
			default:
				return 1.0f;
		}
	}

	#endregion

	#region Detectors

	private void FindMascotDetector()
	{
		GameObject mascot = m_mascotInstance ? m_mascotInstance : m_defaultMascot;
		m_mascotDetector = mascot ? mascot.GetComponentInChildren<GroundDetector>(true) : null;
		CollectDetectors();
	}

	private void CollectDetectors()
	{
		List<GroundDetector> detectors = new List<GroundDetector>();
		foreach (GroundDetector detector in new[] { m_frontWheelDetector, m_rearWheelDetector, m_nearShellDetector, m_farShellDetector, m_mascotDetector })
		{
			if (detector)
			{
				detectors.Add(detector);
			}
		}
		m_detectors = detectors.ToArray();
	}

	private void ReadDetectors()
	{
		m_isFrontWheelGrounded = m_frontWheelDetector && m_frontWheelDetector.IsGrounded;
		m_isRearWheelGrounded = m_rearWheelDetector && m_rearWheelDetector.IsGrounded;
		m_areShellsGrounded = (m_nearShellDetector && m_nearShellDetector.IsGrounded) || (m_farShellDetector && m_farShellDetector.IsGrounded);

		m_isInWater = false;
		foreach (GroundDetector detector in m_detectors)
		{
			if (detector != m_mascotDetector && detector.IsInWater)
			{
				m_isInWater = true;
			}
		}
	}

	/// <summary>
	/// The mascot touching anything kills the truck, as does any part touching an explosion trigger or having fallen
	/// into a ravine.
	/// </summary>
	private void CheckDeathTriggers()
	{
		foreach (GroundDetector detector in m_detectors)
		{
			if (detector.IsTouchingExplosionDeathTrigger)
			{
				Die(Player.CauseOfDeath.Exploded);
				return;
			}
		}

		foreach (GroundDetector detector in m_detectors)
		{
			if (detector.HasTouchedRavineDeathTrigger)
			{
				Die(Player.CauseOfDeath.Fell);
				return;
			}
		}

		if (m_mascotDetector && m_mascotDetector.IsGrounded)
		{
			Die(Player.CauseOfDeath.Mascot);
		}
	}

	/// <summary>
	/// Each grounded wheel shows the slip particles of the surface under it, sized by how fast it slips; landing in
	/// mud, sand or snow throws a burst.
	/// </summary>
	private void UpdateWheelSlip()
	{
		foreach (GroundDetector detector in new[] { m_frontWheelDetector, m_rearWheelDetector })
		{
			if (!detector)
			{
				continue;
			}

			float slip = detector.Slip.magnitude;
			bool emit = detector.IsGrounded && slip > k_minSlipForParticles && !m_isInPreviewMode;
			if (emit)
			{
				detector.SetWheelSlipPositions(detector.transform.InverseTransformPoint(detector.Contact));
				detector.SetWheelSlipLookAts(detector.Contact - detector.Slip);
			}
			bool burst = detector.JustLandedInMud || detector.JustLandedInSand || detector.JustLandedInSnow;
			detector.SetWheelSlipParticleProperties(slip, Mathf.Clamp01(slip / k_fullSlipSpeed), 1.0f, emit, burst);
		}
	}

	/// <summary>
	/// Puts a slip particle set per surface on each wheel, from "[Environment]WheelSlip[Surface]" or, without one,
	/// "WheelSlip[Surface]".
	/// </summary>
	private void CreateWheelSlipInstances()
	{
		foreach (GameObject instance in m_wheelSlipInstances)
		{
			if (instance)
			{
				Destroy(instance);
			}
		}
		m_wheelSlipInstances.Clear();

		foreach (GroundDetector detector in new[] { m_frontWheelDetector, m_rearWheelDetector })
		{
			if (!detector)
			{
				continue;
			}

			foreach (string surface in s_surfaceNames)
			{
				GameObject prefab = ResourceManager.LoadResource<GameObject>(m_environmentType + "WheelSlip" + surface, true);
				if (prefab == null)
				{
					prefab = ResourceManager.LoadResource<GameObject>("WheelSlip" + surface, true);
				}
				if (prefab == null)
				{
					detector.SetWheelSlipInstance(surface, null);
					continue;
				}

				GameObject instance = Instantiate(prefab, detector.transform);
				instance.transform.localPosition = Vector3.zero;
				m_wheelSlipInstances.Add(instance);
				detector.SetWheelSlipInstance(surface, instance.transform);
				detector.SetWheelSlipParticles(surface, instance.GetComponentsInChildren<ParticleSystem>(true));
			}
		}
	}

	#endregion

	#region Fuel, boost, death

	/// <summary>Fills the tank.</summary>
	public void RefillFuel()
	{
		m_fuelLevel = 1.0f;
	}

	public void TriggerOutOfFuelDeath()
	{
		Die(Player.CauseOfDeath.NoFuel);
	}

	/// <summary>Starts a boost of m_boostTime seconds; a boost already running is not restarted.</summary>
	public void Boost()
	{
		if (m_isBoosting || m_isDead || m_hasFinished || m_boostTime <= 0.0f)
		{
			return;
		}

		m_isBoosting = true;
		m_boostTimer = m_boostTime;
	}

	/// <summary>
	/// While boosting the chassis is pushed along its forward axis with the stunt tracker's BoostForce; when the time runs out the race
	/// screen hears "BoostUsed".
	/// </summary>
	private void UpdateBoost(float deltaTime)
	{
		if (!m_isBoosting)
		{
			return;
		}

		if (m_bodyNear && !m_isDead)
		{
			m_bodyNear.AddForce((Vector2)TransformNear.right * Game.Player.StuntTracker.BoostForce);
		}

		m_boostTimer -= deltaTime;
		if (m_boostTimer <= 0.0f || m_isDead)
		{
			StopBoost();
			EventRouter.Global.RouteEvent("BoostUsed");
		}
	}

	private void StopBoost()
	{
		m_isBoosting = false;
		m_boostTimer = 0.0f;
	}

	/// <summary>The first death of a run counts: its cause is kept, the pedals are released and a boost ends.</summary>
	private void Die(Player.CauseOfDeath cause)
	{
		if (m_isDead || m_hasFinished)
		{
			return;
		}

		m_isDead = true;
		m_causeOfDeath = cause;
		m_rightInput = false;
		m_leftInput = false;
		StopBoost();

		if (m_isPlayer)
		{
			switch (cause)
			{
				case Player.CauseOfDeath.Mascot:
					EventRouter.Global.RouteEvent(FeedbackEventCode.MascotTrigger);
					break;
				case Player.CauseOfDeath.Exploded:
					EventRouter.Global.RouteEvent(FeedbackEventCode.VehicleExplode);
					break;
			}
		}
	}

	public void OnTriggerCoin()
	{
		if (m_coinParticles)
		{
			m_coinParticles.Play();
		}
		if (m_mascotAnimator)
		{
			m_mascotAnimator.SetTrigger("Coin");
		}
	}

	public void OnTriggerFuel()
	{
		if (m_fuelParticles)
		{
			m_fuelParticles.Play();
		}
		if (m_mascotAnimator)
		{
			m_mascotAnimator.SetTrigger("Fuel");
		}
	}

	#endregion

	#region Engine sound

	/// <summary>
	/// The player's engine revs up while a pedal is down, entering the rev curve at the pitch it has, and fades back
	/// to idle once the pedals are let go; the engine loop takes the curves' volume and pitch.
	/// </summary>
	private void UpdateEngineSound()
	{
		if (!m_engineAudio || m_isInPreviewMode || !m_isPlayer)
		{
			return;
		}

		bool revving = m_rightInput || m_leftInput;
		TruckAudioCurve curve = revving ? m_engineRev : m_engineIdle;
		if (m_engineCurves.MainCurve != curve)
		{
			if (revving)
			{
				m_engineCurves.PlayFromClosestPitch(curve);
			}
			else
			{
				m_engineCurves.CrossFade(curve);
			}
		}

		m_engineCurves.Update();
		m_engineAudio.volume = m_engineCurves.Volume;
		m_engineAudio.pitch = m_engineCurves.Pitch;
		if (!m_engineAudio.isPlaying)
		{
			m_engineAudio.Play();
		}
	}

	#endregion

	#region Spawn and reset

	/// <summary>
	/// Puts the truck at position in its lane (the opponent's when isOpponent), with every body back in its rest pose,
	/// the shells moving at velocity and angularVelocity and the wheels still. A zero rotation means upright. The run
	/// starts over: alive, not finished, full tank, no boost, the distance from position.
	/// </summary>
	public void ResetPosition(Vector2 position, bool isOpponent = false, Quaternion rotation = default(Quaternion), Vector2 velocity = default(Vector2), float angularVelocity = 0.0f)
	{
		if (rotation.x == 0.0f && rotation.y == 0.0f && rotation.z == 0.0f && rotation.w == 0.0f)
		{
			rotation = Quaternion.identity;
		}

		transform.position = new Vector3(position.x, position.y, isOpponent ? k_opponentLaneZ : k_playerLaneZ);
		transform.rotation = rotation;
		RestoreRestPoses(velocity, angularVelocity);

		m_isDead = false;
		m_hasFinished = false;
		m_hasSetNewRecord = false;
		m_causeOfDeath = default(Player.CauseOfDeath);
		m_rightInput = false;
		m_leftInput = false;
		m_throttle = 0.0f;
		m_thrust = 0.0f;
		StopBoost();
		RefillFuel();
		m_courseDistance = Mathf.Max(0.0f, position.x);

		foreach (GroundDetector detector in m_detectors)
		{
			detector.HasTouchedRavineDeathTrigger = false;
			detector.IsGrounded = false;
			detector.IsInWater = false;
		}
		m_isFrontWheelGrounded = m_isRearWheelGrounded = m_areShellsGrounded = m_isInWater = false;
	}

	/// <summary>Moves the wheels back under the chassis, still; the shells are left where they are.</summary>
	public void ResetWheelPositions()
	{
		Transform chassis = TransformNear;
		int chassisIndex = Array.IndexOf(m_restTransforms, chassis);
		Vector3 chassisRest = chassisIndex >= 0 ? m_restPositions[chassisIndex] : Vector3.zero;
		Quaternion chassisRestRotation = chassisIndex >= 0 ? m_restRotations[chassisIndex] : Quaternion.identity;
		for (int i = 0; i < m_restTransforms.Length; ++i)
		{
			Rigidbody2D body = m_restTransforms[i].GetComponent<Rigidbody2D>();
			if (body != m_frontWheel && body != m_rearWheel)
			{
				continue;
			}

			// The wheel's rest offset from the chassis, carried over to where the chassis is now.
			Vector3 offset = Quaternion.Inverse(chassisRestRotation) * (m_restPositions[i] - chassisRest);
			m_restTransforms[i].position = chassis.TransformPoint(offset);
			m_restTransforms[i].rotation = chassis.rotation * Quaternion.Inverse(chassisRestRotation) * m_restRotations[i];
			body.velocity = Vector2.zero;
			body.angularVelocity = 0.0f;
		}
	}

	private void RestoreRestPoses(Vector2 velocity, float angularVelocity)
	{
		for (int i = 0; i < m_restTransforms.Length; ++i)
		{
			m_restTransforms[i].position = transform.TransformPoint(m_restPositions[i]);
			m_restTransforms[i].rotation = transform.rotation * m_restRotations[i];
		}

		foreach (Rigidbody2D body in GetComponentsInChildren<Rigidbody2D>(true))
		{
			bool isWheel = body == m_frontWheel || body == m_rearWheel;
			body.velocity = velocity;
			body.angularVelocity = isWheel ? 0.0f : angularVelocity;
		}
	}

	/// <summary>
	/// Moves every part of the truck to the other side's layers: "Player Near" becomes "Opponent Near", "Antenna
	/// Player" becomes "Antenna Opponent", and so on. An opponent is no player.
	/// </summary>
	public void SetCollisionLayers(Truck.PlayerType playerType)
	{
		m_isPlayer = playerType == Truck.PlayerType.Player;
		string from = m_isPlayer ? k_opponentLayerWord : k_playerLayerWord;
		string to = m_isPlayer ? k_playerLayerWord : k_opponentLayerWord;

		foreach (Transform part in GetComponentsInChildren<Transform>(true))
		{
			string layerName = LayerMask.LayerToName(part.gameObject.layer);
			if (!layerName.Contains(from))
			{
				continue;
			}

			int layer = LayerMask.NameToLayer(layerName.Replace(from, to));
			if (layer >= 0)
			{
				part.gameObject.layer = layer;
			}
		}

		if (!m_isPlayer && m_gameCamera && m_gameCamera.Target == this)
		{
			m_gameCamera.Target = null;
		}
	}

	/// <summary>Hooks the truck to the game camera: the player's truck becomes its target, and the touch look is kept.</summary>
	public void ConnectToCamera()
	{
		if (m_isInPreviewMode || !ZalnoviaSingleton<Game>.Exists)
		{
			return;
		}

		m_gameCamera = Game.GameCamera;
		if (!m_gameCamera)
		{
			return;
		}

		m_touchLook = m_gameCamera.GetComponent<TouchLook>();
		if (m_isPlayer)
		{
			m_gameCamera.Target = this;
		}
	}

	#endregion

	#region Cosmetics

	/// <summary>Shows the parts of the selected prestige level and repaints for it.</summary>
	public int PrestigeLevel
	{
		get { return m_prestigeLevel; }
		set
		{
			m_prestigeLevel = value;
			ShowPrestigeObjects();
			if (!string.IsNullOrEmpty(m_paintJobVehicle))
			{
				SetPaintJob(m_paintJobVehicle, m_paintJobID);
			}
		}
	}

	private void ShowPrestigeObjects()
	{
		for (int i = 0; i < m_prestigeObjects.Length; ++i)
		{
			if (m_prestigeObjects[i])
			{
				m_prestigeObjects[i].SetActive(i == m_prestigeLevel);
			}
		}
	}

	/// <summary>
	/// Puts the mascot of that item on the truck ("[Asset]Mascot"); "Default", an unknown item or a missing prefab
	/// shows the truck's own mascot.
	/// </summary>
	public void SetMascot(string mascotID)
	{
		string assetID = AssetForItem(mascotID);

		if (m_mascotInstance)
		{
			Destroy(m_mascotInstance);
			m_mascotInstance = null;
		}

		GameObject prefab = assetID == null ? null : ResourceManager.LoadResource<GameObject>(assetID + "Mascot", true);
		if (prefab != null)
		{
			m_mascotInstance = Instantiate(prefab, m_mascotMount ? m_mascotMount : transform);
			m_mascotInstance.transform.localPosition = Vector3.zero;
			m_mascotInstance.transform.localRotation = Quaternion.identity;
			m_mascotAnimator = m_mascotInstance.GetComponentInChildren<Animator>();
		}
		else if (m_defaultMascot)
		{
			m_mascotAnimator = m_defaultMascot.GetComponentInChildren<Animator>();
		}

		if (m_defaultMascot)
		{
			m_defaultMascot.SetActive(m_mascotInstance == null);
		}

		FindMascotDetector();
	}

	/// <summary>
	/// Puts the hubs of that item ("[Asset]Hub") on every hub spawn point, locked to the axle the point sits on;
	/// "Default" or a missing prefab shows the truck's own hubs.
	/// </summary>
	public void SetHubs(string hubID)
	{
		string assetID = AssetForItem(hubID);

		foreach (GameObject hub in m_hubInstances)
		{
			if (hub)
			{
				Destroy(hub);
			}
		}
		m_hubInstances.Clear();

		GameObject prefab = assetID == null ? null : ResourceManager.LoadResource<GameObject>(assetID + "Hub", true);
		foreach (HubSpawnPoint point in GetComponentsInChildren<HubSpawnPoint>(true))
		{
			// The truck's own hubs are the spawn point's children; they show only while no item hub is fitted.
			for (int i = 0; i < point.transform.childCount; ++i)
			{
				point.transform.GetChild(i).gameObject.SetActive(prefab == null);
			}

			if (prefab == null)
			{
				continue;
			}

			GameObject hub = Instantiate(prefab, point.transform);
			hub.transform.localPosition = Vector3.zero;
			hub.transform.localRotation = Quaternion.identity;
			foreach (WheelHubController hubController in hub.GetComponentsInChildren<WheelHubController>(true))
			{
				hubController.Axle = point.transform.parent;
			}
			m_hubInstances.Add(hub);
		}
	}

	public void SetPaintJob(VehicleType vehicleType, string paintJobID)
	{
		SetPaintJob(vehicleType.ToString(), paintJobID);
	}

	/// <summary>
	/// Paints the body with the material "[Vehicle]_[Asset]" of that item, or "[Vehicle]_Default" for the truck's own
	/// paint, with "_GT" or "_SX" added for a prestige level.
	/// </summary>
	public void SetPaintJob(string vehicleName, string paintJobID)
	{
		m_paintJobVehicle = vehicleName;
		m_paintJobID = string.IsNullOrEmpty(paintJobID) ? k_defaultItemID : paintJobID;

		string assetID = AssetForItem(paintJobID) ?? k_defaultItemID;
		string prestige = m_prestigeLevel == 1 ? "_GT" : (m_prestigeLevel == 2 ? "_SX" : string.Empty);
		Material material = ResourceManager.LoadResource<Material>(vehicleName + "_" + assetID + prestige, true);
		if (material == null)
		{
			return;
		}

		foreach (Renderer paintRenderer in m_paintRenderers)
		{
			if (paintRenderer)
			{
				paintRenderer.sharedMaterial = material;
			}
		}
	}

	/// <summary>Fits one customisation item, by its category.</summary>
	public void EquipItem(VehicleType vehicleType, CustomisationItem item)
	{
		if (item == null)
		{
			return;
		}

		switch (item.m_category)
		{
			case CustomisationItem.Category.Mascots:
				SetMascot(item.m_itemGUID);
				break;
			case CustomisationItem.Category.Hubs:
				SetHubs(item.m_itemGUID);
				break;
			case CustomisationItem.Category.PaintJobs:
				SetPaintJob(vehicleType, item.m_itemGUID);
				break;
		}
	}

	/// <summary>The asset of a customisation item, or null for "Default", an empty id or an item the data lacks.</summary>
	private static string AssetForItem(string itemID)
	{
		if (string.IsNullOrEmpty(itemID) || itemID == k_defaultItemID || !ZalnoviaSingleton<Game>.Exists || Game.CustomisationManager == null)
		{
			return null;
		}

		CustomisationItem item = Game.CustomisationManager.m_data.GetItem(itemID);
		return item != null && !string.IsNullOrEmpty(item.m_assetID) ? item.m_assetID : null;
	}

	#endregion

	#region Properties

	public bool RightInput
	{
		get { return m_rightInput; }
		set { m_rightInput = value && !m_isDead && !m_hasFinished; }
	}

	public bool LeftInput
	{
		get { return m_leftInput; }
		set { m_leftInput = value && !m_isDead && !m_hasFinished; }
	}

	/// <summary>0 (empty) to 1 (full).</summary>
	public float FuelLevel
	{
		get { return m_fuelLevel; }
	}

	public bool IsBoosting
	{
		get { return m_isBoosting; }
	}

	/// <summary>The share of the boost still to run, 1 at its start and 0 at its end.</summary>
	public float BoostLevel
	{
		get { return m_isBoosting && m_boostTime > 0.0f ? Mathf.Clamp01(m_boostTimer / m_boostTime) : 0.0f; }
	}

	public bool IsDead
	{
		get { return m_isDead; }
	}

	public Player.CauseOfDeath CauseOfDeath
	{
		get { return m_causeOfDeath; }
	}

	public bool HasFinished
	{
		get { return m_hasFinished; }
	}

	/// <summary>Set by the stage when this run beat its personal best; a reset clears it.</summary>
	public bool HasSetNewRecord
	{
		get { return m_hasSetNewRecord; }
		set { m_hasSetNewRecord = value; }
	}

	/// <summary>The furthest the chassis got along the course this run (the start line is at 0).</summary>
	public float CourseDistance
	{
		get { return m_courseDistance; }
	}

	/// <summary>Where the chassis is along the course now; it is 0 or less before the start line.</summary>
	public float PlayerPosition
	{
		get { return TransformNear.position.x; }
	}

	public bool IsPlayer
	{
		get { return m_isPlayer; }
	}

	/// <summary>A garage preview stands still: its bodies are kinematic and it neither drives nor dies.</summary>
	public bool IsInPreviewMode
	{
		get { return m_isInPreviewMode; }
		set
		{
			m_isInPreviewMode = value;
			foreach (Rigidbody2D body in GetComponentsInChildren<Rigidbody2D>(true))
			{
				body.isKinematic = value;
				if (value)
				{
					body.velocity = Vector2.zero;
					body.angularVelocity = 0.0f;
				}
			}
		}
	}

	/// <summary>The environment of the level, which picks the wheel-slip particles.</summary>
	public string EnvironmentType
	{
		get { return m_environmentType; }
		set
		{
			m_environmentType = value ?? string.Empty;
			CreateWheelSlipInstances();
		}
	}

	public bool IsFrontWheelGrounded
	{
		get { return m_isFrontWheelGrounded; }
	}

	public bool IsRearWheelGrounded
	{
		get { return m_isRearWheelGrounded; }
	}

	public bool AreWheelsGrounded
	{
		get { return m_isFrontWheelGrounded || m_isRearWheelGrounded; }
	}

	public bool AreShellsGrounded
	{
		get { return m_areShellsGrounded; }
	}

	/// <summary>The water box the truck is in: x its left edge, y its right edge, z its surface.</summary>
	private Vector3 WaterBounds
	{
		get
		{
			foreach (GroundDetector detector in m_detectors)
			{
				if (detector.IsInWater)
				{
					return detector.WaterBounds;
				}
			}
			return Vector3.zero;
		}
	}

	public Rigidbody2D RigidBodyNear
	{
		get { return m_bodyNear; }
	}

	public Rigidbody2D RigidBodyFar
	{
		get { return m_bodyFar; }
	}

	public Transform TransformNear
	{
		get { return m_bodyNear ? m_bodyNear.transform : transform; }
	}

	/// <summary>Moves the chassis' centre of mass from its built-in place.</summary>
	public Vector2 CentreOfMassOffset
	{
		get { return m_centreOfMassOffset; }
		set
		{
			m_centreOfMassOffset = value;
			if (m_bodyNear)
			{
				m_bodyNear.centerOfMass = m_centreOfMassBase + value;
			}
		}
	}

	/// <summary>Grip of the tyres on tarmac; the other surfaces scale it.</summary>
	public float WheelFriction
	{
		get { return m_wheelFriction; }
		set
		{
			m_wheelFriction = value;
			ApplyWheelFriction(m_frontWheel, m_frontWheelDetector);
			ApplyWheelFriction(m_rearWheel, m_rearWheelDetector);
		}
	}

	/// <summary>The spring frequency of both suspension springs.</summary>
	public float SuspensionStiffness
	{
		get { return m_suspensionStiffness; }
		set
		{
			m_suspensionStiffness = value;
			ApplySuspension();
		}
	}

	/// <summary>The damping ratio of both suspension springs.</summary>
	public float SuspensionDamping
	{
		get { return m_suspensionDamping; }
		set
		{
			m_suspensionDamping = value;
			ApplySuspension();
		}
	}

	public float WheelMass
	{
		get { return m_wheelMass; }
		set
		{
			m_wheelMass = value;
			foreach (Rigidbody2D wheel in Wheels)
			{
				wheel.mass = value;
			}
		}
	}

	private void ApplySuspension()
	{
		foreach (SpringJoint2D spring in new[] { m_frontSuspension, m_rearSuspension })
		{
			if (spring)
			{
				spring.frequency = m_suspensionStiffness;
				spring.dampingRatio = m_suspensionDamping;
			}
		}
	}

	#endregion
}
