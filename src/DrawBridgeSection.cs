/*
 * Drives a hinged bridge through a timed cycle of closed, opening, open and closing by moving a
 * spring joint's connected anchor along a circle whose radius is the bridge length. OnEnable
 * activates one of three length groups, caches that group's hinge, spring and rigidbody, and
 * positions the body and the joints for the hinge side and start state. FixedUpdate advances the
 * state timer, optionally only after a truck collider has entered the trigger. It also disables
 * the spring once its reaction force passes a threshold scaled per truck type, and turns off an
 * optional blocking collider after it reports contact.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrawBridgeSection : MonoBehaviour
{
	public enum Length
	{
		Short,
		Medium,
		Long
	}

	/// <summary>
	/// These lengths are static, so changing one affects every bridge.
	/// </summary>
	public static float 	m_shortLength = 10f;
	public static float 	m_mediumLength = 17.5f;
	public static float 	m_longLength = 25f;

	public Length			m_length;
	public bool				m_hingeFromRight;
	public bool				m_startOpen;
	public bool				m_waitForTrigger;
	public bool				m_instantRotate;
	public Collider2D		m_penetrationPreventer;
	private CollisionDetector m_penetrationPreventerDetector;

	[HideInInspector]
	public Transform		m_transform;          	// Used to store the bridge's transform
	[HideInInspector]
	public Rigidbody2D		m_rigidbody; 			// Used to store the bridge's rigidbody
	[HideInInspector]
	public HingeJoint2D		m_hingeJoint; 			// Used to store the bridge's hinge joint
	[HideInInspector]
	public SpringJoint2D	m_springJoint; 			// Used to store the bridge's spring joint

	public GameObject m_shortGroup;
	public GameObject m_mediumGroup;
	public GameObject m_longGroup;
	public Transform m_shortMesh;
	public Transform m_mediumMesh;
	public Transform m_longMesh;

	public float 			m_openingTime = 1f;
	public float 			m_openTime = 1f;
	public float 			m_closingTime = 1f;
	public float 			m_closedTime = 1f;
	[Range(0f,90f)]
	public float 			m_openAngle = 90f;

	public float m_triggerDistance = -10f;

	private BridgeState m_state;
	private float m_timer;
	private bool m_firstFrame = true;
	private float m_currentLength;
	private float m_desiredAngle;
	private bool m_triggered;

	/// <summary>
	/// Compared against the squared spring reaction force; m_breakForceScale multiplies the squared
	/// value.
	/// </summary>
	public float m_breakForce = 100f;
	private float m_breakForceScale = 1f;

	private string m_truckType = string.Empty;
	public List<TruckModifier> m_truckModifiers = new List<TruckModifier>();

	[System.Serializable]
	public class TruckModifier
	{
		public string m_truckName = string.Empty;
		public float m_breakForceScale = 1f;
	}

	private enum BridgeState
	{
		Closed,
		Opening,
		Open,
		Closing
	};

	void Awake()
	{
		if (m_penetrationPreventer)
		{
			// The added detector's Contact flag is polled in FixedUpdate to decide when to turn
			// the preventer off.
			m_penetrationPreventerDetector = m_penetrationPreventer.gameObject.AddComponent<CollisionDetector>();

			// The preventer is enabled only for a left-hinged bridge that starts open at an angle
			// steeper than 85 degrees.
			if (m_hingeFromRight == false && m_startOpen && m_openAngle > 85f)
			{
				m_penetrationPreventer.enabled = true;
			}
			else
			{
				m_penetrationPreventer.enabled = false;
			}
		}
	}

	void OnEnable()
	{
		InitialiseBridge();
	}

	void FixedUpdate()
	{
		// Nothing runs until ActivateAndGetComponents has found both joints.
		if (m_hingeJoint && m_springJoint)
		{
			// to get the hinge joint to recalculate it's angle we need to toggle it's enabled state
			if (m_firstFrame)
			{
				m_hingeJoint.enabled = false;
				m_hingeJoint.enabled = true;
				m_firstFrame = false;
			}

			// Once disabled, the spring stays off until InitialiseBridge re-enables it, leaving
			// the bridge hanging on its hinge alone.
			if (m_springJoint.GetReactionForce(Time.deltaTime).sqrMagnitude > m_breakForce * m_breakForce * m_breakForceScale)
			{
				// break the bridge if the spring force is too great
				m_springJoint.enabled = false;
			}

			// Each state works the same way: the timer accumulates, and once it reaches the
			// state's duration it resets and the next state begins; otherwise the anchor is placed
			// for the current angle. Example: with openingTime 1 and openAngle 90, a timer of 0.5
			// gives SmoothStep 45 degrees.
			switch (m_state)
			{
				case BridgeState.Closed:
					// While waiting for a trigger that has not come, the timer is frozen, so the
					// bridge holds its current pose.
					if (!m_waitForTrigger || m_triggered)
					{
						m_timer += Time.deltaTime;
					}
					if (m_timer >= m_closedTime)
					{
						m_timer = 0f;
						m_state = BridgeState.Opening;
					}
					else
					{
						m_desiredAngle = 0;
						SetSpringJointAnchor(m_desiredAngle, m_currentLength);
					}
					break;
				case BridgeState.Opening:
					if (!m_waitForTrigger || m_triggered)
					{
						m_timer += Time.deltaTime;
					}
					if (m_timer >= m_openingTime)
					{
						m_timer = 0f;
						m_state = BridgeState.Open;
					}
					else
					{
						m_desiredAngle = Mathf.SmoothStep(0, m_openAngle, m_timer / m_openingTime);
						SetSpringJointAnchor(m_desiredAngle, m_currentLength);
					}
					break;
				case BridgeState.Open:
					if (!m_waitForTrigger || m_triggered)
					{
						m_timer += Time.deltaTime;
					}
					if (m_timer >= m_openTime)
					{
						m_timer = 0f;
						m_state = BridgeState.Closing;
					}
					else
					{
						m_desiredAngle = m_openAngle;
						SetSpringJointAnchor(m_desiredAngle, m_currentLength);
					}
					break;
				case BridgeState.Closing:
					if (!m_waitForTrigger || m_triggered)
					{
						m_timer += Time.deltaTime;
					}
					if (m_timer >= m_closingTime)
					{
						m_timer = 0f;
						m_state = BridgeState.Closed;
					}
					else
					{
						m_desiredAngle = Mathf.SmoothStep(m_openAngle, 0, m_timer / m_closingTime);
						SetSpringJointAnchor(m_desiredAngle, m_currentLength);
					}
					break;
			}

			// hack to stop a bug where the bridge start rotates downwards on the wrong hinge
			if (!m_hingeFromRight && m_rigidbody.rotation < -5f)
			{
				m_rigidbody.rotation = 0f;
				m_rigidbody.velocity = Vector2.zero;
				m_rigidbody.angularVelocity = 0f;
			}	

			// After the first reported contact the preventer is disabled and stays off until Awake
			// or InitialiseBridge enable it again.
			if (m_penetrationPreventerDetector && m_penetrationPreventerDetector.Contact && m_penetrationPreventer.enabled)
			{
				m_penetrationPreventer.enabled = false;
			}		
		}
	}

	void OnTriggerStay2D(Collider2D otherCollider)
	{
		// Forwarding Stay to Enter lets a truck that is already inside the trigger after a reset
		// still set the flag.
		OnTriggerEnter2D(otherCollider);
	}

	void OnTriggerEnter2D(Collider2D otherCollider)
	{
		if (!m_triggered && otherCollider.CompareTag ("TruckCollider"))
		{
			m_triggered = true;
		}
	}

	/// <summary>
	/// Places the anchor on a circle of radius length around the hinge. Example: length 10 at 90
	/// degrees gives (0, 10); at 0 degrees it gives (10, 0), which a right hinge mirrors to (0, 0).
	/// </summary>
	private void SetSpringJointAnchor(float desiredAngle, float length)
	{
		Vector2 		anchor;
		
		anchor.x = (Mathf.Cos(desiredAngle * Mathf.Deg2Rad)) * length;
		anchor.y = (Mathf.Sin(desiredAngle * Mathf.Deg2Rad)) * length;
		if (m_hingeFromRight)
		{
			anchor.x = length - anchor.x;
		}
		
		m_springJoint.connectedAnchor	= anchor;
	}

	private void InitialiseBridge()
	{
		// Every group is deactivated first so that only the selected length stays active.
		if (m_shortGroup)
		{
			m_shortGroup.SetActive(false);
		}
		if (m_mediumGroup)
		{
			m_mediumGroup.SetActive(false);
		}
		if (m_longGroup)
		{
			m_longGroup.SetActive(false);
		}

		switch(m_length)
		{
			case Length.Short:
				if (m_shortGroup) {ActivateAndGetComponents(m_shortGroup);}
				if (m_shortMesh)
				{
					// A right hinge mirrors the mesh with a -1 x scale and shifts it by the
					// length, so the mesh extends leftward from the hinge.
					m_shortMesh.localPosition = new Vector3(m_hingeFromRight ? m_shortLength : 0f, 0, 0);
					m_shortMesh.localScale = new Vector3(m_hingeFromRight ? -1 : 1, 1, 1);
				}
				m_currentLength = m_shortLength;
				break;
			case Length.Medium:
				if (m_mediumGroup) {ActivateAndGetComponents(m_mediumGroup);}
				if (m_mediumMesh)
				{
					m_mediumMesh.localPosition = new Vector3(m_hingeFromRight ? m_mediumLength : 0f, 0, 0);
					m_mediumMesh.localScale = new Vector3(m_hingeFromRight ? -1 : 1, 1, 1);
				}
				m_currentLength = m_mediumLength;
				break;
			case Length.Long:
				if (m_longGroup) {ActivateAndGetComponents(m_longGroup);}
				if (m_longMesh)
				{
					m_longMesh.localPosition = new Vector3(m_hingeFromRight ? m_longLength : 0f, 0, 0);
					m_longMesh.localScale = new Vector3(m_hingeFromRight ? -1 : 1, 1, 1);
				}
				m_currentLength = m_longLength;
				break;
		}

		m_timer = 0f;
		m_triggered = false;
		m_firstFrame = true;
		m_springJoint.enabled = true;

		m_desiredAngle = m_startOpen ? m_openAngle : 0;
		// A bridge that does not start open always starts Closed; one that starts open begins in
		// Open when m_instantRotate is set and in Opening otherwise.
		m_state = m_startOpen ? (m_instantRotate ? BridgeState.Open : BridgeState.Opening) : (m_instantRotate ? BridgeState.Closed : BridgeState.Closed);

		Vector3 rigidBodyStartPos = Vector3.zero;
		if (m_hingeFromRight && m_startOpen)
		{
			// For a right-hinged bridge starting open, the body moves to the mirrored circle
			// point. Example: length 10 at 90 degrees gives (10, 10).
			rigidBodyStartPos = new Vector2((Mathf.Cos(m_openAngle * Mathf.Deg2Rad)), (Mathf.Sin(m_openAngle * Mathf.Deg2Rad))) * m_currentLength;
			rigidBodyStartPos.x = m_currentLength - rigidBodyStartPos.x;
			m_rigidbody.transform.localPosition = rigidBodyStartPos;
		}
		// A right-hinged bridge rotates the other way, so the angle is negated.
		float angle = m_hingeFromRight ? -m_desiredAngle : m_desiredAngle;
		m_rigidbody.rotation = angle;
		m_rigidbody.transform.localEulerAngles = new Vector3 (0f, 0f, angle);
		// The hinge sits at the hinged end and the spring's own anchor at the opposite, free end.
		m_hingeJoint.anchor = m_hingeJoint.connectedAnchor = new Vector2(m_hingeFromRight ? m_currentLength : 0, 0);

		m_springJoint.anchor = new Vector2(m_hingeFromRight ? 0 : m_currentLength, 0);
		SetSpringJointAnchor(m_openAngle, m_currentLength);

		if (m_penetrationPreventer && m_hingeFromRight == false && m_startOpen && m_openAngle > 85f)
		{
			m_penetrationPreventer.enabled = true;
		}
	}

	private void ActivateAndGetComponents(GameObject go)
	{
		HingeJoint2D hinge;
		Rigidbody2D rigidbody;

		go.SetActive(true);
		
		// Takes the first HingeJoint2D in the group. The spring and rigidbody must share the
		// hinge's object, and if either is missing, the previously cached reference stays.
		if (hinge = go.GetComponentInChildren<HingeJoint2D> ()) 
		{
			m_hingeJoint = hinge;

			SpringJoint2D spring;
			if (spring = m_hingeJoint.GetComponent<SpringJoint2D>())
			{
				m_springJoint = spring;
			}

			if (rigidbody = m_hingeJoint.GetComponent<Rigidbody2D>())
			{
				m_rigidbody = rigidbody;
			}
		}
	}

	public void UpdateTruckType(string truckType)
	{
		m_truckType = truckType;

		m_breakForceScale = 1f;
		if (m_truckModifiers != null)
		{
			// When several entries match, the last one wins; with no match the scale stays 1.
			foreach (TruckModifier mod in m_truckModifiers)
			{
				if (mod.m_truckName == m_truckType)
				{
					m_breakForceScale = mod.m_breakForceScale;
				}
			}
		}
	}
}
