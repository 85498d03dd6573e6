/*
 * Sets an area effector's force to a base boost force times a scale, pushed again whenever either
 * property changes. Each frame it also spins two sets of wheels in opposite directions.
 */
using UnityEngine;

public class BoosterSection : MonoBehaviour 
{
	public float m_boostForce = 5.0f;
	private float m_boostForceScale = 1.0f;

	public AreaEffector2D m_areaEffector = null;
	public Transform[] m_wheelsClockwise;
	public Transform[] m_wheelsAntiClockwise;

	void Awake()
	{
		UpdateForce();
	}

	void Update()
	{
		// The scale does not affect spin: at force 5 and 60 fps this is about 0.83 degrees per
		// frame, 50 per second.
		float rotAmount = Time.deltaTime * m_boostForce * 10.0f;
		if (m_wheelsClockwise != null)
		{
			for (int i = 0; i < m_wheelsClockwise.Length; i++)
				m_wheelsClockwise[i].Rotate(Vector3.up, rotAmount);
		}
		if (m_wheelsAntiClockwise != null)
		{
			for (int i = 0; i < m_wheelsAntiClockwise.Length; i++)
				m_wheelsAntiClockwise[i].Rotate(Vector3.up, -rotAmount);
		}
	}

	void UpdateForce()
	{
		// Force 5 with scale 2 gives a magnitude of 10.
		if (m_areaEffector) m_areaEffector.forceMagnitude = m_boostForce * m_boostForceScale;
	}

	public float BoostForce
	{
		get{ return m_boostForce; }
		set{ m_boostForce = value; UpdateForce();}
	}

	public float BoostForceScale
	{
		get{ return m_boostForceScale; }
		set{ m_boostForceScale = value; UpdateForce();}
	}
}
