// Stand-in for Unity's 3D physics as the scripts use it (Rigidbody; Unity engine): it keeps what the code sets; forces added change its velocity at each physics step; a move set by MovePosition is made at the step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public sealed class Rigidbody : Component
	{
		static readonly HashSet<Rigidbody> s_pushed = new HashSet<Rigidbody>();
		[NonSerialized]
		Vector3 m_force;
		[NonSerialized]
		Vector3? m_moveTo;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public Vector3 centerOfMass { get; set; }
		public bool isKinematic { get; set; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float dt = Time.fixedDeltaTime;
			m_force += mode == ForceMode.Force ? force : mode == ForceMode.Acceleration ? force * mass : mode == ForceMode.Impulse ? force / dt : force * mass / dt;
			s_pushed.Add(this);
		}

		/// <summary>A force at a point; the turn that it would give is not kept.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
		}

		public void MovePosition(Vector3 position)
		{
			m_moveTo = position;
			s_pushed.Add(this);
		}

		/// <summary>One physics step: the forces added since the last step change the velocities; the moves asked for are made.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody body in s_pushed.ToList())
			{
				if (body && !body.isKinematic && body.mass > 0f)
				{
					body.velocity += body.m_force * (dt / body.mass);
				}
				if (body && body.m_moveTo.HasValue)
				{
					body.transform.position = body.m_moveTo.Value;
				}
				body.m_force = Vector3.zero;
				body.m_moveTo = null;
			}
			s_pushed.Clear();
		}
	}
}
