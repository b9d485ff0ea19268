/*
 * Placement options; Count equals 6, the number of options.
 */
namespace DawnOfMan
{
	public enum Placement
	{
		Random,
		StartLocation,
		StartLocationCircular,
		Storage,
		Human,
		Position,

		Count
	};
}
