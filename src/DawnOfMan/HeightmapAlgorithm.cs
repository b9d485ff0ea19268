/*
 * Three heightmap algorithms, valued 0 to 2 in declaration order.
 */
namespace DawnOfMan
{
public enum HeightmapAlgorithm 
	{
	DiamondSquare,
	Perlin,
	HexPerlin
	};
}
