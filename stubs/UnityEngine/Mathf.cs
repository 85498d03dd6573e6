// Stand-in for UnityEngine.Mathf (Unity engine): real maths, the members that the game calls.
using System;

namespace UnityEngine
{
	/// <summary>Float maths helpers with Unity's names and rules (Sign(0) is 1, Round goes half to even, Lerp clamps t).</summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		static readonly int[] s_perlinPermutation = BuildPerlinPermutation();

		public static float Sin(float f)
		{
			return (float)Math.Sin(f);
		}

		public static float Cos(float f)
		{
			return (float)Math.Cos(f);
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		/// <summary>1 for zero and positive values, -1 for negative ones.</summary>
		public static float Sign(float f)
		{
			return f >= 0f ? 1f : -1f;
		}

		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		/// <summary>Rounds to the nearest integer; a value halfway between goes to the even one.</summary>
		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			if (value > 1f)
			{
				return 1f;
			}
			return value;
		}

		/// <summary>Linear interpolation from a to b; t is clamped to [0, 1].</summary>
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpAngle(float a, float b, float t)
		{
			float delta = Repeat(b - a, 360f);
			return a + (delta > 180f ? delta - 360f : delta) * Clamp01(t);
		}

		/// <summary>Interpolates from from to to with a smooth start and end (Hermite 3t² - 2t³); t is clamped to [0, 1].</summary>
		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3f - 2f * t);
			return to * t + from * (1f - t);
		}

		/// <summary>True when a and b differ by less than a small amount relative to their size.</summary>
		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(0.000001f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		/// <summary>Wraps t into [0, length).</summary>
		public static float Repeat(float t, float length)
		{
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		/// <summary>Smooth 2D gradient noise: a value in [0, 1] that changes smoothly with x and y; the same point always gives the same value.</summary>
		public static float PerlinNoise(float x, float y)
		{
			double fx = Math.Floor(x);
			double fy = Math.Floor(y);
			int xi = (int)((long)fx & 255);
			int yi = (int)((long)fy & 255);
			float xf = (float)(x - fx);
			float yf = (float)(y - fy);
			float u = Fade(xf);
			float v = Fade(yf);
			int[] p = s_perlinPermutation;
			int aa = p[p[xi] + yi];
			int ab = p[p[xi] + yi + 1];
			int ba = p[p[xi + 1] + yi];
			int bb = p[p[xi + 1] + yi + 1];
			float bottom = LerpUnclampedInternal(Gradient(aa, xf, yf), Gradient(ba, xf - 1f, yf), u);
			float top = LerpUnclampedInternal(Gradient(ab, xf, yf - 1f), Gradient(bb, xf - 1f, yf - 1f), u);
			float n = LerpUnclampedInternal(bottom, top, v);
			return Clamp01(0.5f + 0.5f * n);
		}

		static float Fade(float t)
		{
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		static float LerpUnclampedInternal(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		static float Gradient(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		/// <summary>A fixed shuffle of 0..255 (from a fixed-seed generator), doubled so lookups need no wrap.</summary>
		static int[] BuildPerlinPermutation()
		{
			int[] perm = new int[256];
			for (int i = 0; i < 256; i++)
			{
				perm[i] = i;
			}
			uint state = 0x2545F491u;
			for (int i = 255; i > 0; i--)
			{
				state = state * 1664525u + 1013904223u;
				int j = (int)((state >> 8) % (uint)(i + 1));
				int swap = perm[i];
				perm[i] = perm[j];
				perm[j] = swap;
			}
			int[] doubled = new int[512];
			for (int i = 0; i < 512; i++)
			{
				doubled[i] = perm[i & 255];
			}
			return doubled;
		}
	}
}
