/*
 * Nine causes of death numbered 0 to 8, with Generic at 0.
 */
namespace DawnOfMan
{
	public enum DeathType
	{
		Generic,
		Starvation,
		Dehydration,
		Hypothermia,
		OldAge,
		Killed,
		Disease,
		Infection,
		Thunder
	}
}
