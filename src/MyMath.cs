/*
 * Wrappers over Unity's lerps; Lerp and ColorLerp clamp t to 0..1.
 */
using UnityEngine;

public static class MyMath
{
	public static float Lerp(float a, float b, float t)
	{
		return Mathf.Lerp(a, b, t);
	}

	public static Color ColorLerp(Color a, Color b, float t)
	{
		return Color.Lerp(a, b, t);
	}

	/// <summary>
	/// No clamping of t.
	/// </summary>
	public static Vector3 Vector3LerpFast(Vector3 a, Vector3 b, float t)
	{
		// Unclamped, so elastic eases can overshoot: a = 0, b = 10, t = 1.5 gives 15.
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}
}
