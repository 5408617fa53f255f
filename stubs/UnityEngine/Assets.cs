// Stand-in for the Unity engine: the asset classes Texture, Texture2D, TextAsset, Shader, Material, Mesh.
using System;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		internal byte[] imageBytes;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>
		/// This stub reads only the width and height from a PNG or JPEG header and keeps the raw
		/// bytes, decoding no pixels, unlike Unity, which decodes the image into the texture.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = BigEndian(data, 16, 4);
				h = BigEndian(data, 20, 4);
			}
			else if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
				{
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						h = BigEndian(data, i + 5, 2);
						w = BigEndian(data, i + 7, 2);
						break;
					}
				}
			}
			if (w <= 0 || h <= 0) return false;
			width = w;
			height = h;
			imageBytes = data;
			return true;
		}

		static int BigEndian(byte[] d, int at, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = (v << 8) | d[at + i];
			return v;
		}
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; }
		public string text { get; }

		internal TextAsset(byte[] data)
		{
			bytes = data;
			text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		}

		public override string ToString() => text;
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
	}

	public class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0];
		int[] mTriangles = new int[0];
		Color[] mColors;

		public Bounds bounds { get; set; }

		public Vector3[] vertices { get => (Vector3[])mVertices.Clone(); set => mVertices = (Vector3[])value.Clone(); }
		public int[] triangles { get => (int[])mTriangles.Clone(); set => mTriangles = (int[])value.Clone(); }

		public Color[] colors
		{
			get
			{
				// With no colors set, this stub returns one white color per vertex, unlike Unity,
				// which returns an empty array when the mesh has no colors.
				if (mColors != null && mColors.Length == mVertices.Length) return (Color[])mColors.Clone();
				Color[] c = new Color[mVertices.Length];
				Array.Fill(c, Color.white);
				return c;
			}
			set => mColors = (Color[])value.Clone();
		}

		public void Clear()
		{
			mVertices = new Vector3[0];
			mTriangles = new int[0];
			mColors = null;
			bounds = default;
		}

		public void RecalculateBounds()
		{
			if (mVertices.Length == 0) { bounds = default; return; }
			Bounds b = new Bounds(mVertices[0], Vector3.zero);
			foreach (Vector3 v in mVertices) b.Encapsulate(v);
			bounds = b;
		}

		public void Optimize() { }
	}
}
