/*
 * Delegate receiving a GuiSelector, an object tag and an int value.
 */
namespace MeldeMex
{
public delegate void SelectorChangedCallback( GuiSelector selector, object tag, int value );
}
