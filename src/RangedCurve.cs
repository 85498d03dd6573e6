/*
 * Serializable holder for a curve plus range values, defaulting to a linear 0–1 curve.
 */
using System;
using UnityEngine;

[Serializable]
public class RangedCurve
{
	public float xMin;

	public AnimationCurve curve = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 1f)
	});

	public float xMax = 1f;

	public float length = 1f;
}
