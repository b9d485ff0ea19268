/*
 * Whether none, any or all slots must be empty.
 */
namespace DawnOfMan
{
public enum RequiredEmptySlots
    {
	None,
	Any,
	All
	};
}
