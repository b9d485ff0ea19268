/*
 * Carves rivers and lakes into a square heightmap, records humidity and water sound per cell, and
 * builds spline banks and a border texture for water rendering. generate stores its inputs, then
 * routes the river: one start point, two walks in opposite directions, and recursive forks. Each
 * route is densified, smoothed and dug as offsets into mOffsets, and lakes are carved the same
 * way. Offsets combine by minimum and are added to the heightmap once, in applyOffsets. Only after
 * that do fords raise the heightmap directly and lake banks probe the carved terrain, so that
 * order must be kept. Banks and the border texture are read back through the two getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class RiverGenerator
	{
		/// <summary>
		/// The caller's array, changed in place. Heights are fractions of ChunkSize.y, as the Depth
		/// / ChunkSize.y conversions show.
		/// </summary>
		private float[,] mHeightmap;
		/// <summary>
		/// Non-positive per-cell cuts, combined with Mathf.Min so overlapping rivers and lakes
		/// don't deepen each other. River routing also reads them, which steers later branches away
		/// from cells already carved.
		/// </summary>
		private float[,] mOffsets;
		private WaterData[,] mWaterDataMap;
		private RandomGenerator mRandom;
		private TerrainParameters mParameters;
		/// <summary>
		/// x holds coast strength, y and z a flow or shore direction, and w is 1 for lake cells and
		/// 0 for river cells.
		/// </summary>
		private Vector4[,] mBorderDirectionTexture;
		/// <summary>
		/// Holds 1 - t for the river centre nearest each cell so far. The zeroed start value makes
		/// the first pass to reach a cell win.
		/// </summary>
		private float[,] mPreviousDistances;
		private int mMaxForks;
		/// <summary>
		/// Ford spacing range in heightmap cells, after scaling by the environment's ford distance
		/// factor.
		/// </summary>
		private float mMinFordSpacing;
		private float mMaxFordSpacing;

		private List<FordInfo> mFords = new List<FordInfo>();
		private List<LakeInfo> mLakes = new List<LakeInfo>();
		private List<BankDefinition> mBanks = new List<BankDefinition>();
		/// <summary>
		/// Every grid point of every river route, used only to keep lakes away from rivers.
		/// </summary>
		private List<Vector2i> mRiverPoints = new List<Vector2i>();

		/// <summary>
		/// Also used as the base fork rotation passed to Vector2i.Rotate.
		/// </summary>
		private const float MinFordSpacing = 40;
		private const float MaxFordSpacing = 80;

		// river depth form water surface to seabed
		private const float Depth = 4;
		/// <summary>
		/// World units of water left above a ford. addFord converts it with WaterOffset into
		/// heightmap units.
		/// </summary>
		private const float FordDepth = 0.95f;

		private const int LargeLakeMinSize = 35;
		private const int LargeLakeMaxSize = 85;
		private const int LakeMinSize = 20;
		private const int LakeMaxSize = 40;

		private const int DefaultMaxForks = 3;

		/// <summary>
		/// Cells moved per river step; the initial diagonal direction is built to about this
		/// length.
		/// </summary>
		private const int Step = 10;
		/// <summary>
		/// Reused as the distance lakes keep from the heightmap edge.
		/// </summary>
		private const int ForkSteps = 30;
		private const int ForkVariance = 10;
		/// <summary>
		/// Largest turn a river step may take, given to Vector2i.Rotate.
		/// </summary>
		private const float WaterTwist = 25;
		private const float RiverMinWidth = 8;
		private const float RiverMaxWidth = 14;

		/// <summary>
		/// Needs a square heightmap, because the offset and border arrays take its size from one
		/// dimension only and are indexed with the same coordinates. parameters.getHeightmapSize()
		/// must match heightmap.GetLength(0).
		/// </summary>
		public void generate(TerrainParameters parameters, EnvironmentDefinition environment, ScenarioLocation location, float[,] heightmap, WaterData[,] waterDataMap, MeldeMex.RandomGenerator random)
		{
			mHeightmap = heightmap;
			int heightmapSize = mHeightmap.GetLength(0);
			mOffsets = new float[heightmapSize, heightmapSize];
			mWaterDataMap = waterDataMap;
			mRandom = random;
			mParameters = parameters;
			mMinFordSpacing = MinFordSpacing * environment.FordDistanceFactor;
			mMaxFordSpacing = MaxFordSpacing * environment.FordDistanceFactor;

			initBorderDirectionTexture(parameters.getHeightmapSize());

			// A value of -1 means the environment leaves the fork limit at the default.
			mMaxForks = environment.MaxRiverForks != -1 ? environment.MaxRiverForks : DefaultMaxForks;

			if (location.River)
			{
				addRiver();
			}

			int lakeCount = location.Lakes;
			if (lakeCount == -1)
			{
				// A 2049-cell heightmap gets (2049 - 1) / 1024 = 2 extra lakes on top of the
				// random count.
				lakeCount = random.range(5, 10) + (heightmap.GetLength(0) - 1) / 1024; // add extra lakes for added terrain quality
			}
			// Seven lakes give 2 large and 5 small ones. Large lakes are placed first, so small
			// ones score their positions against them.
			int largeLakeCount = lakeCount/3;

			for (int i = 0; i < largeLakeCount; i++)
			{
				addLake(random, LargeLakeMinSize, LargeLakeMaxSize);
			}
			int smallLakeCount = lakeCount - largeLakeCount;
			for (int i = 0; i < smallLakeCount; i++)
			{
				addLake(random, LakeMinSize, LakeMaxSize);
			}

			// Must run before the ford and bank passes: those read and write mHeightmap directly
			// and need the carved terrain.
			applyOffsets();

			if (location.River)
			{
				for (int i = 0; i < mFords.Count; ++i)
				{
					addFord(mFords[i]);
				}
			}
			for (int i = 0; i < mLakes.Count; ++i)
			{
				addLakeBanks(mLakes[i]);
			}

			// Reads the final heightmap, including the raised fords.
			createBorderTexture(heightmap, parameters);
		}

		/// <summary>
		/// Takes the most isolated of ten random candidates, then moves to the lowest cell in a 21
		/// by 21 grid of samples spaced 5 cells apart (within ±50 cells). Candidate ranges assume
		/// the map is wider than twice the lake size plus 60 cells.
		/// </summary>
		private void addLake(MeldeMex.RandomGenerator random, int minSize, int maxSize)
		{
			int size = mHeightmap.GetLength(0);
			const int safeDistance = ForkSteps;
			var lakeSize = new Vector2i(random.range(minSize, maxSize), random.range(minSize, maxSize));

			var lakePosition = Constants.Vector2iZero;
			float lakePositionScore = float.MinValue;

			for (int i = 0; i < 10; ++i)
			{
				// pick one of the possible locations with greatest distance to another water areas
				var position = new Vector2i(
					random.range(lakeSize.x + safeDistance, size - lakeSize.x - safeDistance),
					random.range(lakeSize.y + safeDistance, size - lakeSize.y - safeDistance)
				);

				float score = lakeOverallPositionScore(position, lakeSize);

				if (score > lakePositionScore)
				{
					lakePositionScore = score;
					lakePosition = position;
				}
			}

			var idealLakePosition = lakePosition;
			float maxHeight = float.MaxValue;

			// Row and column 0 are excluded by the strict > 0 checks; candidates outside the grid
			// are ignored.
			for (int y = -10; y <= 10; ++y)
			{
				for (int x = -10; x <= 10; ++x)
				{
					var xy = lakePosition + new Vector2i(y * 5, x * 5);
					if (xy.x > 0 && xy.y > 0 && xy.x < mHeightmap.GetLength(0) && xy.y < mHeightmap.GetLength(1))
					{
						float height = mHeightmap[xy.x, xy.y];
						if (height < maxHeight)
						{
							idealLakePosition = xy;
							maxHeight = height;
						}
					}
				}
			}

			addLake(idealLakePosition, lakeSize, true);
		}

		/// <summary>
		/// The score is the smallest of the distance to the nearest map edge, to any river point
		/// and to any lake centre, so a larger score means a more isolated spot.
		/// </summary>
		private float lakeOverallPositionScore(Vector2i position, Vector2i size)
		{
			float result = Mathf.Min(Mathf.Min(position.x, position.y), Mathf.Min(mHeightmap.GetLength(0) - position.x, mHeightmap.GetLength(1) - position.y));

			// distance to all rivers
			for (int i = 0; i < mRiverPoints.Count; ++i)
			{
				float distance = (mRiverPoints[i] - position).magnitude();
				if (distance < result)
				{
					result = distance;
				}
			}

			// distance to all lakes
			for (int i = 0; i < mLakes.Count; ++i)
			{
				float distance = (mLakes[i].getPosition() - position).magnitude();
				if (distance < result)
				{
					result = distance;
				}
			}

			return result;
		}

		/// <summary>
		/// Carves an elliptical basin whose half-axes are size, with a sinusoidal wobble of up to
		/// ±0.2 on the normalized radius d. The bed is full depth for d &lt; 0.75 and tapers to
		/// zero at d = 1. Land above BaseHeight is pulled down to it for d below about 0.42,
		/// tapering to nothing at 0.75. Humidity reaches out to d = 1.25; the loop covers ±2 size
		/// so every affected cell is visited.
		/// </summary>
		private void addLake(Vector2i position, Vector2i size, bool fishable)
		{
			if (fishable)
			{
				var lakeInfo = new LakeInfo(position, size);
				mLakes.Add(lakeInfo);
			}

			// Converts the world-unit depth into heightmap units.
			float waterDepth = Depth / mParameters.Main.ChunkSize.y;
			int heightmapSize = mHeightmap.GetLength(0);

			for (int dx = -size.x * 2; dx <= size.x * 2; ++dx)
			{
				for (int dy = -size.y * 2; dy <= size.y * 2; ++dy)
				{
					int x = position.x + dx;
					int y = position.y + dy;
					if (x < 0 || y < 0 || x >= heightmapSize || y >= heightmapSize)
					{
						continue;
					}
					float offset = 0;

					float distanceFactor = new Vector2(dx / (float)size.x, dy / (float)size.y).magnitude;
					distanceFactor += Mathf.Sin(dx * 0.075f) * 0.1f + Mathf.Cos(dy * 0.1f) * 0.1f;
					// Maps d = 0.75 to t = 0 and d = 1 to t = 1, so getRiverShape gives full depth
					// (-1) inside and zero at the rim.
					float t = Mathf.Max(distanceFactor * 4 - 3, 0);

					if (t < 1)
					{
						offset += getRiverShape(t) * waterDepth;

						Vector2 direction = new Vector2(x, y).normalized;
						// w = 1 marks the cell as lake water in the border texture.
						mBorderDirectionTexture[x, y] = new Color(0, direction.x, direction.y, 1);
					}
					const float RiverShoreStart = 1.25f;
					float t2 = Mathf.Max(distanceFactor * 3 - RiverShoreStart, 0);

					if (t2 < 1)
					{
						offset += getRiverShape(t2) * Mathf.Max(mHeightmap[x, y] - TerrainConstants.BaseHeight, 0);
					}

					// The deeper of the existing and new cut wins.
					mOffsets[x, y] = Mathf.Min(mOffsets[x, y], offset);

					if (t <= 2)
					{
						// Humidity is 1 at the rim (t = 0), 0.5 at t = 1, and 0 at t = 2 (d =
						// 1.25).
						float humidity = 1 - t * 0.5f;

						// Keeps the stronger of the existing and new humidity and sound, but the
						// sound type is overwritten with Lake.
						byte humidityByte = (byte)Mathf.Clamp(Mathf.Max((int)mWaterDataMap[x, y].getHumidity(), Mathf.RoundToInt(humidity * 255)), 0, 255);
						float soundValue = Mathf.Max(humidity, mWaterDataMap[x, y].getSoundIntensity());

						mWaterDataMap[x, y] = new WaterData(humidityByte, WaterSound.Lake, soundValue);
					}
				}
			}
		}

		/// <summary>
		/// Walks outward from a cell along direction, from 5 to 99 cells away, and stops at the
		/// first cell no lower than 3 world units below base height. It reports that point's world
		/// position. It succeeds only if the ground there is flatter than MinSlopeRadius and the
		/// walk stayed on the grid.
		/// </summary>
		private bool findShore(Vector2i position, Vector2 direction, out Vector2 worldPosition)
		{
			float maxHeight = TerrainConstants.BaseHeight - 3 / mParameters.Main.ChunkSize.y;
			const float MinSlopeRadius = 1.5f;
			for (int i = 5; i < 100; ++i)
			{
				var testPointFloat = new Vector2(position.x, position.y) + direction * i;
				var testPoint = new Vector2i(Mathf.RoundToInt(testPointFloat.x), Mathf.RoundToInt(testPointFloat.y));

				// The walk ends at the edge, where the slope's neighbours would leave the grid.
				if (testPoint.x < 1 || testPoint.y < 1 || testPoint.x >= mHeightmap.GetLength(0) - 1 || testPoint.y >= mHeightmap.GetLength(1) - 1)
				{
					break;
				}

				float height = mHeightmap[testPoint.x, testPoint.y];

				if (height >= maxHeight)
				{
					worldPosition = getWorldPosition(testPointFloat);
					return calculateGradient(testPoint) < MinSlopeRadius;
				}
			}
			worldPosition = Vector2.zero;
			return false;
		}

		/// <summary>
		/// Height range of the four diagonal neighbours in world units, divided by the world width
		/// of one cell. The coordinates must be at least one cell in from every edge.
		/// </summary>
		private float calculateGradient(Vector2i coords)
		{
			Vector3 terrainSize = mParameters.Main.getTerrainSize();

			float cellSize = terrainSize.x / mHeightmap.GetLength(0);
			float h00 = mHeightmap[coords.x - 1, coords.y - 1] * terrainSize.y;
			float h10 = mHeightmap[coords.x + 1, coords.y - 1] * terrainSize.y;
			float h01 = mHeightmap[coords.x - 1, coords.y + 1] * terrainSize.y;
			float h11 = mHeightmap[coords.x + 1, coords.y + 1] * terrainSize.y;
			float minHeight = Mathf.Min(Mathf.Min(Mathf.Min(h00, h10), h01), h11);
			float maxHeight = Mathf.Max(Mathf.Max(Mathf.Max(h00, h10), h01), h11);

			return (maxHeight - minHeight) / cellSize;
		}

		/// <summary>
		/// The start lies 30% of the map size from the centre toward the low corner, jittered by up
		/// to 10% of the size. For 1024 cells: centre 512, corner point 205, start x and y drawn
		/// from range(103, 307), and delta = round(10 / 1.41) = 7. The first walk is given
		/// mMaxForks as its depth, so it never forks. The opposite walk starts at depth 0 and may
		/// fork.
		/// </summary>
		private void addRiver()
		{
			int heightmapSize = mParameters.getHeightmapSize();
			int minRiverDepth = Mathf.RoundToInt(heightmapSize * 0.1f);
			int riverRoundStart = Mathf.RoundToInt(heightmapSize * 0.3f);
			var center = new Vector2i(heightmapSize / 2, heightmapSize / 2);
			var leftCorner = center + new Vector2i(-riverRoundStart, -riverRoundStart);
			var riverStart = new Vector2i(mRandom.range(leftCorner.x - minRiverDepth, leftCorner.x + minRiverDepth), mRandom.range(leftCorner.y - minRiverDepth, leftCorner.y + minRiverDepth));
			int delta = Mathf.RoundToInt(Step / 1.41f);

			var initialDirection = new Vector2i(-delta, -delta);
			addRiver(riverStart, initialDirection, RiverMaxWidth, mMaxForks);
			addRiver(riverStart, -initialDirection, RiverMaxWidth, 0);
		}

		/// <summary>
		/// Greedy walk that records grid points until it leaves the map or has 1000 points. After
		/// 20 to 40 steps it may fork: two child rivers start where it stopped, each 0.8 as wide
		/// (not under RiverMinWidth), and this branch ends there. Children dig their routes before
		/// the parent does. Widths run 14, 11.2, 8.96, then 8.
		/// </summary>
		private void addRiver(Vector2i start, Vector2i riverDirection, float radius, int forkDepth)
		{
			int size = mHeightmap.GetLength(0);
			// Weight of the drift term per cell of progress; with 1024 cells, 100 cells along the
			// drift add about 0.03.
			float unit = 0.3f / size;

			const int PaperSafeDistance = LakeMinSize;
			var position = start;
			var riverRoute = new List<Vector2i>();
			riverRoute.Add(position);
			Vector2i drift = riverDirection;
			// Once the count passes zero without forking, it goes negative and the fork check
			// never fires again.
			int decisionCount = mRandom.range(LakeMinSize, LakeMaxSize);
			while (position.x < size - Step && position.y < size - Step && position.x >= 0 && position.y >= 0 && riverRoute.Count < 1000)
			{
				Vector2i[] directions = getPossibleRiverDirections(riverDirection, Step);
				Vector2i newDirection = riverDirection;
				Vector2i nextPosition = position + riverDirection;

				// Inside the 20-cell border band the river keeps its direction instead of choosing
				// one.
				if (position.x > PaperSafeDistance && position.y > PaperSafeDistance && position.x < size - PaperSafeDistance && position.y < size - PaperSafeDistance)
				{
					float selectedPositionAltitude = float.MinValue;

					for (int i = 0; i < directions.Length; ++i)
					{
						var probePosition = position + directions[i];
						if (probePosition.x < size && probePosition.y < size && probePosition.x >= 0 && probePosition.y >= 0)
						{
							// Favours progress along the starting drift, lower terrain and
							// uncarved cells. Offsets are non-positive and weighted by 10, so a
							// cell carved 0.01 deep loses 0.1 points.
							float positionAltitude = Vector2i.Dot(drift, probePosition) * unit - mHeightmap[probePosition.x, probePosition.y] + mOffsets[probePosition.x, probePosition.y] * 10;
							if (positionAltitude > selectedPositionAltitude)
							{
								selectedPositionAltitude = positionAltitude;
								newDirection = directions[i];
								nextPosition = probePosition;
							}
						}
					}
				}
				else
				{
					newDirection = riverDirection;
					nextPosition = position + riverDirection;
				}

				riverDirection = newDirection;
				riverRoute.Add(nextPosition);
				position = nextPosition;

				decisionCount--;

				if (decisionCount == 0 && forkDepth < mMaxForks)
				{
					// Fork angles narrow with depth: depth 0 draws from 30 to 50 and -50 to -30,
					// depth 2 from 20 to 40 and -40 to -20.
					float deviation = MinFordSpacing - forkDepth * 5;
					var newDirection1 = Vector2i.Rotate(riverDirection, mRandom.range(deviation - ForkVariance, deviation + ForkVariance));
					var newDirection2 = Vector2i.Rotate(riverDirection, mRandom.range(-deviation - ForkVariance, -deviation + ForkVariance));

					addRiver(position, newDirection1, Mathf.Max(radius * 0.8f, RiverMinWidth), forkDepth + 1);
					addRiver(position, newDirection2, Mathf.Max(radius * 0.8f, RiverMinWidth), forkDepth + 1);

					break;
				}
			}
			
			// Routes are dug and recorded after any forks return, so child routes appear in
			// mRiverPoints first.
			digRiverRoute(riverRoute, radius);
			mRiverPoints.AddRange(riverRoute);
		}

		/// <summary>
		/// Eleven candidates: straight ahead, plus five turn angles each way up to WaterTwist.
		/// </summary>
		private Vector2i[] getPossibleRiverDirections(Vector2i baseDirection, int step)
		{
			return new Vector2i[]{baseDirection,
					Vector2i.Rotate(baseDirection, 1.25f), Vector2i.Rotate(baseDirection, 2.5f), Vector2i.Rotate(baseDirection, 6.25f), Vector2i.Rotate(baseDirection, 12.5f), Vector2i.Rotate(baseDirection, WaterTwist),
					Vector2i.Rotate(baseDirection, -1.25f), Vector2i.Rotate(baseDirection, -2.5f), Vector2i.Rotate(baseDirection, -6.25f), Vector2i.Rotate(baseDirection, -12.5f), Vector2i.Rotate(baseDirection, -WaterTwist)};
		}

		/// <summary>
		/// Samples the middle half of row 0 and column 0 every Step cells for cells at or just
		/// above base height, and picks one at random. With no candidates it returns the middle of
		/// the row 0 edge.
		/// </summary>
		private Vector2i findRiverStart(float[,] heightmap, int Step, RandomGenerator random)
		{
			var borderCandidates = new List<Vector2i>();

			int size = heightmap.GetLength(0);

			for (int x = size / 4; x < size * 3 / 4; x += Step)
			{
				if (heightmap[x, 0] <= TerrainConstants.BaseHeight + 0.01f)
				{
					borderCandidates.Add(new Vector2i(x, 0));
				}
			}

			for (int y = size / 4; y < size * 3 / 4; y += Step)
			{
				if (heightmap[0, y] <= TerrainConstants.BaseHeight + 0.01f)
				{
					borderCandidates.Add(new Vector2i(0, y));
				}
			}

			if (borderCandidates.Count == 0)
			{
				// Have not found any suitable start, all islands have coasts in the corners?
				return new Vector2i(size / 2, 0);
			}

			return borderCandidates[random.range(0, borderCandidates.Count)];
		}

		/// <summary>
		/// Splits each route segment into steps of 0.2, smooths the points and tangents, and digs a
		/// disc at every sample. Ford spacing is then spent by arc length in cells: once it drops
		/// below zero, a ford is recorded at that sample and a new spacing is drawn. With a factor
		/// of 1, fords fall 40 to 80 cells apart.
		/// </summary>
		private void digRiverRoute(List<Vector2i> route, float radius)
		{
			var worldRoute = new List<Vector2>();
			for (int i = 0; i < route.Count - 1; ++i)
			{
				for (float t = 0; t < 1; t += 0.2f)
				{
					Vector2 position = Vector3.Lerp(route[i].toFloat(), route[i + 1].toFloat(), t);
					worldRoute.Add(position);
				}
			}
			worldRoute.Add(route[route.Count - 1].toFloat());

			worldRoute = smoothPositions(worldRoute);

			var worldRouteTangents = new List<Vector2>();
			for (int i = 0; i < worldRoute.Count; ++i)
			{
				// Central difference clamped at both ends. It points from the next sample toward
				// the previous one.
				Vector2 tangent = (worldRoute[Mathf.Max(i - 1, 0)] - worldRoute[Mathf.Min(i + 1, worldRoute.Count - 1)]).normalized;
				worldRouteTangents.Add(tangent);
			}

			worldRouteTangents = smoothDirections(worldRouteTangents);
			float dryFordDistance = mRandom.range(mMinFordSpacing, mMaxFordSpacing);
			float pierRadius = radius * 0.7f;

			// The five samples at each end get no shore banks.
			int shoreMinIndex = 5;
			int shoreMaxIndex = worldRoute.Count - 5;
			for (int i = 0; i < worldRoute.Count; ++i)
			{
				digPosition(worldRoute[i], radius, worldRouteTangents[i]);
				if (i > 0)
				{
					dryFordDistance -= (worldRoute[i] - worldRoute[i - 1]).magnitude;

					if (dryFordDistance < 0)
					{
						dryFordDistance = mRandom.range(mMinFordSpacing, mMaxFordSpacing);
						var position = worldRoute[i];
						var tangent = worldRouteTangents[i];
						// Perpendicular to the flow, so the ford runs across the river.
						var normal = new Vector2(-tangent.y, tangent.x);
						var fordInfo = new FordInfo(position, normal, radius);
						mFords.Add(fordInfo);
					}
				}
			}

			createShorebanks(worldRoute, shoreMinIndex, shoreMaxIndex, pierRadius);
		}

		/// <summary>
		/// Square bounds test that uses the terrain's x size on both axes.
		/// </summary>
		private bool isInGameArea(Vector2 worldPosition)
		{
			float terrainSize = mParameters.Main.getTerrainSize().x;
			const float margin = TerrainConstants.PlayableAreaMargin;

			float xHighCutoff = terrainSize - margin;

			bool isInLowBound = worldPosition.x > margin && worldPosition.y > margin;
			bool isInHighBound = worldPosition.x < xHighCutoff && worldPosition.y < xHighCutoff;

			return isInLowBound && isInHighBound;
		}

		/// <summary>
		/// The water surface in world units: base height scaled to the world, minus WaterOffset.
		/// </summary>
		private float getWorldWaterHeight()
		{
			return mParameters.Main.ChunkSize.y * TerrainConstants.BaseHeight - TerrainConstants.WaterOffset;
		}

		private Vector2 getWorldPosition(Vector2i cellPosition)
		{
			return getWorldPosition(new Vector2(cellPosition.x, cellPosition.y));
		}

		/// <summary>
		/// Scales cell coordinates by the terrain's world width per cell. With 1024 cells over 4096
		/// units, cell (10, 20) maps to (40, 80).
		/// </summary>
		private Vector2 getWorldPosition(Vector2 cellPosition)
		{
			return mParameters.Main.getTerrainSize().x * new Vector2(cellPosition.x, cellPosition.y) / mHeightmap.GetLength(0);
		}

		/// <summary>
		/// Splits the sample range into pieces of about 8 samples, and takes the start, middle and
		/// end of each. If the middle lies inside the playable area, it adds two splines offset by
		/// ±riverWidth along the local normals, one per side of the river. For indexA 5 and indexB
		/// 95: the exclusive end is 96, count is 11, unit is about 8.27, and the first piece uses
		/// samples 5, 12 and 8.
		/// </summary>
		private void createShorebanks(List<Vector2> positions, int indexA, int indexB, float riverWidth)
		{
			// Makes the upper index exclusive.
			indexB++;

			int count = Mathf.RoundToInt((indexB - indexA) / 8f);
			float unit = (indexB - indexA)/ (float)count;
			for (int i = 0; i < count; ++i)
			{
				int indexA2 = Mathf.RoundToInt(indexA + i * unit);
				int indexB2 = Mathf.RoundToInt(indexA + (i + 1) * unit) - 1;
				int indexC2 = (indexA2 + indexB2) / 2;

				var pointA = getWorldPosition(positions[indexA2]);
				var pointB = getWorldPosition(positions[indexB2]);
				var pointC = getWorldPosition(positions[indexC2]);

				if (isInPlayableArea(pointC))
				{
					var pierTangent1 = (pointC - pointA) * 2;
					var pierTangent2 = (pointB - pointC) * 2;

					var tangentNormalized1 = pierTangent1.normalized;
					var tangentNormalized2 = pierTangent2.normalized;

					var normal1 = new Vector2(-tangentNormalized1.y, tangentNormalized1.x);
					var normal2 = new Vector2(-tangentNormalized2.y, tangentNormalized2.x);

					var pointA2 = pointA - normal1 * riverWidth;
					var pointB2 = pointA + normal1 * riverWidth;

					var pointC2 = pointB - normal2 * riverWidth;
					var pointD2 = pointB + normal2 * riverWidth;

					// River banks pass no third argument; lake banks pass their lake centre there.
					mBanks.Add(new BankDefinition(
						createSpline(pointA2, pointC2, pierTangent1, pierTangent2),
						createSpline(pointB2, pointD2, pierTangent1, pierTangent2),
						null));
				}
			}
		}

		/// <summary>
		/// Lifts 2D world positions, read as x and z, to the water surface height; the tangents
		/// stay horizontal.
		/// </summary>
		private HermiteSpline createSpline(Vector2 worldPosition1, Vector2 worldPosition2, Vector2 tangent1, Vector2 tangent2)
		{
			float height = getWorldWaterHeight();
			var worldPosition1_3d = new Vector3(worldPosition1.x, height, worldPosition1.y);
			var worldPosition2_3d = new Vector3(worldPosition2.x, height, worldPosition2.y);
			var tangent1_3d = new Vector3(tangent1.x, 0, tangent1.y);
			var tangent2_3d = new Vector3(tangent2.x, 0, tangent2.y);

			return new HermiteSpline(worldPosition1_3d, worldPosition2_3d, tangent1_3d, tangent2_3d);
		}

		private void addFord(FordInfo ford)
		{
			float radius = ford.getRadius();
			// Ford top in heightmap units: FordDepth world units below the water surface.
			float height = TerrainConstants.BaseHeight - (TerrainConstants.WaterOffset + FordDepth) / mParameters.Main.ChunkSize.y;

			// Despite its name, this is the world-independent cell radius of each raised blob. It
			// is clamped to 2.5 to 3.5, so radius 14 (draws of 2.8 to 4.2) lands between 2.8 and
			// 3.5.
			float fordHeight = Mathf.Clamp(radius * mRandom.range(0.2f, 0.3f), 2.5f, 3.5f);

			// Radius 14 gives 18 steps of about 1.56 cells, so 19 blobs span the ford from -14 to
			// +14. Each is jittered by up to one cell.
			int steps = Mathf.RoundToInt(radius * 1.25f);
			float unit = radius * 2 / steps;
			for (int i = 0; i <= steps; ++i)
			{
				float t = -radius + i * unit;
				raisePosition(ford.getPosition() + ford.getDirection() * t + new Vector2(mRandom.range(-1f, 1f), mRandom.range(-1f, 1f)), fordHeight, height);
			}
		}

		/// <summary>
		/// Splits the ellipse into (x + y) / 7 arcs; sizes 30 and 40 give 10. Each arc shoots three
		/// rays out from 30% of the half-axes to find the shore. An arc is skipped if its middle
		/// point is outside the playable area or any ray fails. The second spline is set 10 world
		/// units back toward the lake, and the lake centre at water height is added.
		/// </summary>
		private void addLakeBanks(LakeInfo lakeInfo)
		{
			int count = (lakeInfo.getSize().x + lakeInfo.getSize().y) / 7;
			float unit = 2 * Mathf.PI / count;
			float margin = 0.3f;
			for (int i = 1; i <= count; ++i)
			{
				float angle = 2 * Mathf.PI * i / count;

				Vector2 worldPosition1, worldPosition2, worldPosition3;

				float angle1 = angle - unit * 0.45f;
				float angle2 = angle;
				float angle3 = angle + unit * 0.45f;
				var directionStart1 = new Vector2(Mathf.Cos(angle1), Mathf.Sin(angle1));
				var directionStart2 = new Vector2(Mathf.Cos(angle2), Mathf.Sin(angle2));
				var directionStart3 = new Vector2(Mathf.Cos(angle3), Mathf.Sin(angle3));

				Vector2i cellPosition1, cellPosition2, cellPosition3;

				cellPosition1 = getEllipsePoint(lakeInfo, angle1, margin);
				cellPosition2 = getEllipsePoint(lakeInfo, angle2, margin);
				cellPosition3 = getEllipsePoint(lakeInfo, angle3, margin);

				if (!isInPlayableArea(getWorldPosition(cellPosition2)))
				{
					continue;
				}

				bool valid1 = findShore(cellPosition1, directionStart1, out worldPosition1);
				bool valid2 = findShore(cellPosition2, directionStart2, out worldPosition2);
				bool valid3 = findShore(cellPosition3, directionStart3, out worldPosition3);

				if (!valid1 || !valid2 || !valid3)
				{
					continue;
				}

				var pierTangent1 = (worldPosition2 - worldPosition1) * 2;
				var pierTangent2 = (worldPosition3 - worldPosition2) * 2;
				
				var direction = (getWorldPosition(cellPosition1) - worldPosition1).normalized;
				var direction2 = (getWorldPosition(cellPosition3) - worldPosition3).normalized;

				var fishingSirtoPosition = new Vector3(getWorldPosition(lakeInfo.getPosition()).x, getWorldWaterHeight(), getWorldPosition(lakeInfo.getPosition()).y);
				mBanks.Add(new BankDefinition(
					createSpline(worldPosition1, worldPosition3, pierTangent1, pierTangent2),
					createSpline(worldPosition1 + direction * 10, worldPosition3 + direction2 * 10, pierTangent1, pierTangent2),
					fishingSirtoPosition
				));
			}
		}

		/// <summary>
		/// Point on an ellipse with half-axes radius * size, rounded to the grid; a radius of 0.3
		/// keeps it well inside the full-depth region.
		/// </summary>
		private Vector2i getEllipsePoint(LakeInfo lakeInfo, float angle, float radius)
		{
			var size = lakeInfo.getSize();
			var position = lakeInfo.getPosition();

			position.x += Mathf.RoundToInt(radius * size.x * Mathf.Cos(angle));
			position.y += Mathf.RoundToInt(radius * size.y * Mathf.Sin(angle));
			return position;
		}

		/// <summary>
		/// A 1-2-4-2-1 kernel with weights summing to 1. Indices are clamped at the ends, so
		/// endpoints lean on themselves: the first output is 0.7 p0 + 0.2 p1 + 0.1 p2.
		/// </summary>
		private List<Vector2> smoothPositions(List<Vector2> positions)
		{
			var smoothed = new List<Vector2>();
			for (int i = 0; i < positions.Count; ++i)
			{
				smoothed.Add(
					positions[Mathf.Max(i - 2, 0)] * 0.1f +
					positions[Mathf.Max(i - 1, 0)] * 0.2f +
					positions[i] * 0.4f +
					positions[Mathf.Min(i + 1, positions.Count - 1)] * 0.2f +
					positions[Mathf.Min(i + 2, positions.Count - 1)] * 0.1f);
			}

			return smoothed;
		}

		/// <summary>
		/// Same kernel as smoothPositions, with the result renormalized to unit length.
		/// </summary>
		private List<Vector2> smoothDirections(List<Vector2> directions)
		{
			var smoothed = new List<Vector2>();
			for (int i = 0; i < directions.Count; ++i)
			{
				smoothed.Add((directions[Mathf.Max(i - 2, 0)] * 0.1f + 
					directions[Mathf.Max(i - 1, 0)] * 0.2f +
					directions[i] * 0.4f +
					directions[Mathf.Min(i + 1, directions.Count - 1)] * 0.2f +
					directions[Mathf.Min(i + 2, directions.Count - 1)] * 0.1f).normalized);
			}

			return smoothed;
		}

		/// <summary>
		/// Sets cells within floatRadius of pos to the target height, within ±2%, but only where
		/// they are lower. Higher ground is left untouched.
		/// </summary>
		private void raisePosition(Vector2 pos, float floatRadius, float fordHeight)
		{
			int size = mHeightmap.GetLength(0);
			int radius = Mathf.RoundToInt(floatRadius);
			int safety = radius;
			for (int x = Mathf.RoundToInt(Mathf.Max(pos.x - safety, 0)); x <= Mathf.RoundToInt(Mathf.Min(pos.x + safety, size - 1)); ++x)
			{
				for (int y = Mathf.RoundToInt(Mathf.Max(pos.y - safety, 0)); y <= Mathf.RoundToInt(Mathf.Min(pos.y + safety, size - 1)); ++y)
				{
					float t = (pos - new Vector2(x, y)).magnitude / floatRadius;
					if (t <= 1 && mHeightmap[x, y] < fordHeight)
					{
						mHeightmap[x, y] = fordHeight * (1 + mRandom.range(-0.02f, 0.02f));
					}
				}
			}
		}

		/// <summary>
		/// Covers a window of ±2 radius, clipped to the grid. For t = distance / radius, the bed is
		/// cut for t ≤ 1, with noise of ±10% of the depth. Land above BaseHeight is pulled toward
		/// it out to t = 2. Humidity falls from 1 at the centre to 0.5 at t = 1 and 0 at t = 2.
		/// Border directions come from whichever river centre is nearest.
		/// </summary>
		private void digPosition(Vector2 pos, float riverRadius, Vector2 direction)
		{
			int size = mHeightmap.GetLength(0);
			// Rounded to whole cells, so a width of 11.2 digs with 11.
			int radius = Mathf.RoundToInt(riverRadius);
			int safety = radius * 2;
			float waterDepth = Depth / mParameters.Main.ChunkSize.y;
			for (int x = Mathf.RoundToInt(Mathf.Max(pos.x - safety, 0)); x < Mathf.RoundToInt(Mathf.Min(pos.x + safety, size)); ++x)
			{
				for (int y = Mathf.RoundToInt(Mathf.Max(pos.y - safety, 0)); y < Mathf.RoundToInt(Mathf.Min(pos.y + safety, size)); ++y)
				{
					float t = (pos - new Vector2(x, y)).magnitude / radius;
					float offset = 0;
					if (t <= 1)
					{
						offset += getRiverShape(t) * waterDepth + mRandom.range(-waterDepth, waterDepth) * 0.1f;
					}

					if (t <= 2)
					{
						offset += getRiverShape(t / 2) * Mathf.Max(mHeightmap[x, y] - TerrainConstants.BaseHeight, 0);
					}

					if (t <= 2)
					{
						float humidity = (2 - t) * 0.5f;

						byte humidityByte = (byte)Mathf.Clamp(Mathf.Max((int)mWaterDataMap[x, y].getHumidity(), Mathf.RoundToInt(humidity * 255)), 0, 255);
						float soundValue = Mathf.Max(humidity, mWaterDataMap[x, y].getSoundIntensity());

						mWaterDataMap[x, y] = new WaterData(humidityByte, WaterSound.River, soundValue);
					}

					if (t <= 1)
					{
						// Turns the stored 1 - t back into the closest t so far; an untouched cell
						// reads as 1.
						float previousDistance = 1 - mPreviousDistances[x, y];
						if (t < previousDistance)
						{
							mBorderDirectionTexture[x, y] = new Color(0, direction.x, direction.y, 0);
							mPreviousDistances[x, y] = 1 - t;
						}
					}

					mOffsets[x, y] = Mathf.Min(mOffsets[x, y], offset);
				}
			}
		}

		/// <summary>
		/// Cosine bell: -1 at t = 0, -0.5 at t = 0.5, 0 at t = 1. Callers scale it by a depth, so
		/// it gives a cut that is full at the centre and fades to nothing at the rim.
		/// </summary>
		private float getRiverShape(float t)
		{
			return Mathf.Sin(t * Mathf.PI - Mathf.PI * 0.5f) * 0.5f - 0.5f;
		}

		/// <summary>
		/// Fresh zeroed arrays. Every distance starts at 0, which digPosition reads as "no river
		/// yet".
		/// </summary>
		private void initBorderDirectionTexture(int size)
		{
			mBorderDirectionTexture = new Vector4[size, size];
			mPreviousDistances = new float[size, size];
		}

		/// <summary>
		/// Applies all accumulated cuts in one pass.
		/// </summary>
		private void applyOffsets()
		{
			int size = mHeightmap.GetLength(0);
			for (int y = 0; y < size; ++y)
			{
				for (int x = 0; x < size; ++x)
				{
					mHeightmap[x, y] += mOffsets[x, y];
				}
			}
		}

		/// <summary>
		/// Averages each 2x2 block of corners; the last row and column are never written. Cells
		/// below base height ramp from 0 at 95% of the water level to 1 at the water level. If
		/// ChunkSize.y were 100, the water level would be 0.08, so a block averaging 0.078 gives
		/// 0.5.
		/// </summary>
		private void createBorderTexture(float[,] heightmap, TerrainParameters parameters)
		{
			int size = heightmap.GetLength(0) - 1;
			float clampedWaterHeight = TerrainConstants.BaseHeight - TerrainConstants.WaterOffset / parameters.Main.ChunkSize.y;

			for (int x = 0; x < size; x++)
			{
				for (int y = 0; y < size; y++)
				{
					float averageHeight = (heightmap[x, y + 1] + heightmap[x + 1, y] + heightmap[x, y] + heightmap[x + 1, y + 1]) *  0.25f;

					float coastStrength = 0;
					if (averageHeight < TerrainConstants.BaseHeight)
					{
						const float margin = 0.05f;
						coastStrength = Mathf.Clamp01((averageHeight / clampedWaterHeight - (1 - margin))/ margin);
					}
					else
					{
						coastStrength = 1;
					}

					mBorderDirectionTexture[x, y].x = coastStrength;
				}
			}
		}

		/// <summary>
		/// Returns the live array, not a copy.
		/// </summary>
		public Vector4[,] getBorderDirectionTexture()
		{
			return mBorderDirectionTexture;
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<BankDefinition> getBanks()
		{
			return mBanks;
		}

		/// <summary>
		/// Unlike isInGameArea, this checks y against the terrain's z size.
		/// </summary>
		private bool isInPlayableArea(Vector2 position)
		{
			float margin = TerrainConstants.PlayableAreaMargin;

			var terrainSize = mParameters.Main.getTerrainSize();

			return position.x > margin && position.x < terrainSize.x - margin && position.y > margin && position.y < terrainSize.z - margin;
		}
	}
}
