/*
 * Ten global models numbered 0 to 9; Count equals 10.
 */
namespace DawnOfMan
{
	public enum GlobalModel
	{
		SelectionArrowMarker,
		Arrow,
		ArrowInvalid,
		WarningSign,
		TaskMarker,
		GoMarker,
		LocationMarker,
		PlacementMarker,
		PlacementMarkerInvalid,
		WorkAreaMarker,
		Count
	}
}
