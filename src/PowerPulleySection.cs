/*
 * Records the local pose of every child Rigidbody2D in Awake. Each OnEnable puts them back in that
 * pose and zeroes their linear and angular velocity, so a re-enabled section starts from its
 * authored layout. Awake runs before the first OnEnable, so the first enable just restores the
 * pose that was captured.
 */
using UnityEngine;

public class PowerPulleySection : MonoBehaviour
{
    private Rigidbody2D[] m_rigidbodies;
    private Vector3[] m_positions;
    private Quaternion[] m_rotations;

    void Awake()
    {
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
}
