/*
 * Checks terrain generation and what stands on it: heightmaps from each algorithm under fixed
 * seeds, a river and a lake carved into a grid, trees resting on the terrain collider, and a
 * minable running out. The generation tests take their settings from parameters() and seed every
 * RandomGenerator explicitly, so the same run gives the same terrain. The last two tests read a
 * freshly started new game instead.
 */
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TerrainTests
	{
		// The terrain definitions as the game reads them (the prefab's data, the map size of a scenario of size 2).
		static TerrainParameters parameters()
		{
			TerrainParameters parameters = Resources.Load<GameObject>("Terrain/PrefabTerrainDefinitions").GetComponent<TerrainParametersEditor>().getParameters();
			parameters.Main.Chunks = 2;
			return parameters;
		}

		[Theory]
		[InlineData(HeightmapAlgorithm.DiamondSquare)]
		[InlineData(HeightmapAlgorithm.Perlin)]
		[InlineData(HeightmapAlgorithm.HexPerlin)]
		public void SameSeedGivesTheSameHeightmapAndAnotherSeedAnother(HeightmapAlgorithm algorithm)
		{
			GameRun.start();
			float[] amplitudes = parameters().Heightmap.NoiseAmplitudes;
			System.Func<int, float[,]> generate = seed =>
			{
				// Casting the Perlin branch to HeightmapGenerator gives the nested conditional a
				// common type.
				HeightmapGenerator generator = algorithm == HeightmapAlgorithm.DiamondSquare ? new HeightmapGeneratorDiamondSquare()
					: algorithm == HeightmapAlgorithm.Perlin ? (HeightmapGenerator)new HeightmapGeneratorPerlin() : new HeightmapGeneratorHexPerlin();
				// 129 is 128 + 1, the 2^n + 1 side length that diamond-square works on.
				return generator.generate(129, amplitudes, new RandomGenerator(seed));
			};
			float[,] first = generate(1111);
			// Cast<float> flattens each grid row by row, so the two grids are compared cell for
			// cell.
			Assert.Equal(first.Cast<float>(), generate(1111).Cast<float>());
			Assert.NotEqual(first.Cast<float>(), generate(2222).Cast<float>());
			Assert.True(first.Cast<float>().Max() > first.Cast<float>().Min(), "flat heightmap");
		}

		[Fact]
		public void RiverLowersTheTerrainAlongItsPath()
		{
			GameRun.start();
			TerrainParameters terrain = parameters();
			int size = terrain.getHeightmapSize();
			float[,] heightmap = new HeightmapGeneratorDiamondSquare().generate(size, terrain.Heightmap.NoiseAmplitudes, new RandomGenerator(1111));
			for(int i = 0; i < size; i++)
			{
				for(int j = 0; j < size; j++)
				{
					heightmap[i, j] += 0.2f;
				}
			}
			// generate works on the heightmap it is given, so this copy serves as the baseline.
			float[,] before = (float[,])heightmap.Clone();
			RiverGenerator river = new RiverGenerator();
			river.generate(terrain, new EnvironmentDefinition(), new ScenarioLocation { Seed = 1111, River = true, Lakes = 0 }, heightmap, new WaterData[size, size], new RandomGenerator(1111));
			Assert.NotEmpty(river.getBanks());
			// Index k runs over every cell as row k / size, column k % size; with size 129, k =
			// 130 is cell (1, 1). The 0.001 margin ignores tiny float differences.
			int lowered = Enumerable.Range(0, size * size).Count(k => heightmap[k / size, k % size] < before[k / size, k % size] - 0.001f);
			int raised = Enumerable.Range(0, size * size).Count(k => heightmap[k / size, k % size] > before[k / size, k % size] + 0.001f);
			// The river must lower more cells than one row holds, and raise none.
			Assert.True(lowered > size, "the river carved " + lowered + " cells");
			Assert.Equal(0, raised);
		}

		// Ground that stays low out to the map's edge gives a lake no shore, and so no banks.
		[Fact]
		public void ALakeWithoutAShoreHasNoBanks()
		{
			GameRun.start();
			TerrainParameters terrain = parameters();
			// a coarser grid, where the walk out from a lake in the playable area reaches the edge
			terrain.Heightmap.ChunkBaseSize = 7;
			int size = terrain.getHeightmapSize();
			RiverGenerator river = new RiverGenerator();
			river.generate(terrain, new EnvironmentDefinition(), new ScenarioLocation { Seed = 1, River = false, Lakes = 1 }, new float[size, size], new WaterData[size, size], new RandomGenerator(1));
			Assert.Empty(river.getBanks());
		}

		// The trees of a new game stand on the ground of their chunk.
		[Fact]
		public void TreesStandOnTheGround()
		{
			GameRun.start();
			GameRun.newGame();
			Vector3 home = EntityManager.CurrentInstance.getPlayerHumans()[0].getPosition();
			System.Collections.Generic.List<TreeRef> trees = TerrainManager.CurrentInstance.findCuttableTrees(home, 150);
			Assert.NotEmpty(trees);
			foreach (TreeRef tree in trees)
			{
				Vector3 position = tree.getPosition();
				RaycastHit hit;
				// The ray is cast from 200 units above and runs 400 units down, so it ends 200
				// below the tree and hits only the terrain layer.
				Assert.True(Physics.Raycast(new Ray(position + Vector3.up * 200, Vector3.down), out hit, 400, TerrainConstants.TerrainLayerMask));
				// Precision 1 compares the two heights rounded to one decimal place.
				Assert.Equal(hit.point.y, position.y, 1);
			}
		}

		[Fact]
		public void MinableGoesDownAsItIsMinedAndEndsEmpty()
		{
			GameRun.start();
			GameRun.newGame();
			TerrainManager terrain = TerrainManager.CurrentInstance;
			// First throws if every minable is a deposit.
			Minable minable = Enumerable.Range(0, terrain.getMinableCount()).Select(terrain.getMinable).First(m => !m.isDeposit());
			int amount = minable.getAmount();
			Assert.True(amount > 1 && minable.isActive());
			minable.decreaseAmount();
			Assert.Equal(amount - 1, minable.getAmount());
			Assert.True(minable.isActive());
			// Only amount - 1 is left, so removing amount overshoots by one; the test needs the
			// count to stop at 0 and the minable to turn inactive.
			minable.decreaseAmount(amount);
			Assert.Equal(0, minable.getAmount());
			Assert.False(minable.isActive());
		}
	}
}
