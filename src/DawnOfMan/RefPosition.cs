/*
 * Reference point: the settlement, or the nearest marker.
 */
namespace DawnOfMan
{
public enum RefPosition
    {
	Settlement,
	NearestMarker
    };
}
