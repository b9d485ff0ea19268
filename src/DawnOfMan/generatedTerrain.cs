/*
 * Holds the generated terrain maps (heightmap, alphamap, details, trees, water data, border
 * directions and banks) built elsewhere, returning them by reference through getters. It also
 * answers two point queries by converting world positions into map cells. Heights use the
 * heightmap resolution; edible-detail checks use the first detail layer's resolution.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class GeneratedTerrain {
		private TerrainParameters mParameters;
		float[,] mHeightmap;
		float[,,] mAlphamap;
		int[][,] mDetails;
		TreeInstance[] mTreeInstances;
		Vector4[,] mBorderDirectionTexture;
		WaterData[,] mWaterDataMap;
		List<BankDefinition> mBanks;

		public GeneratedTerrain(TerrainParameters parameters, float[,] heightmap, float[,,] alphamap, TreeInstance[] treeInstances, int[][,] details, WaterData[,] waterDataMap, Vector4[,] borderDirectionTexture, List<BankDefinition> banks) {
			mParameters = parameters;
			mHeightmap = heightmap;
			mAlphamap = alphamap;
			mTreeInstances = treeInstances;
			mDetails = details;
			mBorderDirectionTexture = borderDirectionTexture;
			mWaterDataMap = waterDataMap;
			mBanks = banks;
		}

		public float getHeight(Vector2 position) {
			int hsmapSize = mHeightmap.GetLength (0);
			Vector3 terrainSize = mParameters.Main.getTerrainSize ();
			// World x maps to the first heightmap index, and the Vector2 y maps to world z.
			// Rounding is to the nearest cell and the result is clamped into range; for example, a
			// size 513 map over 1000 units at x 250 gives 128.25, which becomes index 128.
			int x = Mathf.Clamp (Mathf.RoundToInt ((hsmapSize * position.x / terrainSize.x)), 0, hsmapSize - 1);
			int z = Mathf.Clamp (Mathf.RoundToInt ((hsmapSize * position.y / terrainSize.z)), 0, hsmapSize - 1);
			return mHeightmap [x, z];
		}

		public bool hasEdibleDetail(Vector3 position) {
			int detailCount = mParameters.Details.DetailPrototypes.Length;
			// The detail-count guard matters because positionToDetailCell reads mDetails[0]. With
			// no prototypes there is no detail layer to read.
			if (detailCount > 0) {
				Vector2i detailCell = positionToDetailCell (position);
				int x = detailCell.x;
				int z = detailCell.y;

				for (int i = 0; i < detailCount; i++) {
					// Returns on the first layer that has any coverage in the cell and whose
					// prototype is marked Edible.
					if (mDetails [i] [x, z] > 0 && mParameters.Details.DetailPrototypes [i].Edible) {
						return true;
					}
				}
			}

			return false;
		}

		public TerrainParameters getParameters() {
			return mParameters;
		}

		public float[,] getHeightmap() {
			return mHeightmap;
		}

		public float[,,] getAlphamap() {
			return mAlphamap;
		}

		public TreeInstance[] getTreeInstances() {
			return mTreeInstances;
		}

		public int[][,] getDetails() {
			return mDetails;
		}

		public Vector4[,] getBorderDirectionTexture() {
			return mBorderDirectionTexture;
		}

		/// <summary>
		/// Unlike getHeight, this truncates instead of rounding, and it scales both axes by terrain
		/// size x. For example, resolution 1024 over 2048 units at x 100.9 gives 50.45, which
		/// becomes cell 50.
		/// </summary>
		Vector2i positionToDetailCell(Vector3 position) {
			int resolution = mDetails [0].GetLength (0);
			float terrainSize = mParameters.Main.getTerrainSize ().x;
			int x = Mathf.Clamp ((int)(resolution * position.x / terrainSize), 0, resolution - 1);
			int z = Mathf.Clamp ((int)(resolution * position.z / terrainSize), 0, resolution - 1);
			return new Vector2i (x, z);
		}

		public WaterData[,] getWaterDataMap() {
			return mWaterDataMap;
		}

		public List<BankDefinition> getBanks() {
			return mBanks;
		}
	}
}
