// Stand-in for the Unity engine: the built-in components Camera, Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Animator, AudioListener.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;

		public float aspect => (float)Screen.width / Screen.height;

		/// <summary>
		/// This stub takes the first enabled camera on an active object, whatever its tag, unlike
		/// Unity, which only looks at cameras tagged MainCamera.
		/// </summary>
		public static Camera main => World.objects.Where(g => g.activeInHierarchy && g)
			.SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled && c);

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = orthographicSize;
			var local = new Vector3((position.x / Screen.width * 2f - 1f) * h * aspect, (position.y / Screen.height * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * local;
		}
	}

	public class Renderer : Component
	{
		[NonSerialized] bool instanced;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		public Material material
		{
			get
			{
				// The copy keeps the shared material's name, unlike Unity, which names the
				// instanced material with an added " (Instance)".
				if (!instanced) { sharedMaterial = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial); instanced = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}

		// The mesh's box carried through the transform: the box around its eight moved corners.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds m = mesh.bounds;
				var b = new Bounds(transform.TransformPoint(m.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? m.min.x : m.max.x, (i & 2) == 0 ? m.min.y : m.max.y, (i & 4) == 0 ? m.min.z : m.max.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	// No animation runs here: Play is accepted and nothing moves.
	public class Animator : Behaviour
	{
		public void Play(string stateName) { }
	}

	public class AudioListener : Behaviour { }
}
