// Stand-in for Unity's 3D physics as the scripts use it (Rigidbody; Unity engine): it keeps what the code sets; forces added change its velocity at each physics step; a move set by MovePosition is made at the step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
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

		/// <summary>A force at a point; the turn that it would give is not kept.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			m_force += force;
			s_pushed.Add(this);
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
				if (body && body.mass > 0f)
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
