/*
 * Runs two matching doors, one on the player side and one on the opponent side, each held by a
 * spring joint and a slider joint. On every physics step, each door's spring anchor moves up while
 * its button transform sits below a threshold and moves down otherwise, clamped between 6 and
 * m_doorHeightMax. When either joint's reaction force passes the break threshold, the door stops
 * simulating and hides, its debris group appears and is pushed outward, and a particle effect
 * plays. Awake caches components and the local poses of child rigidbodies, and OnEnable restores
 * those poses and rebuilds both doors, so re-enabling the object resets the whole section.
 */
using UnityEngine;

public class DoorDropSection : MonoBehaviour
{
	public Transform m_doorPlayer;
	public Transform m_doorOpponent;
	public Transform m_buttonPlayer;
	public Transform m_buttonOpponent;

	public GameObject m_debrisGroupPlayer;
	public GameObject m_debrisGroupOpponent;

	public string m_breakParticles;

	/// <summary>
	/// Upper clamp for the spring's connected anchor y; the lower clamp is the literal 6 used in
	/// FixedUpdate and OnEnable.
	/// </summary>
	public float m_doorHeightMax = 14f;
	/// <summary>
	/// Units per second added to the anchor y (drop is negative), so a full travel from 6 to 14
	/// takes 8 / 0.8 = 10 s rising and 8 / 1.2 ≈ 6.7 s falling.
	/// </summary>
	public float m_doorRaiseSpeed = 0.8f;
	public float m_doorDropSpeed = -1.2f;

	/// <summary>
	/// Compared against squared reaction force, and the per-side scale multiplies the squared
	/// value, so a scale of 4 doubles the effective force threshold from 1000 to 2000.
	/// </summary>
	public float m_breakForce = 1000f;
	/// <summary>
	/// Base push for debris, multiplied per axis by random factors in the range 0.5 to 1.5; the
	/// offset moves the push point 2 units above the slider's position.
	/// </summary>
	private Vector2 m_forceDir = new Vector2(1f, 0.5f);
	private Vector2 m_forceOffset = Vector2.up * 2f;
	private float m_breakForceScalePlayer = 1f;	
	private float m_breakForceScaleOpponent = 1f;

	/// <summary>
	/// Parallel arrays sharing one index: filled in Awake and written back in OnEnable.
	/// </summary>
	private Rigidbody2D[]			m_rigidbodies;
	private Vector3[]				m_positions;
	private Quaternion[]			m_rotations;

	// Door
	private SpringJoint2D			m_doorSpringPlayer;
	private SpringJoint2D			m_doorSpringOpponent;
	private SliderJoint2D			m_doorSliderPlayer;
	private SliderJoint2D			m_doorSliderOpponent;
	private Rigidbody2D				m_doorRigidbodyPlayer;
	private Rigidbody2D				m_doorRigidbodyOpponent;
	private MeshRenderer[]			m_doorMeshesPlayer;
	private MeshRenderer[]			m_doorMeshesOpponent;

	// Debris
	private Rigidbody2D[]			m_debrisRigidbodiesPlayer = new Rigidbody2D[0];
	private Rigidbody2D[]			m_debrisRigidbodiesOpponent = new Rigidbody2D[0];
	private MeshRenderer[]			m_debrisMeshesPlayer = new MeshRenderer[0];
	private MeshRenderer[]			m_debrisMeshesOpponent = new MeshRenderer[0];

	/// <summary>
	/// Latches each side's break so the sequence runs once; only OnEnable clears them.
	/// </summary>
	private bool					m_doorBrokenPlayer;
	private bool					m_doorBrokenOpponent;

	private ParticleSystem m_breakParticlesPlayer;
	private ParticleSystem m_breakParticlesOpponent;

