/*
 * Delegates that either return a bool or receive one.
 */
namespace MeldeMex
{
public delegate bool BoolCallback();
public delegate void BoolParameterCallback( bool value );
}
