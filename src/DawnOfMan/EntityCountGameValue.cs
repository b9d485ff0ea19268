/*
 * Ten countable game values numbered 0 to 9; Count equals 10.
 */
namespace DawnOfMan
{
	public enum EntityCountGameValue
	{
		All,
		KilledRaiders,
		HuntedAnimals,
		ProducedResources,
		BuiltStructures,
		AliveAnimals,
		DeadAnimals,
		PredictedAmount,
		LockedTechs,
		ContinuousAmount,
		Count
	}
}
