using UnityEngine;

/// <summary>
/// Pushes a 3D Rigidbody up at one or four aid points under a water plane at m_fWaterLevelOffset,
/// and drivable boats tilt by moving those points.
/// </summary>
public class Buoyancy : MonoBehaviour
{
	public float m_fWaterLevelOffset = 1.0f;
	public float m_fBuoyancy = 5.0f;					// The power of buoyancy. Higher number means greater buoyancy
	public float m_fBuoyancyDamping = 0.3f;				// Reduce buoyancy oscillation over time
	public float m_fBoatWidth = 3f;
	public float m_fBoatLength = 8f;
	public float m_fBankingAmount = 0.5f;				// How much the vehicle will roll from left/right during a turn
	public float m_fPitchAmount = 0.5f;					// How much the bow/stern will raise up when the vehicle accelerates/decelerates
	public float m_fAngVelDamping = 0.5f;				// How quickly the angular velocity will reduce
	private float m_fTopSpeedMPS = 60f;					// What the vehicle's top speed is
	private float m_fBuoyancyAidsHeight = 0.4f;			// The height of the buoyancy aids
	private float m_fSingleBuoyancyAidOffset = 1.0f;
	/// <summary>
	/// Rolls past this dot product between body up and world up (roughly 70 degrees of tilt) get
	/// their spin damped.
	/// </summary>
	private float k_fBodyRollDotLimit = 0.35f;

	public bool m_bLockToParent = false;
	public bool m_bAffectedByWaves = false;
	public bool m_bIsBoat = false;						// Is this a simple boat? If so, calculate buoyancy at 4 points instead of 1
	public bool m_bIsDrivable = false;					// Bank and pitch the boat's buoyancy aids while it moves

	private Rigidbody m_rigidbody;
	private Transform m_transform;
	private Rigidbody m_rigidbodyForVelocity;
	private Vector3 m_vRigidbodyVelocity;				// Used to calculate acceleration
	private float m_fCurrentSpeedMPS;					// Used to calculate what speed we're moving along the surface
	private Transform[] m_tBuoyancyAids;				// Buoyancy objects
	private float[] m_fPositionLastFrame;				// How far above the wavelevel were the buoyancy aids last frame
	private float[] m_fPositionThisFrame;				// The distance between the wave level and the buoyancy aid this frame


	void Awake()
	{
		m_rigidbody = GetComponent<Rigidbody>();
		m_transform = transform;
		m_vRigidbodyVelocity = Vector3.zero;
		if (!m_rigidbody)
		{
			Debug.LogWarning(m_transform.name + " requires a Rigidbody to use buoyancy");
			enabled = false;
			return;
		}

		// The parent must exist when locked; otherwise m_transform.parent is null and the lookup
		// throws.
		if (m_bLockToParent)
		{
			m_rigidbodyForVelocity = m_transform.parent.GetComponent<Rigidbody>();
			if (!m_rigidbodyForVelocity)
			{
				Debug.LogWarning("No parent rigidbody found for " + m_transform.name + ". Reverting to own rigidbody");
				m_bLockToParent = false;
				m_rigidbodyForVelocity = m_rigidbody;
			}
		}
		else
		{
			m_rigidbodyForVelocity = m_rigidbody;
		}

		if (m_bIsBoat)
		{
			m_tBuoyancyAids = new Transform[4];
			m_fPositionLastFrame = new float[4];
			m_fPositionThisFrame = new float[4];
		}
		else
		{
			m_tBuoyancyAids = new Transform[1];
			m_fPositionLastFrame = new float[1];
			m_fPositionThisFrame = new float[1];
		}

		// Create buoyancy aids
		for (int i = 0; i < m_tBuoyancyAids.Length; i++)
		{
			m_tBuoyancyAids[i] = new GameObject("BuoyancyAid" + (i + 1)).transform;
			m_tBuoyancyAids[i].parent = transform;
			m_tBuoyancyAids[i].localPosition = Vector3.zero;
			m_tBuoyancyAids[i].localRotation = Quaternion.identity;
		}

		// Set buoyancy aids positions
		if (m_bIsBoat)
		{
			// Aid order matters: 0 bow, 1 right, 2 stern, 3 left; FixedUpdate banks 1 and 3 and
			// pitches 0 and 2.
			m_tBuoyancyAids[0].localPosition = new Vector3(0f, m_fBuoyancyAidsHeight, m_fBoatLength/2f);
			m_tBuoyancyAids[1].localPosition = new Vector3(m_fBoatWidth/2f, m_fBuoyancyAidsHeight, 0f);
			m_tBuoyancyAids[2].localPosition = new Vector3(0f, m_fBuoyancyAidsHeight, -m_fBoatLength/2f);
			m_tBuoyancyAids[3].localPosition = new Vector3(-m_fBoatWidth/2f, m_fBuoyancyAidsHeight, 0f);
		}
		else
		{
			m_tBuoyancyAids[0].localPosition = new Vector3(0f, m_fBuoyancyAidsHeight + m_fSingleBuoyancyAidOffset, 0f);
		}

		for (int i = 0; i < m_tBuoyancyAids.Length; i++)
		{
			// Seeds the last height so the first FixedUpdate sees no vertical speed and adds no
			// damping.
			m_fPositionThisFrame[i] = m_tBuoyancyAids[i].position.y;
		}
	}

