/*
 * A serializable countdown for one structure type's morale restore. It starts at that type's
 * cooldown, and update lowers it each step. update returns true once the value reaches zero or
 * below. The parameterless constructor leaves the state empty for deserialize to fill. The state
 * is written and read in condensed form.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class StructureMoraleCooldown : SelfSerializable
    {
        class State
        {
            public EntityTypeRef<StructureType> StructureType;
            public float Cooldown;
        }

        State mState = new State();

        public StructureMoraleCooldown()
        {
        }

        public StructureMoraleCooldown(StructureType structureType)
        {
            mState.StructureType = new EntityTypeRef<StructureType>(structureType);
            mState.Cooldown = structureType.getMoraleRestoreCooldown();
        }

        public bool update(float timeStep)
        {
            // Example: a cooldown of 10 with steps of 4 returns false, false, then true at -2.
            // Later calls keep returning true.
            mState.Cooldown -= timeStep;
            return mState.Cooldown <= 0.0f;
        }

        public StructureType getStructureType()
        {
            return mState.StructureType.Value;
        }

        public float getCooldown()
        {
            return mState.Cooldown;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serializeCondensed(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserializeCondensed(mState, deserializerState);
        }
    }
}
