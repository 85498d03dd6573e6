using UnityEngine;

/// <summary>
/// The race camera ("MainCamera"): it follows the player's truck from the side, orbits with the touch look and tells
/// whether a point is on screen. It registers itself as Game.GameCamera and hooks up the loaded truck when created.
/// </summary>
[RequireComponent(typeof(Camera))]
public class GameCamera : MonoBehaviour
{
	[SerializeField] private Vector3 m_offset = new Vector3(4.0f, 2.0f, -18.0f);
	/// <summary>How quickly the camera closes on where it should be: sharpness * t of the gap in t seconds.</summary>
	[SerializeField] private float m_followSharpness = 6.0f;

	private Camera m_camera;
	private TouchLook m_touchLook;
	private Quaternion m_baseRotation;
	private TruckController m_target;

	public TruckController Target
	{
		get { return m_target; }
		set { m_target = value; }
	}

	void Awake()
	{
		m_camera = GetComponent<Camera>();
		m_touchLook = GetComponent<TouchLook>();
		m_baseRotation = transform.rotation;

		if (ZalnoviaSingleton<Game>.Exists)
		{
			Game.GameCamera = this;
		}
	}

	void Start()
	{
		// The truck may have been loaded before this camera existed.
		if (ZalnoviaSingleton<Game>.Exists && Game.Player != null && Game.Player.LoadedTruck != null && Game.Player.LoadedTruck.TruckController)
		{
			Game.Player.LoadedTruck.TruckController.ConnectToCamera();
		}
	}

	void LateUpdate()
	{
		if (!m_target)
		{
			return;
		}

		Quaternion orbit = m_touchLook ? m_touchLook.Orbit : Quaternion.identity;
		Vector3 focus = m_target.TransformNear.position;
		Vector3 wanted = focus + orbit * m_offset;
		float blend = Mathf.Clamp01(m_followSharpness * Time.deltaTime);

		transform.position = Vector3.Lerp(transform.position, wanted, blend);
		transform.rotation = orbit * m_baseRotation;
	}

	void OnDestroy()
	{
		if (ZalnoviaSingleton<Game>.Exists && Game.GameCamera == this)
		{
			Game.GameCamera = null;
		}
	}

	/// <summary>True when the point is in front of the camera and inside its view.</summary>
	public bool IsSeenByCamera(Vector3 position)
	{
		if (!m_camera || !m_camera.enabled)
		{
			return false;
		}

		Vector3 viewport = m_camera.WorldToViewportPoint(position);
		return viewport.z > 0.0f && viewport.x >= 0.0f && viewport.x <= 1.0f && viewport.y >= 0.0f && viewport.y <= 1.0f;
	}

	public void DisableCamera()
	{
		m_camera.enabled = false;
	}

	public void EnableCamera()
	{
		m_camera.enabled = true;
	}
}
