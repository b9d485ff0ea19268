/*
 * Thirty-four context actions numbered 0 to 33 in declaration order; Count equals 34.
 */
namespace DawnOfMan
{
	public enum ContextActionType
	{
		CutDown,
		GatherDetail,
		GatherProp,
		Collect,
		Butcher,
		Hunt,
		Capture,
		EditWorkArea,
		Recycle,
		Upgrade,
		Fish,
		Refuel,
		KeepAnimals,
		Repair,
		ExtractMud,
		ExtractWater,
		Mine,
		Plant,
		Harvest,
		OpenClose,
		PrepareForTransport,
		NextWorkArea,
		PreviousWorkArea,
		Limits,
		Slaughter,
		Milk,
		Shear,
		Empty,
		RemovePlant,
		RemoveWorkArea,
		CancelTask,
		PriorityUp,
		PriorityDown,
		CancelConstruction,
		/// <summary>
		/// Stays last, so its value, 34, equals the number of actions above it.
		/// </summary>
		Count
	}
}
