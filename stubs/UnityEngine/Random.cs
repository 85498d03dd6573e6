// Stand-in for UnityEngine.Random (Unity engine): random numbers from System.Random, the members that the game calls.
namespace UnityEngine
{
	/// <summary>Unity's static random numbers, drawn from one System.Random.</summary>
	public static class Random
	{
		/// <summary>Steps of value: 2^24, the precision of a float in [0, 1].</summary>
		const int k_valueSteps = 1 << 24;

		static System.Random s_random = new System.Random();

		/// <summary>Restarts the sequence from seed: the same seed gives the same numbers.</summary>
		public static void InitState(int seed)
		{
			s_random = new System.Random(seed);
		}

		/// <summary>A number in [0, 1], both ends included.</summary>
		public static float value
		{
			get { return s_random.Next(k_valueSteps + 1) / (float)k_valueSteps; }
		}

		/// <summary>A number in [minInclusive, maxInclusive], both ends included.</summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		/// <summary>
		/// A whole number from minInclusive up to, but not including, maxExclusive; minInclusive when the two are equal.
		/// When maxExclusive is below minInclusive the answer lies in (maxExclusive, minInclusive].
		/// </summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
			{
				return minInclusive;
			}
			if (minInclusive < maxExclusive)
			{
				return (int)s_random.NextInt64(minInclusive, maxExclusive);
			}
			return (int)s_random.NextInt64((long)maxExclusive + 1, (long)minInclusive + 1);
		}
	}
}
