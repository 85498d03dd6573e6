// Stand-in for UnityEngine.Bounds (Unity engine): real maths, the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>An axis-aligned box given by its centre and its half-size (extents).</summary>
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		/// <summary>The box around center with the full size size.</summary>
		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		/// <summary>The smallest corner: center - extents.</summary>
		public Vector3 min
		{
			get { return m_Center - m_Extents; }
		}

		/// <summary>The largest corner: center + extents.</summary>
		public Vector3 max
		{
			get { return m_Center + m_Extents; }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs)
		{
			return lhs.m_Center == rhs.m_Center && lhs.m_Extents == rhs.m_Extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Bounds other)
		{
			return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
		}

		public override bool Equals(object other)
		{
			return other is Bounds bounds && Equals(bounds);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(m_Center, m_Extents);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
		}
	}
}
