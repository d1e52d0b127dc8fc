// Replacement for Mathfx: easing helpers over floats.
using UnityEngine;

public static class Mathfx
{
	public static float Lerp(float start, float end, float value) => (1f - value) * start + value * end;

	public static float Hermite(float start, float end, float value) => Mathf.Lerp(start, end, value * value * (3f - 2f * value));
}
