/*
 * Builds one terrain chunk by reshaping a noise heightmap in place through a fixed sequence of
 * stages, then deriving trees, splat weights and detail densities from it, and packing everything
 * into a GeneratedTerrain. The heightmap and the water-data grid are shared by all stages, so
 * their order matters: the river stage fills the water data, tree placement then adds humidity
 * around each tree, and only afterwards do the alphamap and detail passes read that humidity.
 * Heights keep 0.1 as a base level, and world altitude is recovered as (h - 0.1) times the chunk
 * height. The mProgress field is advanced between stages so getProgress can report how far
 * generation has got.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class TerrainGenerator
	{
		/// <summary>
		/// Fraction of generate that has finished, set at stage boundaries from 0.1 up to 1.
		/// </summary>
		private float mProgress;

		public TerrainGenerator()
		{
		}

		public GeneratedTerrain generate(HeightmapGenerator heightmapGenerator, TerrainParameters parameters, EnvironmentDefinition environment, ScenarioLocation location, RandomGenerator random)
		{
			PerformanceTimer timer = new PerformanceTimer();
			HeightmapParameters heightmapParameters = parameters.Heightmap;
			int heightmapSize = parameters.getHeightmapSize();
			// Same resolution as the heightmap, so a heightmap coordinate indexes it directly.
			WaterData[,] waterDataMap = new WaterData[heightmapSize, heightmapSize];
			timer.start();
			float[,] heightmap = heightmapGenerator.generate(heightmapSize, environment.NoiseAmplitudes, random);
			mProgress = 0.1f;
			// Taken from the raw noise before any shifting, offset or squashing, and used only by
			// tree placement as a density mask.
			float[,] normalizedHeightmap = normalizeHeightmap(heightmap);
			timer.log("Generating Heights");
			mProgress = 0.2f;
			timer.start();
			// Moves the lowest cell to exactly 0.1, the base level that squashing and every later
			// height-to-world conversion subtract.
			shiftHeights(heightmap, 0.1f);
			timer.log("Shifting Heights");
			mProgress = 0.3f;
			timer.start();
			applyDistanceOffset(heightmap, environment.DistanceHeightOffset);
			timer.log("Applying distance offset");
			mProgress = 0.4f;
			timer.start();
			if (heightmapParameters.SquashHeights) {
				// The offset is divided by the chunk height to turn world units into the
				// heightmap's 0-to-1 height units.
				squashLowheights(heightmap, heightmapParameters.SquashFactor, heightmapParameters.SquashOffset / parameters.Main.ChunkSize.y);
			}
			timer.log("Squashing Heights");
			mProgress = 0.5f;
			timer.start();
			RiverGenerator riverGenerator = new RiverGenerator();
			// Runs after squashing and before smoothing, so the smoothing pass also covers
			// whatever this stage writes into the heightmap; it also fills waterDataMap, which
			// every later stage reads.
			riverGenerator.generate(parameters, environment, location, heightmap, waterDataMap, random);
			timer.log("Adding river");
			mProgress = 0.5f;
			timer.start();
			if (heightmapParameters.Smooth) {
				smoothHeights(heightmap);
			}
			timer.log("Smoothing Heights");
			mProgress = 0.7f;
			timer.start();
			// Must come before createAlphamap and the detail layers because each placed tree
			// raises humidity in waterDataMap.
			TreeInstance[] trees = createTrees(parameters, environment, heightmap, normalizedHeightmap, waterDataMap, random);
			timer.log("Generating " + trees.Length + " trees");
			mProgress = 0.8f;
			timer.start();
			float[,,] alphamapLayers = createAlphamap(heightmap, waterDataMap, parameters);
			timer.log("Generating Alphamap");
			mProgress = 0.9f;
			timer.start();
			int detailLayerCount = parameters.Details.DetailPrototypes.Length;
			int[][,] detailData = new int[detailLayerCount][,];
			for (int layerIndex = 0; layerIndex < detailLayerCount; layerIndex++) {
				detailData[layerIndex] = createDetailLayer(parameters, heightmap, waterDataMap, layerIndex);
			}
			timer.log("Generating " + detailLayerCount + " detail layers");
			mProgress = 1f;
			return new GeneratedTerrain(parameters, heightmap, alphamapLayers, trees, detailData, waterDataMap, riverGenerator.getBorderDirectionTexture(), riverGenerator.getBanks());
		}

		/// <summary>
		/// The min and max come from interior cells only, so interior results span 0 to 1 and the
		/// outer ring of the result keeps its default 0. Example: interior min 2 and max 6 map a
		/// cell of 5 to (5 - 2) * 0.25 = 0.75.
		/// </summary>
		private float[,] normalizeHeightmap(float[,] heightmap)
		{
			float minHeight = float.MaxValue;
			float maxHeight = float.MinValue;
			int size = heightmap.GetLength(0);
			for (int i = 1; i < size - 1; i++) {
				for (int j = 1; j < size - 1; j++) {
					float v = heightmap[i, j];
					if (v < minHeight) {
						minHeight = v;
					}
					if (v > maxHeight) {
						maxHeight = v;
					}
				}
			}
			float lengthInverse = 1 / (maxHeight - minHeight);
			float[,] result = new float[size, size];
			for (int i = 1; i < size - 1; i++) {
				for (int j = 1; j < size - 1; j++) {
					result[i, j] = (heightmap[i, j] - minHeight) * lengthInverse;
				}
			}
			return result;
		}

		/// <summary>
		/// Applies a 3x3 kernel with weights 1/16 on corners, 1/8 on edges and 1/4 in the centre,
		/// summing to 1, and leaves the outer ring untouched. It updates in place, so the cells at
		/// x-1 and y-1 have already been replaced when they are read. Example: a 2 surrounded by 1s
		/// becomes 0.5 + 0.75 = 1.25.
		/// </summary>
		private void smoothHeights(float[,] heightmap)
		{
			int heightmapSize = heightmap.GetLength(0);
			for (int x = 1; x < heightmapSize - 1; x++) {
				for (int y = 1; y < heightmapSize - 1; y++) {
					// Do a weighted average of a small area.
					heightmap[x, y] =
						heightmap[x + 1, y - 1] * 0.0625f +
					heightmap[x + 1, y + 1] * 0.0625f +
					heightmap[x - 1, y - 1] * 0.0625f +
					heightmap[x - 1, y + 1] * 0.0625f +
					heightmap[x + 1, y] * 0.125f +
					heightmap[x, y - 1] * 0.125f +
					heightmap[x, y + 1] * 0.125f +
					heightmap[x - 1, y] * 0.125f +
					heightmap[x, y] * 0.25f;
				}
			}
		}

		private void applyDistanceOffset(float[,] heightmap, float distanceHeightOffset)
		{
			int heightmapSize = heightmap.GetLength(0);
			for (int i = 0; i < heightmapSize; i++) {
				for (int j = 0; j < heightmapSize; j++) {
					// Cell indices map to the range -1 to just under 1, with the centre of the
					// chunk at 0.
					float y = i / (float)heightmapSize * 2 - 1;
					float x = j / (float)heightmapSize * 2 - 1;
					float distanceFromCenter = Mathf.Sqrt(x * x + y * y);
					// Doubling and subtracting 1 leaves a central disc of radius 0.5 unchanged and
					// raises cells linearly beyond it: an edge midpoint (distance 1) gains 1x the
					// offset and a corner (distance about 1.414) gains about 1.83x.
					distanceFromCenter = Mathf.Max(distanceFromCenter * 2 - 1, 0);
					heightmap[i, j] += distanceFromCenter * distanceHeightOffset;
				}
			}
		}

		/// <summary>
		/// Adds one constant to every cell so the minimum lands on desiredMinHeight. Example: a
		/// minimum of -0.3 with desired 0.1 shifts everything by 0.4.
		/// </summary>
		private void shiftHeights(float[,] heightmap, float desiredMinHeight)
		{
			float minHeight = calculateMinHeight(heightmap);
			float shift = desiredMinHeight - minHeight;
			int heightmapSize = heightmap.GetLength(0);
			Debug.Log("Shifting heightmap, min height: " + minHeight + " -> " + desiredMinHeight);
			for (int i = 0; i < heightmapSize; i++) {
				for (int j = 0; j < heightmapSize; j++) {
					heightmap[i, j] += shift;
				}
			}
		}

		/// <summary>
		/// Scans the whole map including borders; an empty map returns float.MaxValue.
		/// </summary>
		private float calculateMinHeight(float[,] heightmap)
		{
			float minHeight = float.MaxValue;
			int heightmapSize = heightmap.GetLength(0);
			for (int i = 0; i < heightmapSize; i++) {
				for (int j = 0; j < heightmapSize; j++) {
					float height = heightmap[i, j];
					if (height < minHeight) {
						minHeight = height;
					}
				}
			}
			return minHeight;
		}

		/// <summary>
		/// Measures each height above 0.1 + offset (anything below collapses to 0), and the three
		/// steps reduce to h * h * factor before the 0.1 base is added back. Heights less than 1 /
		/// factor above the threshold are lowered and higher ones raised. Example: h 0.4, offset
		/// 0.1, factor 2 gives 0.2, then 0.08, stored as 0.18.
		/// </summary>
		private void squashLowheights(float[,] heightmap, float factor, float offset)
		{
			int heightmapSize = heightmap.GetLength(0);
			for (int i = 0; i < heightmapSize; i++) {
				for (int j = 0; j < heightmapSize; j++) {
					float height = Mathf.Max(heightmap[i, j] - 0.1f - offset, 0);
					height = height * factor;
					height = height * height;
					height = height / factor;
					heightmap[i, j] = height + 0.1f;
				}
			}
		}

		/// <summary>
		/// Snaps heights below 0.12 down to multiples of 1/200, leaving higher cells unchanged.
		/// Example: 0.1137 becomes floor(22.74) / 200 = 0.11.
		/// </summary>
		private void quantizeHeights(float[,] heightmap)
		{
			int heightmapSize = heightmap.GetLength(0);
			int steps = 200;
			float minFiddleHeight = 0.12f;
			for (int i = 0; i < heightmapSize; i++) {
				for (int j = 0; j < heightmapSize; j++) {
					float height = heightmap[i, j];
					if (height < minFiddleHeight) {
						heightmap[i, j] = Mathf.Floor(steps * height) / steps;
					}
				}
			}
		}

		private float[,,] createAlphamap(float[,] heightmap, WaterData[,] waterDataMap, TerrainParameters parameters)
		{
			int heightmapSize = parameters.getHeightmapSize();
			int alphamapSize = parameters.getAlphamapSize();
			float slopeTextureMinGradient = parameters.Alphamap.SlopeTextureMinGradient;
			float slopeTextureTransition = parameters.Alphamap.SlopeTextureTransition;
			float highTextureHeight = parameters.Alphamap.HighTextureHeight;
			float highTextureTransition = parameters.Alphamap.HighTextureTransition;
			float terrainHeight = parameters.Main.ChunkSize.y;
			int alphamapSample = heightmapSize / alphamapSize;
			// Layers are indexed by casting TerrainLayer values; any layer not written below stays
			// 0.
			float[,,] alphamapLayers = new float[alphamapSize, alphamapSize, 7];
			for (int i = 0; i < alphamapSize; i++) {
				for (int j = 0; j < alphamapSize; j++) {
					Vector2i alphamapCoords = new Vector2i(i, j);
					Vector2i heightmapCoords = alphaToHeightCoords(alphamapCoords, heightmapSize, alphamapSize);
					float gradient = calculateGradient(heightmap, heightmapCoords, parameters.Main.getTerrainSize()) * terrainHeight;
					// Averages a square one alphamap texel wide, then converts it to world units
					// above the 0.1 base.
					float height = (calculateHeight(heightmap, heightmapCoords, alphamapSample)-0.1f) * terrainHeight;
					byte humidity = calculateHumidity(waterDataMap, heightmapCoords, alphamapSample);
					// 1 where the slope is below SlopeTextureMinGradient, falling linearly to 0
					// over SlopeTextureTransition.
					float rockStrength = 1 - Mathf.Clamp01((gradient - slopeTextureMinGradient) / slopeTextureTransition);
					float snowStrength = Mathf.Clamp01((height - highTextureHeight) / highTextureTransition);
					// Below the base level the snowStrength ramp is replaced by depth, reaching 1
					// at about 3 world units down, and rockStrength is doubled and clamped.
					if (height < 0) {
						snowStrength = Mathf.Clamp01(-height * 0.333f);
						rockStrength = Mathf.Clamp01(rockStrength * 2);
					}
					// Humidity up to about 64 of 255 gives 0, and about 255 gives 1. Example: 191
					// gives (0.749 - 0.25) * 1.333 = 0.665.
					float water = Mathf.Clamp01((humidity / 255f - 0.25f) * 1.333f);
					alphamapLayers[i, j, (int)TerrainLayer.Sand] = 1 - rockStrength;
					// The written weights always sum to 1: (1 - r) + r(1 - s)(1 - w) + r(1 - s)w +
					// r*s.
					float lowAlt = rockStrength * (1 - snowStrength);
					alphamapLayers[i, j, (int)TerrainLayer.Grass] = lowAlt * (1 - water);
					alphamapLayers[i, j, (int)TerrainLayer.Marsh] = lowAlt * water;
					float strength = rockStrength * snowStrength;
					// Above 10 world units the last share goes to Snow, otherwise to River, so
					// each texel writes exactly one of the two.
					if (height > 10) {
						alphamapLayers[i, j, (int)TerrainLayer.Snow] = strength;
					} else {
						alphamapLayers[i, j, (int)TerrainLayer.River] = strength;
					}
				}
			}
			return alphamapLayers;
		}

		private Vector2i alphaToHeightCoords(Vector2i alphaCoords, int heightmapSize, int alphamapSize)
		{
			// Multiplies before dividing so the integer scaling does not lose precision. Example:
			// alphamap 100 with sizes 1024 and 512 gives 200.
			return new Vector2i(alphaCoords.x * heightmapSize / alphamapSize, alphaCoords.y * heightmapSize / alphamapSize);
		}

		private Vector2i normalizedToHeightCoords(Vector2 normalizedCoords, int heightmapSize)
		{
			// Maps 0 to 1 onto 0 to size - 1 with rounding. Example: 0.5 with size 513 gives 256.
			return new Vector2i(Mathf.RoundToInt(normalizedCoords.x * (heightmapSize - 1)), Mathf.RoundToInt(normalizedCoords.y * (heightmapSize - 1)));
		}

		/// <summary>
		/// Takes the spread between the highest and lowest of a 2x2 block (the cell and its +x, +y
		/// and diagonal neighbours), doubles it, and divides by the cell spacing. Callers multiply
		/// by terrain height to get world rise per world unit, so coords + 1 must stay inside the
		/// map. Example: spacing 1 and heights 0.30 to 0.32 give 0.04, and times a height of 100
		/// gives 4.
		/// </summary>
		public static float calculateGradient(float[,] heightmap, Vector2i coords, Vector3 terrainSize)
		{
			float heightScale = terrainSize.x / heightmap.GetLength(0);
			float c = heightmap[coords.x, coords.y];
			float max = heightmap[coords.x + 1, coords.y];
			float n = heightmap[coords.x, coords.y + 1];
			float m = heightmap[coords.x + 1, coords.y + 1];
			float min = Mathf.Min(Mathf.Min(Mathf.Min(c, max), n), m);
			float maxC = Mathf.Max(Mathf.Max(Mathf.Max(c, max), n), m);
			float gradient = 2 * (maxC - min) / heightScale;
			return gradient;
		}

		/// <summary>
		/// Averages the four corners of a square step cells wide, so coords + step must be inside
		/// the map.
		/// </summary>
		private float calculateHeight(float[,] heightmap, Vector2i coords, int step)
		{
			float c = heightmap[coords.x, coords.y];
			float max = heightmap[coords.x + step, coords.y];
			float n = heightmap[coords.x, coords.y + step];
			float m = heightmap[coords.x + step, coords.y + step];
			return (c + max + n + m) * 0.25f;
		}

		private byte calculateHumidity(WaterData[,] waterDataMap, Vector2i coords, int step)
		{
			byte c = waterDataMap[coords.x, coords.y].getHumidity();
			byte max = waterDataMap[coords.x + step, coords.y].getHumidity();
			byte n = waterDataMap[coords.x, coords.y + step].getHumidity();
			byte m = waterDataMap[coords.x + step, coords.y + step].getHumidity();
			// The sum is computed as an int, so up to 4 * 255 does not wrap; division truncates,
			// so 10, 11, 11 and 11 give 10.
			return (byte)((c + max + n + m) / 4);
		}

		private TreeInstance[] createTrees(TerrainParameters parameters, EnvironmentDefinition environment, float[,] heightmap, float[,] normalizedHeightmap, WaterData[,] waterDataMap, RandomGenerator random)
		{
			TreeParameters treeParameters = parameters.Trees;
			List<TreeInstance> trees = new List<TreeInstance>();
			// One placement slot per Spread world units along each axis. Example: 512 / 4 gives
			// 128 slots.
			int treePlaces = (int)(parameters.Main.getTerrainSize().x / treeParameters.Spread);
			// Make sure the plus/minus max random value is smaller than half a tree 'step'
			float randomXzStep = 0.35f / treePlaces;
			int heightmapSize = heightmap.GetLength(0);
			Vector3 terrainSize = parameters.Main.getTerrainSize();
			List<int> usablePrototypes = new List<int>();
			// Looked up once per prototype by name; null means the prototype's own AltitudeRange
			// is used.
			TreeOverridePrototype[] overridePrototypes = new TreeOverridePrototype[parameters.Trees.TreePrototypes.Length];
			for (int i = 0; i < overridePrototypes.Length; i++) {
				overridePrototypes[i] = environment.findTreeOverridePrototype(parameters.Trees.TreePrototypes[i].Name);
			}
			// Chosen prototype per slot, read by the right and lower neighbours; slots without a
			// tree keep 0.
			int[,] previousTrees = new int[treePlaces, treePlaces];
			// Leave margins so we don't spill over adjacent chunks with random trees.
			for (int i = 1; i < treePlaces-1; i++) {
				for (int j = 1; j < treePlaces-1; j++) {
					// Slot centre in normalized chunk coordinates plus a small random jitter; the
					// clamp below keeps it within 0 to 1.
					Vector3 position = new Vector3((float)i / treePlaces, 0, (float)j / treePlaces) + random.rangeFlatVector(randomXzStep);
					position = new Vector3(Mathf.Clamp01(position.x), 0, Mathf.Clamp01(position.z));
					Vector2i heightmapCoords = normalizedToHeightCoords(new Vector2(position.x, position.z), heightmapSize);
					float height = (heightmap[heightmapCoords.x, heightmapCoords.y]-0.1f) * terrainSize.y;
					float gradient = calculateGradient(heightmap, heightmapCoords, parameters.Main.getTerrainSize()) * terrainSize.y;
					usablePrototypes.Clear();
					for (int prototypeIndex = 0; prototypeIndex < treeParameters.TreePrototypes.Length; prototypeIndex++) {
						TreePrototypeParameters prototypeParameters = treeParameters.TreePrototypes[prototypeIndex];
						bool inEnvironment = true;
						// A null list admits every prototype; otherwise the name must appear in
						// environment.Trees.
						if (environment.Trees != null) {
							inEnvironment = (System.Array.IndexOf(environment.Trees, prototypeParameters.Name) != -1);
						}
						if (inEnvironment && prototypeParameters.PlaceInWorld) {
							float min = prototypeParameters.AltitudeRange.Min;
							float max = prototypeParameters.AltitudeRange.Max;
							TreeOverridePrototype overridePrototype = overridePrototypes[prototypeIndex];
							if (overridePrototype != null) {
								min = overridePrototype.MinAltitude;
								max = overridePrototype.MaxAltitude;
							}
							// TreesEverywhere skips altitude, gradient, chance and margin checks.
							// Otherwise the && chain stops early, so range01 is drawn only when
							// altitude and gradient pass, and reordering the tests changes the
							// random sequence for a seed.
							if (environment.TreesEverywhere) {
								usablePrototypes.Add(prototypeIndex);
							} else if (height > min && height < max &&
								gradient > prototypeParameters.GradientRange.Min && gradient < prototypeParameters.GradientRange.Max &&
								random.range01() < getTreeAmount(prototypeParameters, environment)) {
								if (prototypeParameters.PlaceInMargins || isInPlayableArea(position, parameters)) {
									usablePrototypes.Add(prototypeIndex);
								}
							}
						}
					}
					if (usablePrototypes.Count > 0) {
						// Doubling and wrapping samples the normalized noise twice across the
						// chunk with a half offset. Example: 0.1 becomes 0.2, 0.3 becomes 0.6 and
						// 0.75 becomes 0.5.
						Vector2 noiseCoords = new Vector2((position.x + 0.5f) * 2 % 1, (position.z + 0.5f) * 2 % 1);
						Vector2i noiseHeightmapCoordinates = normalizedToHeightCoords(noiseCoords, heightmapSize);
						float noise = normalizedHeightmap[noiseHeightmapCoordinates.x, noiseHeightmapCoordinates.y];
						if (environment.TreesEverywhere) {
							noise = 0;
						}
						// Amount 0.3 admits only slots whose sampled noise is below 0.3;
						// TreesEverywhere forces noise to 0 so every usable slot passes.
						if (noise < treeParameters.Amount) {
							TreeInstance currentTree = new TreeInstance();
							// Picks the left or upper neighbour's prototype at random; this draw
							// comes before the prototype draw, which fixes the order of random
							// calls.
							int previousPrototype = random.randomBool() ? previousTrees[i-1, j] : previousTrees[i, j-1];
							int currentPrototype = usablePrototypes[random.range(0, usablePrototypes.Count)];
							// 50% chance to use the same tree as the previous one with up.
							if (random.randomBool() && !isTreeHarvestable(treeParameters, currentPrototype) && usablePrototypes.Contains(previousPrototype)) {
								currentPrototype = previousPrototype;
							}
							float scaleVariance = treeParameters.ScaleVariance;
							TreePrototypeParameters treePrototypeParameters = treeParameters.TreePrototypes[currentPrototype];
							// range(0, Count) is used as a list index above, so the upper bound is
							// exclusive and the + 1 makes ClumpSize.Max reachable.
							int clumpSize = random.range(treePrototypeParameters.ClumpSize.Min, treePrototypeParameters.ClumpSize.Max + 1);
							for (int k = 0; k < clumpSize; k++) {
								Vector3 clumpTreePosition = position;
								// The first tree sits at the slot position; the rest are jittered
								// around it by the same amplitude.
								if (k > 0) {
									clumpTreePosition = position + random.rangeFlatVector(randomXzStep);
								}
								// Scale is drawn within 1 plus or minus ScaleVariance, and
								// rotation between 0 and 2 pi.
								TreeUtil.init(ref currentTree, currentPrototype, clumpTreePosition, random.range(1 - scaleVariance, 1 + scaleVariance), random.range(0, Mathf.PI * 2));
								trees.Add(currentTree);
							}
							// Recorded once per slot, whatever the clump size.
							previousTrees[i, j] = currentPrototype;
							// Adds 16 humidity within radius 9 cells of the tree, which raises the
							// Marsh weight and detail humidity nearby.
							paintHumidity(waterDataMap, heightmapCoords, 9, 16);
						}
					}
				}
			}
			return trees.ToArray();
		}

		/// <summary>
		/// Harvesting or Collection prototypes in either parameter set have their chance scaled by
		/// ResourceFactor. Example: Amount 0.4 with factor 0.5 gives 0.2.
		/// </summary>
		private float getTreeAmount(TreePrototypeParameters treePrototypeParameters, EnvironmentDefinition environment)
		{
			if (treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Collection
				|| treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting
				|| treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection
				|| treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting) {
				return treePrototypeParameters.Amount * environment.ResourceFactor;
			}
			return treePrototypeParameters.Amount;
		}

		private bool isTreeHarvestable(TreeParameters treeParameters, int index)
		{
			TreePrototypeParameters treePrototypeParameters = treeParameters.TreePrototypes[index];
			// Uses the same four-way test as getTreeAmount.
			return treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Harvesting ||
				treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Collection ||
				treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting ||
				treePrototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection;
		}

		private int[,] createDetailLayer(TerrainParameters parameters, float[,] heightmap, WaterData[,] waterDataMap, int layerIndex)
		{
			DetailPrototypeParameters detailParameters = parameters.Details.DetailPrototypes[layerIndex];
			int heightmapSize = parameters.getHeightmapSize();
			int alphamapSize = parameters.getAlphamapSize();
			int detailSize = parameters.getDetailSize();
			float terrainHeight = parameters.Main.ChunkSize.y;
			int clumpDistance = Mathf.RoundToInt(detailParameters.ClumpDistance);
			int[,] detailDensity = new int[detailSize, detailSize];
			int alphamapSample = heightmapSize / alphamapSize;
			// Texels within 128 of any edge are skipped and keep density 0.
			int margin = Mathf.RoundToInt(128f);
			for (int i = margin; i < detailSize - margin; i++) {
				for (int j = margin; j < detailSize - margin; j++) {
					Vector2i alphamapCoords = new Vector2i(i, j);
					Vector2i heightmapCoords = alphaToHeightCoords(alphamapCoords, heightmapSize, detailSize);
					float strength = 0;
					Vector2 clumpCenter = new Vector2(i, j);
					// Distance to the centre of this texel's clumpDistance-wide square, scaled so
					// a square's corner is about 1. Example: clumpDistance 8 at (8, 8) gives
					// centre (12, 12) and 5.657 * 2 / 11.28 = 1.003, while (12, 12) gives 0.
					float clumpDistanceFactor = (clumpCenter - new Vector2(i / clumpDistance * clumpDistance + clumpDistance / 2, j / clumpDistance * clumpDistance + clumpDistance / 2)).magnitude * 2 / (clumpDistance * 1.41f);
					if (clumpDistanceFactor >= detailParameters.ClumpRange.Min && clumpDistanceFactor <= detailParameters.ClumpRange.Max) {
						float humidity = waterDataMap[heightmapCoords.x, heightmapCoords.y].getHumidity() / 255f;
						if (humidity >= detailParameters.HumidityRange.Min && humidity <= detailParameters.HumidityRange.Max) {
							float height = (calculateHeight(heightmap, heightmapCoords, alphamapSample)-0.1f) * terrainHeight;
							if (height >= detailParameters.AltitudeRange.Min && height <= detailParameters.AltitudeRange.Max) {
								float gradient = calculateGradient(heightmap, heightmapCoords, parameters.Main.getTerrainSize()) * terrainHeight;
								if (gradient > detailParameters.GradientRange.Min && gradient < detailParameters.GradientRange.Max) {
									// Full strength is halved once for each value lying within 0.1
									// of its range bound (within 1 for height against
									// HeightRange), so four halvings leave 1/16.
									strength = 1;
									if (clumpDistanceFactor < detailParameters.ClumpRange.Min + 0.1f || clumpDistanceFactor > detailParameters.ClumpRange.Max - 0.1f) {
										strength *= 0.5f;
									}
									if (humidity < detailParameters.HumidityRange.Min + 0.1f || humidity > detailParameters.HumidityRange.Max - 0.1f) {
										strength *= 0.5f;
									}
									if (height < detailParameters.HeightRange.Min + 1 || height > detailParameters.HeightRange.Max - 1) {
										strength *= 0.5f;
									}
									if (gradient < detailParameters.GradientRange.Min + 0.1f || gradient > detailParameters.GradientRange.Max - 0.1f) {
										strength *= 0.5f;
									}
								}
							}
						}
					}
					// Strength 1, 0.5 and 0.25 give 20, 10 and 5, capped at MaxDensity.
					detailDensity[i, j] = Mathf.Min(Mathf.RoundToInt(strength * 20), detailParameters.MaxDensity);
				}
			}
			return detailDensity;
		}

		private void paintHumidity(WaterData[,] waterDataMap, Vector2i coords, int radius, int amount)
		{
			int mapSize = waterDataMap.GetLength(0);
			float transitionLength = radius * 0.2f;
			int minX = Mathf.Max(coords.x - radius, 0);
			// Upper limits are exclusive, so the row and column at exactly coords + radius are not
			// visited.
			int maxX = Mathf.Min(coords.x + radius, mapSize);
			int minY = Mathf.Max(coords.y - radius, 0);
			int maxY = Mathf.Min(coords.y + radius, mapSize);
			for (int x = minX; x < maxX; x++) {
				for (int y = minY; y < maxY; y++) {
					// Negative inside the circle; between 0 and transitionLength lies a ring that
					// gets a reduced addition.
					float distance = (new Vector2i(x, y) - coords).magnitude() - radius;
					if (distance < 0) {
						// Min is applied before the byte cast so the sum saturates at 255 instead
						// of wrapping. Example: 250 + 16 stores 255.
						waterDataMap[x, y].setHumidity((byte)Mathf.Min(waterDataMap[x, y].getHumidity() + amount, 255));
					} else if (distance < transitionLength) {
						waterDataMap[x, y].setHumidity((byte)Mathf.Min(waterDataMap[x, y].getHumidity() + amount * (transitionLength - distance / transitionLength), 255));
					}
				}
			}
		}

		public float getProgress()
		{
			// Latest value written by generate; it reads 1 once generate has returned.
			return mProgress;
		}

		private bool isInPlayableArea(Vector3 position, TerrainParameters parameters)
		{
			Vector3 terrainSize = parameters.Main.getTerrainSize();
			// A fixed 256 world-unit border in normalized units. Example: a 1024-wide terrain
			// gives 0.25, so only 0.25 to 0.75 on both axes counts, with bounds excluded.
			float margin = 256f / terrainSize.x;
			return position.x > margin && position.x < 1 - margin && position.z > margin && position.z < 1 - margin;
		}
	}
}
