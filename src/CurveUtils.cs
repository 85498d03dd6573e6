using UnityEngine;

/// <summary>
/// Easing curves over 0..1: each maps 0 to 0 and 1 to 1.
/// </summary>
public static class CurveUtils
{
	public enum CurveType
	{
		kLinear,
		kSineInOut
	}

	/// <summary>
	/// Slow at both ends, fastest in the middle: 0.5 gives 0.5.
	/// </summary>
	public static float SineInOut(float t)
	{
		return 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
	}

	public static float ApplyCurve(CurveType type, float t)
	{
		switch (type)
		{
		case CurveType.kSineInOut:
			return SineInOut(t);
		default:
			return t;
		}
	}
}
