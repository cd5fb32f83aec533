// Stand-in for the Unity engine: renderers, meshes, materials, textures and lightmaps.
// Nothing is drawn: they hold the values the game sets and reads.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		internal Material[] m_materials = new Material[0];
		bool m_bInstanced;

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public int lightmapIndex = -1;

		// Seen by a camera at the last culling (after LateUpdate): the box inside an enabled camera's frustum.
		public bool isVisible { get { return m_bInView && enabled && gameObject.activeInHierarchy; } }
		bool m_bInView;

		// After LateUpdate, as the engine's culling does: a renderer that comes into an enabled camera's
		// view gets OnBecameVisible, one that leaves it OnBecameInvisible, and each one in view
		// OnWillRenderObject.
		internal static void Cull()
		{
			List<Plane[]> frusta = new List<Plane[]>();
			foreach (Object o in UnityPlayer.FindActive(typeof(Camera)))
			{
				if (((Camera)o).enabled) frusta.Add(GeometryUtility.CalculateFrustumPlanes((Camera)o));
			}
			foreach (Object o in UnityPlayer.FindAll(typeof(Renderer)))
			{
				Renderer r = (Renderer)o;
				if (r.gameObject.m_bAsset) continue;
				bool bInView = false;
				if (r.enabled && r.gameObject.activeInHierarchy)
				{
					Bounds b = r.bounds;
					foreach (Plane[] planes in frusta) bInView |= GeometryUtility.TestPlanesAABB(planes, b);
				}
				if (bInView != r.m_bInView)
				{
					r.m_bInView = bInView;
					r.gameObject.SendMessage(bInView ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
				}
				if (bInView) r.gameObject.SendMessage("OnWillRenderObject", SendMessageOptions.DontRequireReceiver);
			}
		}
		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = (Material[])value.Clone(); } }
		// The renderer's own copy of its materials, made on first use, as the engine does.
		public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; m_bInstanced = true; } }
		void Instance()
		{
			if (m_bInstanced) return;
			m_bInstanced = true;
			// Copies keep the source's name here, while Unity gives a renderer's instanced
			// materials an " (Instance)" suffix.
			for (int i = 0; i < m_materials.Length; i++) if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]);
		}

		// The world-space box around the mesh (a point at the position without one).
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Mesh mesh = mf != null ? mf.sharedMesh : null;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Bounds b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 c = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
					b.Encapsulate(transform.TransformPoint(c));
				}
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh m_sharedMesh;
		bool m_bInstanced;
		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; m_bInstanced = false; } }
		// The filter's own copy of its mesh, made on first use.
		public Mesh mesh
		{
			get
			{
				if (!m_bInstanced && m_sharedMesh != null) { m_sharedMesh = Object.Instantiate(m_sharedMesh); m_bInstanced = true; }
				return m_sharedMesh;
			}
			set { m_sharedMesh = value; m_bInstanced = true; }
		}
	}

	public class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		/// <summary>
		/// These arrays are fields shared by reference, whereas Unity's mesh getters return copies
		/// that must be assigned back.
		/// </summary>
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 v in m_vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Normals, tangents, uv and colours are kept here, whereas Unity's Clear also empties
		/// them.
		/// </summary>
		public void Clear() { m_vertices = new Vector3[0]; triangles = new int[0]; RecalculateBounds(); }
	}

	public class Shader : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_values = new Dictionary<string, object>(source.m_values);
		}

		T Get<T>(string key, T def) { object v; return m_values.TryGetValue(key, out v) ? (T)v : def; }
		public void SetFloat(string propertyName, float value) { m_values[propertyName] = value; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_values[propertyName + "_Offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_Offset", Vector2.zero); }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}
		/// <summary>
		/// Coordinates outside the texture index the array directly here, whereas Unity clamps or
		/// repeats them by the wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
		public void Apply() { }
	}

	public sealed class LightmapData { }

	public static class LightmapSettings
	{
		static LightmapData[] ms_lightmaps = new LightmapData[0];
		public static LightmapData[] lightmaps { get { return (LightmapData[])ms_lightmaps.Clone(); } set { ms_lightmaps = value ?? new LightmapData[0]; } }
	}
}
