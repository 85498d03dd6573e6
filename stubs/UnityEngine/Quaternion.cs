// Stand-in for UnityEngine.Quaternion (Unity engine): real maths, the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A rotation. Euler angles follow Unity's order: a rotation of z degrees about z, then x about x, then y about y
	/// (all about the fixed axes), so Euler(x, y, z) = AngleAxis(y, up) * AngleAxis(x, right) * AngleAxis(z, forward).
	/// </summary>
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		/// <summary>Tolerance of == and of Angle's "same rotation" test.</summary>
		public const float kEpsilon = 0.000001f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		/// <summary>This rotation scaled to unit length; identity when it has no length.</summary>
		public Quaternion normalized
		{
			get
			{
				float length = (float)Math.Sqrt(Dot(this, this));
				if (length < Mathf.Epsilon)
				{
					return identity;
				}
				return new Quaternion(x / length, y / length, z / length, w / length);
			}
		}

		/// <summary>The rotation as Euler angles in degrees, each in [0, 360).</summary>
		public Vector3 eulerAngles
		{
			get { return ToEulerDegrees(this); }
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		/// <summary>Rotation of angle degrees about axis (the axis need not be of unit length).</summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 unit = axis.normalized;
			if (unit.sqrMagnitude == 0f)
			{
				return identity;
			}
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(unit.x * s, unit.y * s, unit.z * s, (float)Math.Cos(half));
		}

		/// <summary>Rotation of z degrees about z, x degrees about x and y degrees about y, in that order.</summary>
		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * Mathf.Deg2Rad * 0.5;
			double hy = y * Mathf.Deg2Rad * 0.5;
			double hz = z * Mathf.Deg2Rad * 0.5;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			// qy * qx * qz, written out
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		/// <summary>The shortest rotation that turns the direction fromDirection into toDirection.</summary>
		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			if (from.sqrMagnitude == 0f || to.sqrMagnitude == 0f)
			{
				return identity;
			}
			float dot = Vector3.Dot(from, to);
			if (dot >= 1f - kEpsilon)
			{
				return identity;
			}
			if (dot <= -1f + kEpsilon)
			{
				// Opposite directions: half a turn about any axis at right angles to from.
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 0.000001f)
				{
					axis = Vector3.Cross(Vector3.up, from);
				}
				axis = axis.normalized;
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 cross = Vector3.Cross(from, to);
			return new Quaternion(cross.x, cross.y, cross.z, 1f + dot).normalized;
		}

		/// <summary>The rotation whose forward (z) axis points along forward and whose up (y) axis leans towards upwards.</summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 zAxis = forward.normalized;
			if (zAxis.sqrMagnitude == 0f)
			{
				return identity;
			}
			Vector3 xAxis = Vector3.Cross(upwards, zAxis);
			if (xAxis.sqrMagnitude < 0.000001f)
			{
				// upwards is along forward: no roll can be chosen from it.
				return FromToRotation(Vector3.forward, zAxis);
			}
			xAxis = xAxis.normalized;
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			return FromAxes(xAxis, yAxis, zAxis);
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float lengthSquared = Dot(rotation, rotation);
			if (lengthSquared == 0f)
			{
				return rotation;
			}
			return new Quaternion(-rotation.x / lengthSquared, -rotation.y / lengthSquared, -rotation.z / lengthSquared, rotation.w / lengthSquared);
		}

		/// <summary>The angle in degrees between two rotations.</summary>
		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return dot > 1f - kEpsilon ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
		}

		/// <summary>Interpolates from a to b along the shorter way and normalises the result; t is clamped to [0, 1].</summary>
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			return new Quaternion(
				a.x + (b.x - a.x) * t,
				a.y + (b.y - a.y) * t,
				a.z + (b.z - a.z) * t,
				a.w + (b.w - a.w) * t).normalized;
		}

		/// <summary>Rotation rhs followed by rotation lhs.</summary>
		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		/// <summary>The point rotated by rotation.</summary>
		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float xx = rotation.x * rotation.x;
			float yy = rotation.y * rotation.y;
			float zz = rotation.z * rotation.z;
			float xy = rotation.x * rotation.y;
			float xz = rotation.x * rotation.z;
			float yz = rotation.y * rotation.z;
			float wx = rotation.w * rotation.x;
			float wy = rotation.w * rotation.y;
			float wz = rotation.w * rotation.z;
			return new Vector3(
				(1f - 2f * (yy + zz)) * point.x + 2f * (xy - wz) * point.y + 2f * (xz + wy) * point.z,
				2f * (xy + wz) * point.x + (1f - 2f * (xx + zz)) * point.y + 2f * (yz - wx) * point.z,
				2f * (xz - wy) * point.x + 2f * (yz + wx) * point.y + (1f - 2f * (xx + yy)) * point.z);
		}

		/// <summary>True when the two rotations are the same (or almost).</summary>
		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Dot(lhs, rhs) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Quaternion other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		public override bool Equals(object other)
		{
			return other is Quaternion q && Equals(q);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, z, w);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}

		/// <summary>The rotation whose matrix has the given (orthonormal) columns.</summary>
		static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
		{
			float m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x;
			float m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y;
			float m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return q.normalized;
		}

		/// <summary>Euler angles (degrees, each in [0, 360)) of a rotation, in Unity's z-x-y order.</summary>
		static Vector3 ToEulerDegrees(Quaternion q)
		{
			q = q.normalized;
			double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
			// Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from.
			double m01 = 2.0 * (qx * qy - qw * qz);
			double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
			double m02 = 2.0 * (qx * qz + qw * qy);
			double m10 = 2.0 * (qx * qy + qw * qz);
			double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);
			double m12 = 2.0 * (qy * qz - qw * qx);
			double m22 = 1.0 - 2.0 * (qx * qx + qy * qy);
			double sinX = Math.Max(-1.0, Math.Min(1.0, -m12));
			double ex, ey, ez;
			if (Math.Abs(sinX) < 0.9999995)
			{
				ex = Math.Asin(sinX);
				ey = Math.Atan2(m02, m22);
				ez = Math.Atan2(m10, m11);
			}
			else
			{
				// Looking straight up or down: y and z turn about the same axis, so z is taken as 0.
				ex = sinX > 0.0 ? Math.PI * 0.5 : -Math.PI * 0.5;
				ey = sinX > 0.0 ? Math.Atan2(m01, m00) : Math.Atan2(-m01, m00);
				ez = 0.0;
			}
			return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
		}

		static float WrapDegrees(double radians)
		{
			double degrees = radians * (180.0 / Math.PI);
			degrees %= 360.0;
			if (degrees < 0.0)
			{
				degrees += 360.0;
			}
			float result = (float)degrees;
			return result >= 360f ? 0f : result;
		}
	}
}
