/*
 * Delegate receiving an object tag and whether the toggle is active.
 */
namespace MeldeMex
{
public delegate void ToggleCallback( object tag, bool active );
}
