/*
 * Help display options; only ExtraSpacing, value 1, exists besides None.
 */
namespace MeldeMex
{
public enum HelpFlags
	{
	None = 0,
	ExtraSpacing = 1
	};
}
