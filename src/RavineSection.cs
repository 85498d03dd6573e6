/*
 * Activates at most one surface object, chosen by index: 0 is tarmac, 1 sand, 2 ice, 3 snow and 4
 * mud. An index of -1 is treated as 0, and any other index turns all of them off.
 */
using UnityEngine;

public class RavineSection : MonoBehaviour
{
    public GameObject m_tarmac;
    public GameObject m_sand;
    public GameObject m_ice;
    public GameObject m_snow;
    public GameObject m_mud;

    public float m_bridgeOffset = 0.15f;

    public void SetSurfaceType(int surfaceType)
    {
        if (surfaceType == -1)
        {
            surfaceType = 0;
        }

        if (m_tarmac)
        {
            m_tarmac.SetActive(surfaceType == 0);
        }

        if (m_sand)
        {
            m_sand.SetActive(surfaceType == 1);
        }

        if (m_ice)
        {
            m_ice.SetActive(surfaceType == 2);
        }

        if (m_snow)
        {
            m_snow.SetActive(surfaceType == 3);
        }

        if (m_mud)
        {
            m_mud.SetActive(surfaceType == 4);
        }
    }
}
