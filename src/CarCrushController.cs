using UnityEngine;

/// <summary>
/// A car of a car crushing section. With distance optimisation on, its bodies are simulated and
/// drawn only while a truck is within m_maxRange of it, so the cars far along the track cost
/// nothing; the range reaches far enough that they are ready before they come into view.
/// </summary>
public class CarCrushController : MonoBehaviour
{
	[SerializeField] private float m_maxRange = 40.0f;

	private bool m_useDistanceOptimisation;
	private bool m_isInRange = true;
	private Rigidbody2D[] m_bodies;
	private Renderer[] m_renderers;

	public bool UseDistanceOptimisation
	{
		get { return m_useDistanceOptimisation; }
		set { m_useDistanceOptimisation = value; }
	}

	private void Awake()
	{
		m_bodies = GetComponentsInChildren<Rigidbody2D>(true);
		m_renderers = GetComponentsInChildren<Renderer>(true);
	}

	private void Update()
	{
		bool isInRange = true;
		Level level = Game.Exists ? Game.Level : null;
		if (m_useDistanceOptimisation && level != null)
		{
			float x = transform.position.x;
			float distance = Mathf.Min(Mathf.Abs(x - level.m_playerPosition), Mathf.Abs(x - level.OpponentPosition));
			isInRange = distance <= m_maxRange;
		}
		if (isInRange == m_isInRange)
		{
			return;
		}
		m_isInRange = isInRange;

		foreach (Rigidbody2D body in m_bodies)
		{
			body.simulated = isInRange;
		}
		foreach (Renderer car in m_renderers)
		{
			car.enabled = isInRange;
		}
	}
}
