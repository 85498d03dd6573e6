// Stand-in for UnityEngine.Rect (Unity engine): real maths, the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>An axis-aligned rectangle: a corner (x, y) at its minimum and a width and height.</summary>
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			m_XMin = x;
			m_YMin = y;
			m_Width = width;
			m_Height = height;
		}

		public float x
		{
			get { return m_XMin; }
		}

		public float y
		{
			get { return m_YMin; }
		}

		public float width
		{
			get { return m_Width; }
		}

		public float height
		{
			get { return m_Height; }
		}

		/// <summary>The left edge.</summary>
		public float xMin
		{
			get { return m_XMin; }
		}

		/// <summary>The bottom edge.</summary>
		public float yMin
		{
			get { return m_YMin; }
		}

		/// <summary>The right edge.</summary>
		public float xMax
		{
			get { return m_XMin + m_Width; }
		}

		/// <summary>The top edge.</summary>
		public float yMax
		{
			get { return m_YMin + m_Height; }
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.m_XMin == rhs.m_XMin && lhs.m_YMin == rhs.m_YMin && lhs.m_Width == rhs.m_Width && lhs.m_Height == rhs.m_Height;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Rect other)
		{
			return m_XMin.Equals(other.m_XMin) && m_YMin.Equals(other.m_YMin) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
		}

		public override bool Equals(object other)
		{
			return other is Rect rect && Equals(rect);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_XMin, m_YMin, m_Width, m_Height);
		}
	}
}
