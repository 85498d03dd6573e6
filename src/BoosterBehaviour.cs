using UnityEngine;

/// <summary>
/// Spacing of the boosters along the track. The level links each booster to the next one and
/// records the distance from the previous; a booster placed too soon after another is switched off
/// (its push and its art) through m_shouldBeActive.
/// </summary>
public class BoosterBehaviour : MonoBehaviour
{
	/// <summary>
	/// The least distance between two boosters that both stay on.
	/// </summary>
	public static float boosterPlacementDistance = 30.0f;

	/// <summary>
	/// The section the booster stands on.
	/// </summary>
	public LevelSection m_parentSction;
	public float m_distanceFromPreviousBooster = float.MaxValue;
	public bool m_shouldBeActive = true;

	private BoosterBehaviour m_nextBooster;
	private BoosterSection m_boosterSection;
	private bool m_isActive = true;

	/// <summary>
	/// The next booster along the track, or null for the last.
	/// </summary>
	public BoosterBehaviour NextBooster
	{
		get { return m_nextBooster; }
		set { m_nextBooster = value; }
	}

	/// <summary>
	/// The distance from the end of this booster's section to the next booster, as first placed.
	/// </summary>
	public float WorldSpaceBoosterDistance { get; set; }

	private void Awake()
	{
		m_boosterSection = GetComponent<BoosterSection>();
	}

	private void Update()
	{
		if (m_isActive == m_shouldBeActive)
		{
			return;
		}
		m_isActive = m_shouldBeActive;

		if (m_boosterSection && m_boosterSection.m_areaEffector)
		{
			m_boosterSection.m_areaEffector.enabled = m_isActive;
		}
		foreach (Renderer booster in GetComponentsInChildren<Renderer>(true))
		{
			booster.enabled = m_isActive;
		}
	}
}
