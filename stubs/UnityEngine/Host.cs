// Stand-in for the Unity engine: the frame loop and scene bookkeeping (World), and EngineHost, the stand-in-only calls by which tests play the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// Stand-in only (not a Unity API): what the host does for the scripts — runs frames, feeds input, resets the world.
	public static class EngineHost
	{
		public static List<string> Logs { get; } = new List<string>();
		public static List<string> OpenedURLs { get; } = new List<string>();
		public static List<string> Labels { get; } = new List<string>();
		public static RuntimePlatform Platform { get; set; } = MachinePlatform();
		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string DeviceId { get; set; }

		public static void Reset()
		{
			foreach (GameObject go in World.objects.ToArray()) if (go.transform.parent is null) World.DestroyNow(go);
			World.objects.Clear();
			World.destroys.Clear();
			World.invokes.Clear();
			World.coroutines.Clear();
			World.loads.Clear();
			World.pendingLevel = null;
			World.scenes.Clear();
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
			Time.Reset();
			Input.Reset();
			GUILayout.clicks.Clear();
			GUILayout.pending.Clear();
			lock (Logs) Logs.Clear();
			OpenedURLs.Clear();
			Labels.Clear();
			Platform = MachinePlatform();
			DeviceId = null;
			Social.Active = null;
			Resources.UnloadUnusedAssets();
			PlayerPrefs.Clear();
			if (tempDir != null && Directory.Exists(tempDir))
				try { Directory.Delete(tempDir, true); } catch (IOException) { }
			tempDir = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"));
			Application.persistentDataPath = Directory.CreateDirectory(tempDir).FullName;
		}

		static string tempDir;

		public static void RunFrames(int n = 1, float dt = 1 / 60f)
		{
			for (int i = 0; i < n; i++) World.Frame(dt);
		}

		public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10, float dt = 1 / 60f)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!done())
			{
				if (DateTime.UtcNow > end) return false;
				World.Frame(dt);
				Thread.Sleep(2);
			}
			return true;
		}

		public static void PressKey(KeyCode k) => Input.keys.Add(k);

		public static void SetMouse(Vector3 screenPos, bool buttonDown)
		{
			Input.mousePosition = screenPos;
			Input.held = buttonDown;
		}

		public static void ClickLabel(string label) => GUILayout.pending.Add(label);

		public static void SetApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in World.Behaviours()) World.Call(b, "OnApplicationPause", paused);
		}

		static RuntimePlatform MachinePlatform() => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
			: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
	}

	static class World
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		internal static readonly List<(MonoBehaviour mb, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		internal static readonly List<string> scenes = new List<string>();
		internal static string pendingLevel;
		internal static bool dormant;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// The live, enabled behaviours on active objects, in creation order.
		internal static List<MonoBehaviour> Behaviours() =>
			objects.Where(g => g.live).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled && b).ToList();

		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			Input.NextFrame();
			List<MonoBehaviour> all = Behaviours();
			foreach (MonoBehaviour b in all)
				if (!b.started && b.isActiveAndEnabled && b) { b.started = true; Call(b, "Start"); }
			foreach (string message in new[] { "Update", "LateUpdate" })
				foreach (MonoBehaviour b in all)
					if (b.started && b.isActiveAndEnabled && b) Call(b, message);
			foreach (var inv in invokes.ToArray())
				if (inv.at <= Time.time && invokes.Remove(inv) && inv.mb)
				{
					if (FindMethod(inv.mb.GetType(), inv.name) == null) Debug.LogError("Trying to Invoke method: " + inv.mb.GetType().Name + "." + inv.name + " couldn't be called.");
					else Call(inv.mb, inv.name);
				}
			// Coroutines resume here after LateUpdate and the Invoke calls, while Unity resumes
			// one waiting on yield null after Update and before LateUpdate.
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.frame != Time.frameCount && Ready(co)) Step(co);
			coroutines.RemoveAll(c => c.done);
			GUILayout.clicks.UnionWith(GUILayout.pending);
			GUILayout.pending.Clear();
			EngineHost.Labels.Clear();
			// OnGUI runs once per frame here, unlike Unity, which calls it several times per
			// frame, once for each GUI event such as layout and repaint.
			foreach (MonoBehaviour b in Behaviours()) Call(b, "OnGUI");
			GUILayout.clicks.Clear();
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			foreach (var d in destroys.ToArray())
				if (d.at <= Time.time && destroys.Remove(d)) DestroyNow(d.obj);
			foreach (AsyncOperation op in loads.ToArray())
				if (op.allowSceneActivation) { loads.Remove(op); pendingLevel ??= op.level; LoadNow(); op.progress = 1f; op.isDone = true; }
			LoadNow();
			Input.keys.Clear();
		}

		static void LoadNow()
		{
			if (pendingLevel == null) return;
			string name = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent is null && !go.keep) DestroyNow(go);
			if (!scenes.Contains(name)) scenes.Add(name);
			Application.loadedLevelName = name;
			// loadedLevel is the position in which a scene name was first loaded here, not its
			// build-settings index as in Unity.
			Application.loadedLevel = scenes.IndexOf(name);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				foreach (Component c in go.components.ToArray()) if (c is Behaviour b) b.Deactivate();
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				foreach (Transform ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
				go.transform.parent?.children.Remove(go.transform);
				go.transform.mParent = null;
				objects.Remove(go);
				go.live = false;
				go.destroyed = go.transform.destroyed = true;
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is Behaviour b)
				{
					b.Deactivate();
					StopCoroutines(b);
					if (b.awoken) Call(b, "OnDestroy");
				}
				c.go.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}

		internal static void StopCoroutines(Behaviour b)
		{
			foreach (Coroutine co in coroutines) if (co.owner == (object)b) co.done = true;
		}

		static bool Ready(Coroutine co)
		{
			if (!co.owner || !co.owner.gameObject.live) { co.done = true; return false; }
			switch (co.wait)
			{
				case WaitForSeconds _: return Time.time >= co.until;
				case WWW w: return w.isDone;
				case AsyncOperation op: return op.isDone;
				case Coroutine c: return c.done;
				default: return true;
			}
		}

		// Runs a coroutine to its next yield and notes what it waits for.
		internal static void Step(Coroutine co)
		{
			co.frame = Time.frameCount;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			co.wait = co.routine.Current;
			if (co.wait is WaitForSeconds ws) co.until = Time.time + ws.seconds;
			else if (co.wait is IEnumerator e) co.wait = co.owner.StartCoroutine(e);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
				for (Type t = type; m == null && t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				return methods[(type, name)] = m;
			}
		}

		// Calls a script's method by name (0 or 1 parameter); an exception it throws is logged and swallowed.
		internal static object Call(object target, string name, object arg = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}
	}
}
