/*
 * Water sound kinds, with None first at zero.
 */
namespace DawnOfMan
{
public enum                 WaterSound
    {
	None,
	River,
	Lake
	};
}
