/*
 * Builds a skydome from a prefab centred on the terrain and switches its material between one sky
 * texture and a blend of two. Renderer.material gives this renderer its own material instance,
 * which destroy removes along with the dome. createSkydome must run before any setter, since they
 * all write to mMaterial; setSkyTransitionInit switches to the transition shader and resets the
 * blend to 0, and setSkyTransition then moves it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class SkyHelper
	{
		private static readonly int ShaderIdSkyTexture = Shader.PropertyToID("_SkyTexture");
		private static readonly int ShaderIdSkyTextureTransition = Shader.PropertyToID("_SkyTextureTransition");
		private static readonly int ShaderIdTransition = Shader.PropertyToID("_Transition");

		public SkyHelper()
		{
			mSkyShader = Shader.Find("DawnOfMan/Skydome");
			mSkyShaderTransition = Shader.Find("DawnOfMan/SkydomeTransition");
		}

		public void destroy()
        {
			Object.Destroy(mSkydome);
			Object.Destroy(mMaterial);
		}

		public void createSkydome(GameObject terrainObject, TerrainParameters terrainParameters)
		{
			Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
			Vector3 terrainCenter = new Vector3(terrainSize.x * 0.5f, 0, terrainSize.z * 0.5f);

			mSkydome = ResourceUtil.instantiate<GameObject>("Terrain/Skydome/PrefabSkydome");
			mSkydome.name = "Skydome";

			mSkydome.transform.position = terrainCenter;
			// With false the transform keeps its local values, so the centre set above becomes an
			// offset from the terrain object.
			mSkydome.transform.SetParent(terrainObject.transform, false);
			// Applied after parenting, so this scale is relative to the terrain object's own
			// scale.
			mSkydome.transform.localScale = Vector3.one * 10000f;

			mMaterial = mSkydome.GetComponentInChildren<Renderer>().material;
		}

		public void setSky(Texture2D sky)
        {
			mMaterial.shader = mSkyShader;
			mMaterial.SetTexture(ShaderIdSkyTexture, sky);
		}

		public void setSkyTransitionInit(Texture2D sky, Texture2D skyTransition)
        {
			mMaterial.shader = mSkyShaderTransition;
			mMaterial.SetTexture(ShaderIdSkyTexture, sky);
			mMaterial.SetTexture(ShaderIdSkyTextureTransition, skyTransition);
			mMaterial.SetFloat(ShaderIdTransition, 0);
		}

		public void setSkyTransition(float transition)
        {
			mMaterial.SetFloat(ShaderIdTransition, transition);
		}

		private GameObject mSkydome;
		private Material mMaterial;
		private Shader mSkyShader;
		private Shader mSkyShaderTransition;
	}
}
