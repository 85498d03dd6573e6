using UnityEngine;

/// <summary>
/// Lets a drag turn the camera around the truck while tracking it (as in a replay); let go, or with tracking off, the
/// view swings back.
/// </summary>
public class TouchLook : MonoBehaviour
{
	public enum TrackingMode
	{
		None,
		TrackingTruck
	}

	public TrackingMode m_trackingMode = TrackingMode.None;

	[SerializeField] private float m_degreesPerUnit = 3.0f;
	[SerializeField] private float m_maxYaw = 60.0f;
	[SerializeField] private float m_maxPitch = 30.0f;
	/// <summary>Degrees a second at which the view swings back.</summary>
	[SerializeField] private float m_returnSpeed = 90.0f;

	private float m_yaw;
	private float m_pitch;

	/// <summary>The turn around the truck that the camera adds.</summary>
	public Quaternion Orbit
	{
		get { return Quaternion.Euler(m_pitch, m_yaw, 0.0f); }
	}

	void Update()
	{
		if (m_trackingMode == TrackingMode.TrackingTruck && Input.GetMouseButton(0))
		{
			m_yaw = Mathf.Clamp(m_yaw + Input.GetAxis("Mouse X") * m_degreesPerUnit, -m_maxYaw, m_maxYaw);
			m_pitch = Mathf.Clamp(m_pitch - Input.GetAxis("Mouse Y") * m_degreesPerUnit, -m_maxPitch, m_maxPitch);
		}
		else
		{
			float step = m_returnSpeed * Time.unscaledDeltaTime;
			m_yaw -= Mathf.Clamp(m_yaw, -step, step);
			m_pitch -= Mathf.Clamp(m_pitch, -step, step);
		}
	}
}
