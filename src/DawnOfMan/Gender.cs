/*
 * Two genders, Male 0 and Female 1; Count equals 2.
 */
namespace DawnOfMan
{
	public enum Gender
	{
		Male,
		Female,
		Count
	}
}
