/*
 * Three commission levels in ascending values: Low 0, Average 1, High 2.
 */
namespace DawnOfMan
{
	public enum Commission
	{
		Low,
		Average,
		High
	}
}
