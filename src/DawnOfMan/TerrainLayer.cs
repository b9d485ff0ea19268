namespace DawnOfMan
{
/// <summary>
/// Alphamap layers that generation paints, by their TerrainTexture slot; Dirt and Field are left
/// for foundations and fields.
/// </summary>
public enum TerrainLayer
	{
	Grass = (int)TerrainTexture.Grass,
	Marsh = (int)TerrainTexture.WetGrass,
	Sand = (int)TerrainTexture.Slope,
	Snow = (int)TerrainTexture.MountainTops,
	River = (int)TerrainTexture.Bank
	};
}
