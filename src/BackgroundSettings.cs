/*
 * Stores the ground level as a single inspector-editable value.
 */
using UnityEngine;

public class BackgroundSettings : MonoBehaviour
{
    public float m_groundLevel;
}
