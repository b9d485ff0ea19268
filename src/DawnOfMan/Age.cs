/*
 * Three life stages numbered 0 to 2; Count, last, equals 3.
 */
namespace DawnOfMan
{
	public enum Age
	{
		Young,
		Adult,
		Old,
		Count
	}
}
