// Stand-in for the Unity engine: KeyCode, RuntimePlatform, SystemLanguage (Unity's numbers) and ExecuteInEditMode.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WP8Player = 21
	}

	public enum SystemLanguage
	{
		Chinese = 6, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Italian = 21, Japanese = 22,
		Korean = 23, Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, Unknown = 42
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