	void Awake()
	{
		// Passing true includes inactive children, so bodies inside hidden debris groups get their
		// starting poses recorded too.
		m_rigidbodies = GetComponentsInChildren<Rigidbody2D>(true);
		if (m_rigidbodies != null)
		{
			m_positions = new Vector3[m_rigidbodies.Length];
			m_rotations = new Quaternion[m_rigidbodies.Length];

			for (int i = 0; i < m_rigidbodies.Length; i++)
			{
				m_positions[i] = m_rigidbodies[i].transform.localPosition;
				m_rotations[i] = m_rigidbodies[i].transform.localRotation;
			}
		}

		// The door transforms are dereferenced here without checks, and OnEnable uses every cached
		// component, so both doors need a spring, slider and rigidbody.
		m_doorSpringPlayer		= m_doorPlayer.GetComponent<SpringJoint2D>();
		m_doorSpringOpponent	= m_doorOpponent.GetComponent<SpringJoint2D>();
		m_doorSliderPlayer		= m_doorPlayer.GetComponent<SliderJoint2D>();
		m_doorSliderOpponent	= m_doorOpponent.GetComponent<SliderJoint2D>();
		m_doorRigidbodyPlayer	= m_doorPlayer.GetComponent<Rigidbody2D>();
		m_doorRigidbodyOpponent	= m_doorOpponent.GetComponent<Rigidbody2D>();
		m_doorMeshesPlayer		= m_doorPlayer.GetComponentsInChildren<MeshRenderer>();
		m_doorMeshesOpponent	= m_doorOpponent.GetComponentsInChildren<MeshRenderer>();

		if (m_debrisGroupPlayer)
		{
			m_debrisRigidbodiesPlayer	= m_debrisGroupPlayer.GetComponentsInChildren<Rigidbody2D>(true);
			m_debrisMeshesPlayer		= m_debrisGroupPlayer.GetComponentsInChildren<MeshRenderer>(true);
		}

		if (m_debrisGroupOpponent)
		{
			m_debrisRigidbodiesOpponent	= m_debrisGroupOpponent.GetComponentsInChildren<Rigidbody2D>(true);
			m_debrisMeshesOpponent		= m_debrisGroupOpponent.GetComponentsInChildren<MeshRenderer>(true);
		}

		// If nothing loads from this Resources path, both particle fields stay null and the break
		// sequence skips the effect.
		GameObject prefab = Resources.Load(m_breakParticles, typeof(GameObject)) as GameObject;
		if (prefab)
		{
			// create explosions seperately so they don't start when the level loads
			GameObject particlesPlayer = Instantiate(prefab, m_doorPlayer.position, m_doorPlayer.rotation);
			// Parenting to the door keeps the effect at the door's position.
			particlesPlayer.transform.parent = m_doorPlayer;
			m_breakParticlesPlayer = particlesPlayer.GetComponent<ParticleSystem>();
			particlesPlayer.SetActive(false);

			GameObject particlesOpponent =  Instantiate(prefab, m_doorOpponent.position, m_doorOpponent.rotation);
			particlesOpponent.transform.parent = m_doorOpponent;
			m_breakParticlesOpponent = particlesOpponent.GetComponent<ParticleSystem>();
			particlesOpponent.SetActive(false);
		}
	}

