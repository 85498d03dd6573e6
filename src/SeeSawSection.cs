/*
 * Records the local position and rotation of every child that has a HingeJoint2D, and restores
 * them on each OnEnable, so tilted see-saws reset when the section is reused. Only the transforms
 * are reset; velocities are left as they are.
 */
using UnityEngine;

public class SeeSawSection : MonoBehaviour
{
    private Transform[] m_seeSaws;
    private Vector3[] m_positions;
    private Quaternion[] m_rotations;

    void Awake()
    {
        HingeJoint2D[] seeSaws = GetComponentsInChildren<HingeJoint2D>();

        if (seeSaws != null)
        {
            m_seeSaws = new Transform[seeSaws.Length];
            m_positions = new Vector3[seeSaws.Length];
            m_rotations = new Quaternion[seeSaws.Length];

            for (int i = 0; i < seeSaws.Length; i++)
            {
                m_seeSaws[i] = seeSaws[i].transform;
                m_positions[i] = m_seeSaws[i].localPosition;
                m_rotations[i] = m_seeSaws[i].localRotation;
            }
        }

    }

    void OnEnable()
    {
        if (m_seeSaws != null)
        {
            for (int i = 0; i < m_seeSaws.Length; i++)
            {
                m_seeSaws[i].localPosition = m_positions[i];
                m_seeSaws[i].localRotation = m_rotations[i];
            }
        }
    }
}
