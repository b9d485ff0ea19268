// Stand-in for the Unity engine (UnityEngine): TerrainData; keeps the heights, alphamaps, detail layers, prototypes and trees set on it and samples them back (arrays indexed [y, x] as Unity's).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class TerrainData : Object
	{
		private int mHeightmapResolution = 33;
		private float[,] mHeights = new float[33, 33];
		private int mAlphamapResolution = 512;
		private float[,,] mAlphamaps;
		private int mDetailResolution;
		private List<int[,]> mDetailLayers = new List<int[,]>();
		private SplatPrototype[] mSplatPrototypes = new SplatPrototype[0];
		private List<TreeInstance> mTreeInstances = new List<TreeInstance>();

		public Vector3 size = new Vector3(1000f, 600f, 1000f);
		public int baseMapResolution = 1024;
		public Color wavingGrassTint = new Color(0.7f, 0.6f, 0.5f, 0f);
		public TreePrototype[] treePrototypes = new TreePrototype[0];
		public DetailPrototype[] detailPrototypes = new DetailPrototype[0];

		public int heightmapResolution
		{
			get { return mHeightmapResolution; }
			// Any value is taken as given, and the heights become zeros of that size; Unity
			// instead rounds the resolution to a power of two plus one within its limits.
			set { mHeightmapResolution = value; mHeights = new float[value, value]; }
		}

		public int alphamapResolution
		{
			get { return mAlphamapResolution; }
			set { mAlphamapResolution = value; mAlphamaps = null; }
		}

		// setting the splat prototypes sets the number of alphamap layers
		public SplatPrototype[] splatPrototypes
		{
			get { return mSplatPrototypes; }
			set
			{
				int layers = mSplatPrototypes.Length;
				mSplatPrototypes = value ?? new SplatPrototype[0];
				if (mSplatPrototypes.Length != layers) mAlphamaps = null;
			}
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			for (int y = 0; y < heights.GetLength(0); y++)
				for (int x = 0; x < heights.GetLength(1); x++)
					mHeights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] heights = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					heights[y, x] = mHeights[yBase + y, xBase + x];
			return heights;
		}

		// bilinear over the heightmap at normalized coordinates (clamped to the edges), in world units
		internal float interpolatedHeight(float x, float y)
		{
			int last = mHeightmapResolution - 1;
			float fx = Mathf.Clamp01(x) * last, fy = Mathf.Clamp01(y) * last;
			int x0 = Math.Min((int)fx, last - 1), y0 = Math.Min((int)fy, last - 1);
			float tx = fx - x0, ty = fy - y0;
			float h0 = mHeights[y0, x0] + (mHeights[y0, x0 + 1] - mHeights[y0, x0]) * tx;
			float h1 = mHeights[y0 + 1, x0] + (mHeights[y0 + 1, x0 + 1] - mHeights[y0 + 1, x0]) * tx;
			return (h0 + (h1 - h0) * ty) * size.y;
		}

		private float[,,] alphamaps
		{
			get
			{
				if (mAlphamaps == null) mAlphamaps = new float[mAlphamapResolution, mAlphamapResolution, mSplatPrototypes.Length];
				return mAlphamaps;
			}
		}

		/// <summary>
		/// A map with more or fewer layers than there are splat prototypes copies only the layers
		/// both have, whereas Unity throws when the third dimension differs from the layer count.
		/// </summary>
		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			float[,,] a = alphamaps;
			for (int i = 0; i < map.GetLength(0); i++)
				for (int j = 0; j < map.GetLength(1); j++)
					for (int k = 0; k < Math.Min(map.GetLength(2), a.GetLength(2)); k++)
						a[y + i, x + j, k] = map[i, j, k];
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			float[,,] a = alphamaps;
			float[,,] map = new float[height, width, a.GetLength(2)];
			for (int i = 0; i < height; i++)
				for (int j = 0; j < width; j++)
					for (int k = 0; k < a.GetLength(2); k++)
						map[i, j, k] = a[y + i, x + j, k];
			return map;
		}

		/// <summary>
		/// resolutionPerPatch is ignored here, while Unity uses it as the size of each detail
		/// patch; the existing detail layers are dropped and come back empty on first use.
		/// </summary>
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			mDetailResolution = detailResolution;
			mDetailLayers.Clear();
		}

		private int[,] detailLayer(int layer)
		{
			while (mDetailLayers.Count <= layer) mDetailLayers.Add(new int[mDetailResolution, mDetailResolution]);
			return mDetailLayers[layer];
		}

		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			int[,] d = detailLayer(layer);
			// as the engine does, the part outside the detail resolution is left out
			for (int y = 0; y < details.GetLength(0) && yBase + y < mDetailResolution; y++)
				for (int x = 0; x < details.GetLength(1) && xBase + x < mDetailResolution; x++)
					d[yBase + y, xBase + x] = details[y, x];
		}

		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			int[,] d = detailLayer(layer);
			int[,] details = new int[height, width];
			for (int y = 0; y < height && yBase + y < mDetailResolution; y++)
				for (int x = 0; x < width && xBase + x < mDetailResolution; x++)
					details[y, x] = d[yBase + y, xBase + x];
			return details;
		}

		public TreeInstance[] treeInstances
		{
			get { return mTreeInstances.ToArray(); }
			set { mTreeInstances = new List<TreeInstance>(value); }
		}

		public int treeInstanceCount { get { return mTreeInstances.Count; } }
		public TreeInstance GetTreeInstance(int index) { return mTreeInstances[index]; }
		public void SetTreeInstance(int index, TreeInstance instance) { mTreeInstances[index] = instance; }
		internal void addTreeInstance(TreeInstance instance) { mTreeInstances.Add(instance); }
	}

	// a tree on a terrain: position normalized over the terrain (0..1 on each axis), rotation in radians
	public struct TreeInstance
	{
		public Vector3 position;
		public float widthScale;
		public float heightScale;
		public float rotation;
		public Color32 color;
		public int prototypeIndex;
	}

	public sealed class TreePrototype
	{
		public GameObject prefab;
	}

	public enum DetailRenderMode { GrassBillboard, VertexLit, Grass }

	public sealed class DetailPrototype
	{
		public GameObject prototype;
		public Texture2D prototypeTexture;
		public float minWidth = 1f;
		public float maxWidth = 2f;
		public float minHeight = 1f;
		public float maxHeight = 2f;
		public float noiseSpread = 0.1f;
		public float bendFactor = 0.1f;
		public Color healthyColor = new Color(0.2627451f, 0.9764706f, 0.164705887f, 1f);
		public Color dryColor = new Color(0.8039216f, 0.7372549f, 0.101960786f, 1f);
		public DetailRenderMode renderMode = DetailRenderMode.Grass;
		public bool usePrototypeMesh;
	}

	public sealed class SplatPrototype
	{
		public Texture2D texture;
		public Texture2D normalMap;
		public Vector2 tileSize = new Vector2(15f, 15f);
		public float metallic;
	}
}
