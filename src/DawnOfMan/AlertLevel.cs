/*
 * Two alert states, NoAlert at 0 and Alert at 1; Count is 2.
 */
namespace DawnOfMan
{
	public enum AlertLevel
	{
		NoAlert,
		Alert,
		Count
	}
}
