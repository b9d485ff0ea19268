/*
 * Health conditions where None is 0, Disease 1 and Infection 2.
 */
namespace DawnOfMan
{
	public enum Condition
	{
		None,
		Disease,
		Infection
	}
}
