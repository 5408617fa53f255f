// Stand-in for the Unity engine: GameObject, Component, Behaviour and SendMessageOptions (components, activation, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool mActive = true, live, dormant, keep;

		public Transform transform { get; }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform { go = this };
			this.components.Add(transform);
			dormant = World.dormant;
			if (!dormant) { World.objects.Add(this); live = true; }
			foreach (Type t in components) AddComponent(t);
		}

		public bool activeSelf => mActive;
		public bool activeInHierarchy => mActive && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (mActive == value) return;
			mActive = value;
			Refresh();
		}

		// Sends Awake/OnEnable or OnDisable to whatever changed state, then does the same for the children.
		internal void Refresh()
		{
			bool now = !dormant && !destroyed && activeInHierarchy;
			if (now != live)
			{
				live = now;
				foreach (Component c in components.ToArray())
				{
					if (live != now) break;
					if (c is Behaviour b) { if (now) b.Activate(); else { b.Deactivate(); World.StopCoroutines(b); } }
				}
			}
			foreach (Transform ch in transform.children.ToArray()) ch.gameObject.Refresh();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (live && c is Behaviour b) b.Activate();
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
		public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && c).ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}

		void Collect(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform ch in transform.children) ch.gameObject.Collect(type, includeInactive, found);
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && c && World.FindMethod(c.GetType(), methodName) != null)
				{
					any = true;
					World.Call(c, methodName, value);
				}
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Only an exact match on the whole name is found here, unlike Unity, which also accepts a
		/// path of names separated by '/'.
		/// </summary>
		public static GameObject Find(string name) => World.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy && g);
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true, awoken, onEnabled, started;

		public bool enabled
		{
			get => mEnabled;
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (!awoken || !go.live) return;
				if (value) Activate(); else Deactivate();
			}
		}

		public bool isActiveAndEnabled => mEnabled && go.live;

		internal void Activate()
		{
			if (!awoken) { awoken = true; World.Call(this, "Awake"); }
			if (mEnabled && go.live && !onEnabled && !destroyed) { onEnabled = true; World.Call(this, "OnEnable"); }
		}

		internal void Deactivate()
		{
			if (onEnabled) { onEnabled = false; World.Call(this, "OnDisable"); }
		}
	}
}
