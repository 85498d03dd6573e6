/*
 * Drives one level prop that can wait for a trucks trigger line, break into debris by impact force
 * or by a timer after contact, explode after a fuse, blow wind through area effectors, and play
 * collision or landing sounds. Awake picks particle variants by quality level, and Start caches
 * start poses, splits the children into master and debris, loads effect prefabs, and builds the
 * blast and wind objects. FixedUpdate then advances the fuse, blast and break state, and BreakProp
 * swaps the master for debris. External callers toggle rendering and physics, restore the prop
 * with ResetProp, and rescale forces per truck through UpdatePerTruckValues. The shared flags
 * m_broken and m_breakPrimed decide which renderers and rigidbodies EnableRendering and
 * EnablePhysics turn on.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropObject : MonoBehaviour
{
	/// <summary>
	/// None skips all wind setup in Start; Fan stretches the wind zone along the colliders x axis,
	/// Tornado along its y axis.
	/// </summary>
	public enum WindType
	{
		None,
		Fan,
		Tornado
	}

	/// <summary>
	/// Force breaks on a hard enough impact; Timer breaks a set time after the first contact.
	/// </summary>
	public enum BreakableMode
	{
		Force,
		Timer
	}

	/// <summary>
	/// Body whose rigidbody, position and rotation drive effects, debris placement and sounds;
	/// Start disables this component if it is unassigned.
	/// </summary>
	public Transform m_master;

	/// <summary>
	/// Each direct child is one debris piece and must carry a Rigidbody2D; this group is left out
	/// of the master scan in Start.
	/// </summary>
	public Transform m_debrisGroup;

	public float m_triggerDistance = -10f;

	/// <summary>
	/// Keeps the master rigidbody kinematic even after the trigger activates it.
	/// </summary>
	public bool m_static;

	/// <summary>
	/// Adds a trigger line and holds the master kinematic until a truck collider touches it.
	/// </summary>
	public bool m_waitForTrigger;

	public bool m_invertForOpponent;

	/// <summary>
	/// When true, touching the trigger line starts the fuse; FixedUpdate only reads this state on
	/// exploding props.
	/// </summary>
	public bool m_triggerPrimesExplosion = true;

	public float m_extendDeactivateRange;

	/// <summary>
	/// Added on top of m_extendDeactivateRange once the prop is broken, since debris can scatter
	/// further.
	/// </summary>
	public float m_extendDeactivateRangeWhenBroken;

	public SoundClipNames[] m_collisionSounds;

	public float m_collisionForce = 5f;

	public SoundClipNames[] m_landingSounds;

	/// <summary>
	/// Minimum dot product with world up for a hit to use the landing sounds instead of the
	/// collision sounds.
	/// </summary>
	public float m_landingThreshold = k_defaultLandingCollisionThreshold;

	public bool m_breakable;

	public BreakableMode m_breakableMode;

	public float m_breakForce = 10f;

	/// <summary>
	/// Seconds from first contact to breaking in Timer mode, multiplied by the per-truck timer
	/// scale.
	/// </summary>
	public float m_breakTimer = 0.5f;

	public string m_breakPrimedEffect = string.Empty;

	public string m_breakEffect = string.Empty;

	public bool m_explodes;

	public float m_fuseTimer = 2f;

	public string m_fuseEffect = string.Empty;

	public float m_blastRadius = 10f;

	public float m_blastForce = 10f;

	public float m_blastDuration = 0.1f;

	public EffectorForceMode2D m_blastFalloff = EffectorForceMode2D.InverseSquared;

	public string m_explosionEffect = string.Empty;

	/// <summary>
	/// Only takes effect for the Player side, where Start builds a death trigger of radius
	/// m_killRange.
	/// </summary>
	public bool m_explosionKillsPlayer;

	public float m_killRange = 1f;

	public SoundClipNames[] m_destructionSounds;

	public WindType m_windType;

	public float m_windForce = 1f;

	/// <summary>
	/// Length of the wind zone and of the particle travel; Fan uses it as width, Tornado as height.
	/// </summary>
	public float m_windDistance = 15f;

	public AreaEffector2D m_areaEffectorDefault;

	/// <summary>
	/// Any assigned value is replaced in Start by a clone of the default zone, which gets its own
	/// scaled force and collider mask.
	/// </summary>
	public AreaEffector2D m_areaEffectorTruck;

	public AreaEffector2D m_areaEffectorAntenna;

	public BoxCollider2D m_colliderDefault;

	public BoxCollider2D m_colliderTruck;

	public BoxCollider2D m_colliderAntenna;

	public Transform m_fanBlades;

	public ParticleSystem m_particlesWindRoot;

	public ParticleSystem m_particlesWindRings;

	public ParticleSystem m_particlesWindSquibs;

	public ParticleSystem m_particlesWindRootLow;

	public ParticleSystem m_particlesWindRingsLow;

	public ParticleSystem m_particlesWindSquibsLow;

	public AreaEffector2D m_areaEffectorSnow;

	public Collider2D m_colliderEffectorSnow;

	public Collider2D m_colliderSnow;

	public AudioSource m_audio;

	/// <summary>
	/// Fraction by which pitch may be randomly lowered in Start; 0.2 gives a factor between 0.8 and
	/// 1.
	/// </summary>
	[Range(0f, 1f)]
	public float m_audioPitchRange;

	[Range(0f, 1f)]
	public float m_audioVolumeRange;

	private Transform m_transform;

	private Transform[] m_allTransforms;

	/// <summary>
	/// Parallel to m_allTransforms and holds world-space values, so ResetProp can restore every
	/// captured transform by index.
	/// </summary>
	private Vector3[] m_startPositions;

	private Quaternion[] m_startRotations;

	private Rigidbody2D[] m_debrisRigidbodies;

	private Transform[] m_debrisTransforms;

	/// <summary>
	/// Debris start points in the masters local space, so the pieces appear where the master is
	/// when it breaks.
	/// </summary>
	private Vector3[] m_debrisPositions;

	private bool m_broken;

	private Rigidbody2D m_rigidbody;

	private CollisionDetector m_collisionDetector;

	private PointEffector2D m_pointEffector;

	private CircleCollider2D m_pointEffectorCollider;

	private CircleCollider2D m_deathTrigger;

	private EdgeCollider2D m_triggerCollider;

	private bool m_activated;

	private bool m_primed;

	private bool m_exploded;

	private ParticleSystem m_explosionEffectInstance;

	private ParticleSystem m_fuseEffectInstance;

	private Transform m_fuseEffectTransform;

	private bool m_breakPrimed;

	private ParticleSystem m_breakPrimedEffectInstance;

	private ParticleSystem m_breakEffectInstance;

	/// <summary>
	/// A value of -1 means no fuse is running; the countdown runs only after m_primed is set.
	/// </summary>
	private float m_fuseTime = -1f;

	private float m_explodeTime = -1f;

	/// <summary>
	/// Infinity means the break timer is not running, so decrementing it in FixedUpdate changes
	/// nothing.
	/// </summary>
	private float m_breakTime = float.PositiveInfinity;

	private bool m_snowSpeciality;

	private float m_snowDrag = 4f;

	private Truck.PlayerType m_playerType;

	/// <summary>
	/// Per-truck multipliers set by UpdatePerTruckValues; thresholds multiply the squared base
	/// force by the scale without squaring it.
	/// </summary>
	private float m_collisionForceScale = 1f;

	private float m_breakForceScale = 1f;

	private float m_breakTimerScale = 1f;

	private float m_blastForceScale = 1f;

	private float m_windForceScale = 1f;

	private bool m_lowPower;

	/// <summary>
	/// The antenna copy of a wind zone gets only this fraction of the truck force; wind 1 and scale
	/// 1 give 0.002.
	/// </summary>
	private const float k_antennaWindForceScale = 0.002f;

	private const float k_defaultLandingCollisionThreshold = 0.6f;

	/// <summary>
	/// Damps debris launch speed to 60 percent of the computed velocity.
	/// </summary>
	private const float k_debrisVelocityScale = 0.6f;

	private List<Rigidbody2D> m_masterRigidbodies = new List<Rigidbody2D>();

	private List<MeshRenderer> m_masterMeshRenderers = new List<MeshRenderer>();

	/// <summary>
	/// Renderers whose name contains "Primed"; they are hidden at start and shown only while a
	/// Timer break is counting down.
	/// </summary>
	private List<MeshRenderer> m_primedMeshRenderers = new List<MeshRenderer>();

	private List<MeshRenderer> m_debrisMeshRenderers = new List<MeshRenderer>();

	private List<PrefabLoader> m_masterPrefabLoaders = new List<PrefabLoader>();

	/// <summary>
	/// Last value passed to EnableRendering; BreakProp refreshes visuals only while it is true, so
	/// culled props stay hidden.
	/// </summary>
	private bool m_renderingEnabled = true;

	public Truck.PlayerType PlayerType
	{
		get
		{
			return m_playerType;
		}
		set
		{
			m_playerType = value;
		}
	}

	/// <summary>
	/// Example: a range of 5 and a broken extension of 10 give 5 before breaking and 15 after.
	/// </summary>
	public float ExtendDeactivateRange
	{
		get
		{
			return (!m_broken) ? m_extendDeactivateRange : (m_extendDeactivateRange + m_extendDeactivateRangeWhenBroken);
		}
	}

	private void Awake()
	{
		// Below quality level 1 the low particle set replaces the normal one and m_lowPower later
		// cuts ring emission; otherwise the low set is switched off.
		if (QualitySettings.GetQualityLevel() < 1)
		{
			if (m_particlesWindRoot)
			{
				m_particlesWindRoot.gameObject.SetActive(false);
			}
			m_particlesWindRoot = m_particlesWindRootLow;
			m_particlesWindRings = m_particlesWindRingsLow;
			m_particlesWindSquibs = m_particlesWindSquibsLow;
			m_lowPower = true;
		}
		else if (m_particlesWindRootLow)
		{
			m_particlesWindRootLow.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		if (!m_master)
		{
			Debug.LogWarning("[PropObject] Missing Master object on " + base.name);
			base.enabled = false;
			return;
		}
		// Without includeInactive only active objects are captured, and this runs before the
		// debris pieces are set active further down.
		m_allTransforms = GetComponentsInChildren<Transform>();
		m_startPositions = new Vector3[m_allTransforms.Length];
		m_startRotations = new Quaternion[m_allTransforms.Length];
		for (int i = 0; i < m_allTransforms.Length; i++)
		{
			m_startPositions[i] = m_allTransforms[i].position;
			m_startRotations[i] = m_allTransforms[i].rotation;
		}
		m_transform = base.transform;
		// Only direct children are scanned, and everything outside the debris group counts as the
		// intact master.
		for (int j = 0; j < m_transform.childCount; j++)
		{
			Transform child = m_transform.GetChild(j);
			if (child != m_debrisGroup)
			{
				Rigidbody2D component = child.GetComponent<Rigidbody2D>();
				if (component)
				{
					m_masterRigidbodies.Add(component);
				}
				MeshRenderer[] componentsInChildren = child.GetComponentsInChildren<MeshRenderer>();
				for (int k = 0; k < componentsInChildren.Length; k++)
				{
					// Primed renderers are hidden here and revealed later by EnableRendering once
					// m_breakPrimed is set.
					if (componentsInChildren[k].name.Contains("Primed"))
					{
						m_primedMeshRenderers.Add(componentsInChildren[k]);
						componentsInChildren[k].enabled = false;
					}
					else
					{
						m_masterMeshRenderers.Add(componentsInChildren[k]);
					}
				}
				PrefabLoader[] componentsInChildren2 = child.GetComponentsInChildren<PrefabLoader>();
				foreach (PrefabLoader item in componentsInChildren2)
				{
					m_masterPrefabLoaders.Add(item);
				}
			}
		}
		if (m_debrisGroup)
		{
			m_debrisRigidbodies = new Rigidbody2D[m_debrisGroup.childCount];
			m_debrisTransforms = new Transform[m_debrisGroup.childCount];
			m_debrisPositions = new Vector3[m_debrisGroup.childCount];
			for (int l = 0; l < m_debrisGroup.childCount; l++)
			{
				m_debrisTransforms[l] = m_debrisGroup.GetChild(l);
				// Stored relative to the master, so BreakProp and ResetProp can replay the layout
				// wherever the master has moved.
				m_debrisPositions[l] = m_master.InverseTransformPoint(m_debrisTransforms[l].position);
				m_debrisRigidbodies[l] = m_debrisTransforms[l].GetComponent<Rigidbody2D>();
				// Debris stays out of the physics simulation and out of view until BreakProp; the
				// objects are activated so that only the simulated and enabled flags need changing
				// later.
				m_debrisRigidbodies[l].simulated = false;
				MeshRenderer[] componentsInChildren3 = m_debrisTransforms[l].GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer item2 in componentsInChildren3)
				{
					m_debrisMeshRenderers.Add(item2);
					item2.enabled = false;
				}
				m_debrisTransforms[l].gameObject.SetActive(true);
			}
		}
		m_audio = GetComponent<AudioSource>();
		if (m_audio)
		{
			// The random factor only lowers the value; with range 0.3 and a random value of 0.5
			// the pitch is scaled by 0.85.
			m_audio.pitch *= 1f - UnityEngine.Random.value * m_audioPitchRange;
			m_audio.volume *= 1f - UnityEngine.Random.value * m_audioVolumeRange;
		}
		m_rigidbody = m_master.GetComponent<Rigidbody2D>();
		// Trigger-waiting and static props start kinematic so they do not fall or get pushed
		// before activation.
		if (m_rigidbody && (m_waitForTrigger || m_static))
		{
			m_rigidbody.isKinematic = true;
		}
		if (m_waitForTrigger)
		{
			m_triggerCollider = base.gameObject.AddComponent<EdgeCollider2D>();
		}
		if (m_triggerCollider)
		{
			m_triggerCollider.isTrigger = true;
			// Vector3.left times the distance is subtracted, so the line sits at x plus
			// m_triggerDistance and spans 500 units above and below the prop, converted into local
			// space for the collider.
			m_triggerCollider.points = new Vector2[2]
			{
				base.transform.InverseTransformPoint(base.transform.position - Vector3.left * m_triggerDistance - Vector3.up * -500f),
				base.transform.InverseTransformPoint(base.transform.position - Vector3.left * m_triggerDistance - Vector3.up * 500f)
			};
		}
		// The detector is created under exactly the conditions that make FixedUpdate read it on
		// the explode, break or sound paths.
		if (m_breakable || m_explodes || m_collisionSounds.Length > 0 || m_landingSounds.Length > 0)
		{
			m_collisionDetector = m_master.gameObject.AddComponent<CollisionDetector>();
		}
		if (m_breakable)
		{
			// If the path loads no GameObject the effect is skipped; each instance is hidden,
			// tagged and kept inactive until needed.
			GameObject breakPrimedPrefab = Resources.Load(m_breakPrimedEffect, typeof(GameObject)) as GameObject;
			if (breakPrimedPrefab)
			{
				GameObject breakPrimedInstance = UnityEngine.Object.Instantiate(breakPrimedPrefab, m_master.position, m_master.rotation);
				breakPrimedInstance.tag = "LevelAsset";
				breakPrimedInstance.hideFlags = HideFlags.HideInHierarchy;
				m_breakPrimedEffectInstance = breakPrimedInstance.GetComponent<ParticleSystem>();
				breakPrimedInstance.SetActive(false);
			}
			GameObject breakPrefab = Resources.Load(m_breakEffect, typeof(GameObject)) as GameObject;
			if (breakPrefab)
			{
				GameObject breakInstance = UnityEngine.Object.Instantiate(breakPrefab, m_master.position, m_master.rotation);
				breakInstance.tag = "LevelAsset";
				breakInstance.hideFlags = HideFlags.HideInHierarchy;
				m_breakEffectInstance = breakInstance.GetComponent<ParticleSystem>();
				breakInstance.SetActive(false);
			}
		}
		// Opponent props never use the snow effector collider.
		if (m_playerType == Truck.PlayerType.Opponent && m_colliderEffectorSnow)
		{
			m_colliderEffectorSnow.enabled = false;
		}
		if (m_explodes)
		{
			string sideName = m_playerType.ToString();
			// The blast is a child trigger circle with a point effector, both disabled until
			// FixedUpdate opens the blast window.
			GameObject pointEffectorObject = new GameObject("PointEffector");
			pointEffectorObject.transform.parent = base.transform;
			pointEffectorObject.transform.localPosition = Vector3.zero;
			pointEffectorObject.layer = LayerMask.NameToLayer(sideName + " Only");
			m_pointEffectorCollider = pointEffectorObject.AddComponent<CircleCollider2D>();
			m_pointEffectorCollider.isTrigger = true;
			m_pointEffectorCollider.usedByEffector = true;
			m_pointEffectorCollider.radius = m_blastRadius;
			m_pointEffectorCollider.enabled = false;
			m_pointEffector = pointEffectorObject.AddComponent<PointEffector2D>();
			m_pointEffector.useColliderMask = true;
			// The blast pushes only the colliders on this sides Only, Near and Far layers plus the
			// Debris layer.
			m_pointEffector.colliderMask = LayerMask.GetMask(sideName + " Only", sideName + " Near", sideName + " Far", "Debris");
			m_pointEffector.forceMagnitude = m_blastForce * m_blastForceScale;
			m_pointEffector.forceSource = EffectorSelection2D.Rigidbody;
			m_pointEffector.forceTarget = EffectorSelection2D.Collider;
			m_pointEffector.forceMode = EffectorForceMode2D.InverseSquared;
			m_pointEffector.enabled = false;
			if (m_explosionKillsPlayer && m_playerType == Truck.PlayerType.Player)
			{
				GameObject deathTriggerObject = new GameObject("DeathTrigger");
				deathTriggerObject.transform.parent = base.transform;
				deathTriggerObject.layer = LayerMask.NameToLayer(sideName + " Only");
				deathTriggerObject.tag = "ExplosionDeathTrigger";
				m_deathTrigger = deathTriggerObject.AddComponent<CircleCollider2D>();
				m_deathTrigger.isTrigger = true;
				m_deathTrigger.radius = m_killRange;
				m_deathTrigger.enabled = false;
			}
			GameObject explosionPrefab = Resources.Load(m_explosionEffect, typeof(GameObject)) as GameObject;
			if (explosionPrefab)
			{
				GameObject explosionInstance = UnityEngine.Object.Instantiate(explosionPrefab, m_master.position, Quaternion.identity);
				explosionInstance.tag = "LevelAsset";
				explosionInstance.hideFlags = HideFlags.HideInHierarchy;
				m_explosionEffectInstance = explosionInstance.GetComponent<ParticleSystem>();
				explosionInstance.SetActive(false);
			}
			GameObject fusePrefab = Resources.Load(m_fuseEffect, typeof(GameObject)) as GameObject;
			if (fusePrefab)
			{
				GameObject fuseInstance = UnityEngine.Object.Instantiate(fusePrefab, m_master.position, Quaternion.identity);
				fuseInstance.tag = "LevelAsset";
				fuseInstance.hideFlags = HideFlags.HideInHierarchy;
				m_fuseEffectInstance = fuseInstance.GetComponent<ParticleSystem>();
				m_fuseEffectTransform = m_fuseEffectInstance.transform;
				// Unlike the other effects the fuse instance stays active but is stopped and
				// cleared, and FixedUpdate restarts it while the fuse burns.
				m_fuseEffectInstance.Stop(true);
				m_fuseEffectInstance.Clear(true);
			}
		}
		if (m_windType != 0)
		{
			if (m_areaEffectorDefault)
			{
				// The default zone always keeps the unscaled wind force; only the truck and
				// antenna copies use the per-truck scale.
				m_areaEffectorDefault.forceMagnitude = m_windForce;
				m_colliderDefault = m_areaEffectorDefault.GetComponent<BoxCollider2D>();
				if (m_colliderDefault)
				{
					if (m_windType == WindType.Fan)
					{
						// Fan example: distance 15 gives width 15 and offset -7.5, so the zone
						// spans from the collider origin 15 units toward local -x.
						m_colliderDefault.size = new Vector2(m_windDistance, m_colliderDefault.size.y);
						m_colliderDefault.offset = new Vector2((0f - m_windDistance) * 0.5f, m_colliderDefault.offset.y);
					}
					else if (m_windType == WindType.Tornado)
					{
						// Tornado example: distance 15 gives height 19 and offset 7.5, so the zone
						// spans from 2 below to 17 above the origin; the height is never below 4.
						m_colliderDefault.size = new Vector2(m_colliderDefault.size.x, Mathf.Max(m_windDistance + 4f, 4f));
						m_colliderDefault.offset = new Vector2(m_colliderDefault.offset.x, m_windDistance * 0.5f);
					}
				}
				// Both clones are made after the resize, so they copy the sized collider; they are
				// then parented beside the original.
				GameObject truckWindZone = UnityEngine.Object.Instantiate(m_areaEffectorDefault.gameObject, m_areaEffectorDefault.transform.position, m_areaEffectorDefault.transform.rotation);
				GameObject antennaWindZone = UnityEngine.Object.Instantiate(m_areaEffectorDefault.gameObject, m_areaEffectorDefault.transform.position, m_areaEffectorDefault.transform.rotation);
				Transform truckWindZoneTransform = truckWindZone.transform;
				Transform parent = m_areaEffectorDefault.transform.parent;
				antennaWindZone.transform.parent = parent;
				truckWindZoneTransform.parent = parent;
				m_areaEffectorTruck = truckWindZone.GetComponent<AreaEffector2D>();
				m_areaEffectorAntenna = antennaWindZone.GetComponent<AreaEffector2D>();
				m_colliderTruck = truckWindZone.GetComponent<BoxCollider2D>();
				m_colliderAntenna = antennaWindZone.GetComponent<BoxCollider2D>();
				if (m_areaEffectorTruck)
				{
					m_areaEffectorTruck.forceMagnitude = m_windForce * m_windForceScale;
				}
				if (m_areaEffectorAntenna)
				{
					m_areaEffectorAntenna.forceMagnitude = m_windForce * m_windForceScale * k_antennaWindForceScale;
				}
			}
			if (m_windType != 0 && m_particlesWindRoot)
			{
				// Tornado particles travel 4 units further to match the extra height added to the
				// tornado zone.
				float extraDistance = ((m_windType != WindType.Fan) ? 4f : 0f);
				if (m_particlesWindRings)
				{
					float windSpeed = ((m_windType != WindType.Fan) ? (2.5f * m_windForce) : (20f * m_windForce));
					// Fan example: force 1 gives 20, clamped to 10; tornado force 1 gives 2.5,
					// raised to 5.
					float ringSpeed = Mathf.Clamp(windSpeed, 5f, 10f);
					ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = m_particlesWindRings.velocityOverLifetime;
					ParticleSystem.MinMaxCurve y = velocityOverLifetime.y;
					y.constantMin = ringSpeed - 1f;
					y.constantMax = ringSpeed + 1f;
					velocityOverLifetime.y = y;
					ParticleSystem.MainModule main = m_particlesWindRings.main;
					// Lifetime is distance over speed, so rings travel about the zone length; a
					// fan at 15 lives 1.5 s and a tornado at 15 lives 19/5 = 3.8 s.
					main.startLifetimeMultiplier = (m_windDistance + extraDistance) / ringSpeed;
					ParticleSystem.EmissionModule emission = m_particlesWindRings.emission;
					// Ring count grows with ring speed; in low-power mode a speed of 10 emits 6
					// per second.
					emission.rateOverTimeMultiplier = ((!m_lowPower) ? ringSpeed : (ringSpeed * 0.6f));
				}
				if (m_particlesWindSquibs)
				{
					ParticleSystem.MainModule squibsMain = m_particlesWindSquibs.main;
					squibsMain.startSpeedMultiplier = m_windDistance + extraDistance;
				}
				m_particlesWindRoot.Play(true);
			}
		}
		// Runs after all colliders and wind clones exist so that every one of them gets the right
		// side layers and masks.
		SetCollisionLayers();
		m_exploded = false;
		m_fuseTime = -1f;
	}

	private void OnTriggerStay2D(Collider2D otherCollider)
	{
		// Repeating the check every physics step while overlapping is harmless because the enter
		// handler returns once nothing is left to do.
		OnTriggerEnter2D(otherCollider);
	}

	private void OnTriggerEnter2D(Collider2D otherCollider)
	{
		// Returns once activation and priming are both done or not wanted, and for any collider
		// not tagged "TruckCollider".
		if (((!m_waitForTrigger || m_activated) && (!m_triggerPrimesExplosion || m_primed)) || !otherCollider.CompareTag("TruckCollider"))
		{
			return;
		}
		if (m_waitForTrigger)
		{
			if (m_rigidbody)
			{
				// A non-static prop becomes dynamic on activation, while a static one stays
				// kinematic.
				m_rigidbody.isKinematic = m_static;
			}
			m_activated = true;
		}
		if (m_triggerPrimesExplosion)
		{
			m_fuseTime = m_fuseTimer;
			m_primed = true;
		}
	}

	private void FixedUpdate()
	{
		if (m_explodes)
		{
			// Any contact reported by the detector also lights the fuse, even without the trigger
			// line.
			if (!m_primed && m_collisionDetector.Contact)
			{
				m_primed = true;
				m_fuseTime = m_fuseTimer;
			}
			if (m_primed)
			{
				if (!m_exploded)
				{
					if (m_fuseTime > 0f)
					{
						// Time.deltaTime inside FixedUpdate is the fixed step, so the fuse burns
						// in physics time.
						m_fuseTime -= Time.deltaTime;
						if (m_fuseEffectInstance)
						{
							m_fuseEffectTransform.position = m_master.position;
							m_fuseEffectTransform.rotation = m_master.rotation;
							if (!m_fuseEffectInstance.isPlaying)
							{
								m_fuseEffectInstance.Clear(true);
								m_fuseEffectInstance.Play(true);
							}
						}
					}
					else
					{
						// Fuse has run out: the fuse effect stops and the explosion effect, sound,
						// blast objects and debris all fire at the masters current position in
						// this one step.
						if (m_fuseEffectInstance)
						{
							m_fuseEffectTransform.position = m_master.position;
							m_fuseEffectTransform.rotation = m_master.rotation;
							m_fuseEffectInstance.Stop(true);
							m_fuseEffectInstance.Clear(true);
						}
						if (m_explosionEffectInstance && !m_explosionEffectInstance.isPlaying)
						{
							m_explosionEffectInstance.gameObject.SetActive(true);
							m_explosionEffectInstance.transform.position = m_master.position;
							m_explosionEffectInstance.Clear(true);
							m_explosionEffectInstance.Play(true);
						}
						if (m_audio && !m_audio.isPlaying)
						{
							m_audio.Play();
						}
						if (m_pointEffector)
						{
							m_pointEffector.transform.position = m_master.position;
						}
						if (m_deathTrigger)
						{
							m_deathTrigger.transform.position = m_master.position;
						}
						BreakProp(Vector2.zero, 0f);
						EventRouter.Global.RouteEvent(FeedbackEventCode.PipeExplode);
						// Opens the blast window that the next branch counts down.
						m_explodeTime = m_blastDuration;
						m_exploded = true;
					}
				}
				else if (m_explodeTime > 0f)
				{
					// The blast objects switch on during the first step after detonation and off
					// on the step that takes the timer to zero; 0.1 s at 0.02 s steps keeps them
					// on for about four or five steps.
					m_explodeTime -= Time.deltaTime;
					if (m_pointEffector)
					{
						m_pointEffector.enabled = m_explodeTime > 0f;
					}
					if (m_pointEffectorCollider)
					{
						m_pointEffectorCollider.enabled = m_explodeTime > 0f;
					}
					if (m_deathTrigger)
					{
						m_deathTrigger.enabled = m_explodeTime > 0f;
					}
				}
			}
		}
		else if (m_breakable && !m_broken)
		{
			if (m_breakableMode == BreakableMode.Force)
			{
				// The scale is not squared: break force 10 with scale 4 gives a threshold of 400,
				// which is an effective break force of 20.
				if (m_collisionDetector.ImpactForceSquared > m_breakForce * m_breakForce * m_breakForceScale)
				{
					BreakProp(m_collisionDetector.ImpactNormal, m_collisionDetector.ImpactForceSquared);
				}
			}
			else if (m_breakTimerScale >= 0f)
			{
				if (m_breakTime > 0f)
				{
					m_breakTime -= Time.deltaTime;
				}
				if (!m_breakPrimed && m_collisionDetector.Contact)
				{
					m_breakPrimed = true;
					// Default example: 0.5 s times scale 1 breaks 0.5 s after contact; a scale of
					// 0 breaks on the same step.
					m_breakTime = m_breakTimer * m_breakTimerScale;
					// Called with true so that the master renderers give way to the Primed
					// renderers now that m_breakPrimed is set.
					EnableRendering(true);
					if (m_breakPrimedEffectInstance && !m_breakPrimedEffectInstance.isPlaying)
					{
						m_breakPrimedEffectInstance.gameObject.SetActive(true);
						m_breakPrimedEffectInstance.transform.position = m_master.position;
						m_breakPrimedEffectInstance.Clear(true);
						m_breakPrimedEffectInstance.Play(true);
					}
				}
				if (m_breakPrimed && m_breakTime <= 0f)
				{
					// Resetting to infinity keeps the countdown from running again after the
					// break.
					m_breakTime = float.PositiveInfinity;
					BreakProp(Vector2.zero, 0f);
				}
			}
		}
		if (m_windType == WindType.Fan && !m_exploded && m_fanBlades)
		{
			// Force 1 spins at 500 degrees per second and force 3 at 1000, about the local x axis;
			// spinning stops once the prop explodes.
			float spinScale = (m_windForce - 1f) * 0.5f + 1f;
			m_fanBlades.Rotate(Vector3.right, Time.deltaTime * spinScale * 500f);
		}
		// Impact sounds play only for an intact prop in contact whose squared impact force beats
		// the scaled threshold, using the same unsquared-scale rule as breaking.
		if (m_collisionDetector == null || !m_collisionDetector.Contact || m_exploded || m_broken || !(m_collisionDetector.ImpactForceSquared > m_collisionForce * m_collisionForce * m_collisionForceScale))
		{
			return;
		}
		GameCamera gameCamera = Game.GameCamera;
		if (gameCamera.IsSeenByCamera(m_collisionDetector.ImpactPosition))
		{
			Vector3 colliderPosition = m_collisionDetector.ColliderPosition;
			Vector3 position = base.transform.position;
			Vector3 toCollider = colliderPosition - position;
			Vector3 directionToCollider = Vector3.Normalize(toCollider);
			// The dot product is the cosine of the angle between world up and the direction to
			// ColliderPosition; the default 0.6 accepts about 53 degrees either side of straight
			// up.
			float upDot = Vector3.Dot(Vector3.up, directionToCollider);
			SoundClipNames[] soundChoices = m_collisionSounds;
			if (m_landingSounds.Length > 0 && upDot >= m_landingThreshold)
			{
				soundChoices = m_landingSounds;
			}
			if (soundChoices.Length > 0)
			{
				// The integer Random.Range excludes its upper bound, so any index is valid.
				int soundIndex = UnityEngine.Random.Range(0, soundChoices.Length);
				SoundClipNames soundClipName = soundChoices[soundIndex];
				EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
			}
		}
	}

	public void EnableRendering(bool enable)
	{
		if (m_masterMeshRenderers != null)
		{
			for (int i = 0; i < m_masterMeshRenderers.Count; i++)
			{
				// Each renderer group follows the shared flags: master only while intact and not
				// primed, Primed only while primed and intact, debris only once broken.
				m_masterMeshRenderers[i].enabled = enable && !m_broken && !m_breakPrimed;
			}
		}
		if (m_primedMeshRenderers != null)
		{
			for (int j = 0; j < m_primedMeshRenderers.Count; j++)
			{
				m_primedMeshRenderers[j].enabled = enable && !m_broken && m_breakPrimed;
			}
		}
		if (m_masterPrefabLoaders != null)
		{
			for (int k = 0; k < m_masterPrefabLoaders.Count; k++)
			{
				// Loaders that have not finished loading are skipped, because they have no
				// PrefabHolder to toggle yet.
				if (!m_masterPrefabLoaders[k].Loaded)
				{
					continue;
				}
				bool showMaster = enable && !m_broken;
				if (m_masterPrefabLoaders[k].PrefabHolder.activeSelf != showMaster)
				{
					m_masterPrefabLoaders[k].PrefabHolder.SetActive(showMaster);
				}
			}
		}
		if (m_debrisMeshRenderers != null)
		{
			for (int l = 0; l < m_debrisMeshRenderers.Count; l++)
			{
				m_debrisMeshRenderers[l].enabled = enable && m_broken;
			}
		}
		if (m_particlesWindRoot && m_particlesWindRoot.gameObject.activeSelf != enable)
		{
			m_particlesWindRoot.gameObject.SetActive(enable);
		}
		m_renderingEnabled = enable;
	}

	public void EnablePhysics(bool enable, bool zeroVelocities = false)
	{
		if (m_masterRigidbodies != null)
		{
			for (int i = 0; i < m_masterRigidbodies.Count; i++)
			{
				// Master bodies simulate only while intact and debris only once broken; a body
				// that starts simulating, or any body when zeroVelocities is set, loses its old
				// velocity.
				bool simulateMaster = enable && !m_broken;
				bool wasSimulated = m_masterRigidbodies[i].simulated;
				m_masterRigidbodies[i].simulated = simulateMaster;
				if (simulateMaster && (!wasSimulated || zeroVelocities))
				{
					m_masterRigidbodies[i].velocity = Vector2.zero;
					m_masterRigidbodies[i].angularVelocity = 0f;
				}
			}
		}
		if (m_debrisRigidbodies != null)
		{
			for (int j = 0; j < m_debrisRigidbodies.Length; j++)
			{
				bool simulateDebris = enable && m_broken;
				bool debrisWasSimulated = m_debrisRigidbodies[j].simulated;
				m_debrisRigidbodies[j].simulated = simulateDebris;
				if (simulateDebris && (!debrisWasSimulated || zeroVelocities))
				{
					m_debrisRigidbodies[j].velocity = Vector2.zero;
					m_debrisRigidbodies[j].angularVelocity = 0f;
				}
			}
		}
		if (m_triggerCollider && m_triggerCollider.enabled != enable)
		{
			m_triggerCollider.enabled = enable;
		}
		if (m_collisionDetector && m_collisionDetector.enabled != enable)
		{
			m_collisionDetector.enabled = enable;
		}
		if (m_colliderDefault && m_colliderDefault.enabled != enable)
		{
			m_colliderDefault.enabled = enable;
		}
		if (m_colliderTruck && m_colliderTruck.enabled != enable)
		{
			m_colliderTruck.enabled = enable;
		}
		if (m_colliderAntenna && m_colliderAntenna.enabled != enable)
		{
			m_colliderAntenna.enabled = enable;
		}
		if (m_colliderEffectorSnow && m_colliderEffectorSnow.enabled != enable)
		{
			// Even with physics enabled, the snow effector collider stays off for broken props and
			// opponent props.
			m_colliderEffectorSnow.enabled = enable && !m_broken && m_playerType != Truck.PlayerType.Opponent;
		}
		if (m_colliderSnow && m_colliderSnow.enabled != enable)
		{
			// The plain snow collider follows the per-truck snow speciality stored by
			// UpdatePerTruckValues.
			m_colliderSnow.enabled = enable && m_snowSpeciality;
		}
	}

	private void BreakProp(Vector2 impactNormal, float impactForceSquared)
	{
		// Must be set before the rendering and physics refresh so that those calls switch from the
		// master to the debris.
		m_broken = true;
		if (m_renderingEnabled)
		{
			EnableRendering(true);
		}
		// Runs before the debris velocities are assigned, because enabling debris simulation
		// zeroes their velocity.
		EnablePhysics(true);
		if (m_debrisTransforms != null)
		{
			float impactForce = ((!(impactForceSquared > 0f)) ? 0f : Mathf.Sqrt(impactForceSquared));
			for (int i = 0; i < m_debrisTransforms.Length; i++)
			{
				if (!(m_debrisTransforms[i] == null))
				{
					m_debrisTransforms[i].position = m_master.TransformPoint(m_debrisPositions[i]);
					if (!(m_debrisRigidbodies[i] == null))
					{
						Vector2 debrisVelocity = ((!(m_rigidbody != null)) ? Vector2.zero : m_rigidbody.velocity);
						// Example: master velocity (2,0), normal (0,1), squared force 100 gives
						// force 10; a random value of 0.5 adds 7.5 up, and scaling by 0.6 gives
						// (1.2,4.5).
						debrisVelocity += impactNormal * Mathf.Lerp(impactForce * 0.5f, impactForce, UnityEngine.Random.value);
						m_debrisRigidbodies[i].velocity = debrisVelocity * k_debrisVelocityScale;
						m_debrisRigidbodies[i].angularVelocity = UnityEngine.Random.Range(-180f, 180f);
					}
				}
			}
		}
		if (m_colliderEffectorSnow)
		{
			m_colliderEffectorSnow.enabled = false;
		}
		if (m_breakEffectInstance && !m_breakEffectInstance.isPlaying)
		{
			m_breakEffectInstance.gameObject.SetActive(true);
			m_breakEffectInstance.transform.position = m_master.position;
			m_breakEffectInstance.Clear(true);
			m_breakEffectInstance.Play(true);
		}
		if (m_explodes)
		{
			m_primed = true;
			m_fuseTime = 0f;
		}
		if (m_destructionSounds.Length <= 0)
		{
			return;
		}
		GameCamera gameCamera = Game.GameCamera;
		// The destruction sound is routed only when the master is on screen.
		if (gameCamera.IsSeenByCamera(m_master.transform.position))
		{
			int soundIndex = UnityEngine.Random.Range(0, m_destructionSounds.Length);
			SoundClipNames soundClipName = m_destructionSounds[soundIndex];
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
		}
	}

	public void ResetProp()
	{
		if (m_allTransforms != null)
		{
			for (int i = 0; i < m_allTransforms.Length; i++)
			{
				// Transforms are restored first so that the master is back in place before the
				// debris is repositioned relative to it.
				m_allTransforms[i].position = m_startPositions[i];
				m_allTransforms[i].rotation = m_startRotations[i];
			}
		}
		if (m_rigidbody)
		{
			m_rigidbody.velocity = Vector2.zero;
			m_rigidbody.angularVelocity = 0f;
			// Only props that started kinematic are made kinematic again; others keep their
			// current setting.
			if (m_waitForTrigger || m_static)
			{
				m_rigidbody.isKinematic = true;
			}
		}
		if (m_pointEffector)
		{
			m_pointEffector.enabled = false;
		}
		if (m_deathTrigger)
		{
			m_deathTrigger.enabled = false;
		}
		if (m_explosionEffectInstance)
		{
			m_explosionEffectInstance.gameObject.SetActive(false);
		}
		if (m_breakEffectInstance)
		{
			m_breakEffectInstance.gameObject.SetActive(false);
		}
		if (m_breakPrimedEffectInstance)
		{
			m_breakPrimedEffectInstance.gameObject.SetActive(false);
		}
		if (m_debrisTransforms != null)
		{
			for (int j = 0; j < m_debrisTransforms.Length; j++)
			{
				if (!(m_debrisTransforms[j] == null))
				{
					m_debrisTransforms[j].position = m_master.TransformPoint(m_debrisPositions[j]);
				}
			}
		}
		m_activated = false;
		m_primed = false;
		m_exploded = false;
		m_broken = false;
		m_fuseTime = -1f;
		m_breakPrimed = false;
		m_breakTime = float.PositiveInfinity;
		// Clearing the stale contact stops the next FixedUpdate from instantly re-priming the fuse
		// or the break timer.
		if (m_collisionDetector != null)
		{
			m_collisionDetector.Contact = false;
		}
		EnableRendering(true);
		// zeroVelocities clears motion on bodies that were already simulating as well.
		EnablePhysics(true, true);
	}

	/// <summary>
	/// Stores the per-truck scales read by FixedUpdate thresholds and pushes them into any
	/// effectors that already exist; snowDragScale is applied at once and not kept.
	/// </summary>
	public void UpdatePerTruckValues(float blastForceScale, float windForceScale, float breakForceScale, float collisionForceScale, float breakTimerScale, float snowDragScale, bool snowSpeciality)
	{
		m_collisionForceScale = collisionForceScale;
		m_breakForceScale = breakForceScale;
		m_blastForceScale = blastForceScale;
		m_windForceScale = windForceScale;
		m_breakTimerScale = breakTimerScale;
		if (m_pointEffector)
		{
			m_pointEffector.forceMagnitude = m_blastForce * m_blastForceScale;
		}
		if (m_areaEffectorDefault)
		{
			m_areaEffectorDefault.forceMagnitude = m_windForce;
		}
		if (m_areaEffectorTruck)
		{
			m_areaEffectorTruck.forceMagnitude = m_windForce * m_windForceScale;
		}
		if (m_areaEffectorAntenna)
		{
			m_areaEffectorAntenna.forceMagnitude = m_windForce * m_windForceScale * k_antennaWindForceScale;
		}
		if (m_areaEffectorSnow)
		{
			// Snow drag is 4 times the scale for both linear and angular drag; a scale of 0.5
			// gives 2.
			float angularDrag = (m_areaEffectorSnow.drag = m_snowDrag * snowDragScale);
			m_areaEffectorSnow.angularDrag = angularDrag;
		}
		// Opponent props never get the snow speciality, whatever the caller passes.
		if (m_playerType == Truck.PlayerType.Opponent)
		{
			snowSpeciality = false;
		}
		if (m_colliderSnow)
		{
			m_colliderSnow.enabled = snowSpeciality;
		}
		m_snowSpeciality = snowSpeciality;
	}

	public void SetCollisionLayers()
	{
		// When the player type is not enum value zero, layers containing "Player" are renamed to
		// "Opponent", and when it is zero the other way round, for example "Player Near" to
		// "Opponent Near".
		string fromSide = ((m_playerType != 0) ? "Player" : "Opponent");
		string toSide = ((m_playerType != 0) ? "Opponent" : "Player");
		// Passing true includes colliders on inactive objects, such as disabled blast or trigger
		// objects.
		Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
		if (colliders != null)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				if (LayerMask.LayerToName(colliders[i].gameObject.layer).Contains(fromSide))
				{
					colliders[i].gameObject.layer = LayerMask.NameToLayer(LayerMask.LayerToName(colliders[i].gameObject.layer).Replace(fromSide, toSide));
				}
			}
		}
		if (m_areaEffectorDefault)
		{
			// Each wind zone reaches one layer group of the target side: the default zone the Only
			// layer, the truck copy the Near and Far layers, and the antenna copy the side antenna
			// layer.
			m_areaEffectorDefault.colliderMask = 1 << LayerMask.NameToLayer(toSide + " Only");
		}
		if (m_areaEffectorTruck)
		{
			m_areaEffectorTruck.colliderMask = (1 << LayerMask.NameToLayer(toSide + " Near")) | (1 << LayerMask.NameToLayer(toSide + " Far"));
		}
		if (m_areaEffectorAntenna)
		{
			m_areaEffectorAntenna.colliderMask = 1 << LayerMask.NameToLayer("Antenna " + toSide);
		}
	}
}
