using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Sums octaves of gradient noise on a square lattice. Octave 0 spans one lattice cell over the
	/// map and each further octave doubles the count; each octave is shifted by a random offset.
	/// </summary>
	public class HeightmapGeneratorPerlin : HeightmapGenerator
	{
		/// <summary>
		/// Shuffled lattice hashes, repeated once so that corner lookups need no wrapping.
		/// </summary>
		protected int[] mPermutation = new int[512];

		public override float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random)
		{
			for (int i = 0; i < 256; i++)
			{
				mPermutation[i] = i;
			}
			for (int i = 255; i > 0; i--)
			{
				int j = random.range(0, i + 1);
				int swap = mPermutation[i];
				mPermutation[i] = mPermutation[j];
				mPermutation[j] = swap;
			}
			for (int i = 0; i < 256; i++)
			{
				mPermutation[i + 256] = mPermutation[i];
			}

			float[,] heightmap = new float[size, size];
			for (int octave = 0; octave < noiseAmplitudes.Length; octave++)
			{
				float amplitude = noiseAmplitudes[octave];
				float frequency = (1 << octave) / (float)(size - 1);
				float offsetX = random.range(0f, 256f);
				float offsetY = random.range(0f, 256f);
				for (int x = 0; x < size; x++)
				{
					for (int y = 0; y < size; y++)
					{
						heightmap[x, y] += noise(x * frequency + offsetX, y * frequency + offsetY) * amplitude;
					}
				}
			}
			return heightmap;
		}

		/// <summary>
		/// Classic gradient noise, about -1..1, zero on the lattice points.
		/// </summary>
		protected virtual float noise(float x, float y)
		{
			int xi = Mathf.FloorToInt(x);
			int yi = Mathf.FloorToInt(y);
			float xf = x - xi;
			float yf = y - yi;
			xi &= 255;
			yi &= 255;
			float u = xf * xf * xf * (xf * (xf * 6 - 15) + 10);
			float v = yf * yf * yf * (yf * (yf * 6 - 15) + 10);
			float n00 = gradient(mPermutation[mPermutation[xi] + yi], xf, yf);
			float n10 = gradient(mPermutation[mPermutation[xi + 1] + yi], xf - 1, yf);
			float n01 = gradient(mPermutation[mPermutation[xi] + yi + 1], xf, yf - 1);
			float n11 = gradient(mPermutation[mPermutation[xi + 1] + yi + 1], xf - 1, yf - 1);
			return Mathf.Lerp(Mathf.Lerp(n00, n10, u), Mathf.Lerp(n01, n11, u), v);
		}

		/// <summary>
		/// Dot product of the offset with one of eight gradients picked by the hash.
		/// </summary>
		protected static float gradient(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}
}
