// Stand-in for the Unity engine: KeyCode, RuntimePlatform, SystemLanguage (Unity's numbers) and ExecuteInEditMode.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WP8Player = 21
	}

	public enum SystemLanguage
	{
		Chinese = 6, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Italian = 21, Japanese = 22,
		Korean = 23, Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, Unknown = 42
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
