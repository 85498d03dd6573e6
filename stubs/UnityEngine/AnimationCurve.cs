// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): real Hermite evaluation, holding the end values outside the keys; the members that the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>One key of an AnimationCurve: a time, a value, and the slopes of the curve as it comes in and goes out.</summary>
	[Serializable]
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		/// <summary>A key with flat tangents.</summary>
		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time
		{
			get { return m_Time; }
		}

		public float value
		{
			get { return m_Value; }
		}

		/// <summary>Slope (value per unit of time) of the curve arriving at this key.</summary>
		public float inTangent
		{
			get { return m_InTangent; }
			set { m_InTangent = value; }
		}

		/// <summary>Slope (value per unit of time) of the curve leaving this key.</summary>
		public float outTangent
		{
			get { return m_OutTangent; }
			set { m_OutTangent = value; }
		}
	}

	/// <summary>
	/// A curve through keys sorted by time. Between two keys it is the cubic Hermite spline set by their values and
	/// tangents; an infinite tangent makes the segment a step that holds the left key's value. Before the first key and
	/// after the last one it holds their values.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_keys = new List<Keyframe>();

		/// <summary>A curve with no keys; it evaluates to 0.</summary>
		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			SetKeys(keys);
		}

		/// <summary>A copy of the keys, sorted by time.</summary>
		public Keyframe[] keys
		{
			get { return m_keys.ToArray(); }
		}

		/// <summary>The curve's value at time.</summary>
		public float Evaluate(float time)
		{
			int count = m_keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1)
			{
				return m_keys[0].value;
			}
			Keyframe first = m_keys[0];
			Keyframe last = m_keys[count - 1];
			if (time < first.time)
			{
				return first.value;
			}
			if (time > last.time)
			{
				return last.value;
			}
			int index = FindSegment(time);
			return EvaluateSegment(m_keys[index], m_keys[index + 1], time);
		}

		/// <summary>Adds a key with smooth tangents; returns its index, or -1 when a key already sits at that time.</summary>
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0)
			{
				float slope = SmoothSlope(index);
				Keyframe key = m_keys[index];
				key.inTangent = slope;
				key.outTangent = slope;
				m_keys[index] = key;
			}
			return index;
		}

		/// <summary>Adds key; returns its index, or -1 when a key already sits at that time.</summary>
		public int AddKey(Keyframe key)
		{
			for (int i = 0; i < m_keys.Count; i++)
			{
				if (m_keys[i].time == key.time)
				{
					return -1;
				}
			}
			int index = InsertionIndex(key.time);
			m_keys.Insert(index, key);
			return index;
		}

		void SetKeys(Keyframe[] keys)
		{
			m_keys = new List<Keyframe>(keys ?? new Keyframe[0]);
			// A stable sort: keys at the same time keep their order.
			KeyValuePair<Keyframe, int>[] indexed = new KeyValuePair<Keyframe, int>[m_keys.Count];
			for (int i = 0; i < indexed.Length; i++)
			{
				indexed[i] = new KeyValuePair<Keyframe, int>(m_keys[i], i);
			}
			Array.Sort(indexed, (left, right) =>
			{
				int byTime = left.Key.time.CompareTo(right.Key.time);
				return byTime != 0 ? byTime : left.Value.CompareTo(right.Value);
			});
			for (int i = 0; i < indexed.Length; i++)
			{
				m_keys[i] = indexed[i].Key;
			}
		}

		/// <summary>Where a key at time goes to keep the keys sorted.</summary>
		int InsertionIndex(float time)
		{
			int index = 0;
			while (index < m_keys.Count && m_keys[index].time < time)
			{
				index++;
			}
			return index;
		}

		/// <summary>The slope through the neighbours of the key at index (to the one neighbour at an end; flat for a lone key).</summary>
		float SmoothSlope(int index)
		{
			int previous = Math.Max(index - 1, 0);
			int next = Math.Min(index + 1, m_keys.Count - 1);
			float dt = m_keys[next].time - m_keys[previous].time;
			if (previous == next || dt == 0f)
			{
				return 0f;
			}
			return (m_keys[next].value - m_keys[previous].value) / dt;
		}

		/// <summary>The index i of the segment with keys[i].time &lt;= time &lt;= keys[i + 1].time (time lies within the keys).</summary>
		int FindSegment(float time)
		{
			int low = 0;
			int high = m_keys.Count - 2;
			while (low < high)
			{
				int middle = (low + high + 1) / 2;
				if (m_keys[middle].time <= time)
				{
					low = middle;
				}
				else
				{
					high = middle - 1;
				}
			}
			return low;
		}

		static float EvaluateSegment(Keyframe left, Keyframe right, float time)
		{
			float dt = right.time - left.time;
			if (dt <= 0f)
			{
				return right.value;
			}
			if (float.IsInfinity(left.outTangent) || float.IsInfinity(right.inTangent))
			{
				return left.value;
			}
			float s = (time - left.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * left.value + h10 * dt * left.outTangent + h01 * right.value + h11 * dt * right.inTangent;
		}
	}
}
