/*
 * Contract for types that write and read themselves through serializer and deserializer pairs.
 */
namespace MeldeMex
{
public interface			SelfSerializable
	{
	void							serialize( Serializer serializer, SerializerState serializerState );
	void							deserialize( Deserializer deserializer, DeserializerState deserializerState );
	}
}
