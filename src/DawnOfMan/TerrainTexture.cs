/*
 * Terrain texture layers; Count equals 7, one per layer.
 */
namespace DawnOfMan
{
public enum                 TerrainTexture
    {
	Grass,
	WetGrass,
	Slope,
	Dirt,
	MountainTops,
	Bank,
    Field,

	Count
    };
}
