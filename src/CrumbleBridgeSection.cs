/*
 * Moves a bridge section through intact, primed, crumbled and disabled stages. A "TruckCollider"
 * contact primes it and starts a countdown of m_crumbleDelay times a per-truck scale set by
 * UpdateTruckName. Update then jiggles the broken mesh and plays particles; when the countdown
 * expires it makes the body dynamic and routes a crumble audio event. After a timer runs out or
 * the section falls far enough, it hides itself, stops simulating and disables the component until
 * ResetCrumbleBridge restores it. EnableRendering and EnablePhysics read the stage flags, so those
 * flags must be set before either is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrumbleBridgeSection : MonoBehaviour
{
	public bool Primed
	{
		get
		{
			return this.m_primed;
		}
		set
		{
			this.m_primed = value;
		}
	}

	public bool Crumbled
	{
		get
		{
			return this.m_crumbled;
		}
		set
		{
			this.m_crumbled = value;
		}
	}

	public bool Disabled
	{
		get
		{
			return this.m_disabled;
		}
		set
		{
			this.m_disabled = value;
		}
	}

	private void Awake()
	{
		this.m_transform = base.GetComponent<Transform>();
		this.m_rigidbody = base.GetComponent<Rigidbody2D>();
		this.m_collider = base.GetComponent<Collider2D>();
		this.m_mainCamera = Camera.main;
		if (this.m_rigidbody)
		{
			this.m_rigidbody.isKinematic = true;
			this.m_collider.enabled = true;
			this.m_masterMeshRenderer = this.m_masterMesh.GetComponent<MeshRenderer>();
			this.m_brokenMeshRenderer = this.m_brokenMesh.GetComponent<MeshRenderer>();
			this.m_brokenMesh.gameObject.SetActive(true);
			// Quality level 0 counts as low quality. In that case no particle instance is created
			// and any AudioSource is disabled, and every later particle call checks m_lowQuality
			// and for a null instance.
			if (QualitySettings.GetQualityLevel() < 1)
			{
				this.m_lowQuality = true;
			}
			if (!this.m_lowQuality)
			{
				GameObject particlesPrefab = Resources.Load(this.m_crumbleParticles, typeof(GameObject)) as GameObject;
				if (particlesPrefab)
				{
					GameObject particlesInstance = UnityEngine.Object.Instantiate<GameObject>(particlesPrefab, base.transform.position, base.transform.rotation);
					particlesInstance.transform.parent = base.transform;
					this.m_crumbleParticlesInstance = particlesInstance.GetComponent<ParticleSystem>();
					particlesInstance.SetActive(false);
				}
			}
			else
			{
				AudioSource audioSource = base.GetComponent<AudioSource>();
				if (audioSource)
				{
					audioSource.enabled = false;
				}
			}
			// This is the baseline for measuring how far the crumbled section has fallen.
			this.m_startY = this.m_transform.position.y;
		}
		else
		{
			UnityEngine.Debug.Log("Disabling CrumbleBridgeSection because no Rigidbody2D was found");
			base.enabled = false;
		}
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		this.OnCollisionEnter2D(collision);
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// The crumbled and primed checks let only the first qualifying contact count, so repeated
		// stay callbacks do nothing. m_primed is set before EnableRendering so the broken mesh
		// replaces the intact one. For example, a delay of 2 with a scale of 0.5 gives a 1 second
		// countdown.
		if (!this.m_crumbled && !this.m_primed && collision.collider.CompareTag("TruckCollider"))
		{
			this.m_time = Mathf.Max(this.m_crumbleDelay * this.m_crumbleDelayScale, 0f);
			this.m_primed = true;
			this.EnableRendering(true);
		}
	}

	private void Update()
	{
		if (this.m_primed)
		{
			// The curve is sampled at (world x plus time) times frequency, so sections at
			// different x jiggle out of phase. The default curve is flat at zero and gives no
			// rotation.
			float jiggleAngle = this.m_jiggleCurve.Evaluate((this.m_brokenMesh.transform.position.x + Time.time) * this.m_jiggleFrequency) * this.m_jiggleAmplitude;
			this.m_brokenMesh.transform.localEulerAngles = new Vector3(0f, 0f, jiggleAngle);
		}
		else
		{
			this.m_brokenMesh.transform.localRotation = Quaternion.identity;
		}
		// The else-if chain runs at most one stage per frame: countdown, crumble, fall timer, then
		// disable.
		if (this.m_time > 0f && this.m_primed)
		{
			if (!this.m_lowQuality && this.m_crumbleParticlesInstance != null && !this.m_crumbleParticlesInstance.isPlaying)
			{
				this.m_crumbleParticlesInstance.gameObject.SetActive(true);
				this.m_crumbleParticlesInstance.Play(true);
			}
			this.m_time -= Time.deltaTime;
		}
		else if (this.m_time <= 0f && this.m_primed && !this.m_crumbled)
		{
			this.m_primed = false;
			this.m_crumbled = true;
			if (this.m_mainCamera != null)
			{
				EventRouter.Global.RouteEvent(AudioEventCode.BridgeCrumble, (this.m_transform.position - this.m_mainCamera.transform.position).sqrMagnitude);
			}
			this.EnablePhysics(true, false);
			this.m_crumbledTime = this.m_crumbledTimer;
		}
		else if (this.m_crumbledTime > 0f && this.m_crumbled)
		{
			// Falling more than m_disableThreshold below m_startY ends the timer early, so the
			// next frame disables the section.
			if (this.m_startY - this.m_transform.position.y > this.m_disableThreshold)
			{
				this.m_crumbledTime = -1f;
			}
			else
			{
				this.m_crumbledTime -= Time.deltaTime;
			}
		}
		else if (this.m_crumbledTime <= 0f && this.m_crumbled && !this.m_disabled)
		{
			this.m_crumbledTime = -1f;
			this.m_rigidbody.isKinematic = true;
			this.m_disabled = true;
			this.EnableRendering(false);
			this.EnablePhysics(false, false);
			if (!this.m_lowQuality && this.m_crumbleParticlesInstance != null)
			{
				this.m_crumbleParticlesInstance.Stop(true);
				this.m_crumbleParticlesInstance.gameObject.SetActive(false);
			}
			base.enabled = false;
		}
	}

	public void EnableRendering(bool enable)
	{
		// The master mesh shows only while intact, the broken mesh shows while primed or crumbled,
		// and neither shows once disabled or when enable is false.
		this.m_masterMeshRenderer.enabled = (enable && !this.m_primed && !this.m_crumbled && !this.m_disabled);
		this.m_brokenMeshRenderer.enabled = (enable && (this.m_primed || this.m_crumbled) && !this.m_disabled);
	}

	public void EnablePhysics(bool enable, bool zeroVelocities = false)
	{
		bool simulate = enable && !this.m_disabled;
		bool wasSimulated = this.m_rigidbody.simulated;
		// The body stays kinematic until crumbled. Velocities are cleared when simulation switches
		// on from off, or when zeroVelocities is true, so a revived section starts at rest.
		this.m_rigidbody.isKinematic = !this.m_crumbled;
		this.m_rigidbody.simulated = simulate;
		if (simulate && (!wasSimulated || zeroVelocities))
		{
			this.m_rigidbody.velocity = Vector2.zero;
			this.m_rigidbody.angularVelocity = 0f;
		}
	}

	public void ResetCrumbleBridge()
	{
		// The flags are cleared before EnableRendering and EnablePhysics because both read them.
		// An m_time of -1 keeps the countdown idle until the next priming.
		this.m_rigidbody.isKinematic = true;
		this.m_collider.enabled = true;
		this.m_primed = false;
		this.m_crumbled = false;
		this.m_disabled = false;
		this.m_time = -1f;
		base.enabled = true;
		this.EnableRendering(true);
		this.EnablePhysics(true, true);
		if (!this.m_lowQuality && this.m_crumbleParticlesInstance != null)
		{
			this.m_crumbleParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			this.m_crumbleParticlesInstance.gameObject.SetActive(false);
		}
		this.m_startY = this.m_transform.position.y;
	}

	public void UpdateTruckName(string truckType)
	{
		this.m_truckType = truckType;
		this.m_crumbleDelayScale = 1f;
		if (this.m_truckModifiers != null)
		{
			foreach (CrumbleBridgeSection.TruckModifier truckModifier in this.m_truckModifiers)
			{
				// If several modifiers share a name, the last one wins; with no match the scale
				// stays 1. The scale only affects the next priming.
				if (truckModifier.m_truckName == this.m_truckType)
				{
					this.m_crumbleDelayScale = truckModifier.m_crumbleDelayScale;
				}
			}
		}
	}

	public Transform m_masterMesh;

	public Transform m_brokenMesh;

	public string m_crumbleParticles;

	public float m_crumbleDelay = 2f;

	public float m_crumblePitchRange;

	public float m_crumbleVolumeRange;

	public float m_jiggleFrequency = 20f;

	public float m_jiggleAmplitude = 8f;

	public AnimationCurve m_jiggleCurve = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	[HideInInspector]
	public Transform m_transform;

	[HideInInspector]
	public Rigidbody2D m_rigidbody;

	[HideInInspector]
	public Collider2D m_collider;

	private bool m_primed;

	private bool m_crumbled;

	private bool m_disabled;

	private string m_truckType;

	private bool m_lowQuality;

	private MeshRenderer m_masterMeshRenderer;

	private MeshRenderer m_brokenMeshRenderer;

	private Camera m_mainCamera;

	private float m_time = -1f;

	private float m_crumbledTime = -1f;

	private float m_crumbledTimer = 3f;

	private ParticleSystem m_crumbleParticlesInstance;

	private float m_startY = -1000f;

	private float m_disableThreshold = 20f;

	public List<CrumbleBridgeSection.TruckModifier> m_truckModifiers = new List<CrumbleBridgeSection.TruckModifier>();

	private float m_crumbleDelayScale = 1f;

	[Serializable]
	public class TruckModifier
	{
		public string m_truckName = string.Empty;

		public float m_crumbleDelayScale = 1f;
	}
}
