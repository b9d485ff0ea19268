/*
 * Bit flags for lockable features; PrimalVision shares the ContextActions bit.
 */
namespace DawnOfMan
{
public enum			        LockFlags
    {
	None = 0,
	BuildMenu = 1<<0,
	WorkAreas = 1<<1,
	Techs = 1<<2,
	CraftRecipes = 1<<3,
	ContextActions = 1<<4,
	PrimalVision = ContextActions,
	Management = 1<<5
	};
}
