/*
 * Snapshots each child rigidbody's local pose on Awake and restores it with zero velocity on every
 * enable, so the section resets. A width setter places the end object and the death-trigger edge.
 */
using UnityEngine;

public class BoulderBashSection : MonoBehaviour 
{
	public GameObject m_end = null;
	public EdgeCollider2D m_ravineDeathTrigger = null;

	Rigidbody2D[] m_rigidbodies = null;
	Vector3[] m_positions = null;
	Quaternion[] m_rotations = null;

	void Awake() 
	{
		// The pose arrays share this array's indices, so the restore loop relies on the child set
		// staying the same.
		m_rigidbodies = GetComponentsInChildren<Rigidbody2D>();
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
	}

	void OnEnable()
	{
		if (m_rigidbodies != null)
		{
			for (int i = 0; i < m_rigidbodies.Length; i++)
			{
				m_rigidbodies[i].transform.localPosition = m_positions[i];
				m_rigidbodies[i].transform.localRotation = m_rotations[i];

				m_rigidbodies[i].velocity = Vector2.zero;
				m_rigidbodies[i].angularVelocity = 0.0f;
			}
		}
	}

	public float RavineWidth
	{
		set
		{
			if (m_end) m_end.transform.localPosition = Vector3.right * value;
			// Width 4 gives an edge from (10,-10) to (14,-10), starting at x = 10.
			if (m_ravineDeathTrigger) m_ravineDeathTrigger.points = new Vector2[2] {new Vector2(10.0f, -10.0f), new Vector2(10.0f + value, -10.0f)};
		}
	}
}
