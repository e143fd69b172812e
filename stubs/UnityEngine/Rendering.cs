// Stands in for Unity's rendering types (Renderer, Mesh, Material, Shader, Texture, Graphics, layers): plain holders that keep what is set on them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off }
	public enum LightProbeUsage { Off }
	public enum ReflectionProbeUsage { Off }
}

namespace UnityEngine
{
	public enum MotionVectorGenerationMode { ForceNoMotion }
	public enum MeshTopology { Triangles, Lines, LineStrip }
	public enum FilterMode { Bilinear }
	public enum TextureWrapMode { Repeat }

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		// The first read gives this renderer its own copy of the shared material, as in Unity.
		public Material material
		{
			get
			{
				if (sharedMaterial == null || sharedMaterial.owner != this) { sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material(); sharedMaterial.owner = this; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; if (value != null) value.owner = this; }
		}
		public int sortingLayerID;
		public int sortingOrder;
		public ShadowCastingMode shadowCastingMode;
		public bool receiveShadows;
		public LightProbeUsage lightProbeUsage;
		public ReflectionProbeUsage reflectionProbeUsage;
		public MotionVectorGenerationMode motionVectorGenerationMode;
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
		public bool updateWhenOffscreen;
		public Bounds localBounds;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color32[] colors32 = new Color32[0];
		readonly List<int[]> indices = new List<int[]> { new int[0] };

		public int subMeshCount
		{
			get { return indices.Count; }
			set { while (indices.Count < value) indices.Add(new int[0]); if (value > 0) indices.RemoveRange(value, indices.Count - value); }
		}
		public int[] triangles { get { return indices[0]; } set { subMeshCount = 1; indices[0] = value ?? new int[0]; } }
		/// <summary>
		/// The topology is ignored and the indices are kept as given, whereas Unity records the
		/// topology per submesh and checks the indices against the vertex count.
		/// </summary>
		public void SetIndices(int[] ind, MeshTopology topology, int submesh) { indices[submesh] = ind; }
		public void Clear(bool keepVertexLayout)
		{
			vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors32 = new Color32[0];
			subMeshCount = 1; indices[0] = new int[0];
		}
		public void MarkDynamic() { }
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> props = new Dictionary<int, object>();
		internal Renderer owner;
		public Material() { }
		public Material(Material source) { name = source.name; props = new Dictionary<int, object>(source.props); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(int id, float v) { props[id] = v; }
		public void SetFloat(string name, float v) { props[Shader.PropertyToID(name)] = v; }
		public void SetColor(int id, Color v) { props[id] = v; }
		public void SetColor(string name, Color v) { props[Shader.PropertyToID(name)] = v; }
		public void SetVector(int id, Vector4 v) { props[id] = v; }
		public void SetVector(string name, Vector4 v) { props[Shader.PropertyToID(name)] = v; }
		public void SetTexture(string name, Texture v) { props[Shader.PropertyToID(name)] = v; }
		public void SetMatrix(int id, Matrix4x4 v) { props[id] = v; }
		T Get<T>(string name) { object v; return props.TryGetValue(Shader.PropertyToID(name), out v) && v is T t ? t : default(T); }
		public Color GetColor(string name) { return Get<Color>(name); }
		public float GetFloat(string name) { return Get<float>(name); }
	}

	public class MaterialPropertyBlock
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		public void SetFloat(int id, float v) { floats[id] = v; }
		public void Clear() { floats.Clear(); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture { }

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public int antiAliasing = 1;
		public bool useMipMap, autoGenerateMips = true;
		public RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents() { }
		public void MarkRestoreExpected() { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
	}

	public static class QualitySettings
	{
		public static int antiAliasing;
		public static int vSyncCount = 1;
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	// Built-in layers as Unity names them; the project's own layers get the next free numbers as they are first asked for.
	public static class LayerMask
	{
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		/// <summary>
		/// Unity returns -1 for any name it does not know; here only an empty name, or a name that
		/// finds all 32 slots taken, gives -1.
		/// </summary>
		public static int NameToLayer(string name)
		{
			int i = names.IndexOf(name);
			if (i < 0 && names.Count < 32 && !string.IsNullOrEmpty(name)) { names.Add(name); i = names.Count - 1; }
			return i;
		}
	}

	public static class SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };
		/// <summary>
		/// Unknown names are added and get the next index, whereas Unity does not create sorting
		/// layers at run time.
		/// </summary>
		public static int NameToID(string name) { int i = names.IndexOf(name); if (i < 0) { names.Add(name); i = names.Count - 1; } return i; }
	}
}
