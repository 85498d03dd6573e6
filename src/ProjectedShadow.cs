using UnityEngine;

/// <summary>
/// The light of the environment's lighting prefab that projects the player's truck shadow onto the track: it keeps
/// above the truck and registers itself as Game.ProjectedShadow while enabled.
/// </summary>
public class ProjectedShadow : MonoBehaviour
{
	[SerializeField] private Light m_light;
	/// <summary>Where the light sits relative to the truck's chassis.</summary>
	[SerializeField] private Vector3 m_offset = new Vector3(0.0f, 10.0f, 0.0f);

	public Light Light
	{
		get { return m_light; }
	}

	void Awake()
	{
		if (m_light == null)
		{
			m_light = GetComponentInChildren<Light>(true);
		}
	}

	void OnEnable()
	{
		if (ZalnoviaSingleton<Game>.Exists)
		{
			Game.ProjectedShadow = this;
		}
	}

	void OnDisable()
	{
		if (ZalnoviaSingleton<Game>.Exists && Game.ProjectedShadow == this)
		{
			Game.ProjectedShadow = null;
		}
	}

	void LateUpdate()
	{
		if (!ZalnoviaSingleton<Game>.Exists || Game.Player == null || Game.Player.LoadedTruck == null || !Game.Player.LoadedTruck.TruckController)
		{
			return;
		}

		transform.position = Game.Player.LoadedTruck.TruckController.TransformNear.position + m_offset;
	}
}
