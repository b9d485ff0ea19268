/*
 * A scenario action that puts entities or resources into the world according to its Placement
 * string. If the string parses as a placement kind, that kind picks the layout: a grid or ring
 * around the start location, storage buildings, residents lacking a tool or clothing, animals at a
 * fixed point, or animals spawned by the fauna manager for any other kind. If it does not parse,
 * it is taken as the name of an entity that receives the resources directly. The two
 * start-location layouts create entities through spawnEntity, which uses entityTypeToSystemType to
 * pick the runtime class.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    public class ActionSpawn : ScenarioAction
    {
        /// <summary>
        /// Angle is in degrees and Radius in world units, and only the circular layout uses them.
        /// Age.Count and Gender.Count are passed on unchanged when the data gives no age or gender.
        /// </summary>
        class State
        {
            public EntityTypeRef<PhysicalEntityType> EntityType = new EntityTypeRef<PhysicalEntityType>("Undefined");
            public string Placement = "Random";
            public int Amount = 1;
            public float Angle = 60f;
            public float Radius = 10f;
            public Age Age = Age.Count;
            public int YearsOld = 0;
            public Gender Gender = Gender.Count;
            public string Name = null;
            /// <summary>
            /// A 2D ground point: x maps to world x and y to world z, at height 0. Only the
            /// Position placement uses it.
            /// </summary>
            public Vector2 Position = Constants.Vector2Zero;
            public SpawnType SpawnType = SpawnType.Auto;
            public BehaviorFlags Behaviour = BehaviorFlags.None;
        }

        private State mState = new State();
        
        public override void run(Scenario scenario)
        {
            PhysicalEntityType entityType = mState.EntityType.Value;
            PhysicalEntity storageEntity = null;
            Vector3 startingLocation = TransientSingleton<SettlementManager>.CurrentInstance.getStartLocation();
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            Vector3 terrainSize = TransientSingleton<TerrainManager>.CurrentInstance.getTerrainSize();
            // The midpoint of the terrain edge at z equal to the terrain depth. Storage and
            // resident searches start from here.
            Vector3 entranceLocation = new Vector3(terrainSize.x * 0.5f, 0f, terrainSize.z);

            // Placement.Count only seeds the parse. When parseEnum fails, the string is used as an
            // entity name in the final branch.
            Placement type = Placement.Count;
            if(Util.parseEnum(mState.Placement, ref type))
            {
                if(type == Placement.StartLocation)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        // The grid slot comes from the total entity count rather than from i, so
                        // spawns in a loop land in different slots only if creating an entity
                        // raises that count. With 12 entities, x = 12/5-2 = 0 and z = 12%5-2 = 0,
                        // which is the start location itself. Counts 0 to 24 fill a 5 by 5 grid
                        // spaced 6 units apart, from -12 to +12 on each axis.
                        int entityCount = entityManager.getEntityCount();
                        int x = (entityCount / 5) - 2;
                        int z = (entityCount % 5) - 2;
                        Vector3 position = startingLocation + new Vector3(x * 6.0f, 0.0f, z * 6.0f);
                        spawnEntity(entityType, position, 0f, mState.Age, mState.YearsOld, mState.Gender, mState.Name, mState.Behaviour);
                    }
                }
                else if (type == Placement.StartLocationCircular)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        int entityCount = entityManager.getEntityCount();
                        // The ring position also follows the entity count. With Angle 60 and 3
                        // entities, angle = 180 degrees = pi, so for Radius 10 the offset is (sin
                        // pi, 0, cos pi)*10, about (0, 0, -10).
                        float angle = entityCount * mState.Angle * Mathf.Deg2Rad;
                        Vector3 position = startingLocation + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle))*mState.Radius;
                        // Adding pi turns each entity to face back toward the start location.
                        spawnEntity(entityType, position, angle+Mathf.PI, mState.Age, mState.YearsOld, mState.Gender, mState.Name, mState.Behaviour);
                    }
                }
                else if (type == Placement.Storage)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        // A storage is reused until it has no room for this type. The search then
                        // tries the best storage near the entrance point first, and second the
                        // nearest storage structure to the start location.
                        if (storageEntity == null || !storageEntity.hasResourceSpace(entityType))
                        {
                            storageEntity = entityManager.findBestStorage(entranceLocation, (ResourceType)entityType);
                            if (storageEntity == null)
                            {
                                storageEntity = entityManager.findNearestStructure(startingLocation, EntityFlags.Storage);
                            }
                        }
                        if (storageEntity != null)
                        {
                            Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource((ResourceType)entityType, storageEntity.getPosition());
                            storageEntity.storeItem(resource, SlotType.Count);
                        }
                        else
                        {
                            throw new Exception("Could not find storage for: " + entityType);
                        }
                    }
                }
                else if (type == Placement.Human)
                {
                    for (int i = 0; i < mState.Amount; ++i)
                    {
                        // find humans to give this
                        Human human = null;

                        // Only tool or clothing types can be handed out. Each item goes to the
                        // nearest resident, measured from the entrance point, who lacks that kind
                        // of item.
                        if (entityType.hasAnyFlag(EntityFlags.Tool))
                        {
                            human = entityManager.findNearestToollessResident(entranceLocation, (ResourceType)entityType);
                        }
                        else if (entityType.hasAnyFlag(EntityFlags.Clothing))
                        {
                            human = entityManager.findNearestUnclothedResident(entranceLocation, (ResourceType)entityType);
                        }
                        else
                        {
                            throw new Exception("Human placement option only applies to Tools or Clothing, and not: " + entityType.getName());
                        }

                        if (human != null)
                        {
                            Resource resource = entityManager.createResource((ResourceType)entityType, human.getPosition());
                            if (human != null)
                            {
                                human.storeItem(resource, SlotType.Count);
                                if (entityType.hasAnyFlag(EntityFlags.Clothing))
                                {
                                    // Clothing also calls rectivate on the resident.
                                    // setAutoToolProp runs for tools and clothing alike.
                                    human.rectivate();
                                }

                                human.setAutoToolProp();
                            }
                            else if (storageEntity != null)
                            {
                                storageEntity.storeItem(resource, SlotType.Count);
                            }
                            else
                            {
                                throw new Exception("Could not find storage to store resource: " + entityType.getName());
                            }
                        }
                        else
                        {
                            // A missing resident is not fatal here: a visual warning is raised and
                            // the loop goes on, so fewer than Amount items may be given out.
                            ErrorManager.visualWarning("Could not find human to store resource: " + entityType.getName(), 120f);
                        }
                    }
                }
                else if(type == Placement.Position)
                {
                    // This branch requires an animal type, because the cast throws for any other
                    // type.
                    AnimalType animalType = (AnimalType)entityType;
                    switch(mState.SpawnType)
                    {
                        case SpawnType.Auto:
                            TransientSingleton<FaunaManager>.CurrentInstance.spawnAnimals(animalType, mState.Amount, new Vector3(mState.Position.x, 0f, mState.Position.y));
                            break;
                        case SpawnType.Leader:
                            {
                                // Leader spawns one animal with the given age and gender and
                                // ignores Amount. It passes null where Follower passes an existing
                                // animal.
                                TransientSingleton<FaunaManager>.CurrentInstance.spawnAnimal(animalType, mState.Age, mState.Gender, null, new Vector3(mState.Position.x, 0f, mState.Position.y));
                            }
                            break;
                        case SpawnType.Follower:
                            {
                                // Followers attach to the first existing entity of this animal
                                // type, so one must already exist for index 0 to resolve. No
                                // position is passed to the fauna manager.
                                Animal otherAnimal = (Animal)TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities(animalType)[0];
                                for (int i = 0; i < mState.Amount; ++i)
                                {
                                    Animal animal = TransientSingleton<FaunaManager>.CurrentInstance.spawnAnimal(animalType, mState.Age, mState.Gender, otherAnimal);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Any other parsed placement spawns Amount animals through the fauna manager,
                    // with no position given.
                    TransientSingleton<FaunaManager>.CurrentInstance.spawnAnimals((AnimalType)entityType, mState.Amount);
                }
            }
            else
            {
                // The entity with this name nearest the world origin receives all Amount
                // resources. If no entity has that name, it is a scenario definition error.
                PhysicalEntity entity = entityManager.findNearestNamed(Vector3.zero, mState.Placement);
                if(entity == null)
                {
                    throw new ScenarioDefinitionError("Could not find entity named " + mState.Placement + ", to place: " + entityType.getId());
                }

                for (int i = 0; i < mState.Amount; ++i)
                {
                    Resource resource = entityManager.createResource((ResourceType)entityType, entity.getPosition());
                    entity.storeItem(resource, SlotType.Count);
                    if(entityType.hasAnyFlag(EntityFlags.Clothing) && entity is Human)
                    {
                        entity.rectivate();
                    }
                }
            }
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState); 
        }

        /// <summary>
        /// Creates one entity and calls onSpawn on it. Structures are first snapped to the
        /// navigation graph and to their allowed rotation steps.
        /// </summary>
        public PhysicalEntity spawnEntity(PhysicalEntityType entityType, Vector3 position, float rotation, Age age = Age.Count, int yearsOld = 0, Gender gender = Gender.Count, string name = null, BehaviorFlags behaviour = BehaviorFlags.None)
        {
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

            StructureType structureType = entityType as StructureType;
            if(structureType != null)
            {
                // create oriented position and rotation instead of continuous position and rotation
                float rotationOffset = Mathf.Deg2Rad * structureType.getRotationAngle();

                // Rotation is floored to a multiple of the structure's step. With a 90 degree step
                // and rotation 3.5 rad, floor(3.5/1.571) = 2, which gives 180 degrees.
                rotation = Mathf.Floor(rotation / rotationOffset) * rotationOffset;
                                                
                // Structures start at the nearest active navigation node and are then shifted by
                // their placement offset for the snapped rotation.
                position = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(position).getPosition();
                position += structureType.getOrientedPlacementOffset(Quaternion.Euler(0f, Mathf.Rad2Deg * rotation, 0f));
            }

            position = GameUtil.floorPosition(position);

            EntityParameters entityParameters;
            // Buildable types get fixed arguments and no name. For other types, a positive
            // yearsOld takes precedence over the age category.
            if(entityType is BuildableType)
            {
                entityParameters = new EntityParameters(position, Quaternion.Euler(0f, rotation * Mathf.Rad2Deg, 0f), -1, 1.0f, null);
            }
            else if(yearsOld > 0)
            {
                entityParameters = new EntityParameters(position, Quaternion.Euler(0f, rotation * Mathf.Rad2Deg, 0f), yearsOld, gender, name);
            }
            else
            {
                entityParameters = new EntityParameters(position, Quaternion.Euler(0f, rotation * Mathf.Rad2Deg, 0f), age, gender, name);
            }

            // entityTypeToSystemType throws for unknown type kinds before anything is created.
            PhysicalEntity entity = (PhysicalEntity)entityManager.createEntity(entityTypeToSystemType(entityType), entityType, entityParameters);
            entity.onSpawn();

            // Air entities end up 25 units above their floored spawn position.
            if(entityType.getEnvironmentType() == EnvironmentType.Air)
            {
                entity.setPosition(entity.getPosition() + Constants.Vector3Up * 25.0f);
            }

            Human human = entity as Human;
            if(human != null)
            {
                human.setBehaviourFlags(behaviour);
            }

            return entity;
        }

        /// <summary>
        /// Maps the type's kind to the class to instantiate, testing resource, human (as Resident),
        /// animal, structure and transport in that order. The first test that matches wins.
        /// </summary>
        private Type entityTypeToSystemType(PhysicalEntityType entityType)
        {
            if (entityType is ResourceType)
            {
                return typeof(Resource);
            }
            else if (entityType is HumanType)
            {
                return typeof(Resident);
            }
            else if (entityType is AnimalType)
            {
                return typeof(Animal);
            }
            else if (entityType is StructureType)
            {
                return typeof(Structure);
            }
            else if (entityType is TransportType)
            {
                return typeof(Transport);
            }

            throw new GameException("Can not guess entity system type for entitytype: " + entityType.getName());
        }
    }
}
