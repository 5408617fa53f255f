// Stand-in for the Unity engine: Mathf and Random.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = MathF.PI;
		public const float Deg2Rad = MathF.PI / 180f;
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
	}

	public static class Random
	{
		/// <summary>
		/// Never returns max here, since NextDouble stays below 1, unlike Unity, whose float Range
		/// can return max.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * (float)System.Random.Shared.NextDouble();
		public static int Range(int min, int max) => max <= min ? min : System.Random.Shared.Next(min, max);
	}
}
