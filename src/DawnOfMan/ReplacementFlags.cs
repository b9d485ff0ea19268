/*
 * Replacement flags as separate bits: Controls is 1 and Markup is 2.
 */
namespace DawnOfMan
{
public enum					ReplacementFlags
	{
	None = 0,
	Controls = 1,
	Markup = 2
	};
}
