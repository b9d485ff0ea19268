/*
 * Which color a modifier targets, with Ignore as zero.
 */
namespace MeldeMex
{
public enum                 ColorModifierType
	{
	Ignore,
	Color,
	ContentColor,
	BackgroundColor
	};
}
