/*
 * Holds one stack of physical entities of a single entity type, inside a parent entity's slot
 * storage. init must run before use, because it supplies the parent, the index, the durability
 * factor and the SlotDefinition. The definition's SlotType and Capacity drive canStoreEntity,
 * isFull and the capacity queries. add and remove keep each entity's container pointing at this
 * slot. Only the entity list is written by serialize, so the other fields come back after loading
 * only through init.
 */
namespace DawnOfMan {
    using System;
    using UnityEngine;
    using MeldeMex;

    public class Slot : SelfSerializable {
        private PhysicalEntity mParent;
        private int mIndex;
        private float mDurabilityFactor;
        /// <summary>
        /// Only the entity list lives here. It is created on the first add, so a null list and an
        /// empty list both mean an empty slot.
        /// </summary>
        private SaveState mSaveState = new SaveState();

        private class SaveState {
            public EntityList<PhysicalEntity> Entities;
        }

        private SlotDefinition mSlotDefinition;

        public Slot() {
        }
        
        /// <summary>
        /// A null parent makes this throw GameException. The definition is stored without a check,
        /// yet every method that reads SlotType or Capacity needs it set.
        /// </summary>
        public void init( PhysicalEntity parent, int index, float durabilityFactor, SlotDefinition slotDefinition ) {
            if( parent == null ) {
                throw new GameException( "Slot parent is null" );
            }
            mParent = parent;
            mIndex = index;
            mSlotDefinition = slotDefinition;
            mDurabilityFactor = durabilityFactor;
        }

        public void add( PhysicalEntity entity ) {
            // canStoreEntity refuses when the slot is full or the type does not match, so adding
            // past Capacity throws here.
            if( !canStoreEntity( entity.getPhysicalEntityType()) ) {
                throw new Exception( "Trying to add " + entity.getName() + " to a slot of type " + mSlotDefinition.SlotType.ToString() );
            }

            if( entity == null ) {
                throw new Exception( "Trying to add null entity to slot" );
            }

            // The first entity fixes the slot's type, and a second entity of a different type
            // throws. Every entity in the list therefore shares one type.
            if( mSaveState.Entities != null && mSaveState.Entities.Count > 0 && mSaveState.Entities[0].getEntityType() != entity.getEntityType() ) {
                throw new Exception( "Trying to add an entity of type " + mSaveState.Entities[0].getEntityType().getName() + ", to a slot of type: " + entity.getEntityType().getName() );
            }

            if( mSaveState.Entities == null ) {
                mSaveState.Entities = new EntityList<PhysicalEntity>();
            }

            mSaveState.Entities.add( entity );
            // Links the entity back to this slot; remove(int) undoes the link by setting the
            // container to null.
            entity.setContainer( this );
        }

