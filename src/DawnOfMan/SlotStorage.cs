/*
 * Manages a fixed array of Slots for one parent entity, plus an optional list of allowed entity
 * type ids that filters what may be stored. Setup runs initState to size the array and seed the
 * allowed list, then init to create or rebind each Slot to its SlotDefinition. After loading,
 * preInit rebuilds the array when its size no longer matches the definitions. addItem tops up
 * partly used slots of the same type before empty ones, and removals call tryCondense to merge
 * small stacks. The remaining methods are queries that scan the slots in array order.
 */
namespace DawnOfMan {
    using System.Collections.Generic;
    using UnityEngine;
    using System;
    using MeldeMex;

    public class SlotStorage : SelfSerializable {
        /// <summary>
        /// This is the serialized state: the slot array with its contents, and the allowed entity
        /// type ids.
        /// </summary>
        private class SaveState {
            public Slot[] Slots;
            public List<string> AllowedResources;
        }
        /// <summary>
        /// Not serialized. While this is null, isAllowedEntity allows every type.
        /// </summary>
        private EntityTypeRef<EntityType>[] mStorageRestrictions;
        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// Sizes a fresh, all-null slot array to the sum of every definition's Count; for example,
        /// Counts 2 and 3 give five entries. init must follow to fill the array.
        /// </summary>
        public void initState( SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions ) {
            mStorageRestrictions = storageRestrictions;
            int count = slotDefinitions.Length;
            int slotIndex = 0;
            for( int i = 0; i < count; ++i ) {
                slotIndex += slotDefinitions[i].Count;
            }
            mSaveState.Slots = new Slot[slotIndex];
            // mStorageRestrictions was assigned first for a reason. isAllowedEntity, which
            // setAllowedEntity calls, returns true while it is null, so no id would be added.
            if( storageRestrictions != null ) {
                for( int i = 0; i < storageRestrictions.Length; ++i ) {
                    setAllowedEntity( storageRestrictions[i].Value, true );
                }
            }
        }

        /// <summary>
        /// Takes the parent and durability factor from the first existing slot, so the array must
        /// hold at least one initialized slot. It then rebuilds the array through initState and
        /// init, and the new Slot objects start with empty lists of their own.
        /// </summary>
        public void recreateSlots( SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions ) {
            Slot[] savedSlots = mSaveState.Slots;
            PhysicalEntity parent = savedSlots[0].getParent();

            initState( slotDefinitions, storageRestrictions );
            init( parent, slotDefinitions, storageRestrictions, savedSlots[0].getDurabilityFactor() );
        }



