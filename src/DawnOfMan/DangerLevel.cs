/*
 * Five danger levels, VeryLow at 0 up to VeryHigh at 4; Count is 5.
 */
namespace DawnOfMan
{
	public enum DangerLevel
	{
		VeryLow,
		Low,
		Moderate,
		High,
		VeryHigh,
		Count
	}
}
