/*
 * Easing helpers for values that grow or shrink over time.
 */
using UnityEngine;

public static class MathUtils
{
	// Exponential ease out from fStart to fEnd: fast at first, settling on fEnd as fTime goes 0 -> 1.
	public static float EaseOutExpo(float fStart, float fEnd, float fTime)
	{
		if (fTime >= 1.0f)
		{
			return fEnd;
		}
		return fStart + (fEnd - fStart) * (1.0f - Mathf.Pow(2.0f, -10.0f * fTime));
	}
}
