/*
 * Nine resource attributes, followed by Count, which holds 9.
 */
namespace DawnOfMan
{
public enum                 ResourceAttribute
    {
    Butchering,
    Hunting,
	Fishing,
	Woodcutting,
	Harvesting,
	Mining,
	Fighting,
    Warmth,
	Style,
	Count
    };
}
