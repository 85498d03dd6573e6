/*
 * Keeps a set of objects hidden until any collider enters this trigger, then activates them all.
 * Start hides the objects, records each child rigidbody's position with its rotation packed into
 * z, and subscribes to the level reset event. On reset after a trigger, the bodies return to their
 * recorded poses and the objects are hidden again two Update calls later; triggers during that
 * countdown do not enable anything.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider2D))]

public class EnableOnTrigger : MonoBehaviour
{
	public GameObject[] m_objectsToEnable;
	private bool m_triggered;
	private RouterSubscription m_levelRestartSub;
	/// <summary>
	/// Counts Update calls left before the objects are hidden after a reset; zero means idle.
	/// </summary>
	private int m_reset;
    private Dictionary<Rigidbody2D, Vector3> m_rigidBodyInitialPositions = new Dictionary<Rigidbody2D, Vector3>();

	void Start()
	{
		for(int i = 0; i < m_objectsToEnable.Length; i++)
		{
			m_objectsToEnable[i].SetActive(false);
            Rigidbody2D[] rigidBodies = m_objectsToEnable[i].GetComponentsInChildren<Rigidbody2D>(true);
            foreach (Rigidbody2D rigidbody in rigidBodies)
            {
                Vector3 pos = rigidbody.position;
                // Stores the 2D rotation in the unused z component so that one Vector3 holds the
                // whole pose.
                pos.z = rigidbody.rotation;
                m_rigidBodyInitialPositions[rigidbody] = pos;
            }
        }

		// The subscription is disposed in OnDestroy.
		m_levelRestartSub = EventRouter.Global.Subscribe(OnRestart, GameEventCode.Level_Reset);
	}

	void OnDestroy() 
	{
		if (m_levelRestartSub != null) 
		{
			m_levelRestartSub.Dispose();
			m_levelRestartSub = null;
		}
	}

	void OnRestart()
	{
		if (m_triggered)
		{
			foreach (var rigidbodyStartPos in m_rigidBodyInitialPositions)
			{
				var rigidbody = rigidbodyStartPos.Key;
				rigidbody.position = rigidbodyStartPos.Value;
				rigidbody.rotation = rigidbodyStartPos.Value.z;
				rigidbody.velocity = Vector2.zero;
				rigidbody.angularVelocity = 0f;
			}

			m_triggered = false;
			// Two Update calls must pass before the objects are hidden again.
			m_reset = 2;
		}
	}

	void Update()
	{
		// don't want to disable objects on init as other scripts need them initialised first
		if (m_reset > 0)
		{
			// If a trigger arrived during the countdown, m_triggered is already true, so the
			// objects are left as they are and not hidden.
			if (--m_reset == 0 && !m_triggered && m_objectsToEnable != null)
			{
				for(int i = 0; i < m_objectsToEnable.Length; i++)
				{
					m_objectsToEnable[i].SetActive(false);
				}
			}
		}
	}

	void OnTriggerEnter2D(Collider2D otherCollider)
	{
		if (m_objectsToEnable != null && !m_triggered && m_reset == 0)
		{
			for(int i = 0; i < m_objectsToEnable.Length; i++)
			{
				m_objectsToEnable[i].SetActive(true);
			}
		}
		// The flag is set for any collider and even when enabling was skipped during a reset
		// countdown.
		m_triggered = true;
	}
}
