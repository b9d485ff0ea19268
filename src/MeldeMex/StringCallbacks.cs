/*
 * Delegate that takes nothing and returns a string.
 */
namespace MeldeMex
{
public delegate string StringCallback();
}
