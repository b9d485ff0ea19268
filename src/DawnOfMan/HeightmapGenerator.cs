using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// Makes a square height field of size x size samples. Each entry of noiseAmplitudes is the
	/// height of one octave, from the coarsest up, in the heightmap's 0..1 units; every random value
	/// is drawn from the given generator, so a seed always gives the same field.
	/// </summary>
	public abstract class HeightmapGenerator
	{
		public abstract float[,] generate(int size, float[] noiseAmplitudes, RandomGenerator random);
	}
}
