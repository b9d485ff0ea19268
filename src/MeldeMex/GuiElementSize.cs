/*
 * Six interface element sizes, ordered from smallest to largest as 0 to 5.
 */
namespace MeldeMex
{
public enum GuiElementSize
	{
    VerySmall,
    Small,
    Medium,
    Large,
    VeryLarge,
    Huge
    };
}
