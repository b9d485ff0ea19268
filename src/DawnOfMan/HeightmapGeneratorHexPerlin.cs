using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// The Perlin octaves on a triangular lattice, whose cells around each point are hexagons, so the
	/// relief shows no square grid.
	/// </summary>
	public class HeightmapGeneratorHexPerlin : HeightmapGeneratorPerlin
	{
		// Skew and unskew factors between the square and the triangular lattice.
		private const float Skew = 0.36602540f;
		private const float Unskew = 0.21132487f;

		protected override float noise(float x, float y)
		{
			float s = (x + y) * Skew;
			int i = Mathf.FloorToInt(x + s);
			int j = Mathf.FloorToInt(y + s);
			float t = (i + j) * Unskew;
			float x0 = x - (i - t);
			float y0 = y - (j - t);
			// The triangle is the lower or upper one of the skewed cell.
			int i1 = x0 > y0 ? 1 : 0;
			int j1 = 1 - i1;
			float x1 = x0 - i1 + Unskew;
			float y1 = y0 - j1 + Unskew;
			float x2 = x0 - 1 + 2 * Unskew;
			float y2 = y0 - 1 + 2 * Unskew;
			int ii = i & 255;
			int jj = j & 255;
			float n0 = corner(mPermutation[ii + mPermutation[jj]], x0, y0);
			float n1 = corner(mPermutation[ii + i1 + mPermutation[jj + j1]], x1, y1);
			float n2 = corner(mPermutation[ii + 1 + mPermutation[jj + 1]], x2, y2);
			return 70 * (n0 + n1 + n2);
		}

		private float corner(int hash, float x, float y)
		{
			float t = 0.5f - x * x - y * y;
			if (t < 0)
			{
				return 0;
			}
			t *= t;
			return t * t * gradient(hash, x, y);
		}
	}
}
