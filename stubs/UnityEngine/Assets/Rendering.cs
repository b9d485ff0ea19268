// Stand-in for the Unity engine (UnityEngine): Shader, Material, MaterialPropertyBlock, Mesh, MeshFilter, the renderers, Light, GL, Graphics, QualitySettings, RenderSettings, ColorUtility and UnityEngine.Rendering's enums; they keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Shader property names map to integer ids handed out in the order they are first asked for,
	/// and the global shader values, materials and property blocks keep their values in maps keyed
	/// by those ids. Unlike Unity, Shader.Find never gives null for an unknown name, and
	/// HasProperty only reflects values set on the material, where Unity asks the material's
	/// shader.
	/// </summary>
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }

	public sealed class Shader : Object
	{
		static Dictionary<string, int> sIds = new Dictionary<string, int>();
		static Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		static Dictionary<int, object> sGlobals = new Dictionary<int, object>();

		internal Shader() { }

		// every name finds a shader: the one made for it the first time it was asked for
		public static Shader Find(string name)
		{
			Shader shader;
			if (!sShaders.TryGetValue(name, out shader)) sShaders[name] = shader = new Shader { name = name };
			return shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!sIds.TryGetValue(name, out id)) sIds[name] = id = sIds.Count + 1;
			return id;
		}

		public static void SetGlobalFloat(int nameID, float value) { sGlobals[nameID] = value; }
		public static void SetGlobalFloat(string name, float value) { sGlobals[PropertyToID(name)] = value; }
		public static void SetGlobalColor(int nameID, Color value) { sGlobals[nameID] = value; }
		public static void SetGlobalColor(string name, Color value) { sGlobals[PropertyToID(name)] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { sGlobals[nameID] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { sGlobals[PropertyToID(name)] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { sGlobals[nameID] = value; }
		public static void SetGlobalTexture(string name, Texture value) { sGlobals[PropertyToID(name)] = value; }
	}

	public class Material : Object
	{
		Dictionary<int, object> mValues = new Dictionary<int, object>();

		public Shader shader { get; set; }

		// a placeholder for a missing material
		internal Material() : this(Shader.Find("Standard")) { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; mValues = new Dictionary<int, object>(source.mValues); }

		internal override Object cloneObject()
		{
			Material clone = (Material)base.cloneObject();
			clone.mValues = new Dictionary<int, object>(mValues);
			return clone;
		}

		public Color color { get { return mValues.TryGetValue(Shader.PropertyToID("_Color"), out object c) ? (Color)c : Color.white; } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		// a property counts as present once a value is set for it
		public bool HasProperty(int nameID) { return mValues.ContainsKey(nameID); }
		public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
		public void SetColor(int nameID, Color value) { mValues[nameID] = value; }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { mValues[nameID] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { mValues[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public Texture GetTexture(int nameID) { return mValues.TryGetValue(nameID, out object t) ? t as Texture : null; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public bool SetPass(int pass) { return true; }
	}

	public sealed class MaterialPropertyBlock
	{
		Dictionary<int, object> mValues = new Dictionary<int, object>();

		public void SetColor(int nameID, Color value) { mValues[nameID] = value; }
		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { mValues[nameID] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { mValues[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
	}

	public sealed class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
		int[] mTriangles = new int[0];

		// the arrays are copied in and out, as Unity's are
		public Vector3[] vertices
		{
			get { return (Vector3[])mVertices.Clone(); }
			set
			{
				mVertices = (Vector3[])value.Clone();
				Vector3 min = value.Length > 0 ? value[0] : Vector3.zero, max = min;
				foreach (Vector3 v in value)
				{
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				bounds = new Bounds((min + max) * 0.5f, max - min);
			}
		}
		public Vector3[] normals { get { return (Vector3[])mNormals.Clone(); } set { mNormals = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])mTriangles.Clone(); } set { mTriangles = (int[])value.Clone(); } }
		public Bounds bounds { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh mMesh = new Mesh();
		bool mOwned;

		public Mesh sharedMesh { get { return mMesh; } set { mMesh = value; mOwned = false; } }

		// the filter's own copy of the shared mesh, made on first use
		public Mesh mesh
		{
			get
			{
				if (!mOwned && mMesh != null)
				{
					string meshName = mMesh.name;
					mMesh = Instantiate(mMesh);
					mMesh.name = meshName + " Instance";
					mOwned = true;
				}
				return mMesh;
			}
			set { mMesh = value; mOwned = true; }
		}
	}

	public class Renderer : Component
	{
		Material[] mMaterials = { new Material() };
		bool mInstanced;
		MaterialPropertyBlock mPropertyBlock;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		internal override Component cloneComponent()
		{
			Renderer r = (Renderer)base.cloneComponent();
			r.mMaterials = (Material[])mMaterials.Clone();
			r.mInstanced = false;
			return r;
		}

		public Material sharedMaterial { get { return mMaterials.Length > 0 ? mMaterials[0] : null; } set { sharedMaterials = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); mInstanced = false; } }

		// the renderer's own copies of its shared materials, made on first use
		public Material material { get { return materials.Length > 0 ? mMaterials[0] : null; } set { sharedMaterial = value; } }
		public Material[] materials
		{
			get
			{
				if (!mInstanced)
				{
					for (int i = 0; i < mMaterials.Length; i++)
						if (mMaterials[i] != null) mMaterials[i] = new Material(mMaterials[i]) { name = mMaterials[i].name + " (Instance)" };
					mInstanced = true;
				}
				return (Material[])mMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { mPropertyBlock = properties; }

		// the shared mesh's bounds placed and scaled by the transform
		public Bounds bounds
		{
			get
			{
				Mesh mesh = this is SkinnedMeshRenderer skinned ? skinned.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
				Bounds b = mesh != null ? mesh.bounds : new Bounds();
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] mPositions = new Vector3[2];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public int positionCount { get { return mPositions.Length; } set { Array.Resize(ref mPositions, value); } }
		public void SetPosition(int index, Vector3 position) { mPositions[index] = position; }
	}

	public sealed class TrailRenderer : Renderer
	{
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
	}

	public static class GL
	{
		public const int LINES = 1;
		public const int TRIANGLES = 4;
		public const int TRIANGLE_STRIP = 5;
		public const int QUADS = 7;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void TexCoord(Vector3 v) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class QualitySettings
	{
		/// <summary>
		/// The six names and the starting level of 3 are fixed here, where Unity takes both from
		/// the project's quality settings.
		/// </summary>
		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
		public static int vSyncCount { get; set; } = 1;

		static int sLevel = 3;
		public static int GetQualityLevel() { return sLevel; }
		public static void SetQualityLevel(int index) { sLevel = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { sLevel = index; }
		internal static void reset() { sLevel = 3; vSyncCount = 1; }
	}

	public static class RenderSettings
	{
		public static AmbientMode ambientMode { get; set; }
		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; }
	}

	public static class ColorUtility
	{
		// "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			// Only hex forms after '#' are read here; Unity also accepts color names such as
			// "red", which fail in this stub.
			if (htmlString == null || htmlString.Length < 2 || htmlString[0] != '#') return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
			{
				string wide = "";
				foreach (char c in hex) wide += new string(c, 2);
				hex = wide;
			}
			uint value;
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)) return false;
			if (hex.Length == 6) value = (value << 8) | 0xFF;
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}

		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
		}

		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return ToHtmlStringRGB(color) + c.a.ToString("X2");
		}
	}
}
