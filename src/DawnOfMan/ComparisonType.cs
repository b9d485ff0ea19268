/*
 * Five comparison operators numbered 0 to 4; Count equals 5.
 */
namespace DawnOfMan
{
	public enum ComparisonType
	{
		Less,
		LessOrEquals,
		Equals,
		GreaterOrEquals,
		Greater,
		Count
	}
}
