/*
 * Twenty particle effects numbered 0 to 19; Count is 20.
 */
namespace DawnOfMan
{
	public enum GlobalParticles
	{
		DebrisGeneric,
		DebrisGenericSmall,
		DebrisPalisade,
		DebrisWall,
		DebrisGate,
		DebrisWatchtower,
		DebrisThatched,
		StructureImpact,
		BloodSpray,
		BloodSprayLarge,
		WaterRipples,
		WaterRipplesLarge,
		Blizzard,
		SmeltingPitFurnace,
		SmeltingBloomery,
		ProducingCharcoal,
		SmithingMetalsmith,
		SmithingBlacksmith,
		Brewing,
		ProducingFlourWatermill,
		Count,
		/// <summary>
		/// Declared after Count, so None is 21 and lies outside the range 0 to Count.
		/// </summary>
		None
	}
}
