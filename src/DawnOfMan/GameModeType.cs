/*
 * Two game modes, Normal 0 and Hardcore 1; Count equals 2.
 */
namespace DawnOfMan
{
	public enum GameModeType
	{
		Normal,
		Hardcore,
		Count
	}
}
