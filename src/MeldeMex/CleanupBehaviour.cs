/*
 * Collects materials and meshes handed to it and destroys them when its GameObject is destroyed,
 * so assets created at runtime share that object's lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	public class CleanupBehaviour : MonoBehaviour
	{
		private List<Material> mMaterials = new List<Material>();
		private List<Mesh> mMeshes = new List<Mesh>();
		// --------------------------------------------------

		public void addMaterial(Material material)
		{
			// Skips a material already listed, so it is destroyed once.
			if(!mMaterials.Contains(material))
				mMaterials.Add(material);
		}

		public void addMaterials(Material[] materials)
		{
			for(int i = 0; i < materials.Length; i++)
				mMaterials.Add(materials[i]);
		}

		public void addMesh(Mesh mesh)
		{
			mMeshes.Add(mesh);
		}

		public void OnDestroy()
		{
			for(int i = 0; i < mMaterials.Count; i++)
				Destroy(mMaterials[i]);
			mMaterials.Clear();

			for(int i = 0; i < mMeshes.Count; i++)
				Destroy(mMeshes[i]);
			mMeshes.Clear();
		}
	}
}
