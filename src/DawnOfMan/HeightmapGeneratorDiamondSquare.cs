using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Midpoint displacement: every halving of the step displaces the new points by up to the
	/// amplitude of that level. Works on the smallest 2^n+1 grid that covers the size and crops it.
	/// </summary>
	public class HeightmapGeneratorDiamondSquare : HeightmapGenerator
	{
		public override float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random)
		{
			int gridSize = 1;
			while (gridSize + 1 < size)
			{
				gridSize *= 2;
			}

			float[,] grid = new float[gridSize + 1, gridSize + 1];
			float cornerAmplitude = getAmplitude(noiseAmplitudes, 0);
			grid[0, 0] = random.range(-cornerAmplitude, cornerAmplitude);
			grid[gridSize, 0] = random.range(-cornerAmplitude, cornerAmplitude);
			grid[0, gridSize] = random.range(-cornerAmplitude, cornerAmplitude);
			grid[gridSize, gridSize] = random.range(-cornerAmplitude, cornerAmplitude);

			int level = 0;
			for (int step = gridSize; step > 1; step /= 2, level++)
			{
				int half = step / 2;
				float amplitude = getAmplitude(noiseAmplitudes, level);

				// Diamond step: the centre of each square gets the average of its corners.
				for (int x = half; x < gridSize; x += step)
				{
					for (int y = half; y < gridSize; y += step)
					{
						float average = (grid[x - half, y - half] + grid[x + half, y - half] + grid[x - half, y + half] + grid[x + half, y + half]) * 0.25f;
						grid[x, y] = average + random.range(-amplitude, amplitude);
					}
				}

				// Square step: each edge midpoint gets the average of its neighbours inside the grid.
				for (int x = 0; x <= gridSize; x += half)
				{
					for (int y = (x + half) % step; y <= gridSize; y += step)
					{
						float sum = 0;
						int count = 0;
						if (x >= half)
						{
							sum += grid[x - half, y];
							count++;
						}
						if (x + half <= gridSize)
						{
							sum += grid[x + half, y];
							count++;
						}
						if (y >= half)
						{
							sum += grid[x, y - half];
							count++;
						}
						if (y + half <= gridSize)
						{
							sum += grid[x, y + half];
							count++;
						}
						grid[x, y] = sum / count + random.range(-amplitude, amplitude);
					}
				}
			}

			float[,] heightmap = new float[size, size];
			for (int x = 0; x < size; x++)
			{
				for (int y = 0; y < size; y++)
				{
					heightmap[x, y] = grid[x, y];
				}
			}
			return heightmap;
		}

		/// <summary>
		/// Levels past the last amplitude are not displaced.
		/// </summary>
		private float getAmplitude(float[] noiseAmplitudes, int level)
		{
			return level < noiseAmplitudes.Length ? noiseAmplitudes[level] : 0;
		}
	}
}
