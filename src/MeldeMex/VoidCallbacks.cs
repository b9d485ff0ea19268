/*
 * Parameterless and object-parameter delegates; only parameterCallback returns a value, an object.
 */
namespace MeldeMex
{
public delegate void VoidCallback();
public delegate void VoidParameterCallback( object parameter );
public delegate object parameterCallback( object parameter );
}
