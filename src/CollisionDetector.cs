/*
 * Records the latest 2D collision with a collider carrying m_tag or m_tagAlt, or with any collider
 * when m_allowAllCollisions is set, so other code can poll contact, impact strength, normal and
 * position, or subscribe to OnCollision. Unity runs FixedUpdate before each physics step and its
 * collision callbacks, so the reset there means the fields describe only the latest step.
 */
using System;
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
	public bool Contact
	{
		get
		{
			return this.m_contact;
		}
		set
		{
			this.m_contact = value;
		}
	}

	public float ImpactForceSquared
	{
		get
		{
			return this.m_impactForceSquared;
		}
	}

	public Vector2 ImpactRelativeVelocity
	{
		get
		{
			return this.m_impactRelativeVelocity;
		}
	}

	public Vector2 ImpactNormal
	{
		get
		{
			return this.m_impactNormal;
		}
	}

	public Vector3 ImpactPosition
	{
		get
		{
			return this.m_impactPosition;
		}
	}

	public bool UpdateImpactPosition
	{
		get
		{
			return this.m_updateImpactPosition;
		}
		set
		{
			this.m_updateImpactPosition = value;
		}
	}

	public Vector3 ColliderPosition
	{
		get
		{
			return this.m_colliderPosition;
		}
	}

	private void FixedUpdate()
	{
		this.m_contact = false;
		this.m_impactForceSquared = 0f;
		// Vector2.right matches the field initializer as the neutral normal.
		// ImpactRelativeVelocity and ColliderPosition are never reset and keep their last values.
		this.m_impactNormal = Vector2.right;
		this.m_impactPosition = base.transform.position;
	}

	private void OnDisable()
	{
		this.m_contact = false;
		this.m_impactForceSquared = 0f;
		this.m_impactNormal = Vector2.right;
		this.m_impactPosition = base.transform.position;
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		this.ProcessCollision(collision);
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		this.ProcessCollision(collision);
	}

	private void ProcessCollision(Collision2D collision)
	{
		if ((!string.IsNullOrEmpty(this.m_tag) && collision.collider.CompareTag(this.m_tag)) || (!string.IsNullOrEmpty(this.m_tagAlt) && collision.collider.CompareTag(this.m_tagAlt)) || this.m_allowAllCollisions)
		{
			ContactPoint2D contactPoint2D = collision.contacts[0];
			this.m_contact = true;
			this.m_impactRelativeVelocity = collision.relativeVelocity;
			// Speed squared is scaled by the cosine between the velocity direction and the contact
			// normal, and negative results become 0. For example, relative velocity (3,4) has
			// sqrMagnitude 25 and direction (0.6,0.8). With normal (0,1) the dot is 0.8, giving
			// 20; with normal (0,-1) it would be -20, clamped to 0.
			this.m_impactForceSquared = Mathf.Max(collision.relativeVelocity.sqrMagnitude * Vector2.Dot(collision.relativeVelocity.normalized, contactPoint2D.normal), 0f);
			this.m_impactNormal = contactPoint2D.normal;
			if (this.m_updateImpactPosition)
			{
				// Without UpdateImpactPosition, the position stays at this object's transform
				// position from the last reset.
				this.m_impactPosition = new Vector3(contactPoint2D.point.x, contactPoint2D.point.y, collision.collider.transform.position.z);
			}
			this.m_colliderPosition = collision.collider.transform.position;
			if (this.OnCollision != null)
			{
				this.OnCollision.Invoke(this);
			}
		}
	}

	public bool m_allowAllCollisions;

	public string m_tag = "TruckCollider";

	public string m_tagAlt = "Ski";

	private bool m_contact;

	private float m_impactForceSquared;

	private Vector2 m_impactRelativeVelocity;

	private Vector2 m_impactNormal = Vector2.right;

	private Vector3 m_impactPosition;

	private bool m_updateImpactPosition;

	private Vector3 m_colliderPosition;

	public Action<CollisionDetector> OnCollision;
}
