/*
 * Tri-state: Ignore at zero, then Enabled and Disabled.
 */
namespace MeldeMex
{
public enum                 EnabledState
	{
	Ignore,
	Enabled,
	Disabled
	};
}