        /// <summary>
        /// Compares each stored element with == and returns the first matching index. It returns -1
        /// when the entity is absent or the list was never created.
        /// </summary>
        public int find( PhysicalEntity entity ) {
            if( mSaveState.Entities != null ) {
                int count = mSaveState.Entities.Count;
                for( int i = 0; i < count; ++i ) {
                    if( mSaveState.Entities[i] == entity ) {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the first entity whose type equals entityType, or -1 when there is
        /// none.
        /// </summary>
        public int find( PhysicalEntityType entityType ) {
            if( mSaveState.Entities != null ) {
                int count = mSaveState.Entities.Count;
                for( int i = 0; i < count; ++i ) {
                    if( mSaveState.Entities[i].getEntityType() == entityType ) {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// i must be a valid index into a created list. The entity's container is cleared before it
        /// leaves the list, and the removed entity is returned.
        /// </summary>
        public PhysicalEntity remove( int i ) {
            PhysicalEntity entity = mSaveState.Entities[i];

            entity.setContainer( null );
            mSaveState.Entities.removeAt( i );
            return entity;
        }

        /// <summary>
        /// Throws, rather than returning a flag, when the entity is not stored in this slot.
        /// </summary>
        public void remove( PhysicalEntity entity ) {
            int i = find( entity );
            if( i == -1 ) {
                throw new Exception( "Could not find entity to remove in slot: " + entity );
            }
            remove( i );
        }

        public int getAmount() {
            if( mSaveState.Entities != null ) {
                return mSaveState.Entities.Count;
            }
            return 0;
        }

        /// <summary>
        /// The first entity's type stands for every entity in the slot. Returns null when the slot
        /// is empty.
        /// </summary>
        public PhysicalEntityType getEntityType() {
            if( mSaveState.Entities != null && mSaveState.Entities.Count > 0 ) {
                PhysicalEntity entity = mSaveState.Entities[0];
                return entity.getPhysicalEntityType();
            }
            return null;
        }

        /// <summary>
        /// Example: Capacity 3 holding 3 entities gives true.
        /// </summary>
        public bool isFull() {
            return getAmount() >= mSlotDefinition.Capacity;
        }

        public SlotType getSlotType() {
            return mSlotDefinition.SlotType;
        }

        public ResourceType getSingleResourceType() {
            return mSlotDefinition.ResourceType.Value;
        }

        public int getCapacity() {
            return mSlotDefinition.Capacity;
        }

        /// <summary>
        /// Example: Capacity 5 holding 2 entities gives 3.
        /// </summary>
        public int getSpaceLeft() {
            return mSlotDefinition.Capacity - getAmount();
        }

        /// <summary>
        /// Returns the first entity cast to Resource. The result is null both for an empty slot and
        /// for an occupant that is not a Resource.
        /// </summary>
        public Resource getResource() {
            if( mSaveState.Entities != null && mSaveState.Entities.Count > 0 ) {
                return mSaveState.Entities[0] as Resource;
            }
            return null;
        }

        public PhysicalEntity getEntity( int i ) {
            return mSaveState.Entities[i];
        }
        /// <summary>
        /// A full slot accepts nothing. An empty slot applies the rule for its SlotType: a flag
        /// test for Tool, Food, AnimalFood and Clothing, an exact type for SingleResource, a type
        /// class for Human, Animal and Resource, and a storage category for Wood and Rock. Any
        /// other SlotType returns false. A non-empty slot accepts only the type of its first
        /// entity.
        /// </summary>
        public bool canStoreEntity( PhysicalEntityType entityType) {
            if( isFull() ) {
                return false;
            }
            if( mSaveState.Entities == null || mSaveState.Entities.Count == 0 ) {
                switch( mSlotDefinition.SlotType) {
                    case SlotType.Tool: return entityType.hasAnyFlag( EntityFlags.Tool );
                    case SlotType.Food: return entityType.hasAnyFlag( EntityFlags.Food );
                    case SlotType.AnimalFood: return entityType.hasAnyFlag( EntityFlags.Drink | EntityFlags.HerbivoreEdible );
                    case SlotType.Clothing: return entityType.hasAnyFlag( EntityFlags.Clothing );
                    case SlotType.SingleResource: return entityType == mSlotDefinition.ResourceType.Value;
                    case SlotType.Human: return entityType is HumanType;
                    case SlotType.Animal: return entityType is AnimalType;
                    case SlotType.Resource: return entityType is ResourceType;
                    case SlotType.Wood: return entityType.getStorageCategory() == StorageCategory.Wood;
                    case SlotType.Rock: return entityType.getStorageCategory() == StorageCategory.Rock;
                    default: break;
                }
            } else {
                return getEntityType() == entityType;
            }
            return false;
        }

        public float getDurabilityFactor() {
            return mDurabilityFactor;
        }

        public int getIndex() {
            return mIndex;
        }

        /// <summary>
        /// Empties the list without calling setContainer on the entities it drops.
        /// </summary>
        public void clear() {
            if( mSaveState.Entities != null ) {
                mSaveState.Entities.clear();
            }
        }
        #region Serialization
        /// <summary>
        /// Writes only the entity list. Parent, index, durability factor and definition are not
        /// part of the saved state.
        /// </summary>
        public void serialize( Serializer serializer, SerializerState serializerState ) {
            serializer.serialize( mSaveState, serializerState );
        }

        public void deserialize( Deserializer deserializer, DeserializerState deserializerState ) {
            deserializer.deserialize( mSaveState, deserializerState );
        }
        #endregion
        

        public PhysicalEntity getParent() {
            return mParent;
        }
    }
}
