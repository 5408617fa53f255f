// Stand-in for the Unity engine: UnityEngine.Object (a destroyed object equals null), Instantiate, Destroy, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string mName = "";
		internal bool destroyed;

		public virtual string name { get => mName; set => mName = value; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null || o.destroyed);
		public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (obj) World.destroys.Add((obj, Time.time + t));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A child's whole hierarchy is kept here by marking its root, unlike Unity, where
			// DontDestroyOnLoad only works on root objects or their components.
			if (go) go.transform.root.gameObject.keep = true;
		}

		internal Object ShallowCopy() => (Object)MemberwiseClone();
	}

	/// Instantiate's deep copy: the hierarchy, every component's fields, references inside it pointed at the copies.
	static class Cloner
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null)
			{
				// Assets such as a Mesh or Material are copied field by field here, so the copy
				// shares reference fields such as a mesh's vertex array with the original, unlike
				// Unity, which gives the copy its own data.
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool was = World.dormant;
			World.dormant = true;
			GameObject root;
			try
			{
				root = CopyTree(src, null, map);
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			}
			finally { World.dormant = was; }
			root.name = src.name + "(Clone)";
			if (position.HasValue) root.transform.localPosition = position.Value;
			if (rotation.HasValue) root.transform.localRotation = rotation.Value;
			if (!was) Wake(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			go.mActive = src.activeSelf;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null) { t.mParent = parent; parent.children.Add(t); }
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in st.children) CopyTree(ch.gameObject, t, map);
			return go;
		}

		static void Wake(GameObject go)
		{
			go.dormant = false;
			World.objects.Add(go);
			foreach (Transform ch in go.transform.children) Wake(ch.gameObject);
			if (go.transform.mParent is null) go.Refresh();
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Behaviour b) ((Behaviour)to).mEnabled = b.mEnabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst))
					CopyField(f, from, to, map);
		}

		static void CopyField(FieldInfo f, object from, object to, Dictionary<object, object> map)
		{
			// Private fields are copied here unless marked NonSerialized, unlike Unity, which
			// copies a private field only when it carries SerializeField.
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return;
			object v = f.GetValue(from);
			if (Copyable(v)) f.SetValue(to, Map(v, map));
		}

		// A value Unity would serialize; anything else keeps what the fresh object's constructor gave it.
		static bool Copyable(object v) => v is null || v.GetType().IsValueType || v is string || v is Object || v is Array
			|| IsList(v.GetType()) || SerClass(v.GetType());

		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		// A new array or List<T> of type t holding the items (Instantiate's copies, the prefab loader's values).
		internal static object Collection(Type t, IEnumerable<object> items)
		{
			object[] all = items.ToArray();
			if (t.IsArray)
			{
				Array a = Array.CreateInstance(t.GetElementType(), all.Length);
				for (int i = 0; i < all.Length; i++) a.SetValue(all[i], i);
				return a;
			}
			var list = (IList)Activator.CreateInstance(t);
			foreach (object x in all) list.Add(x);
			return list;
		}

		internal static bool SerClass(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
			&& !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

		static object Map(object v, Dictionary<object, object> map)
		{
			if (v is null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (v is Array || IsList(v.GetType())) return Collection(v.GetType(), ((IEnumerable)v).Cast<object>().Select(e => Map(e, map)));
			if (!SerClass(v.GetType())) return v;
			object n = RuntimeHelpers.GetUninitializedObject(v.GetType());
			for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(n, Map(f.GetValue(v), map));
			return n;
		}
	}
}
