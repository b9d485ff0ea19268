/*
 * Contract for round-tripping an object through a string form.
 */
namespace MeldeMex
{
public interface StringSerializable
	{
	string					toString();
	void					fromString( string str );
	}
}
