/*
 * Marker targets: five nearest-object kinds, then a fixed Position.
 */
namespace DawnOfMan
{
public enum                 MarkerType
	{
	NearestBank,
	NearestMinable,
	NearestDetail,
	NearestEntity,
	NearestWorkArea,
	Position
	};
}
