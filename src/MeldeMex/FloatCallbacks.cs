/*
 * Delegates that either return a float or receive one.
 */
namespace MeldeMex
{
public delegate float FloatCallback();
public delegate void FloatParameterCallback( float value );
}
