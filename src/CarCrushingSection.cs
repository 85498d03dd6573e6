/*
 * Shows one entry from a list of alternative child objects after hiding them all.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarCrushingSection : MonoBehaviour 
{
	[System.Serializable]
	public class Configuration
	{
		public GameObject m_gameObject = null;
		public float      m_length = 30.0f;
	}

	public List<Configuration> m_configurations = new List<Configuration>();

	public void SetConfiguration(int configID)
	{
		if (m_configurations.Count > 0)
		{
			foreach (Configuration config in m_configurations)
				config.m_gameObject.SetActive(false);

			// With 3 entries, IDs 0 and 1 select themselves, while 2 or higher fall through to the
			// last entry.
			if (configID+1 < m_configurations.Count)
				m_configurations[configID].m_gameObject.SetActive(true);
			else
				m_configurations[m_configurations.Count-1].m_gameObject.SetActive(true);
		}
		else
		{
			Debug.LogWarning("No car crushing configurations found on " + name);
		}
	}
}
