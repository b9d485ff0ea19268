/*
 * Two float game values, CameraDistanceMoved 0 and CameraAngleRotated 1; Count is 2.
 */
namespace DawnOfMan
{
	public enum FloatGameValue
	{
		CameraDistanceMoved,
		CameraAngleRotated,
		Count
	}
}
