// Stand-in for the Unity engine: Resources (files under EngineHost.ResourcesPath) and the loader of JSON prefab files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static Dictionary<string, string[]> index;
		static string indexRoot;

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		// Unity's lookup: the path without extension, case-insensitive; the first file whose asset is of the asked type.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string root = EngineHost.ResourcesPath;
			if (index == null || indexRoot != root)
			{
				indexRoot = root;
				index = !Directory.Exists(root) ? new Dictionary<string, string[]>() : Directory.GetFiles(root, "*", SearchOption.AllDirectories)
					.Where(f => !f.EndsWith(".meta")).GroupBy(f => Key(Path.ChangeExtension(Path.GetRelativePath(root, f), null)))
					.ToDictionary(g => g.Key, g => g.OrderBy(f => f, StringComparer.Ordinal).ToArray());
			}
			if (!index.TryGetValue(Key(path), out string[] files)) return null;
			foreach (string file in files)
			{
				if (!cache.TryGetValue(file, out Object asset)) cache[file] = asset = LoadFile(file);
				if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			cache.Clear();
			index = null;
			return new AsyncOperation { isDone = true, progress = 1f };
		}

		static string Key(string path) => path.Replace('\\', '/').Trim('/').ToLowerInvariant();

		static Object LoadFile(string file)
		{
			Object asset;
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".prefab": asset = Prefab.Load(file); break;
				case ".png": case ".jpg": case ".jpeg":
					var tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					asset = tex;
					break;
				default: asset = new TextAsset(File.ReadAllBytes(file)); break;
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}
	}

	/// Builds an asset GameObject (no life cycle, not in the scene) from a prefab file. A prefab file is JSON, one
	/// object: "name", "active", "position", "rotation" (Euler degrees) and "scale" as [x, y, z], "components"
	/// (each with "type", the full type name, "enabled", and "fields": name -> value), "children" (objects of
	/// the same form). A value is a number, string, bool, array ([x, y(, z)] for vectors, [r, g, b(, a)] for
	/// colours, else items), an object of fields, {"ref": name} (an object of this prefab, or its component of
	/// the field's type) or {"resource": path} (an asset from Resources).
	static class Prefab
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static GameObject Load(string file)
		{
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file),
				new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			bool was = World.dormant;
			World.dormant = true;
			try
			{
				var all = new List<GameObject>();
				var fields = new List<(Component, JsonElement)>();
				GameObject root = Build(doc.RootElement, null, all, fields, file);
				foreach (var (c, f) in fields)
					foreach (JsonProperty p in f.EnumerateObject()) Set(c, p.Name, p.Value, all, file);
				return root;
			}
			finally { World.dormant = was; }
		}

		static GameObject Build(JsonElement e, Transform parent, List<GameObject> all, List<(Component, JsonElement)> fields, string file)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
			all.Add(go);
			Transform t = go.transform;
			if (parent != null) { t.mParent = parent; parent.children.Add(t); }
			if (e.TryGetProperty("active", out JsonElement v)) go.mActive = v.GetBoolean();
			if (e.TryGetProperty("position", out v)) t.localPosition = (Vector3)Value(v, typeof(Vector3), all, file);
			if (e.TryGetProperty("rotation", out v)) t.localRotation = Quaternion.Euler((Vector3)Value(v, typeof(Vector3), all, file));
			if (e.TryGetProperty("scale", out v)) t.localScale = (Vector3)Value(v, typeof(Vector3), all, file);
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement c in v.EnumerateArray())
				{
					string typeName = c.GetProperty("type").GetString();
					Type type = FindType(typeName) ?? throw new InvalidDataException(file + ": no type " + typeName);
					Component comp = type == typeof(Transform) ? t : go.AddComponent(type);
					if (comp is Behaviour b && c.TryGetProperty("enabled", out JsonElement en)) b.mEnabled = en.GetBoolean();
					if (c.TryGetProperty("fields", out JsonElement f)) fields.Add((comp, f));
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement ch in v.EnumerateArray()) Build(ch, t, all, fields, file);
			return go;
		}

		// Sets an instance field (any access, base classes too) or else a settable property.
		static void Set(object target, string name, JsonElement v, List<GameObject> all, string file)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags);
				if (f != null) { f.SetValue(target, Value(v, f.FieldType, all, file)); return; }
				PropertyInfo p = t.GetProperty(name, flags);
				if (p != null && p.CanWrite) { p.SetValue(target, Value(v, p.PropertyType, all, file)); return; }
			}
			throw new InvalidDataException(file + ": " + target.GetType().FullName + " has no field " + name);
		}

		static object Value(JsonElement v, Type t, List<GameObject> all, string file)
		{
			switch (v.ValueKind)
			{
				case JsonValueKind.Null: return null;
				case JsonValueKind.True: case JsonValueKind.False: return v.GetBoolean();
				case JsonValueKind.Number:
					return t.IsEnum ? Enum.ToObject(t, v.GetInt64()) : t == typeof(object) ? v.GetDouble() : Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
				case JsonValueKind.String:
					string s = v.GetString();
					return t.IsEnum ? Enum.Parse(t, s) : t == typeof(string) || t == typeof(object) ? s : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
				case JsonValueKind.Array:
					float F(int i) => v.GetArrayLength() > i ? v[i].GetSingle() : 0f;
					if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
					if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
					if (t == typeof(Color)) return new Color(F(0), F(1), F(2), v.GetArrayLength() > 3 ? F(3) : 1f);
					Type elem = t.IsArray ? t.GetElementType() : Cloner.IsList(t) ? t.GetGenericArguments()[0]
						: throw new InvalidDataException(file + ": a JSON array for a " + t.Name);
					return Cloner.Collection(t, v.EnumerateArray().Select(x => Value(x, elem, all, file)));
				default:
					if (v.TryGetProperty("ref", out JsonElement r))
						return Target(all.FirstOrDefault(g => g.name == r.GetString()) ?? throw new InvalidDataException(file + ": no object " + r.GetString()), t);
					if (v.TryGetProperty("resource", out r))
						return typeof(Component).IsAssignableFrom(t) || t.IsInterface ? Target(Resources.Load<GameObject>(r.GetString()), t) : Resources.Load(r.GetString(), t);
					object o = Activator.CreateInstance(t, true);
					foreach (JsonProperty p in v.EnumerateObject()) Set(o, p.Name, p.Value, all, file);
					return o;
			}
		}

		static object Target(GameObject g, Type t) => g == null ? null : t.IsInstanceOfType(g) ? g : g.GetComponent(t);

		// A full type name, looked for in the loaded assemblies and then in those they reference.
		static Type FindType(string name)
		{
			lock (types)
			{
				if (types.TryGetValue(name, out Type found)) return found;
				var seen = new HashSet<string>();
				var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				while (queue.Count > 0)
				{
					Assembly a = queue.Dequeue();
					if (!seen.Add(a.FullName)) continue;
					Type t = a.GetType(name);
					if (t != null) return types[name] = t;
					foreach (AssemblyName r in a.GetReferencedAssemblies())
						if (!seen.Contains(r.FullName) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft"))
							try { queue.Enqueue(Assembly.Load(r)); } catch (IOException) { }
				}
				return null;
			}
		}
	}
}
