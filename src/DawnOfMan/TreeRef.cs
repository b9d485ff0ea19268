/*
 * Identifies one tree instance by chunk index and instance index, with its prototype index and
 * position kept in a serialized SaveState. Name, id, action progress, busy state and selection
 * radius are not stored: each call looks them up through the current TerrainManager instance, so
 * one must be active. The default constructor leaves zero values for deserialize to fill.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class TreeRef : TerrainRef, SelfSerializable
    {
        public TreeRef()
        {
        }

        public TreeRef( int prototypeIndex, Vector3 position, Vector2i chunkIndex, int instanceIndex )
        {
            mSaveState.PrototypeIndex = prototypeIndex;
            mSaveState.Position = position;
            mSaveState.ChunkIndex = chunkIndex;
            mSaveState.InstanceIndex = instanceIndex;
        }

        /// <summary>
        /// Identity is chunk plus instance index; prototype index and position play no part, and
        /// any other TerrainRef type gives false.
        /// </summary>
        public override bool isEquivalent( TerrainRef terrainEntity )
        {
            TreeRef treeRef = terrainEntity as TreeRef;

            if ( treeRef != null )
            {
                return treeRef.getChunkIndex() == mSaveState.ChunkIndex
                    && treeRef.getInstanceIndex() == mSaveState.InstanceIndex;
            }

            return false;
        }

        public int getTreePrototypeIndex()
        {
            return mSaveState.PrototypeIndex;
        }

        public override Vector3 getPosition()
        {
            return mSaveState.Position;
        }

        public int getInstanceIndex()
        {
            return mSaveState.InstanceIndex;
        }

        public Vector2i getChunkIndex()
        {
            return mSaveState.ChunkIndex;
        }

        public override void serialize( Serializer serializer, SerializerState serializerState )
        {
            serializer.serialize( mSaveState, serializerState );
        }

        public override void deserialize( Deserializer deserializer,
                                          DeserializerState deserializerState )
        {
            deserializer.deserialize( mSaveState, deserializerState );
        }

        /// <summary>
        /// Builds the same "tree_" key as TreePrototypeParameters.getLocalizedName, from the
        /// prototype that TerrainManager resolves for this reference.
        /// </summary>
        public override string getName()
        {
            TreePrototypeParameters prototype =
                TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype( this );

            return StringList.get( "tree_" + Util.camelCaseToLowerCase( prototype.Name ) );
        }

        /// <summary>
        /// The lower-cased prototype name without the "tree_" prefix or localization.
        /// </summary>
        public string getId()
        {
            TreePrototypeParameters prototype =
                TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype( this );

            return Util.camelCaseToLowerCase( prototype.Name );
        }

        public float getActionProgress()
        {
            return TransientSingleton<TerrainManager>.CurrentInstance.treeActionProgress( this );
        }

        public bool isBusy()
        {
            return TransientSingleton<TerrainManager>.CurrentInstance.treeBusy( this );
        }

        public override string ToString()
        {
            return getName() +
                "(" + mSaveState.PrototypeIndex + ") " +
                "(Chunk: " + mSaveState.ChunkIndex + ") " +
                "(instance: " + mSaveState.InstanceIndex + ")";
        }

        /// <summary>
        /// Takes the largest half-width along x among the model's bounding volumes and clamps it to
        /// 1..1.8; half-widths 0.6 and 2 give 1.8, and a model with no volumes gives 1.
        /// </summary>
        public override float getSelectionRadius()
        {
            TreeModel model =
                TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel( getTreePrototypeIndex() );

            BoundingVolume[] volumes = model.getBounds();
            float radius = 0;

            for ( int i = 0; i < volumes.Length; ++i )
            {
                radius = Mathf.Max( volumes[i].getSize().x * 0.5f, radius );
            }

            return Mathf.Clamp( radius, 1, 1.8f );
        }

        /// <summary>
        /// A tree reference is never reported as destroyed; removal is tracked on the terrain
        /// instance through TreeUtil.
        /// </summary>
        public override bool isDestroyed()
        {
            return false;
        }

        /// <summary>
        /// The fields written and read by serialize and deserialize.
        /// </summary>
        private class SaveState
        {
            public int PrototypeIndex;
            public Vector3 Position;
            public Vector2i ChunkIndex;
            public int InstanceIndex;
        }

        private SaveState mSaveState = new SaveState();
    }
}
