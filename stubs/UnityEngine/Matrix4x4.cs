// Stand-in for UnityEngine.Matrix4x4 (Unity engine): real maths, the members that the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>A 4x4 matrix; field mRC is row R, column C. Points are column vectors, so M * v transforms v.</summary>
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		/// <summary>The matrix with the four given columns.</summary>
		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public static Matrix4x4 identity
		{
			get
			{
				return new Matrix4x4(
					new Vector4(1f, 0f, 0f, 0f),
					new Vector4(0f, 1f, 0f, 0f),
					new Vector4(0f, 0f, 1f, 0f),
					new Vector4(0f, 0f, 0f, 1f));
			}
		}

		public static Matrix4x4 zero
		{
			get { return new Matrix4x4(); }
		}

		/// <summary>The entry at the given row and column.</summary>
		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		/// <summary>The entry at index row + column * 4 (column by column).</summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		/// <summary>The inverse matrix; the zero matrix when this one cannot be inverted.</summary>
		public Matrix4x4 inverse
		{
			get { return Inverse(this); }
		}

		/// <summary>Translation by pos after rotation q after scale s.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
			Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
			Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4(
				new Vector4(xAxis.x, xAxis.y, xAxis.z, 0f),
				new Vector4(yAxis.x, yAxis.y, yAxis.z, 0f),
				new Vector4(zAxis.x, zAxis.y, zAxis.z, 0f),
				new Vector4(pos.x, pos.y, pos.z, 1f));
		}

		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			double[] a = new double[16];
			for (int i = 0; i < 16; i++)
			{
				a[i] = m[i / 4, i % 4];
			}
			// Gauss-Jordan elimination with partial pivoting on [a | I], a stored row-major.
			double[] inv = new double[16];
			for (int i = 0; i < 4; i++)
			{
				inv[i * 4 + i] = 1.0;
			}
			for (int column = 0; column < 4; column++)
			{
				int pivot = column;
				for (int row = column + 1; row < 4; row++)
				{
					if (Math.Abs(a[row * 4 + column]) > Math.Abs(a[pivot * 4 + column]))
					{
						pivot = row;
					}
				}
				if (Math.Abs(a[pivot * 4 + column]) < 1e-12)
				{
					return zero;
				}
				if (pivot != column)
				{
					for (int k = 0; k < 4; k++)
					{
						double swap = a[column * 4 + k];
						a[column * 4 + k] = a[pivot * 4 + k];
						a[pivot * 4 + k] = swap;
						swap = inv[column * 4 + k];
						inv[column * 4 + k] = inv[pivot * 4 + k];
						inv[pivot * 4 + k] = swap;
					}
				}
				double scale = 1.0 / a[column * 4 + column];
				for (int k = 0; k < 4; k++)
				{
					a[column * 4 + k] *= scale;
					inv[column * 4 + k] *= scale;
				}
				for (int row = 0; row < 4; row++)
				{
					if (row == column)
					{
						continue;
					}
					double factor = a[row * 4 + column];
					if (factor == 0.0)
					{
						continue;
					}
					for (int k = 0; k < 4; k++)
					{
						a[row * 4 + k] -= factor * a[column * 4 + k];
						inv[row * 4 + k] -= factor * inv[column * 4 + k];
					}
				}
			}
			Matrix4x4 result = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					result[row, column] = (float)inv[row * 4 + column];
				}
			}
			return result;
		}

		/// <summary>The point transformed by this matrix taken as an affine transform (the bottom row is ignored).</summary>
		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 result = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					result[row, column] =
						lhs[row, 0] * rhs[0, column] +
						lhs[row, 1] * rhs[1, column] +
						lhs[row, 2] * rhs[2, column] +
						lhs[row, 3] * rhs[3, column];
				}
			}
			return result;
		}

		/// <summary>
		/// Every entry is compared exactly here, whereas Unity compares the four columns with
		/// Vector4's ==, which treats columns a tiny distance apart as equal, so nearly equal
		/// matrices match in Unity but not here.
		/// </summary>
		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			for (int i = 0; i < 16; i++)
			{
				if (lhs[i] != rhs[i])
				{
					return false;
				}
			}
			return true;
		}

		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Matrix4x4 other)
		{
			for (int i = 0; i < 16; i++)
			{
				if (!this[i].Equals(other[i]))
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object other)
		{
			return other is Matrix4x4 m && Equals(m);
		}

		public override int GetHashCode()
		{
			HashCode hash = new HashCode();
			for (int i = 0; i < 16; i++)
			{
				hash.Add(this[i]);
			}
			return hash.ToHashCode();
		}

		/// <summary>The four rows, one a line, tab-separated, five decimals.</summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
				m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
		}
	}
}
