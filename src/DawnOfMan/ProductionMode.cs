/*
 * Production modes, with None as the default zero value.
 */
namespace DawnOfMan
{
public enum ProductionMode
    {
    None,
    Collection,
	Harvesting,
	Cutting

    }
}
