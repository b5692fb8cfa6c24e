// Part of the Unity engine stand-in: textures, sprites, materials, meshes, renderers, cameras, fonts and other plain-state graphics types (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, DXT5 = 12 }

	public class Texture : Object {
		internal int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public sealed class Texture2D : Texture {
		Color[] pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipmap arguments are ignored in this stub, unlike Unity, which keeps them
		/// on the texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; }

		// Reads the size from the PNG IHDR or the JPEG SOF header; the pixels themselves are not decoded.
		public bool LoadImage(byte[] data) {
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				w = BigEndian(data, 16, 4); h = BigEndian(data, 20, 4); pixels = null;
				return true;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
			for (int i = 2; i + 9 < data.Length;) {
				if (data[i] != 0xFF) { i++; continue; }
				int m = data[i + 1];
				if (m == 0xFF || m == 0x01 || (m >= 0xD0 && m <= 0xD9)) { i += 2; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
					h = BigEndian(data, i + 5, 2); w = BigEndian(data, i + 7, 2); pixels = null;
					return true;
				}
				i += 2 + BigEndian(data, i + 2, 2);
			}
			return false;
		}
		static int BigEndian(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[at + i]; return v; }

		public Color[] GetPixels() { Color[] c = new Color[w * h]; if (pixels != null) Array.Copy(pixels, c, Math.Min(c.Length, pixels.Length)); return c; }
		public void SetPixels(Color[] colors) { Color[] c = new Color[w * h]; Array.Copy(colors, c, Math.Min(c.Length, colors.Length)); pixels = c; }
		/// <summary>
		/// Both Apply overloads do nothing in this stub, while Unity uploads the changed pixels to
		/// the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		// The stand-in's screen is blank: the rectangle read comes back opaque black.
		public void ReadPixels(Rect source, int destX, int destY) {
			Color[] c = GetPixels();
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < w && destY + y < h) c[(destY + y) * w + destX + x] = Color.black;
			pixels = c;
		}
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			// The pivot argument is dropped in this stub, while Unity keeps it as the sprite's
			// pivot.
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public sealed class Shader : Object {
		/// <summary>
		/// Always gives a new shader with the name asked for in this stub, while Unity returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	// Properties are kept by name.
	public class Material : Object {
		Dictionary<string, object> props = new Dictionary<string, object>();
		public int renderQueue { get; set; }
		internal Material() { renderQueue = 2000; }
		/// <summary>
		/// The shader argument is ignored in this stub, while Unity assigns it as the material's
		/// shader.
		/// </summary>
		public Material(Shader shader) : this() { }
		public Material(Material source) {
			renderQueue = source.renderQueue; name = source.name;
			props = new Dictionary<string, object>(source.props);
		}
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// True only for names set on this material here, while Unity asks whether the material's
		/// shader has the property.
		/// </summary>
		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Texture GetTexture(string name) { object v; return props.TryGetValue(name, out v) ? v as Texture : null; }
		public void SetFloat(string name, float value) { props[name] = value; }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
	}

	public sealed class Mesh : Object {
		Vector3[] v = new Vector3[0];
		Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
		int[] tris = new int[0];
		public Bounds bounds { get; set; }
		public Mesh() { }
		internal Mesh(Mesh m) { v = m.v; uv0 = m.uv0; uv1 = m.uv1; tris = m.tris; bounds = m.bounds; name = m.name + " Instance"; }
		public int vertexCount { get { return v.Length; } }
		// Setting vertices recalculates the bounds, as Unity does.
		public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector2[] uv { get { return (Vector2[])uv0.Clone(); } set { uv0 = (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])uv1.Clone(); } set { uv1 = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
		/// <summary>
		/// Only channel 0 is kept in this stub; Unity also stores channels above 0.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToArray(); }
		public void RecalculateBounds() { bounds = Bounds.FromPoints(v); }
	}

	public sealed class MeshFilter : Component {
		bool owned;
		public Mesh sharedMesh { get; set; }
		// The first read makes an instance copy of the shared mesh, as Unity does.
		public Mesh mesh {
			get { if (!owned && sharedMesh != null) { sharedMesh = new Mesh(sharedMesh); owned = true; } return sharedMesh; }
			set { sharedMesh = value; owned = true; }
		}
	}

	public class Renderer : Component {
		Material[] mats = new Material[0];
		bool owned;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; owned = false; } }
		// The first read makes instance copies of the shared materials (a blank one when there is none), as Unity does.
		public Material[] materials {
			get {
				if (!owned) {
					if (mats.Length == 0) mats = new[] { new Material { name = "Default-Material" } };
					mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					owned = true;
				}
				return (Material[])mats.Clone();
			}
		}
		public Material material { get { return materials[0]; } set { sharedMaterial = value; owned = true; } }
		// World-space box around the mesh of the MeshFilter beside it.
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = f.sharedMesh.bounds;
				List<Vector3> corners = new List<Vector3>();
				for (int i = 0; i < 8; i++) corners.Add(transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return Bounds.FromPoints(corners);
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class Camera : Behaviour {
		static readonly List<Camera> all = new List<Camera>();
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float fieldOfView { get; set; } = 60f;
		public Camera() { all.Add(this); }
		// The first enabled camera in the scene tagged MainCamera, else the first enabled one.
		public static Camera main {
			get {
				all.RemoveAll(c => (object)c == null || c == null);
				Camera first = null;
				foreach (Camera c in all) {
					if (!c.isActiveAndEnabled || !c.gameObject.live) continue;
					if (c.gameObject.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				// Unity returns null in this case, when no enabled camera has the MainCamera tag.
				return first;
			}
		}
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1;
			float halfH = p.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (halfH == 0) return new Vector3(0.5f, 0.5f, p.z);
			return new Vector3(p.x / (halfH * aspect) * 0.5f + 0.5f, p.y / halfH * 0.5f + 0.5f, p.z);
		}
	}

	public sealed class Graphics {
		// Nothing is drawn by the stand-in.
		public static void Blit(Texture source, Material mat) { }
	}

	public enum FontStyle { Normal }

	public struct CharacterInfo {
		public int index, size;
		public FontStyle style;
	}

	public sealed class Font : Object {
		public CharacterInfo[] characterInfo { get; set; }
		public Font() { }
		public Font(string name) { this.name = name; }
		// Adds an entry for each character not yet in characterInfo.
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) {
			List<CharacterInfo> list = new List<CharacterInfo>(characterInfo ?? new CharacterInfo[0]);
			foreach (char c in characters ?? "")
				if (!list.Exists(i => i.index == c && i.size == size && i.style == style)) list.Add(new CharacterInfo { index = c, size = size, style = style });
			characterInfo = list.ToArray();
		}
	}

	public sealed class CanvasGroup : Component {
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component {
		float a = 1;
		public void SetAlpha(float alpha) { a = alpha; }
		public float GetAlpha() { return a; }
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
		public TextAsset() { text = ""; }
	}

	public class ScriptableObject : Object { }

	public class Rigidbody : Component {
		public bool isKinematic { get; set; }
		// No physics here: a force changes nothing.
		public void AddForce(Vector3 force) { }
	}

	public sealed class ParticleSystem : Component {
		// No particles here: playing, stopping and clearing change nothing.
		public void Play(bool withChildren) { }
		public void Stop(bool withChildren) { }
		public void Clear(bool withChildren = true) { }
	}
}
