/*
 * Four movement styles, with Count equal to 4 after them.
 */
namespace DawnOfMan
{
	public enum MoveStyle
	{
		Walk,
		Sprint,
        Sneak,
		Swim,

		Count
	};
}
