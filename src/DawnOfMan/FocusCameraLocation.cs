/*
 * Three camera focus targets numbered 0 to 2; Count equals 3.
 */
namespace DawnOfMan
{
	public enum FocusCameraLocation
	{
		LastMarker,
		MarkerAverage,
		Entity,
		Count
	}
}