	void OnEnable()
	{
		if (m_rigidbodies != null)
		{
			for (int i = 0; i < m_rigidbodies.Length; i++)
			{
				// Puts every child rigidbody back to the local pose recorded in Awake; on the
				// first enable this rewrites the same values.
				m_rigidbodies[i].transform.localPosition = m_positions[i];
				m_rigidbodies[i].transform.localRotation = m_rotations[i];
			}
		}

		// Resetting y to 6, the lowest clamp value, starts each door fully down regardless of
		// where it was left.
		m_doorSpringPlayer.connectedAnchor = new Vector2 (m_doorSpringPlayer.connectedAnchor.x, 6f);
		m_doorSpringOpponent.connectedAnchor = new Vector2 (m_doorSpringOpponent.connectedAnchor.x, 6f);
		m_doorSpringOpponent.enabled = m_doorSpringPlayer.enabled = true;
		m_doorSliderOpponent.enabled = m_doorSliderPlayer.enabled = true;
		m_doorRigidbodyPlayer.simulated = true;
		m_doorRigidbodyOpponent.simulated = true;
		for (int i = 0; i < m_doorMeshesPlayer.Length; i++)
		{
			m_doorMeshesPlayer[i].enabled = true;
		}
		for (int i = 0; i < m_doorMeshesOpponent.Length; i++)
		{
			m_doorMeshesOpponent[i].enabled = true;
		}

		// Debris arrays are only filled when a debris group is assigned; without one these loops
		// see an empty array.
		for (int i = 0; i < m_debrisMeshesPlayer.Length; i++)
		{
			m_debrisMeshesPlayer[i].enabled = false;
		}
		for (int i = 0; i < m_debrisMeshesOpponent.Length; i++)
		{
			m_debrisMeshesOpponent[i].enabled = false;
		}
		for (int i = 0; i < m_debrisRigidbodiesPlayer.Length; i++)
		{
			m_debrisRigidbodiesPlayer[i].simulated = false;
		}
		for (int i = 0; i < m_debrisRigidbodiesOpponent.Length; i++)
		{
			m_debrisRigidbodiesOpponent[i].simulated = false;
		}

		// Stop and Clear with true also act on child systems, and the object is deactivated so
		// nothing shows until the next break.
		if (m_breakParticlesPlayer != null)
		{
			m_breakParticlesPlayer.Stop(true);
			m_breakParticlesPlayer.Clear(true);
			m_breakParticlesPlayer.gameObject.SetActive(false);
		}

		if (m_breakParticlesOpponent != null)
		{
			m_breakParticlesOpponent.Stop(true);
			m_breakParticlesOpponent.Clear(true);
			m_breakParticlesOpponent.gameObject.SetActive(false);
		}

		m_doorBrokenPlayer = false;
		m_doorBrokenOpponent = false;
	}