	void FixedUpdate()
	{
		m_rigidbody.centerOfMass = Vector3.zero;

		if (m_bIsBoat)
		{
			// Calc acceleration
			m_fCurrentSpeedMPS = m_rigidbodyForVelocity.velocity.magnitude;
			float acceleration = (m_rigidbodyForVelocity.velocity - m_vRigidbodyVelocity).magnitude;
			m_vRigidbodyVelocity = m_rigidbodyForVelocity.velocity;

			// This overwrites the delta just taken, so pitch follows speed, e.g. 15 m/s gives 0.5.
			acceleration = m_rigidbodyForVelocity.velocity.magnitude;
			acceleration /= 30f;

			// Get lateral velocity
			float lateralVelocity = Vector3.Dot(m_rigidbodyForVelocity.velocity, m_transform.right);
			lateralVelocity *= 0.1f;

			if (m_bIsDrivable)
			{
				Vector3 bankAidLeft = m_tBuoyancyAids[1].localPosition;
				Vector3 bankAidRight = m_tBuoyancyAids[3].localPosition;

				// Bank
				bankAidLeft.y = Mathf.Clamp(-lateralVelocity * m_fBankingAmount + m_fBuoyancyAidsHeight, m_fBuoyancyAidsHeight - m_fBankingAmount/2f, m_fBuoyancyAidsHeight + m_fBankingAmount/2f);
				// Each aid stays within half the banking amount of the rest height, e.g. 0.4 plus
				// or minus 0.25 for the default 0.5.
				bankAidRight.y = Mathf.Clamp(lateralVelocity * m_fBankingAmount + m_fBuoyancyAidsHeight, m_fBuoyancyAidsHeight - m_fBankingAmount/2f, m_fBuoyancyAidsHeight + m_fBankingAmount/2f);

				m_tBuoyancyAids[1].localPosition = bankAidLeft;
				m_tBuoyancyAids[3].localPosition = bankAidRight;

				// Vary the vertical position of the bow and stern to pitch
				Vector3 pitchAidBow = m_tBuoyancyAids[0].localPosition;
				Vector3 pitchAidStern = m_tBuoyancyAids[2].localPosition;
				// Bow drops and stern rises with speed, giving bow-up pitch around the centre of
				// mass pinned to zero at the start of this step.
				pitchAidBow.y = Mathf.Clamp(-acceleration * m_fPitchAmount + m_fBuoyancyAidsHeight, m_fBuoyancyAidsHeight - m_fPitchAmount/2f, m_fBuoyancyAidsHeight + m_fPitchAmount/2f);
				pitchAidStern.y = Mathf.Clamp(acceleration * m_fPitchAmount + m_fBuoyancyAidsHeight, m_fBuoyancyAidsHeight - m_fPitchAmount/2f, m_fBuoyancyAidsHeight + m_fPitchAmount/2f);
				m_tBuoyancyAids[0].localPosition = pitchAidBow;
				m_tBuoyancyAids[2].localPosition = pitchAidStern;
			}
		}
		else
		{
			m_fCurrentSpeedMPS = m_rigidbody.velocity.magnitude;
		}

		for (int i = 0; i < m_tBuoyancyAids.Length; i++)
		{
			m_fPositionLastFrame[i] = m_fPositionThisFrame[i];
			m_fPositionThisFrame[i] = m_tBuoyancyAids[i].position.y;

			// Positive only while the aid is below the water level; aids above it add no force.
			float fHeightRelativeToWaterLevel = (m_fWaterLevelOffset - m_tBuoyancyAids[i].position.y);

			// If there are less than 4 buoyancy aids, modify the calculation to represent the approximated midpoint
			if (m_tBuoyancyAids.Length == 1)
			{
				fHeightRelativeToWaterLevel += m_fSingleBuoyancyAidOffset;
			}

			if (m_bAffectedByWaves)
			{
				fHeightRelativeToWaterLevel += CalculateWaveHeight(m_tBuoyancyAids[i].position);
			}

			if (fHeightRelativeToWaterLevel > 0)
			{
				float buoyancyAidForce = fHeightRelativeToWaterLevel * m_fBuoyancy;
				// Subtracts the aid's vertical speed since the last step so bobbing settles.
				buoyancyAidForce -= ((m_fPositionThisFrame[i] - m_fPositionLastFrame[i])/Time.deltaTime) * m_fBuoyancyDamping;
				// Force grows with speed, e.g. at 30 m/s against 60 it is scaled by 1.5.
				buoyancyAidForce *= (m_fCurrentSpeedMPS/m_fTopSpeedMPS) + 1f;
				// Never pulls downward, even when the damping term outweighs the lift.
				buoyancyAidForce = Mathf.Max(buoyancyAidForce, 0);
				// Multiplied by mass so m_fBuoyancy acts as an acceleration, the same for light
				// and heavy bodies.
				m_rigidbody.AddForceAtPosition(Vector3.up * buoyancyAidForce * m_rigidbody.mass, m_tBuoyancyAids[i].position);
			}
		}

		{
			// Have this vehicle, behind the scenes, perform as an arcade-style hover boat
			// At a certain angle, dampen the angular velocity so it can't roll around.
			// Without this we'd get a vehicle rolling around like a log.
			float dotProduct = Vector3.Dot(m_transform.up, Vector3.up);
			if (dotProduct < k_fBodyRollDotLimit)
			{
				m_rigidbody.angularVelocity *= 1f - m_fAngVelDamping;
			}
		}

		if (m_bLockToParent)
		{
			// Attach this object's transform to the parent rigidbody transform, keeping its own height and tilt
			Vector3 positionPlaceholder = m_transform.parent.position;
			// Follows the parent's position and yaw but keeps its own height, pitch and roll, so
			// it still floats.
			positionPlaceholder.y = m_transform.position.y;
			m_rigidbody.MovePosition(positionPlaceholder);
			Vector3 rotationPlaceholder = m_transform.parent.transform.eulerAngles;
			rotationPlaceholder.x = m_transform.eulerAngles.x;
			rotationPlaceholder.z = m_transform.eulerAngles.z;
			m_transform.eulerAngles = rotationPlaceholder;
		}
	}

	public float CalculateWaveHeight(Vector3 vWorldPosition)
	{
		// Samples Perlin noise with time and world x/z scaled together, giving an extra lift of
		// roughly 0 to 1.
		return Mathf.PerlinNoise(Time.time * vWorldPosition.x, Time.time * vWorldPosition.z);
	}
}
