using UnityEngine;

public static class MyMath
{
	public static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * Mathf.Clamp01(t);
	}

	public static Color ColorLerp(Color a, Color b, float t)
	{
		return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
	}

	/// <summary>
	/// No clamping of t.
	/// </summary>
	public static Vector3 Vector3LerpFast(Vector3 a, Vector3 b, float t)
	{
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}
}
