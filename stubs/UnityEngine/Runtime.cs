// Stand-in for the Unity engine: Time, Input, Screen, GUILayout, GUISkin, Debug, Application and PlayerPrefs (a JSON file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// deltaTime always equals the unscaled step here, because this stub has no
			// Time.timeScale; in Unity, timeScale scales deltaTime.
			deltaTime = dt;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
		}
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static bool held, wasHeld, down;

		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		/// <summary>
		/// This stub tracks only the left button (0), so any other button gives false; Unity also
		/// reports the right and middle buttons (1 and 2).
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && down;
		public static bool GetMouseButton(int button) => button == 0 && held;

		internal static void NextFrame()
		{
			down = held && !wasHeld;
			wasHeld = held;
		}

		internal static void Reset()
		{
			keys.Clear();
			held = wasHeld = down = false;
			mousePosition = Vector3.zero;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are a fixed 1280 by 720 here, while Unity gives the current screen or window size
		/// in pixels.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public static class GUILayout
	{
		internal static readonly HashSet<string> clicks = new HashSet<string>(), pending = new HashSet<string>();

		public static bool Button(string text) => clicks.Remove(text);
		public static void Label(string text) => EngineHost.Labels.Add(text);
	}

	public class GUISkin : Object { }

	public static class Debug
	{
		public static bool isDebugBuild
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Assembly.GetCallingAssembly().GetCustomAttribute<DebuggableAttribute>()?.IsJITTrackingEnabled ?? false;
		}

		public static void Log(object message) => Write(message?.ToString() ?? "Null", false);
		public static void LogError(object message) => Write("Error: " + message, true);
		public static void LogException(Exception exception)
		{
			Write("Exception: " + exception.GetType().FullName + ": " + exception.Message, true);
			Console.Error.WriteLine(exception.StackTrace);
		}

		/// <summary>
		/// This stub draws nothing; in Unity the line appears in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static void Write(string line, bool error)
		{
			lock (EngineHost.Logs) EngineHost.Logs.Add(line);
			(error ? Console.Error : Console.Out).WriteLine(line);
		}
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = Directory.CreateDirectory(
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn",
				Assembly.GetEntryAssembly()?.GetName().Name ?? "Game")).FullName;
		public static RuntimePlatform platform => EngineHost.Platform;
		public static bool isWebPlayer => platform == (RuntimePlatform)3 || platform == (RuntimePlatform)5;
		public static SystemLanguage systemLanguage =>
			Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }

		public static void LoadLevel(string name) => World.pendingLevel = name;
		public static void LoadLevel(int index)
		{
			if (index >= 0 && index < World.scenes.Count) World.pendingLevel = World.scenes[index];
			else Debug.LogError("Level " + index + " couldn't be loaded: no scene has that index.");
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			var op = new AsyncOperation { level = name, progress = 0.9f };
			World.loads.Add(op);
			return op;
		}

		public static void OpenURL(string url) => EngineHost.OpenedURLs.Add(url);
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;
		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Store S => store ??= System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(File)) : new Store();

		public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out string v) ? v : defaultValue;
		public static void SetInt(string key, int value) { S.strings.Remove(key); S.ints[key] = value; }
		public static void SetString(string key, string value) { S.ints.Remove(key); S.strings[key] = value; }
		public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(S));

		internal static void Clear() => store = null;
	}
}