        /// <summary>
        /// Checks a loaded slot array against the definitions, and does nothing when the counts
        /// match. Otherwise it removes every stored entity and rebuilds the array with the parent
        /// type's durability factor. Each entity then goes into the first slot whose canStoreEntity
        /// accepts it.
        /// </summary>
        public void preInit( PhysicalEntity parent, SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions ) {
            if( mSaveState.Slots.Length != SlotDefinition.countTotalSlots( slotDefinitions ) ) {
                Debug.LogWarning( "Replacing slots in " + parent + " as savegame doesn't match definitions" );
                List<PhysicalEntity> freeEntities = new List<PhysicalEntity>();
                for( int i = 0; i < mSaveState.Slots.Length; ++i ) {
                    Slot slot = mSaveState.Slots[i];
                    while( slot.getAmount() > 0 ) {
                        freeEntities.Add( slot.remove( 0 ) );
                    }
                }

                initState( slotDefinitions, storageRestrictions );
                init( parent, slotDefinitions, storageRestrictions, parent.getPhysicalEntityType().getDurabilityFactor() );

                // Each entity goes to the first accepting slot. A slot that already holds a type
                // keeps accepting that type until it is full, so later entities of the same type
                // stack there.
                for( int i = 0; i < freeEntities.Count; ++i ) {
                    PhysicalEntity entity = freeEntities[i];
                    bool addedToSlot = false;
                    for( int j = 0; j < mSaveState.Slots.Length; ++j ) {
                        Slot slot = mSaveState.Slots[j];
                        if( slot.canStoreEntity( entity.getPhysicalEntityType()) ) {
                            slot.add( entity );
                            addedToSlot = true;
                            break;
                            
                        }
                    }
                    // An entity that fits nowhere is made manually active, and a Being is also set
                    // idle.
                    if( !addedToSlot ) {
                        entity.setManuallyActive( true );
                        Being being = entity as Being;
                        if( being != null ) {
                            being.setIdle( AnimationType.Count, 0 );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws unless the array already has one entry per defined slot. It walks the definitions
        /// with a running index: Counts 2 and 3 bind slots 0 and 1 to the first definition and
        /// slots 2 to 4 to the second. Existing Slot objects keep their entities and are only
        /// rebound; null entries get new empty Slots.
        /// </summary>
        public void init( PhysicalEntity parent, SlotDefinition[] slotDefinitions, EntityTypeRef<EntityType>[] storageRestrictions, float durabilityFactor ) {
            mStorageRestrictions = storageRestrictions;
            int slotCount = slotDefinitions.Length;
            if( mSaveState.Slots.Length != SlotDefinition.countTotalSlots( slotDefinitions ) ) {
                throw new Exception( "Slots don't match definitions" );
            }
            int slotIndex = 0;
            for( int i = 0; i < slotCount; ++i ) {
                for( int j = 0; j < slotDefinitions[i].Count; ++j ) {
                    if( mSaveState.Slots[slotIndex] == null ) {
                        mSaveState.Slots[slotIndex] = new Slot();
                    }
                    mSaveState.Slots[slotIndex].init( parent, slotIndex, durabilityFactor, slotDefinitions[i] );
                    slotIndex++;
                }
            }
        }

        public int getSlotCount() {
            return mSaveState.Slots.Length;
        }
        public Slot getSlot( int i ) {
            return mSaveState.Slots[i];
        }

        /// <summary>
        /// Returns false without storing when the type is not allowed. The default SlotType.Count
        /// lets any slot type take the entity.
        /// </summary>
        public bool addItem( PhysicalEntity entity, SlotType slotType = SlotType.Count ) {
            if( entity == null ) {
                throw new Exception( "Trying to add null entity to slot" );
            }

            if ( !isAllowedEntity( entity.getPhysicalEntityType())) {
                return false;
            }

            int slots = mSaveState.Slots.Length;
            // First pass: a non-empty slot that still accepts the type already holds that type, so
            // existing stacks are topped up before new slots are used. This pass ignores slotType.
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.canStoreEntity( entity.getPhysicalEntityType()) && slot.getAmount() > 0 ) {
                    slot.add( entity );
                    return true;
                }
            }

            // Second pass: any accepting slot, which is in practice an empty one. It is limited to
            // slotType unless slotType is SlotType.Count, so accepting slots of other slot types
            // are passed over.
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.canStoreEntity( entity.getPhysicalEntityType()) ) {
                    if( slotType == SlotType.Count || slotType == slot.getSlotType() ) {
                        slot.add( entity );
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries each entity on its own and returns how many were stored. Rejected entities are not
        /// tracked here.
        /// </summary>
        public int addItems( List<PhysicalEntity> entities, SlotType slotType ) {
            int count = entities.Count;
            int added = 0;
            for( int i = 0; i < count; ++i ) {
                if( addItem( entities[i], slotType ) ) {
                    added++;
                }
            }
            return added;
        }

        /// <summary>
        /// Removes one entity of the type from the first slot holding it, then tries to merge that
        /// slot with another. Returns null when no slot holds the type.
        /// </summary>
        public PhysicalEntity removeItem( PhysicalEntityType entityType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                int entityIndex = slot.find( entityType );
                if( entityIndex >= 0 ) {
                    PhysicalEntity entity = slot.remove( entityIndex );
                    tryCondense( slot );
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when no slot holds the entity.
        /// </summary>
        public bool removeItem( PhysicalEntity entity ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                int entityIndex = slot.find( entity );
                if( entityIndex >= 0 ) {
                    if( slot.remove( entityIndex ) != null ) {
                        tryCondense( slot );
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stops at the first miss, so the list may be shorter than amount. For an amount of 0 or
        /// less the list is empty.
        /// </summary>
        public List<PhysicalEntity> removeItems( PhysicalEntityType entityType, int amount ) {
            List<PhysicalEntity> entities = new List<PhysicalEntity>();
            for( int i = 0; i < amount; ++i ) {
                PhysicalEntity entity = removeItem( entityType );
                if( entity != null ) {
                    entities.Add( entity );
                } else {
                    break;
                }
            }
            return entities;
        }

        /// <summary>
        /// Only a slot that still holds entities and can hold more than one takes part. The partner
        /// is the first other non-empty slot with the same SlotType and entity type whose capacity
        /// fits both stacks, and the smaller stack moves into the larger. Example: capacity 5,
        /// candidate at 2 and the other at 3; 2 + 3 ≤ 5 and 2 &lt; 3, so the candidate's two move
        /// over and it ends empty. On equal amounts the other slot is emptied into the candidate.
        /// </summary>
        private void tryCondense( Slot candidateSlot ) {
            if( candidateSlot.getAmount() > 0 && candidateSlot.getCapacity() > 1 ) {
                EntityType type = candidateSlot.getEntityType();
                int slots = mSaveState.Slots.Length;
                for( int i = 0; i < slots; ++i ) {
                    Slot slot = mSaveState.Slots[i];
                    if( slot != candidateSlot && slot.getAmount() > 0 && slot.getSlotType() == candidateSlot.getSlotType() && slot.getEntityType() == type ) {
                        if( slot.getAmount() + candidateSlot.getAmount() <= slot.getCapacity()) {
                            if( candidateSlot.getAmount() < slot.getAmount() ) {
                                condense( candidateSlot, slot );
                            } else {
                                condense( slot, candidateSlot );
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves entities one at a time from the front. Each add re-checks the destination's
        /// canStoreEntity and updates the entity's container.
        /// </summary>
        private void condense( Slot source, Slot destination ) {
            while( source.getAmount() > 0 ) {
                PhysicalEntity entity = source.getEntity( 0 );
                source.remove( 0 );
                destination.add( entity );
            }
        }

        /// <summary>
        /// Returns the first entity of the first non-empty slot of the given type. The default type
        /// is Resource.
        /// </summary>
        public PhysicalEntity getFirstItem( SlotType slotType = SlotType.Resource ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.getSlotType() == slotType ) {
                    int amount = slot.getAmount();
                    if( amount > 0 ) {
                        return slot.getEntity( 0 );
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds each matching slot's whole amount, since the first entity's type covers the slot.
        /// Empty slots report a null type.
        /// </summary>
        public int countOfType( PhysicalEntityType entityType ) {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getEntityType() == entityType ) {
                    count += mSaveState.Slots[i].getAmount();
                }
            }
            return count;
        }

        /// <summary>
        /// Empty slots are skipped before getEntityType is read, because it is null for them.
        /// </summary>
        public int countOfType( EntityFlags entityFlags ) {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.getAmount() > 0 && slot.getEntityType().hasAnyFlag( entityFlags ) ) {
                    count += slot.getAmount();
                }
            }
            return count;
        }

        /// <summary>
        /// Counts every stored entity of any type, not only resources.
        /// </summary>
        public int countResources() {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                count += mSaveState.Slots[i].getAmount();
            }
            return count;
        }

        /// <summary>
        /// The lock state of each slot's first entity decides whether that slot's full amount is
        /// counted.
        /// </summary>
        public int countOfTypeWithLockedState( ResourceType resourceType, bool locked ) {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.getEntityType() == resourceType ) {
                    Resource resource = slot.getEntity( 0 ) as Resource;
                    if( resource != null && resource.isLocked() == locked ) {
                        count += mSaveState.Slots[i].getAmount();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Checks each entity separately and adds one per matching resource, keyed by its resource
        /// type. Returns null, not an empty collection, when nothing matches.
        /// </summary>
        public EntityAmounts findLockedStateResources( bool lockedState ) {
            EntityAmounts amounts = null;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                int length = slot.getAmount();
                for( int j = 0; j < length; ++j ) {
                    Resource resource = slot.getEntity( j ) as Resource;
                    if( resource != null && resource.isLocked() == lockedState ) {
                        if( amounts == null ) {
                            amounts = new EntityAmounts();
                        }
                        amounts.add( resource.getResourceType(), 1 );
                    }
                }
            }
            return amounts;
        }

        /// <summary>
        /// Sums free space over every slot that would accept the type, empty slots included. The
        /// allowed list is not consulted.
        /// </summary>
        public int countSpaceLeft( PhysicalEntityType entityType ) {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].canStoreEntity( entityType ) ){
                    count += mSaveState.Slots[i].getSpaceLeft();
                }
            }
            return count;
        }

        /// <summary>
        /// Returns total capacity, not a number of slots: two empty slots of capacity 4 give 8.
        /// </summary>
        public int countEmptySlots( SlotType slotType ) {
            int count = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getAmount() == 0 && mSaveState.Slots[i].getSlotType() == slotType ) {
                    count += mSaveState.Slots[i].getCapacity();
                }
            }
            return count;
        }

        /// <summary>
        /// Example: two slots of the type with capacity 5 each, holding 3 and 0, give 3 / 10 = 0.3.
        /// With no slot of the type the total is 0, and the method returns 0.
        /// </summary>
        public float calculateSlotFillRatio( SlotType slotType ) {
            int count = 0;
            int total = 0;
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getSlotType() == slotType ) {
                    total += mSaveState.Slots[i].getCapacity();
                    count += mSaveState.Slots[i].getAmount();
                }
            }

            if( total == 0 ) {
                return 0.0f;
            }
            return (float)count / (float)total;
        }

        public bool anyEmptySlots( SlotType slotType = SlotType.Resource ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.getSlotType() == slotType && slot.getAmount() == 0 ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks at the first resource in each slot and keeps the one with the highest attribute
        /// value. A value must be above 0 to be chosen, and the earlier slot wins a tie; values 2,
        /// 5, 5 select the second slot. freeOnly skips resources that have any targeter.
        /// ResourceAttribute.Count or a null slot array yields null.
        /// </summary>
        public Resource findTool( ResourceAttribute attribute, bool freeOnly = false ) {
            int attributeValue = 0;
            Resource resource = null;
            if( mSaveState.Slots != null && attribute != ResourceAttribute.Count ) {
                int slots = mSaveState.Slots.Length;
                for( int i = 0; i < slots; ++i ) {
                    if( mSaveState.Slots[i].getAmount() > 0 ) {
                        Resource candidateResource = mSaveState.Slots[i].getEntity( 0 ) as Resource;
                        if( candidateResource != null ) {
                            if( !freeOnly || candidateResource.getTargeterCount() == 0 ) {
                                int candidateAttributeValue = candidateResource.getResourceType().getAttribute( attribute );
                                if( candidateAttributeValue > attributeValue ) {
                                    resource = candidateResource;
                                    attributeValue = candidateAttributeValue;
                                }
                            }
                        }
                    }
                }
            }
            return resource;
        }

        /// <summary>
        /// Tests only the first entity of each slot against the flags. Null slots and null entities
        /// are skipped.
        /// </summary>
        public PhysicalEntity findOfType( EntityFlags flag ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot != null ) {
                    if( slot.getAmount() > 0 ) {
                        PhysicalEntity entity = slot.getEntity( 0 );
                        if( entity != null ) {
                            if( entity.getEntityType().hasAnyFlag( flag ) ) {
                                return entity;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public Resource findInSlotType( SlotType slotType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot != null ) {
                    if( slot.getAmount() > 0 && slot.getSlotType() == slotType) {
                        Resource resource = slot.getEntity( 0 ) as Resource;
                        if( resource != null ) {
                            return resource;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entity of the first slot whose first resource has this resource type.
        /// </summary>
        public Resource findOfType( ResourceType resourceType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                if( slot.getAmount() > 0 ) {
                    Resource resource = slot.getEntity( 0 ) as Resource;
                    if( resource != null && resource.getResourceType() == resourceType ) {
                        return resource;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike countOfTypeWithLockedState, this checks every entity, so it finds a match even
        /// when lock states are mixed inside one slot.
        /// </summary>
        public Resource findItemWithLockedState( ResourceType resourceType, bool locked ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                int length = slot.getAmount();
                for( int j = 0; j < length; ++j ) {
                    Resource resource = slot.getEntity( j ) as Resource;
                    if( resource != null && resource.getResourceType() == resourceType && resource.isLocked() == locked) {
                        return resource;
                    }
                }
            }

            return null;
        }

        public bool containsAnyLockedEntities() {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                int length = slot.getAmount();
                for( int j = 0; j < length; ++j ) {
                    Resource resource = slot.getEntity( j ) as Resource;
                    if( resource != null && resource.isLocked() ) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The allowed list is checked first. After that, any single slot with room for the type is
        /// enough.
        /// </summary>
        public bool canStoreEntity( PhysicalEntityType entityType ) {
            if ( isAllowedEntity( entityType )) { 
                int slots = mSaveState.Slots.Length;
                for( int i = 0; i < slots; ++i ) {
                    if( mSaveState.Slots[i].canStoreEntity( entityType ) ) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only the slot type and fullness, not which entity type a slot already holds.
        /// </summary>
        public bool anySpaceLeft( SlotType slotType = SlotType.Resource) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getSlotType() == slotType && !mSaveState.Slots[i].isFull() ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty slot reports a null type, which never passes the is test.
        /// </summary>
        public bool containsAny<T>( ) where T : PhysicalEntityType {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getEntityType() is T && mSaveState.Slots[i].getAmount() > 0 ) {
                    return true;
                }
            }
            return false;
        }

        public bool containsAny( EntityType entityType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getAmount() > 0 && mSaveState.Slots[i].getEntityType() == entityType ) {
                    return true;
                }
            }
            return false;
        }

        public bool containsAny( SlotType slotType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getAmount() > 0 && mSaveState.Slots[i].getSlotType() == slotType && mSaveState.Slots[i].getAmount() > 0 ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a slot holding this type has at least one entity and is below capacity.
        /// </summary>
        public bool containsUnfilledSlots( EntityType entityType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                int amount = mSaveState.Slots[i].getAmount();
                if( amount > 0 && amount < mSaveState.Slots[i].getCapacity() && mSaveState.Slots[i].getEntityType() == entityType ) {
                    return true;
                }
            }
            return false;
        }

        public bool hasResourceSpace( PhysicalEntityType entityTypeToStore ) {
           
            if( !isAllowedEntity( entityTypeToStore ) ) {
                return false;
            }

            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].canStoreEntity( entityTypeToStore ) ) {
                    return true;
                }
            }
             
            return false;
        }

        #region Serialization
        /// <summary>
        /// Saves the slot array and the allowed ids. The restriction array has to be supplied again
        /// through initState or init.
        /// </summary>
        public void serialize( Serializer serializer, SerializerState serializerState ) {
            serializer.serialize( mSaveState, serializerState );
        }

        public void deserialize( Deserializer deserializer, DeserializerState deserializerState ) {
            deserializer.deserialize( mSaveState, deserializerState );
        }
       
       
        #endregion

        /// <summary>
        /// Moves every stored entity to the position of its slot's parent.
        /// </summary>
        public void updatePositionsFromParent() {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                Slot slot = mSaveState.Slots[i];
                Vector3 position = slot.getParent().getPosition();
                int entities = slot.getAmount();
                for( int j = 0; j < entities; ++j ) {
                    PhysicalEntity entity = slot.getEntity( j );
                    entity.setPosition( position );
                }
            }
        }

        public bool hasAnySlotsOfType( SlotType slotType ) {
            int slots = mSaveState.Slots.Length;
            for( int i = 0; i < slots; ++i ) {
                if( mSaveState.Slots[i].getSlotType() == slotType ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no restriction array every type is allowed. Otherwise a type passes only if its id
        /// is in the saved list, and a null list allows nothing.
        /// </summary>
        public bool isAllowedEntity( EntityType entitytType ) {
            if( mStorageRestrictions == null ) {
                return true;
            }
            
            if( mSaveState.AllowedResources != null ) {
                for( int i = 0; i < mSaveState.AllowedResources.Count; ++i ) {
                    if( mSaveState.AllowedResources[i] == entitytType.getId() ) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adding skips ids that are already present, so while restrictions are set each id appears
        /// at most once. With no restriction array, isAllowedEntity returns true and nothing is
        /// added. Removing deletes the first matching id.
        /// </summary>
        public void setAllowedEntity( EntityType entityType, bool value ) {
            if( value ) {
                if( !isAllowedEntity( entityType ) ) {
                    if( mSaveState.AllowedResources == null ) {
                        mSaveState.AllowedResources = new List<string>();
                    }
                    mSaveState.AllowedResources.Add( entityType.getId() );
                }
            } else {
                if( mSaveState.AllowedResources != null ) {
                    for( int i = 0; i < mSaveState.AllowedResources.Count; ++i ) {
                        if( mSaveState.AllowedResources[i] == entityType.getId() ) {
                            mSaveState.AllowedResources.RemoveAt( i );
                            break;
                        }
                    }
                }
            }
        }
    }
}
