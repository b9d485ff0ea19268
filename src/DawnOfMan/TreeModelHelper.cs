/*
 * Each tree prototype's prefab is cloned into a hidden model under one "Tree Models" object, and
 * each model gets its own cloned material. Models and materials are added in the same order, so
 * model i, material i and terrain prototype i all match. Extra models take their textures through
 * their prototype index. A season change either sets one variation at once, or calls
 * setInitialTransitionProperties once and then setTransitionProperties with the factor rising from
 * 0 to 1.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Builds the terrain's tree prototypes: one model per tree prototype parameters, at the same
	/// index, then the harvested, diseased and young models after them. Each model is a hidden copy
	/// of its prefab with its own material, so season textures change every tree of it at once.
	/// </summary>
	public class TreeModelHelper
	{
		private TreeParameters mParameters;
		private GameObject mModelsObject;
		private List<TreeModel> mTreeModels = new List<TreeModel>();
		// One material per model, at the model's index.
		private ObjectList<Material> mMaterials = new ObjectList<Material>();

		public TreeModelHelper()
		{
		}

		public void init(GameObject parentObject, TreeParameters parameters)
		{
			mParameters = parameters;

			mModelsObject = new GameObject();
			mModelsObject.name = "Tree Models";
			mModelsObject.transform.parent = parentObject.transform;

			TreePrototypeParameters[] prototypes = parameters.TreePrototypes;
			// This loop must finish before the next one starts, so the normal models fill indices
			// 0 to n-1 and mTreeModels[i] below is prototype i's model.
			for (int i = 0; i < prototypes.Length; i++)
			{
				addModel(i, prototypes[i].Prefab, TreeModelType.Normal);
			}

			for (int i = 0; i < prototypes.Length; i++)
			{
				TreePrototypeParameters prototype = prototypes[i];
				TreeModel treeModel = mTreeModels[i];
				// Only the first variation decides whether an extra model exists. For example,
				// with two prototypes where the first has harvested textures and a young prefab,
				// the models are 0 and 1, then harvested 2, then young 3.
				if (prototype.Variations[0].Harvested != null)
				{
					treeModel.setHarvestedIndex(addModel(i, prototype.Prefab, TreeModelType.Harvested));
				}
				if (prototype.Variations[0].Diseased != null)
				{
					treeModel.setDiseasedIndex(addModel(i, prototype.Prefab, TreeModelType.Diseased));
				}
				if (prototype.YoungPrefab != null)
				{
					// The young model has its own prefab but keeps index i. It therefore shows
					// prototype i's variation textures with the normal albedo.
					treeModel.setYoungIndex(addModel(i, prototype.YoungPrefab, TreeModelType.Normal));
				}
			}
		}

		private int addModel(int index, GameObject prefab, TreeModelType type)
		{
			GameObject model = GameObject.Instantiate(prefab);
			model.name = prefab.name;
			model.transform.parent = mModelsObject.transform;
			model.SetActive(false);

			// Only the first renderer found gets the cloned material. That renderer's trees change
			// together without affecting other models.
			Renderer renderer = model.GetComponentInChildren<Renderer>();
			Material material = GameObject.Instantiate(renderer.sharedMaterial);
			renderer.sharedMaterial = material;
			mMaterials.add(material);

			mTreeModels.Add(new TreeModel(index, model, type, createBounds(prefab)));
			// The count minus one is this model's slot in mTreeModels and mMaterials, and later
			// its terrain prototype index.
			return mTreeModels.Count - 1;
		}

		/// <summary>
		/// The prefab's colliders give the volumes; without any, the box of its mesh.
		/// </summary>
		private BoundingVolume[] createBounds(GameObject prefab)
		{
			// The volumes come from the prefab, not the clone; if it has no colliders, the bounds
			// come from the first MeshFilter in its children.
			Collider[] colliders = prefab.GetComponentsInChildren<Collider>();
			if (colliders.Length == 0)
			{
				return new BoundingVolume[] { new BoundingBox(prefab.GetComponentInChildren<MeshFilter>().sharedMesh.bounds) };
			}

			BoundingVolume[] bounds = new BoundingVolume[colliders.Length];
			for (int i = 0; i < colliders.Length; i++)
			{
				bounds[i] = Being.colliderToBoundingVolume(colliders[i]);
			}
			return bounds;
		}

		public TreePrototype[] createTreePrototypes()
		{
			TreePrototype[] treePrototypes = new TreePrototype[mTreeModels.Count];
			for (int i = 0; i < treePrototypes.Length; i++)
			{
				treePrototypes[i] = new TreePrototype();
				// Terrain tree instances with prototype index i show model i, so their index can
				// be passed straight to getTreeModel.
				treePrototypes[i].prefab = mTreeModels[i].getModel();
			}
			return treePrototypes;
		}

		public TreeModel getTreeModel(int index)
		{
			return mTreeModels[index];
		}

		public void setVariationProperties(VisualSetup setup)
		{
			for (int i = 0; i < mTreeModels.Count; i++)
			{
				// The same variation index is used for every prototype, so each prototype's
				// Variations array must reach it.
				setVariation(mMaterials.getObject(i), mTreeModels[i], setup.TreeVariationIndex);
			}
		}

		/// <summary>
		/// Shows the previous setup's variation with the next one's textures ready to blend in,
		/// starting the blend at 0.
		/// </summary>
		public void setInitialTransitionProperties(VisualSetup previousSetup, VisualSetup setup)
		{
			for (int i = 0; i < mTreeModels.Count; i++)
			{
				Material material = mMaterials.getObject(i);
				// setVariation also resets Transition to 0, so the blend starts on the previous
				// setup's textures.
				setVariation(material, mTreeModels[i], previousSetup.TreeVariationIndex);

				TreeVariation variation = getVariation(mTreeModels[i], setup.TreeVariationIndex);
				material.SetTexture(ShaderId.AlbedoTransition, getAlbedo(variation, mTreeModels[i].getType()));
				material.SetTexture(ShaderId.NormalTransition, variation.Normal);
				material.SetTexture(ShaderId.DataTransition, variation.Detail);
			}
		}

		public void setTransitionProperties(VisualSetup previousSetup, VisualSetup setup, float transition)
		{
			for (int i = 0; i < mTreeModels.Count; i++)
			{
				Material material = mMaterials.getObject(i);
				Color previousColor = getVariation(mTreeModels[i], previousSetup.TreeVariationIndex).Color;
				Color color = getVariation(mTreeModels[i], setup.TreeVariationIndex).Color;
				// The colour is mixed here, and the same factor goes to the material's Transition
				// value. For example, 0.25 gives 75% of the previous colour and 25% of the next.
				material.SetColor(ShaderId.Color, Color.Lerp(previousColor, color, transition));
				material.SetFloat(ShaderId.Transition, transition);
			}
		}

		private void setVariation(Material material, TreeModel treeModel, int variationIndex)
		{
			TreeVariation variation = getVariation(treeModel, variationIndex);
			material.mainTexture = getAlbedo(variation, treeModel.getType());
			material.SetTexture(ShaderId.Normal, variation.Normal);
			material.SetTexture(ShaderId.Data, variation.Detail);
			material.SetColor(ShaderId.Color, variation.Color);
			material.SetFloat(ShaderId.Transition, 0);
		}

		private TreeVariation getVariation(TreeModel treeModel, int variationIndex)
		{
			// getIndex is the prototype index, so harvested, diseased and young models read their
			// parent prototype's variations.
			return mParameters.TreePrototypes[treeModel.getIndex()].Variations[variationIndex];
		}

		private Texture2D getAlbedo(TreeVariation variation, TreeModelType type)
		{
			switch (type)
			{
				case TreeModelType.Harvested:
					return variation.Harvested;
				case TreeModelType.Diseased:
					return variation.Diseased;
				default:
					return variation.Albedo;
			}
		}

		/// <summary>
		/// Destroys only the cloned materials; the models go with the terrain object.
		/// </summary>
		public void destroy()
		{
			mMaterials.destroy();
		}
	}
}
