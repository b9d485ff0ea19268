/*
 * Delegates that either return an int or receive one.
 */
namespace MeldeMex
{
public delegate int IntCallback();
public delegate void IntParameterCallback( int value );
}
