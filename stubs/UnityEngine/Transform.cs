// Stand-in for the Unity engine: Transform (the hierarchy; local and world position, rotation and scale).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform mParent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => mParent; set => SetParent(value); }
		public Transform root => mParent is null ? this : mParent.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		// Keeps the world position, rotation and scale.
		void SetParent(Transform p)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			mParent?.children.Remove(this);
			mParent = p;
			p?.children.Add(this);
			position = pos;
			rotation = rot;
			Vector3 ps = p is null ? Vector3.one : p.lossyScale;
			localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			go.Refresh();
		}

		public Vector3 position
		{
			get => mParent is null ? localPosition : mParent.TransformPoint(localPosition);
			set => localPosition = mParent is null ? value : mParent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => mParent is null ? localRotation : mParent.rotation * localRotation;
			set => localRotation = mParent is null ? value : Quaternion.Inverse(mParent.rotation) * value;
		}

		public Vector3 lossyScale => mParent is null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return mParent is null ? v : mParent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(localRotation) * ((mParent is null ? p : mParent.InverseTransformPoint(p)) - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.name == part);
				if (t is null) return null;
			}
			return t;
		}
	}
}
