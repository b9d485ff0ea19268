/*
 * Indexes one team's entities in several ways: humans, animals, predators, regular structures,
 * entities of a runtime class, and entities of an EntityType. add and remove update all the
 * indexes together and must be called in matching pairs. init must run first to size the
 * per-EntityType array. Lists are created lazily, so a getter returns null for a category that has
 * never had a member.
 */
using System;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {
    
    public class TeamEntities {
        
        private List<Human> mHumans;
        private List<Animal> mAnimals;
        /// <summary>
        /// Predator status is read from the animal type both at add and at remove time, so it must
        /// not change while the animal is registered.
        /// </summary>
        private List<Entity> mPredators;
        private List<Entity> mRegularStructures;
        /// <summary>
        /// Indexed by EntityType.getTypeIndex(). A slot stays null until an entity of that type is
        /// added.
        /// </summary>
        private List<Entity>[] mEntitiesByEntityType;
        /// <summary>
        /// Keyed by the exact runtime class from GetType(), so looking up a base class does not
        /// return subclass instances. Human is the exception: humans are also registered under
        /// typeof(Human) directly.
        /// </summary>
        private Dictionary<Type, List<Entity>> mEntitiesByType = new Dictionary<Type, List<Entity>>();

        public TeamEntities() {
        }
        
        /// <summary>
        /// Must run after EntityTypeManager holds all its types; otherwise a later type index would
        /// fall outside the array.
        /// </summary>
        public void init() {
            mEntitiesByEntityType = new List<Entity>[TransientSingleton<EntityTypeManager>.CurrentInstance.getEntityTypes().Count];
        }
        
        public void add(Entity entity) {
            if (entity is Human) {
                if (mHumans == null) {
                    mHumans = new List<Human>();
                }
                mHumans.Add((Human)entity);
                // An entity whose runtime class derives from Human ends up in both the Human list
                // and the list for its own class.
                addToTypeList(typeof(Human), entity);
            }
            if (entity is Animal) {
                if (mAnimals == null) {
                    mAnimals = new List<Animal>();
                }
                Animal animal = (Animal)entity;
                mAnimals.Add(animal);
                if (animal.getAnimalType().isPredator()) {
                    if (mPredators == null) {
                        mPredators = new List<Entity>();
                    }
                    mPredators.Add(animal);
                }
            }
            // Structures that are not regular are indexed only by class and by entity type.
            if ((entity is Structure) && ((Structure)entity).isRegular()) {
                if (mRegularStructures == null) {
                    mRegularStructures = new List<Entity>();
                }
                mRegularStructures.Add((Structure)entity);
            }
            Type objectType = entity.GetType();
            addToTypeList(objectType, entity);
            int type_index = entity.getEntityType().getTypeIndex();
            List<Entity> typeEntities = mEntitiesByEntityType[type_index];
            if (typeEntities == null) {
                typeEntities = new List<Entity>();
                mEntitiesByEntityType[type_index] = typeEntities;
            }
            typeEntities.Add(entity);
        }
        
        /// <summary>
        /// Creates the list the first time a type key is used.
        /// </summary>
        private void addToTypeList(Type type, Entity entity) {
            List<Entity> typeEntities;
            if (!mEntitiesByType.TryGetValue(type, out typeEntities)) {
                typeEntities = new List<Entity>();
                mEntitiesByType.Add(type, typeEntities);
            }
            typeEntities.Add(entity);
        }
        
        /// <summary>
        /// The lookups below rely on add having run for this entity, since add is what created the
        /// lists they read.
        /// </summary>
        public void remove(Entity entity) {
            if (entity == null) {
                throw new Exception("Trying to remove null entity");
            }
            // The type index is needed for the final removal below.
            if (entity.getEntityType() == null) {
                throw new Exception("Trying to remove entity with no type: " + entity.GetType());
            }
            if (entity is Human) {
                mHumans.Remove((Human)entity);
                mEntitiesByType[typeof(Human)].Remove(entity);
            }
            if (entity is Animal) {
                Animal animal = (Animal)entity;
                mAnimals.Remove(animal);
                if (animal.getAnimalType().isPredator()) {
                    mPredators.Remove(animal);
                }
            }
            if ((entity is Structure)  && ((Structure)entity).isRegular()) {
                mRegularStructures.Remove((Structure)entity);
            }
            mEntitiesByType[entity.GetType()].Remove(entity);
            mEntitiesByEntityType[entity.getEntityType().getTypeIndex()].Remove(entity);
        }
        
        public List<Human> getHumans() {
            return mHumans;
        }
        
        public List<Animal> getAnimals() {
            return mAnimals;
        }
        
        public List<Entity> getPredators() {
            return mPredators;
        }
        
        public List<Entity> getRegularStructures() {
            return mRegularStructures;
        }
        
        /// <summary>
        /// Returns null when nothing of exactly type T has ever been added. Once all such entities
        /// have been removed, it returns an empty list instead.
        /// </summary>
        public List<Entity> getTypeEntities<T>() where T : Entity {
            List<Entity> entities = null;
            mEntitiesByType.TryGetValue(typeof(T), out entities);
            return entities;
        }
        
        public List<Entity> getTypeEntities(Type type) {
            List<Entity> entities = null;
            mEntitiesByType.TryGetValue(type, out entities);
            return entities;
        }
        
        /// <summary>
        /// Returns null when no entity of this type was ever added. The type index must fall within
        /// the array sized by init.
        /// </summary>
        public List<Entity> getTypeEntities(EntityType entityType) {
            return mEntitiesByEntityType[entityType.getTypeIndex()];
        }
    }
}
