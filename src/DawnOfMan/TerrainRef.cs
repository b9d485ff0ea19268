/*
 * Abstract handle to an entity on the terrain, giving name, position, equivalence, destroyed
 * state, a selection radius and its own serialization; ToString shows the name.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class TerrainRef : SelfSerializable
    {
        public abstract string getName();
        public abstract bool isEquivalent( TerrainRef terrainRef );
        public abstract Vector3 getPosition();

        public abstract void serialize( Serializer serializer,
                                        SerializerState serializerState );

        public abstract void deserialize( Deserializer deserializer,
                                          DeserializerState deserializerState );

        public abstract bool isDestroyed();

        protected TerrainRef()
        {
        }

        /// <summary>
        /// Default selection radius of 1; TreeRef replaces it with a value based on its model
        /// bounds.
        /// </summary>
        public virtual float getSelectionRadius()
        {
            return 1;
        }

        public override string ToString()
        {
            return getName();
        }
    }
}