	void FixedUpdate()
	{
		if (m_buttonPlayer != null && m_doorPlayer != null)
		{
			// have to work the door joint out here as OnTriggerStay gets called asyncronously causing multiple changes per frame.
			float force = (m_buttonPlayer.localPosition.y < -0.15f) ? m_doorRaiseSpeed : m_doorDropSpeed;
			// Example: an anchor at 13.99 rising at 0.8 with a 0.02 s step reaches 14.006 and is
			// clamped to 14.
			float doorPos = Mathf.Clamp(m_doorSpringPlayer.connectedAnchor.y + (force * Time.deltaTime), 6f, m_doorHeightMax);
			m_doorSpringPlayer.connectedAnchor = new Vector2(m_doorSpringPlayer.connectedAnchor.x, doorPos);
		}

		if (m_buttonOpponent != null && m_doorOpponent != null)
		{
			// have to work the door joint out here as OnTriggerStay gets called asyncronously causing multiple changes per frame.
			float force = (m_buttonOpponent.localPosition.y < -0.15f) ? m_doorRaiseSpeed : m_doorDropSpeed;
			float doorPos = Mathf.Clamp(m_doorSpringOpponent.connectedAnchor.y + (force * Time.deltaTime), 6f, m_doorHeightMax);
			m_doorSpringOpponent.connectedAnchor = new Vector2(m_doorSpringOpponent.connectedAnchor.x, doorPos);
		}

		if (m_doorBrokenPlayer == false)
		{
			// Only enabled joints are tested. With m_breakForce 1000 and scale 1, the squared
			// magnitude must exceed 1,000,000, meaning a force above 1000.
			if ((m_doorSpringPlayer.enabled && m_doorSpringPlayer.GetReactionForce(Time.deltaTime).sqrMagnitude > m_breakForce * m_breakForce * m_breakForceScalePlayer) ||
				(m_doorSliderPlayer.enabled && m_doorSliderPlayer.GetReactionForce(Time.deltaTime).sqrMagnitude > m_breakForce * m_breakForce * m_breakForceScalePlayer))
			{
				// Only the door body and its meshes are switched off here; the joints remain
				// enabled.
				m_doorRigidbodyPlayer.simulated = false;
				for (int i = 0; i < m_doorMeshesPlayer.Length; i++)
				{
					m_doorMeshesPlayer[i].enabled = false;
				}
				for (int i = 0; i < m_debrisMeshesPlayer.Length; i++)
				{
					m_debrisMeshesPlayer[i].enabled = true;
				}
				for (int i = 0; i < m_debrisRigidbodiesPlayer.Length; i++)
				{
					m_debrisRigidbodiesPlayer[i].simulated = true;
					// Example: random values 1.0 and 0.5 give (1.5, 1.0), which turns m_forceDir
					// (1, 0.5) into (1.5, 0.5); the force is then multiplied by 10% of the
					// slider's reaction force magnitude read on this step.
					Vector2 randDir = new Vector2(Random.value + 0.5f, Random.value + 0.5f);
					float scale = m_doorSliderPlayer.GetReactionForce(Time.deltaTime).magnitude * 0.1f;
					m_debrisRigidbodiesPlayer[i].AddForceAtPosition(Vector2.Scale(m_forceDir, randDir) * scale, (Vector2)m_doorSliderPlayer.transform.position + m_forceOffset);
				}
				// Play is only started when the effect is not already running.
				if (m_breakParticlesPlayer != null && !m_breakParticlesPlayer.isPlaying)
				{
					m_breakParticlesPlayer.gameObject.SetActive(true);
					m_breakParticlesPlayer.Play(true);
				}
				m_doorBrokenPlayer = true;
			}
		}

		if (m_doorBrokenOpponent == false)
		{
			if ((m_doorSpringOpponent.enabled && m_doorSpringOpponent.GetReactionForce(Time.deltaTime).sqrMagnitude > m_breakForce * m_breakForce * m_breakForceScaleOpponent) || 
				(m_doorSliderOpponent.enabled && m_doorSliderOpponent.GetReactionForce(Time.deltaTime).sqrMagnitude > m_breakForce * m_breakForce * m_breakForceScaleOpponent))
			{
				m_doorRigidbodyOpponent.simulated = false;
				for (int i = 0; i < m_doorMeshesOpponent.Length; i++)
				{
					m_doorMeshesOpponent[i].enabled = false;
				}
				for (int i = 0; i < m_debrisMeshesOpponent.Length; i++)
				{
					m_debrisMeshesOpponent[i].enabled = true;
				}
				for (int i = 0; i < m_debrisRigidbodiesOpponent.Length; i++)
				{
					m_debrisRigidbodiesOpponent[i].simulated = true;
					Vector2 randDir = new Vector2(Random.value + 0.5f, Random.value + 0.5f);
					float scale = m_doorSliderOpponent.GetReactionForce(Time.deltaTime).magnitude * 0.1f;
					m_debrisRigidbodiesOpponent[i].AddForceAtPosition(Vector2.Scale(m_forceDir, randDir) * scale, (Vector2)m_doorSliderOpponent.transform.position + m_forceOffset);
				}
				if (m_breakParticlesOpponent != null && !m_breakParticlesOpponent.isPlaying)
				{
					m_breakParticlesOpponent.gameObject.SetActive(true);
					m_breakParticlesOpponent.Play(true);
				}
				m_doorBrokenOpponent = true;
			}
		}
	}

	/// <summary>
	/// A value of k raises the break force threshold by a factor of sqrt(k), because it multiplies
	/// the squared threshold.
	/// </summary>
	public float BreakForceScalePlayer { get { return m_breakForceScalePlayer; }  set { m_breakForceScalePlayer = value; } }
	public float BreakForceScaleOpponent { get { return m_breakForceScaleOpponent; }  set { m_breakForceScaleOpponent = value; } }
}
