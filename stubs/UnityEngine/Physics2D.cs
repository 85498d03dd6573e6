// Stand-in for Unity's 2D physics (Rigidbody2D, the Collider2D family, Collision2D, ContactPoint2D, joints, effectors, PhysicsMaterial2D; Unity engine): they keep what the code sets; added forces change a body's velocity at each physics step; nothing moves or collides by itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RigidbodyType2D
	{
		Dynamic,
		Kinematic,
		Static
	}

	public class PhysicsMaterial2D : Object
	{
		public float friction { get; set; } = 0.4f;
	}

	public sealed class Rigidbody2D : Component
	{
		static readonly HashSet<Rigidbody2D> s_pushed = new HashSet<Rigidbody2D>();
		static readonly HashSet<Rigidbody2D> s_lastPushed = new HashSet<Rigidbody2D>();
		[NonSerialized]
		Vector2 m_force;
		[NonSerialized]
		float m_torque;

		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float inertia { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool simulated { get; set; } = true;
		public RigidbodyType2D bodyType { get; set; }
		public Vector2 centerOfMass { get; set; }

		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		/// <summary>The body's place: that of its transform, which setting it moves.</summary>
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>The body's angle about z, in degrees: that of its transform.</summary>
		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
		}

		public Vector2 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		public void AddForce(Vector2 force)
		{
			m_force += force;
			s_pushed.Add(this);
		}

		/// <summary>A force at a point: the force on the body, and the turn that it gives about the centre of mass.</summary>
		public void AddForceAtPosition(Vector2 force, Vector2 position)
		{
			AddForce(force);
			Vector2 arm = position - worldCenterOfMass;
			AddTorque(arm.x * force.y - arm.y * force.x);
		}

		public void AddTorque(float torque)
		{
			m_torque += torque;
			s_pushed.Add(this);
		}

		/// <summary>The velocity of the body at a world point: its velocity plus that of its turn.</summary>
		public Vector2 GetPointVelocity(Vector2 point)
		{
			Vector2 arm = point - worldCenterOfMass;
			float spin = angularVelocity * Mathf.Deg2Rad;
			return velocity + new Vector2(-spin * arm.y, spin * arm.x);
		}

		/// <summary>The force that the last physics step applied to the body (impulses spread over the step).</summary>
		[NonSerialized]
		internal Vector2 m_lastForce;

		/// <summary>One physics step: the forces added since the last step change the velocities of the dynamic, simulated bodies.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in s_lastPushed)
			{
				body.m_lastForce = Vector2.zero;
			}
			s_lastPushed.Clear();
			s_lastPushed.UnionWith(s_pushed);
			foreach (Rigidbody2D body in s_pushed.ToList())
			{
				body.m_lastForce = body.m_force;
				if (body && body.simulated && body.bodyType == RigidbodyType2D.Dynamic && body.mass > 0f)
				{
					body.velocity += body.m_force * dt / body.mass;
					body.angularVelocity += body.m_torque * dt / body.inertia * Mathf.Rad2Deg;
				}
				body.m_force = Vector2.zero;
				body.m_torque = 0f;
			}
			s_pushed.Clear();
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public bool usedByEffector { get; set; }
		public Vector2 offset { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody2D>(); }
		}

		/// <summary>The world box around the shape's points.</summary>
		public Bounds bounds
		{
			get
			{
				Vector2[] corners = LocalPoints().Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
				if (corners.Length == 0)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Vector2 min = corners[0];
				Vector2 max = corners[0];
				foreach (Vector2 c in corners)
				{
					min = new Vector2(Mathf.Min(min.x, c.x), Mathf.Min(min.y, c.y));
					max = new Vector2(Mathf.Max(max.x, c.x), Mathf.Max(max.y, c.y));
				}
				Bounds b = new Bounds();
				b.SetMinMax(new Vector3(min.x, min.y, transform.position.z), new Vector3(max.x, max.y, transform.position.z));
				return b;
			}
		}

		/// <summary>The points that span the shape, in its own space and before the offset.</summary>
		internal virtual IEnumerable<Vector2> LocalPoints()
		{
			yield return Vector2.zero;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override IEnumerable<Vector2> LocalPoints()
		{
			Vector2 half = size * 0.5f;
			yield return new Vector2(-half.x, -half.y);
			yield return new Vector2(half.x, half.y);
			yield return new Vector2(-half.x, half.y);
			yield return new Vector2(half.x, -half.y);
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override IEnumerable<Vector2> LocalPoints()
		{
			yield return new Vector2(-radius, -radius);
			yield return new Vector2(radius, radius);
		}
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		[SerializeField]
		Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = (Vector2[])value.Clone(); }
		}

		internal override IEnumerable<Vector2> LocalPoints()
		{
			return m_Points;
		}
	}

	/// <summary>A point where two colliders touch, as the physics reports it.</summary>
	public struct ContactPoint2D
	{
		Vector2 m_Point;
		Vector2 m_Normal;

		public Vector2 point
		{
			get { return m_Point; }
		}

		public Vector2 normal
		{
			get { return m_Normal; }
		}
	}

	/// <summary>A collision as the physics reports it to OnCollisionEnter2D/Stay2D/Exit2D: the other collider, the relative velocity, the contacts.</summary>
	public class Collision2D
	{
		Collider2D m_Collider;
		Vector2 m_RelativeVelocity;
		ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

		public Collider2D collider
		{
			get { return m_Collider; }
		}

		public Rigidbody2D rigidbody
		{
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}

		public Vector2 relativeVelocity
		{
			get { return m_RelativeVelocity; }
		}

		public ContactPoint2D[] contacts
		{
			get { return m_Contacts; }
		}
	}

	[Serializable]
	public struct JointAngleLimits2D
	{
		public float max { get; set; }
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }

		/// <summary>The force that the joint applies to hold its body: against the force that the last physics step applied to the body.</summary>
		public Vector2 GetReactionForce(float timeStep)
		{
			Rigidbody2D body = GetComponent<Rigidbody2D>();
			return body != null ? -body.m_lastForce : Vector2.zero;
		}
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
		public Vector2 connectedAnchor { get; set; }
	}

	public sealed class HingeJoint2D : AnchoredJoint2D
	{
		public JointAngleLimits2D limits { get; set; }
	}

	public sealed class SpringJoint2D : AnchoredJoint2D
	{
		public float distance { get; set; } = 1f;
		public bool autoConfigureDistance { get; set; } = true;
		public float dampingRatio { get; set; }
		public float frequency { get; set; } = 1f;
	}

	public sealed class SliderJoint2D : AnchoredJoint2D
	{
	}

	public enum EffectorSelection2D
	{
		Rigidbody,
		Collider
	}

	public enum EffectorForceMode2D
	{
		Constant = 0,
		InverseSquared = 2
	}

	public class Effector2D : Behaviour
	{
		public bool useColliderMask { get; set; }
		public int colliderMask { get; set; } = -1;
	}

	public class AreaEffector2D : Effector2D
	{
		public float forceAngle { get; set; }
		public float forceMagnitude { get; set; }
		public float drag { get; set; }
		public float angularDrag { get; set; }
		public EffectorSelection2D forceTarget { get; set; }
	}

	public class PointEffector2D : Effector2D
	{
		public float forceMagnitude { get; set; }
		public EffectorSelection2D forceSource { get; set; }
		public EffectorSelection2D forceTarget { get; set; }
		public EffectorForceMode2D forceMode { get; set; }
	}
}
