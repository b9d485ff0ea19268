// Stand-in for the Unity engine (UnityEngine): Terrain; a heightfield component over its TerrainData, sampled bilinearly (draws nothing; render settings are kept as values).
namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		public enum MaterialType { BuiltInStandard, BuiltInLegacyDiffuse, BuiltInLegacySpecular, Custom }

		public TerrainData terrainData;
		public float basemapDistance = 1000f;
		public bool castShadows = true;
		public float detailObjectDistance = 80f;
		public float detailObjectDensity = 1f;
		public float heightmapPixelError = 5f;
		public bool drawTreesAndFoliage = true;
		public bool collectDetailPatches = true;
		public MaterialType materialType;
		public Material materialTemplate;

		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
		{
			GameObject go = new GameObject("Terrain");
			go.AddComponent<Terrain>().terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return go;
		}

		// the neighbours only matter to the renderer's seams
		public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }

		public void AddTreeInstance(TreeInstance instance) { terrainData.addTreeInstance(instance); }

		// the height of the surface under a world position, above the terrain's own y
		public float SampleHeight(Vector3 worldPosition)
		{
			Vector3 local = worldPosition - transform.position;
			Vector3 size = terrainData.size;
			return terrainData.interpolatedHeight(local.x / size.x, local.z / size.z);
		}
	}
}
