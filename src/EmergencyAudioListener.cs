/*
 * Each frame, adds an AudioListener to this object when no camera carries one, and destroys it
 * again once a camera does.
 */
using System;
using UnityEngine;

public class EmergencyAudioListener : MonoBehaviour
{
	private void Update()
	{
		bool cameraHasListener = false;
		Camera[] allCameras = Camera.allCameras;
		for (int i = 0; i < allCameras.Length; i++)
		{
			if (allCameras[i].GetComponent<AudioListener>() != null)
			{
				cameraHasListener = true;
				break;
			}
		}
		if (!cameraHasListener && this.m_listener == null)
		{
			this.m_listener = base.gameObject.AddComponent<AudioListener>();
		}
		else if (cameraHasListener && this.m_listener != null)
		{
			UnityEngine.Object.Destroy(this.m_listener);
		}
	}

	private AudioListener m_listener;
}
