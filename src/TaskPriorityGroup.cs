/// <summary>
/// Nineteen task groups numbered 0 to 18, HighPriority first; Count equals 19.
/// </summary>
public enum TaskPriorityGroup
{
	HighPriority,
	Butcher,
	FeedAnimals,
	Fuel,
	ProcessFood,
	CollectFood,
	CraftPriority,
	ExtractWater,
	Plant,
	Harvest,
	Hunt,
	Repair,
	Fish,
	Recycle,
	Build,
	Tame,
	Craft,
	CollectMaterials,
	CutTrees,
	Count
}
