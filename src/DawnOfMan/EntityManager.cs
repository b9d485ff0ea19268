/*
 * Keeps every live game entity in one master list and in several indexes: per team, across all
 * teams, a list of entities that need per-step updates, and resource lists grouped by attribute
 * and by subcategory. Entities enter through the createEntity overloads, which give each a
 * persistent id, run its init and add it to every index. They leave through destroyPhysicalEntity,
 * which only queues them; fixedUpdate later unindexes, ends and destroys them after that step's
 * update and tick passes. After construction, any saved state is deserialized and then init must
 * run before the lists are used. Most other methods answer gameplay queries: ray and box
 * selection, placement checks, counts, and nearest or best-scored searches that hand private
 * predicates and scoring methods to EntitySearch.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Registered as a TransientSingleton, so other code reaches it through
    /// TransientSingleton&lt;EntityManager&gt;.CurrentInstance, which several methods below also
    /// use on themselves. Only the SaveState in mState is written out. The team, all-entity,
    /// update, attribute and category indexes are rebuilt from the saved entity list in init.
    /// </summary>
    public class EntityManager : TransientSingleton<EntityManager>, SelfSerializable
    {
        /// <summary>
        /// Root GameObject named "Entities". getParentObject hangs one group object per entity
        /// class under it, and destroy removes it.
        /// </summary>
        private GameObject mParentObject;
        /// <summary>
        /// Cache of group GameObjects keyed by the entity's runtime Type. getParentObject fills it
        /// on first request for each class.
        /// </summary>
        private Dictionary<Type, GameObject> mParentObjects;
        /// <summary>
        /// Master list of live entities, including those queued for destruction until fixedUpdate
        /// drains them. After init it is the same list object as mState.Entities, so saving writes
        /// whatever is in it.
        /// </summary>
        private List<Entity> mEntities;
        /// <summary>
        /// Holds the entities whose hasToUpdate returned true when they were indexed. fixedUpdate
        /// calls update on these every step, while tick reaches every entity in mEntities on a
        /// staggered schedule.
        /// </summary>
        private List<Entity> mEntitiesToUpdate;
        /// <summary>
        /// Filled by destroyPhysicalEntity and emptied at the end of fixedUpdate. The
        /// getFirstEntity overloads, findRemovableAnimal and findUnbuildTransports skip anything
        /// listed here.
        /// </summary>
        private List<Entity> mEntitiesPendingDestruction;
        /// <summary>
        /// AI rule lists keyed by a being's AI rule id. Each list is built once, by the first being
        /// that asks for it in getAiRules, and then shared by all later beings with the same id.
        /// </summary>
        private Dictionary<string, AiRuleList> mAiRuleLists;
        /// <summary>
        /// Supplied by the constructor. It is used by the node tests in the placement checks and is
        /// handed out through getNavigationGraph.
        /// </summary>
        private NavigationGraph mNavigationGraph;
        private MissileManager mMissileManager;
        /// <summary>
        /// One TeamEntities per team, indexed by casting a Team to int. Every Team value used with
        /// this class must therefore lie in 0 to 3, or indexing throws.
        /// </summary>
        private TeamEntities[] mTeamEntities = new TeamEntities[4];
        /// <summary>
        /// The same kind of index as the team entries, but spanning every team. It backs
        /// getTypeEntities and most of the searches below.
        /// </summary>
        private TeamEntities mAllEntities = new TeamEntities();
        /// <summary>
        /// One list per ResourceAttribute index from 0 to 8. A resource goes into each list whose
        /// attribute on its type is above zero. All nine lists are created when the first resource
        /// is indexed, so before that getAttributeResources returns null.
        /// </summary>
        private List<Resource>[] mAttributeResources = new List<Resource>[9];
        /// <summary>
        /// One list per resource subcategory index, created when the first resource of that
        /// subcategory is indexed. An entry stays null until then, which getSubCategoryCount treats
        /// as zero.
        /// </summary>
        private List<Resource>[] mCategoryResources = new List<Resource>[16];
        /// <summary>
        /// Flipped by Ctrl+Shift+K in onGui and read through shouldShowMarkers.
        /// </summary>
        private bool mShouldShowMarkers = true;

        //Performance timers
        PerformanceTimer mTimerAnyResourcesAvailable = new PerformanceTimer("Any resources available", 1);
        /// <summary>
        /// mUpdateTimer brackets the update loop and the missile update in fixedUpdate. mTickTimer
        /// brackets the staggered tick loop.
        /// </summary>
        PerformanceTimer mUpdateTimer = new PerformanceTimer("Update Entities", 0);
        PerformanceTimer mTickTimer = new PerformanceTimer("Tick Entities", 0);

        /// <summary>
        /// The only data serialize and deserialize touch: the entity list, the next id to hand out,
        /// and the shared cooldown for unstored-resource searches.
        /// </summary>
        private SaveState mState = new SaveState();

        /// <summary>
        /// Builds empty lists and indexes and a fresh MissileManager. Entity initialization and
        /// indexing are left to init, which must follow any deserialization.
        /// </summary>
        public EntityManager(NavigationGraph navigationGraph)
        {
            mNavigationGraph = navigationGraph;
            mMissileManager = new MissileManager();
            mParentObjects = new Dictionary<Type, GameObject>();
            mEntities = new List<Entity>();
            mEntitiesToUpdate = new List<Entity>();
            mEntitiesPendingDestruction = new List<Entity>();
            mAiRuleLists = new Dictionary<string, AiRuleList>();
            // Each TeamEntities object exists from here on, but its own init call only happens in
            // init below.
            for (int i = 0; i < 4; i++)
            {
                mTeamEntities[i] = new TeamEntities();
            }

            // The root object is created per manager instance and is destroyed again in destroy.
            mParentObject = new GameObject();
            mParentObject.name = "Entities";

            // The save state will be initialized from a deserializer before calling init
            mState.Entities = mEntities;
        }

        /// <summary>
        /// Must run once, after construction and after deserialize when loading. It prepares the
        /// team indexes, adopts the saved entity list and brings each entity up in two passes.
        /// Every entity's preInit runs before any entity's init, so an init can rely on all loaded
        /// entities having finished preInit. Each entity is indexed right after its own init in the
        /// second pass.
        /// </summary>
        public void init()
        {
            for (int i = 0; i < 4; i++)
            {
                mTeamEntities[i].init();
            }
            mAllEntities.init();

            // For a new game this is still the constructor's empty list; after loading it is the
            // deserialized one. Either way, mEntities and mState.Entities end up as the same list.
            mEntities = mState.Entities;
            for (int i = 0; i < mEntities.Count; i++)
            {
                Entity entity = mEntities[i];
                entity.preInit();
            }

            for (int i = 0; i < mEntities.Count; i++)
            {
                Entity entity = mEntities[i];
                entity.init();
                addEntityToDictionaries(entity);
            }
        }

        /// <summary>
        /// Writes only mState. The indexes are not saved because init rebuilds them from the entity
        /// list.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        /// <summary>
        /// Adds one entity to every secondary index; removeEntity undoes the same steps and has to
        /// stay in step with this method. Example: a resource whose type has attribute 2 at value
        /// 3, all others 0, and subcategory 5 lands in the all-team index, its team's index,
        /// mAttributeResources[2] and mCategoryResources[5].
        /// </summary>
        private void addEntityToDictionaries(Entity entity)
        {
            mAllEntities.add(entity);
            mTeamEntities[(int)entity.getTeam()].add(entity);

            Resource resource = entity as Resource;
            if (resource != null)
            {
                // Visits all nine attribute slots and allocates any missing list even when this
                // resource does not qualify for it. After the first resource, every attribute list
                // therefore exists, possibly empty.
                for (int i = 0; i < 9; i++)
                {
                    if (mAttributeResources[i] == null)
                    {
                        mAttributeResources[i] = new List<Resource>();
                    }
                    if (resource.getResourceType().getAttribute((ResourceAttribute)i) > 0)
                    {
                        mAttributeResources[i].Add(resource);
                    }
                }

                // The subcategory enum value is used directly as the array index, so it must be
                // below 16.
                int subcategoryIndex = (int)resource.getResourceType().getSubCategory();
                if (mCategoryResources[subcategoryIndex] == null)
                {
                    mCategoryResources[subcategoryIndex] = new List<Resource>();
                }
                mCategoryResources[subcategoryIndex].Add(resource);
            }

            // hasToUpdate is read here when indexing. removeEntity reads it again and only removes
            // from the update list if it is true at that point, so the answer should match across
            // the entity's life.
            if (entity.hasToUpdate())
            {
                mEntitiesToUpdate.Add(entity);
            }
        }

        /// <summary>
        /// Packs placement, variant, build progress, pending materials and wall model into
        /// parameters. The result is cast to Buildable, so type must derive from it or the cast
        /// throws.
        /// </summary>
        public Buildable createBuildable(Type type, BuildableType buildableType, Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, WallModel wallModel = WallModel.Count)
        {
            return (Buildable)createEntity(type, buildableType, new EntityParameters(position, rotation, variant, buildProgress, pendingMaterials, wallModel));
        }

        /// <summary>
        /// Like createBuildable, but records the producing structure instead of a wall model.
        /// isUnbuilt and findUnbuildTransports later compare against that structure by reference.
        /// </summary>
        public Buildable createTransport(Type type, BuildableType buildableType, Vector3 position, Quaternion rotation, int variant, float buildProgress, EntityAmounts pendingMaterials, Structure producerStructure)
        {
            return (Buildable)createEntity(type, buildableType, new EntityParameters(position, rotation, variant, buildProgress, pendingMaterials, producerStructure));
        }

        /// <summary>
        /// Bridges are always instantiated as Structure, whatever class the buildable type might
        /// suggest. Their span comes in as length.
        /// </summary>
        public Buildable createBridge(BuildableType buildableType, Vector3 position, Quaternion rotation, EntityAmounts pendingMaterials, float length)
        {
            return (Buildable)createEntity(typeof(Structure), buildableType, new EntityParameters(position, rotation, pendingMaterials, length));
        }

        /// <summary>
        /// Creates the resource at exactly the given position without snapping it to the floor,
        /// unlike createResourceOnFloor.
        /// </summary>
        public Resource createResource(ResourceType resourceType, Vector3 position)
        {
            return createEntity<Resource>(resourceType, new EntityParameters(position, default(Quaternion), Age.Count, Gender.Count, null));
        }

        /// <summary>
        /// Same as the ResourceType overload, but resolves the type from its id. An unknown id
        /// makes createEntity throw.
        /// </summary>
        public Resource createResource(string entityId, Vector3 position)
        {
            return createEntity<Resource>(entityId, new EntityParameters(position, default(Quaternion), Age.Count, Gender.Count, null));
        }

        /// <summary>
        /// Snaps the parameters to the floor for the type before creating the resource.
        /// </summary>
        public Resource createResourceOnFloor(ResourceType resourceType, Vector3 position)
        {
            return createEntityOnFloor<Resource>(resourceType, new EntityParameters(position, default(Quaternion), Age.Count, Gender.Count, null));
        }

        /// <summary>
        /// Adjusts the parameters to the floor for the type, then creates through the generic path.
        /// T needs a parameterless constructor because creation goes through Activator.
        /// </summary>
        public T createEntityOnFloor<T>(EntityType entityType, EntityParameters parameters) where T : Entity, new()
        {
            parameters.snapToFloor(entityType);
            return createEntity<T>(entityType, parameters);
        }

        /// <summary>
        /// The result is cast to PhysicalEntity, so passing a type that does not derive from it
        /// throws InvalidCastException even though the return type is Entity.
        /// </summary>
        public Entity createEntityOnFloor(Type type, EntityType entityType, EntityParameters parameters)
        {
            parameters.snapToFloor(entityType);
            return (PhysicalEntity)createEntity(type, entityType, parameters);
        }

        /// <summary>
        /// The id is looked up twice: here for floor snapping, and again inside createEntity, which
        /// throws when the id is unknown.
        /// </summary>
        public T createEntityOnFloor<T>(string entityId, EntityParameters parameters) where T : Entity, new()
        {
            parameters.snapToFloor(EntityTypeManager.CurrentInstance.findById(entityId));
            return createEntity<T>(entityId, parameters);
        }

        /// <summary>
        /// Resolves the id through EntityTypeManager and throws an Exception naming the id when no
        /// type matches. It never returns null.
        /// </summary>
        public T createEntity<T>(string entityId, EntityParameters parameters = null) where T : Entity, new()
        {
            var entityType = EntityTypeManager.CurrentInstance.findById(entityId);
            if (entityType == null)
            {
                throw new Exception("Could not find entity with id: " + entityId);
            }
            return createEntity<T>(entityType, parameters);
        }

        /// <summary>
        /// T both picks the class to instantiate and is the type of the cast result. parameters may
        /// be null, in which case it is passed on to initState unchanged.
        /// </summary>
        public T createEntity<T>(EntityType entityType, EntityParameters parameters = null) where T : Entity, new()
        {
            return (T)createEntity(typeof(T), entityType, parameters);
        }

        /// <summary>
        /// Every creation path ends here. The type needs a public parameterless constructor for
        /// Activator.CreateInstance. Steps run in order: initState with a new id, init, append to
        /// the master list, index. Ids use post-increment on mState.NextId; with the default of 1,
        /// the first entity gets id 1 and NextId becomes 2. Because NextId is saved, ids keep
        /// rising across save and load.
        /// </summary>
        public Entity createEntity(Type type, EntityType entityType, EntityParameters parameters)
        {
            Entity entity = (Entity)Activator.CreateInstance(type);
            entity.initState(mState.NextId++, entityType, parameters);
            entity.init();
            mEntities.Add(entity);
            addEntityToDictionaries(entity);
            return entity;
        }

        /// <summary>
        /// Destroys the missile manager and every entity, including any still queued for
        /// destruction since those remain in mEntities. It then drops the list references and
        /// destroys the root GameObject. Afterwards mEntities is null, so most other methods would
        /// throw if called.
        /// </summary>
        public override void destroy()
        {
            mMissileManager.destroy();
            for (int i = 0; i < mEntities.Count; i++)
            {
                mEntities[i].destroy();
            }
            mEntities = null;
            mParentObjects = null;
            UnityEngine.Object.Destroy(mParentObject);
            base.destroy();
        }

        /// <summary>
        /// Queues a physical entity for removal at the end of the next fixedUpdate. Calling it on
        /// an entity already marked destroyed throws. Calling it twice before the drain only queues
        /// the entity once.
        /// </summary>
        public void destroyPhysicalEntity(PhysicalEntity entity)
        {
            if (entity.isDestroyed())
            {
                throw new Exception("Trying to destroy destroyed entity: " + entity.GetType());
            }
            if (!mEntitiesPendingDestruction.Contains(entity))
            {
                // Detaching from the container slot and from the selection happens right away, so
                // containers and the GUI stop referring to the entity before the deferred
                // unindexing.
                Slot container = entity.getContainer();
                if (container != null)
                {
                    container.remove(entity);
                }

                if (TransientSingleton<Selection>.CurrentInstance.isSelected(entity))
                {
                    TransientSingleton<Selection>.CurrentInstance.remove(entity);
                    // The GUI refresh is requested only when the entity was actually selected.
                    TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
                }
                mEntitiesPendingDestruction.Add(entity);
            }
        }

        /// <summary>
        /// Linear search of the pending queue. It is true only between destroyPhysicalEntity and
        /// the next fixedUpdate drain.
        /// </summary>
        public bool isPendingDestruction(PhysicalEntity entity)
        {
            return mEntitiesPendingDestruction.Contains(entity);
        }

        /// <summary>
        /// Creates the replacement with the same runtime class as the old being and copies its
        /// position, rotation, age and gender, but not its name. The old being is only queued for
        /// destruction, so both exist until the next fixedUpdate drain.
        /// </summary>
        public Being morphBeing(Being being, BeingType newType)
        {
            Being newBeing = (Being)createEntity(being.GetType(), newType, new EntityParameters(being.getPosition(), being.getRotation(), being.getAge(), being.getGender(), null));
            destroyPhysicalEntity(being);
            return newBeing;
        }

        /// <summary>
        /// Variant for humans. The class comes from T, the type from the human's human type, and
        /// the name is copied along with position, rotation, age and gender.
        /// </summary>
        public T morphBeing<T>(Human human) where T : PhysicalEntity, new()
        {
            var newHuman = createEntity<T>(human.getHumanType(), new EntityParameters(human.getPosition(), human.getRotation(), human.getAge(), human.getGender(), human.getName()));
            destroyPhysicalEntity(human);
            return newHuman;
        }

        /// <summary>
        /// Returns the selectable, non-plant physical entity hit by the ray whose position is
        /// closest to the ray origin, or null. The squared-distance check is a cheap filter that
        /// runs before the ray intersection test. Ranking uses the distance from the origin to the
        /// entity position, not to the hit point. Example: maxDistance 50 gives a cutoff of 2500,
        /// so an entity 60 units away (3600) is skipped without an intersection test.
        /// </summary>
        public PhysicalEntity selectionCast(Ray ray, float maxDistance)
        {
            float maxDistanceSqr = maxDistance * maxDistance;
            float minDistance = float.MaxValue;
            PhysicalEntity minEntity = null;
            int entityCount = mEntities.Count;
            for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex)
            {
                PhysicalEntity entity = mEntities[entityIndex] as PhysicalEntity;
                // Plants are left out here; plantCast searches them separately through the Plant
                // index.
                if (entity != null && entity.isSelectable() && !(entity is Plant))
                {
                    float sqrDistance = (entity.getPosition() - ray.origin).sqrMagnitude;
                    if (sqrDistance < maxDistanceSqr)
                    {
                        if (entity.intersectsRay(ray))
                        {
                            float distance = Vector3.Distance(entity.getPosition(), ray.origin);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                minEntity = entity;
                            }
                        }
                    }
                }
            }
            return minEntity;
        }

        /// <summary>
        /// Same nearest-hit rule as the ray selectionCast, but searches only the Plant index. It
        /// returns null when no Plant list exists yet.
        /// </summary>
        public PhysicalEntity plantCast(Ray ray, float maxDistance)
        {
            float maxDistanceSqr = maxDistance * maxDistance;
            float minDistance = float.MaxValue;
            PhysicalEntity minEntity = null;

            List<Entity> entities = getTypeEntities<Plant>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex)
                {
                    PhysicalEntity entity = entities[entityIndex] as PhysicalEntity;
                    if (entity != null && entity.isSelectable())
                    {
                        float sqrDistance = (entity.getPosition() - ray.origin).sqrMagnitude;
                        if (sqrDistance < maxDistanceSqr)
                        {
                            if (entity.intersectsRay(ray))
                            {
                                float distance = Vector3.Distance(entity.getPosition(), ray.origin);
                                if (distance < minDistance)
                                {
                                    minDistance = distance;
                                    minEntity = entity;
                                }
                            }
                        }
                    }
                }
            }
            return minEntity;
        }

        /// <summary>
        /// Box selection: returns every active physical entity whose center projects inside
        /// screenRect and lies in front of the camera at a depth below maxDistance. Unlike the ray
        /// version, it does not check selectability and does not leave out plants.
        /// </summary>
        public List<PhysicalEntity> selectionCast(Rect screenRect, float maxDistance)
        {
            int entityCount = mEntities.Count;
            List<PhysicalEntity> entitiesHit = new List<PhysicalEntity>();
            for (int entityIndex = 0; entityIndex < entityCount; ++entityIndex)
            {
                PhysicalEntity entity = mEntities[entityIndex] as PhysicalEntity;
                if (entity != null)
                {
                    if (entity.isActive())
                    {
                        Vector3 screenPosition = TransientSingleton<GameCamera>.CurrentInstance.getCameraComponent().WorldToScreenPoint(entity.getCenter());
                        // WorldToScreenPoint puts the distance in front of the camera, in world
                        // units, into z. A z of zero or less means the point is behind the camera.
                        if (screenPosition.z > 0 && screenPosition.z < maxDistance)
                        {
                            if (screenRect.Contains(new Vector2(screenPosition.x, screenPosition.y)))
                            {
                                entitiesHit.Add(entity);
                            }
                        }
                    }
                }
            }
            return entitiesHit;
        }

        /// <summary>
        /// Runs one simulation step: updates entities and missiles, ticks a slice of entities,
        /// counts down the search cooldown, then drains the destruction queue. frameIndex selects
        /// which slice ticks.
        /// </summary>
        public void fixedUpdate(float timeStep, int frameIndex)
        {
            // With a timeStep of zero or less, updates, ticks and the cooldown are skipped, but
            // the destruction queue below is still drained.
            if (timeStep > 0)
            {
                // Both counts are taken before the loops, so entities created during update or
                // tick are not visited until the next step.
                int entityCount = mEntities.Count;
                int entitiesToUpdateCount = mEntitiesToUpdate.Count;

                //Update entities
                mUpdateTimer.startSample();
                for (int i = 0; i < entitiesToUpdateCount; i++)
                {
                    mEntitiesToUpdate[i].update(timeStep);
                }
                mMissileManager.update(timeStep);
                mUpdateTimer.stopSample();

                //Tick entities (Allow a tick every 1.0f / 64.0f * frames)
                mTickTimer.startSample();
                // Each entity ticks only once per 64 steps, so it gets 64 steps' worth of time per
                // tick.
                float entityTimeStep = timeStep * 64;
                for (int i = 0; i < entityCount; i++)
                {
                    // frameIndex is expected in 0 to 63; entity i ticks when its low six bits
                    // equal it. Example: i = 130 gives 130 & 63 = 2, so it ticks on frameIndex 2
                    // and, with timeStep 0.02, receives 1.28. A frameIndex of 64 or more matches
                    // no entity. Removing an entity shifts the indices after it, which moves them
                    // to a different slice.
                    if ((i & 63) == frameIndex)
                    {
                        mEntities[i].tick(entityTimeStep);
                    }
                }
                mTickTimer.stopSample();

                // The cooldown only runs down on steps with a positive time step.
                // findBestUnstoredResource returns null without searching while it is above zero.
                if (mState.FindUnstoredResourceCooldown > 0)
                {
                    mState.FindUnstoredResourceCooldown -= timeStep;
                }
            }

            //Destroy entities
            if (mEntitiesPendingDestruction.Count > 0)
            {
                // The queue is drained after the update and tick loops, so the lists those loops
                // walk do not shrink mid-loop. For each entity: unindex, end, destroy. The count
                // is read on every pass, so entities queued by end or destroy during this loop are
                // handled in the same drain, before Clear.
                for (int i = 0; i < mEntitiesPendingDestruction.Count; i++)
                {
                    Entity entity = mEntitiesPendingDestruction[i];
                    removeEntity(entity);
                    entity.end();
                    entity.destroy();
                }
                mEntitiesPendingDestruction.Clear();
            }
        }

        /// <summary>
        /// Debug toggle: releasing K with both Control and Shift held flips marker visibility.
        /// Other key events are ignored.
        /// </summary>
        public void onGui()
        {
            var e = Event.current;
            if (e.type == EventType.KeyUp && e.keyCode == KeyCode.K)
            {
                if (e.control && e.shift)
                {
                    mShouldShowMarkers = !mShouldShowMarkers;
                }
            }
        }

        /// <summary>
        /// Forwards the yearly tick to every entity in the master list, including entities that are
        /// pending destruction.
        /// </summary>
        public void yearTick()
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                mEntities[i].yearTick();
            }
        }

        /// <summary>
        /// Called at each season change. The entity count is read once before the loop, so entities
        /// created by a handler do not receive this season start.
        /// </summary>
        public void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
        {
            //Propagate season starts to entities
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                mEntities[i].onSeasonStart(season, previousSeason);
            }
        }

        /// <summary>
        /// Reverses addEntityToDictionaries. Every List.Remove here is a linear search. Attribute
        /// lists are touched only where the type's attribute is above zero, the same rule used when
        /// adding. All nine lists exist once any resource has been indexed, so they need no null
        /// check here.
        /// </summary>
        private void removeEntity(Entity entity)
        {
            //Remove from indexed lists
            mEntities.Remove(entity);
            mAllEntities.remove(entity);
            if (entity.hasToUpdate())
            {
                mEntitiesToUpdate.Remove(entity);
            }
            getTeamEntities(entity.getTeam()).remove(entity);

            Resource resource = entity as Resource;
            if (resource != null)
            {
                for (int i = 0; i < 9; i++)
                {
                    if (resource.getResourceType().getAttribute((ResourceAttribute)i) > 0)
                    {
                        mAttributeResources[i].Remove(resource);
                    }
                }
                mCategoryResources[(int)resource.getResourceType().getSubCategory()].Remove(resource);
            }
        }

        /// <summary>
        /// Rules are cached by the being's AI rule id. On a miss, a list named after the being's
        /// class is created, filled by that being's createAiRules and stored, so later beings with
        /// the same id share it even if their class differs.
        /// </summary>
        public AiRuleList getAiRules(Being being)
        {
            AiRuleList rules;
            if (!mAiRuleLists.TryGetValue(being.getAiRuleId(), out rules))
            {
                rules = new AiRuleList(being.GetType().Name);
                being.createAiRules(rules);
                mAiRuleLists.Add(being.getAiRuleId(), rules);
            }
            return rules;
        }

        /// <summary>
        /// Linear scan of the master list by id; it returns null when nothing matches. Entities
        /// pending destruction can still be found until the drain.
        /// </summary>
        public Entity findById(int id)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                if (mEntities[i].getId() == id)
                {
                    return mEntities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive substring match against each entity's type id, or its name when the
        /// name is not null. The search string is lowercased once before the loop. An empty string
        /// matches every entity.
        /// </summary>
        public List<Entity> findAllByPartialString(string str)
        {
            List<Entity> matches = new List<Entity>();
            str = str.ToLower();

            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                Entity entity = mEntities[i];

                string entityName = entity.getName();
                if (entity.getEntityType().getId().ToLower().Contains(str) ||
                    (entityName != null && entity.getName().ToLower().Contains(str)))
                {
                    matches.Add(mEntities[i]);
                }
            }
            return matches;
        }

        /// <summary>
        /// Returns other entities of the same entity type within radius that isSimilar accepts,
        /// sorted by distance from the given entity. The search skips the entity itself and uses
        /// squared distances. Every entry in the type list must be a PhysicalEntity, because each
        /// is cast directly.
        /// </summary>
        public List<PhysicalEntity> findSameNearbyEntitities(PhysicalEntity entity, float radius)
        {
            List<PhysicalEntity> results = new List<PhysicalEntity>();
            List<Entity> entitiesToSearch = getTypeEntities(entity.getEntityType());
            if (entitiesToSearch != null)
            {
                int entityToSearchCount = entitiesToSearch.Count;
                float sqrRadius = radius * radius;
                for (int i = 0; i < entityToSearchCount; i++)
                {
                    PhysicalEntity entityToSearch = (PhysicalEntity)entitiesToSearch[i];
                    if (entity != entityToSearch)
                    {
                        float sqrDistance = (entity.getPosition() - entityToSearch.getPosition()).sqrMagnitude;
                        if (sqrDistance < sqrRadius && entity.isSimilar(entityToSearch))
                        {
                            results.Add(entityToSearch);
                        }
                    }
                }
            }

            // Sort by distance
            EntityComparer comparer = new EntityComparer(entity.getPosition());
            results.Sort(comparer.distance);

            return results;
        }

        /// <summary>
        /// Picks a random index over the whole master list. The result is null when the chosen
        /// entity is not a PhysicalEntity.
        /// </summary>
        public PhysicalEntity getRandomPhysicalEntity()
        {
            int index = Singleton<RandomGenerator>.Instance.range(0, mEntities.Count);
            return mEntities[index] as PhysicalEntity;
        }

        /// <summary>
        /// Group objects are named after the class with an "s" added, e.g. Plant gives "Plants",
        /// and are parented under the root "Entities" object. Subclasses get their own group,
        /// because the key is the runtime type.
        /// </summary>
        public GameObject getParentObject(Entity entity)
        {
            GameObject parentObject;
            if (!mParentObjects.TryGetValue(entity.GetType(), out parentObject))
            {
                //Create a new parent object
                parentObject = new GameObject();
                parentObject.name = entity.GetType().Name + "s";
                parentObject.transform.parent = mParentObject.transform;
                mParentObjects.Add(entity.GetType(), parentObject);
            }
            return parentObject;
        }

        public NavigationGraph getNavigationGraph()
        {
            return mNavigationGraph;
        }

        public MissileManager getMissileManager()
        {
            return mMissileManager;
        }

        /// <summary>
        /// Forwards a time scale change to every entity in the master list.
        /// </summary>
        public void onTimeScaleChanged(float timeScale)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                mEntities[i].onTimeScaleChanged(timeScale);
            }
        }

        /// <summary>
        /// Linear membership test on the master list; it stays true for queued entities until the
        /// fixedUpdate drain.
        /// </summary>
        public bool contains(Entity entity)
        {
            return mEntities.Contains(entity);
        }

        /// <summary>
        /// Placement check for structures on water. It tests plants, navigation nodes, trees,
        /// doors, a shallow-water node under the object and a water node linked to it. On success
        /// it may set rotation so the structure faces along the nearest bank's normal. It does not
        /// apply the world-margin, floor-height or exclusion checks of isValidBuildableLocation.
        /// </summary>
        public bool isValidWaterBuildableLocation(BuildableType buildableType, GameObject structureObject, List<int> blockedIndices, ref float rotation)
        {
            // Uses the unflipped cell bounds.
            Bounds bounds = Structure.getCellBounds(structureObject, (StructureType)buildableType, false);
            Bounds grownBounds = bounds;
            // Adding 0.5 to every extent grows the box by 1 in each dimension. Example: extents
            // (2,1,3) become (2.5,1.5,3.5) for the plant test.
            grownBounds.extents += Constants.Vector3One * 0.5f;
            //Test plant intersection
            if (intersectsPlant(grownBounds))
            {
                return false;
            }
            // The node test uses the ungrown bounds.
            if (intersectsBlockedAiNodes(bounds))
            {
                return false;
            }

            // bounds itself is now grown by a full unit of extent, 2 in size, for the tree test.
            // The node test above already ran on the original size.
            bounds.extents += Constants.Vector3One;
            if (TerrainManager.CurrentInstance.treeIntersection(bounds))
            {
                return false;
            }

            if (intersectsDoors(structureObject, blockedIndices))
            {
                return false;
            }

            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            NavigationNode pierNode = navigationGraph.getNode(structureObject.transform.position);
            // The node under the object's position must be active and flagged as shallow water.
            if (!pierNode.isActive() || !pierNode.hasAnyFlag(NodeFlags.ShallowWater))
            {
                return false;
            }

            NavigationNode waterNode = null;
            // Looks for the first link of that node flagged as water. The same test as
            // hasFlaggedLink, written inline.
            NavigationNode[] links = pierNode.getLinks();
            for (int i = 0; i < links.Length; i++)
            {
                if (links[i].hasAnyFlag(NodeFlags.Water))
                {
                    waterNode = links[i];
                    break;
                }
            }
            if (waterNode == null)
            {
                return false;
            }

            BankRef waterBankRef = BankManager.CurrentInstance.findNearest(structureObject.transform.position);
            if (waterBankRef != null)
            {
                // rotation receives only the yaw, in degrees, of a look along the bank normal. If
                // no bank is found, rotation keeps the caller's value and the method still returns
                // true.
                Vector3 normal = waterBankRef.getBank().getNormal(structureObject.transform.position);
                rotation = Quaternion.LookRotation(normal, Constants.Vector3Up).eulerAngles.y;
            }

            return true;
        }

        /// <summary>
        /// True when any link of the node has one of the given flags.
        /// </summary>
        private bool hasFlaggedLink(NavigationNode node, NodeFlags flag)
        {
            NavigationNode[] links = node.getLinks();
            for (int i = 0; i < links.Length; i++)
            {
                if (links[i].hasAnyFlag(flag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the flip state from the placed object and forwards it to the full check.
        /// </summary>
        public bool isValidBuildableLocation(BuildableType buildableType, GameObject structureObject, List<int> blockedIndices)
        {
            return isValidBuildableLocation(buildableType, structureObject, Structure.isFlipped(structureObject), blockedIndices);
        }

        /// <summary>
        /// Runs the placement tests in order and returns false at the first failure: world margin,
        /// floor height, walls, plants, navigation nodes, trees, exclusion distance, this object's
        /// doors, then other structures' doors. Non-structure buildables are tested as a 1×1×1 box
        /// at the object position.
        /// </summary>
        public bool isValidBuildableLocation(BuildableType buildableType, GameObject structureObject, bool flipped, List<int> blockedIndices)
        {
            Bounds bounds = new Bounds(structureObject.transform.position, Constants.Vector3One);
            StructureType structureType = buildableType as StructureType;
            if (structureType != null)
            {
                bounds = Structure.getCellBounds(structureObject, structureType, flipped);
            }

            float waterHeight = TerrainManager.CurrentInstance.getWaterHeight();

            //Check world bounds
            Vector3 center = bounds.center;
            // Rejects footprints whose center is within 20 units of the terrain edge on x or z.
            // Example: with terrain 1024 wide, center x must lie from 20 to 1004 inclusive.
            const float kWorldBoundsMargin = 20;
            Vector3 worldSize = TerrainManager.CurrentInstance.getTerrainSize();
            if (center.x < kWorldBoundsMargin || center.z < kWorldBoundsMargin ||
                center.x > worldSize.x - kWorldBoundsMargin || center.z > worldSize.z - kWorldBoundsMargin)
            {
                return false;
            }

            //Floor test
            Vector3 fl = GameUtil.floorPosition(center + bounds.extents);
            Vector3 bl = GameUtil.floorPosition(center - bounds.extents);
            Vector3 fr = GameUtil.floorPosition(center + new Vector3(bounds.extents.x, 0, -bounds.extents.z));
            Vector3 bk = GameUtil.floorPosition(center + new Vector3(-bounds.extents.x, 0, bounds.extents.z));

            // The floor is sampled at the four horizontal corners of the footprint, and the lowest
            // and highest heights are kept.
            float min = Mathf.Min(Mathf.Min(fl.y, bl.y), Mathf.Min(fr.y, bk.y));
            float max = Mathf.Max(Mathf.Max(fl.y, bl.y), Mathf.Max(fr.y, bk.y));

            // Every corner must be at least 0.5 above the water line. Example: with water at 9.5,
            // a lowest corner of 10.2 passes and 9.9 fails.
            if (min < waterHeight + 0.5f)
            {
                return false;
            }
            // The floor heights may differ by at most 1.5. Example: corners at 10.2, 10.8, 11.5
            // and 11.0 give a spread of 1.3, which passes.
            if (max - min > 1.5f)
            {
                return false;
            }
            // Gates are exempt from the wall test so they can be placed in a wall line.
            if (!buildableType.hasAnyFlag(EntityFlags.Gate) && intersectsWall(bounds))
            {
                return false;
            }

            //Check plant intersection
            Bounds grownBounds = bounds;
            // Plants need half a unit of clearance on every side.
            grownBounds.extents += Constants.Vector3One * 0.5f;
            if (intersectsPlant(grownBounds))
            {
                return false;
            }
            if (intersectsBlockedAiNodes(bounds))
            {
                return false;
            }


            // Trees need a full unit of clearance on every side, checked through the terrain.
            Bounds treeBounds = bounds;
            treeBounds.extents += Constants.Vector3One;
            if (TerrainManager.CurrentInstance.treeIntersection(treeBounds))
            {
                return false;
            }

            //Area of exclusion - Can't be placed very close to similar structures
            EntityFlags exclusionFlags = buildableType.getExclusionFlags();
            // Types with no exclusion flags skip this test.
            if (exclusionFlags != EntityFlags.None)
            {
                Vector3 position = structureObject.transform.position;
                // Only the single nearest structure with any of the exclusion flags is compared,
                // against the buildable's exclusion distance, measured from the object position
                // rather than the bounds center.
                Structure nearestStructure = findNearestStructure(position, exclusionFlags);
                if (nearestStructure != null)
                {
                    if (Vector3.Distance(nearestStructure.getPosition(), position) < buildableType.getExclusionDistance())
                    {
                        return false;
                    }
                }
            }

            // Blocked door indices of the structure being placed are appended to blockedIndices
            // for the caller.
            if (intersectsDoors(structureObject, blockedIndices))
            {
                return false;
            }

            // The new footprint must not cover the spot in front of an existing structure's door.
            if (intersectsOtherDoors(bounds))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each "DoorAnchor" on the object, checks the nearest navigation node 2 units ahead of
        /// the anchor. A door is blocked when that node is inactive or belongs to a structure. All
        /// doors are checked, so blockedIndices collects every blocked index. The list is only
        /// appended to, never cleared, and is not touched when the object has no anchors.
        /// </summary>
        public bool intersectsDoors(GameObject structureObject, List<int> blockedIndices)
        {
            bool blocked = false;
            GameObject[] doorAnchors = Util.getObjectsWithTextTag(structureObject, "DoorAnchor");
            if (doorAnchors != null)
            {
                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                for (int i = 0; i < doorAnchors.Length; i++)
                {
                    GameObject doorLocator = doorAnchors[i];
                    NavigationNode doorNode = navigationGraph.findNearestAnyNode(doorLocator.transform.position + doorLocator.transform.forward * 2);
                    if (!doorNode.isActive() || doorNode.hasAnyFlag(NodeFlags.Structure))
                    {
                        blockedIndices.Add(i);
                        blocked = true;
                    }
                }
            }
            return blocked;
        }

        /// <summary>
        /// True when, for any existing structure, the nearest node 2 units in front of one of its
        /// doors falls inside bounds. Structures with no renderer object or no anchors are skipped.
        /// </summary>
        public bool intersectsOtherDoors(Bounds bounds)
        {
            List<Entity> structures = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure otherStructure = (Structure)structures[i];
                    // Anchors come from model 0 of the structure's type. They are moved into world
                    // space through the structure's renderer transform, using TransformPoint for
                    // the anchor position and TransformDirection for its forward.
                    GameObject[] doorAnchors = Util.getObjectsWithTextTag(otherStructure.getStructureType().getModel(0), "DoorAnchor");
                    GameObject otherStructureRender = otherStructure.getRendererObject();
                    if (otherStructureRender != null && doorAnchors != null)
                    {
                        NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                        for (int j = 0; j < doorAnchors.Length; j++)
                        {
                            GameObject doorLocator = doorAnchors[j];
                            Vector3 doorPosition = otherStructureRender.transform.TransformPoint(doorLocator.transform.position);
                            Vector3 doorDirection = otherStructureRender.transform.TransformDirection(doorLocator.transform.forward);

                            NavigationNode doorNode = navigationGraph.findNearestAnyNode(doorPosition + doorDirection * 2);
                            Vector3 nodePosition = doorNode.getPosition();
                            // The node's height is replaced with the bounds center height, so only
                            // the horizontal position decides containment.
                            nodePosition.y = bounds.center.y;
                            if (bounds.Contains(nodePosition))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests every nav cell touched by the bounds. The corners are pulled in by 0.1, so cells
        /// the bounds only graze at their edge are left out. Cells outside the graph have no node
        /// and count as blocked.
        /// </summary>
        public bool intersectsBlockedAiNodes(Bounds bounds)
        {
            // Example: center (10,0,10) with extents (1,1,1) gives corners (9.1,-0.9,9.1) and
            // (10.9,0.9,10.9). The cell ranges between their node indices are walked inclusively.
            Vector3 start = bounds.center - bounds.extents + Vector3.one * 0.1f;
            Vector2i startIndex = mNavigationGraph.getNodeIndex(start);

            Vector3 end = bounds.center + bounds.extents - Vector3.one * 0.1f;
            Vector2i endIndex = mNavigationGraph.getNodeIndex(end);

            for (int x = startIndex.x; x <= endIndex.x; x++)
            {
                for (int y = startIndex.y; y <= endIndex.y; y++)
                {
                    NavigationNode node = mNavigationGraph.getNode(x, y);
                    if (node == null || !node.isActive() || node.hasAnyFlag(NodeFlags.Structure))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the same inclusive cell range as intersectsBlockedAiNodes and moves each node's
        /// position onto the floor below it. Every cell in range must hold a node, because the node
        /// is used without a null check.
        /// </summary>
        public void snapNodesToTerrain(Bounds bounds)
        {
            Vector3 start = bounds.center - bounds.extents + Vector3.one * 0.1f;
            Vector2i startIndex = mNavigationGraph.getNodeIndex(start);

            Vector3 end = bounds.center + bounds.extents - Vector3.one * 0.1f;
            Vector2i endIndex = mNavigationGraph.getNodeIndex(end);

            for (int x = startIndex.x; x <= endIndex.x; x++)
            {
                for (int y = startIndex.y; y <= endIndex.y; y++)
                {
                    NavigationNode node = mNavigationGraph.getNode(x, y);
                    node.setPosition(GameUtil.floorPosition(node.getPosition()));
                }
            }
        }

        /// <summary>
        /// A plant spot needs floor at least 0.5 above water and a slope of at most 20 degrees. It
        /// must also be clear of blocked nodes, of existing plants within a cube of the given size,
        /// and of trees within that cube grown by 2. Example: a floor normal tilted 25 degrees
        /// fails.
        /// </summary>
        public bool isValidPlantLocation(Vector3 position, float size)
        {
            float waterHeight = TerrainManager.CurrentInstance.getWaterHeight();
            Vector3 normal;
            float floor = GameUtil.floorPosition(position, out normal).y;

            if (floor < waterHeight + 0.5f)
            {
                return false;
            }
            if (Vector3.Angle(normal, Constants.Vector3Up) > 20f)
            {
                return false;
            }

            //Check structure intersection, node status and plant overlap with some extra margin
            Bounds bounds = new Bounds(position, Constants.Vector3One * size);
            // The tree test uses a box 2 larger in each dimension, which is one unit of clearance
            // on each side.
            Bounds grownBounds = new Bounds(bounds.center, bounds.size + Constants.Vector3One * 2);
            if (intersectsBlockedAiNodes(bounds) || intersectsPlant(bounds) ||
                TerrainManager.CurrentInstance.treeIntersection(grownBounds))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A wall segment spot allows up to 30 degrees of slope and floor at or above the water
        /// line, with no 0.5 margin. It is tested as a 1×1×1 box for nodes, plants, walls and other
        /// doors, and a 3×3×3 box for trees.
        /// </summary>
        public bool isValidWallLocation(Vector3 position)
        {
            float waterHeight = TerrainManager.CurrentInstance.getWaterHeight();
            Vector3 normal;
            float floor = GameUtil.floorPosition(position, out normal).y;
            if (Vector3.Angle(normal, Constants.Vector3Up) > 30f)
            {
                return false;
            }
            if (floor < waterHeight)
            {
                return false;
            }

            Bounds bounds = new Bounds(position, Constants.Vector3One);
            Bounds grownBounds = new Bounds(bounds.center, bounds.size + Constants.Vector3One * 2);
            if (intersectsBlockedAiNodes(bounds) || intersectsPlant(bounds) || intersectsWall(bounds) ||
                TerrainManager.CurrentInstance.treeIntersection(grownBounds) || intersectsOtherDoors(bounds))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects a spot within 1 unit of any structure flagged Mine. Otherwise it looks for a
        /// minable deposit whose resource type matches what the structure produces and that lies
        /// within 1 unit. On success it snaps the object to the deposit's position and rotation and
        /// writes variant and deposit. On failure both refs are left unchanged.
        /// </summary>
        public bool isValidMineLocation(StructureType structureType, GameObject structureObject, ref int variant, ref GameObject deposit)
        {
            List<Entity> mineStructures = getTypeEntities<Structure>();
            for (int i = 0; i < mineStructures.Count; i++)
            {
                Structure mine = (Structure)mineStructures[i];
                if (mine.hasAnyFlag(EntityFlags.Mine))
                {
                    // Mines are found by scanning every structure for the Mine flag. The structure
                    // list is used without a null check.
                    if ((mine.getPosition() - (structureObject.transform.position)).magnitude < 1)
                    {
                        return false;
                    }
                }
            }

            MinableRef minable = TerrainManager.CurrentInstance.findMinable(structureObject.transform.position);
            if (minable != null)
            {
                Minable rock = minable.getMinable();
                if (rock != null)
                {
                    if (rock.isDeposit() && rock.getResourceType() == structureType.getProducedResource().getResourceType())
                    {
                        // A squared distance below 1 is the same as a distance below 1.
                        if ((rock.getPosition() - structureObject.transform.position).sqrMagnitude < 1)
                        {
                            structureObject.transform.position = rock.getPosition();
                            structureObject.transform.rotation = rock.getRotation();
                            variant = minable.getMinable().getVariantIndex();
                            deposit = minable.getMinable().getGameObject();
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the given position height directly, not the floor height, and allows it to sit up
        /// to 1 unit below water. The work area type's own rule runs next, then node and plant
        /// tests on a box of WorkArea.BoundsSize.
        /// </summary>
        public bool isValidWorkAreaLocation(WorkAreaType workAreaType, Vector3 position, float radius)
        {
            float waterHeight = TerrainManager.CurrentInstance.getWaterHeight();
            if (position.y < waterHeight - 1)
            {
                return false;
            }

            if (!workAreaType.isValidLocation(position, radius))
            {
                return false;
            }

            Bounds bounds = new Bounds(position, WorkArea.BoundsSize);
            if (intersectsBlockedAiNodes(bounds) || intersectsPlant(bounds))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any plant's cell bounds overlap the box. It is false when no Plant list exists
        /// yet.
        /// </summary>
        private bool intersectsPlant(Bounds bounds)
        {
            List<Entity> plants = getTypeEntities<Plant>();
            if (plants != null)
            {
                for (int i = 0; i < plants.Count; i++)
                {
                    Plant plant = (Plant)plants[i];
                    if (plant.getCellBounds().Intersects(bounds))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the position point of any wall-flagged structure lies inside the box. Walls
        /// whose point is outside do not count, even if their geometry would overlap.
        /// </summary>
        private bool intersectsWall(Bounds bounds)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure plant = structures[i] as Structure;
                    if (plant != null)
                    {
                        if (plant.hasAnyFlag(EntityFlags.Wall))
                        {
                            if (bounds.Contains(plant.getPosition()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan of every entity, including those pending destruction, comparing entity types
        /// by reference.
        /// </summary>
        public bool anyOfEntityType(EntityType entityType)
        {
            int entityCount = mEntities.Count;
            for (int i = 0; i < entityCount; i++)
            {
                if (mEntities[i].getEntityType() == entityType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every requirement type must have at least one entity of that type, in any team and in
        /// any state. A type with no requirements always passes.
        /// </summary>
        public bool areRequirementsMet(EntityType entityType)
        {
            int requirementCount = entityType.getRequirementCount();
            if (requirementCount > 0)
            {
                for (int i = 0; i < requirementCount; i++)
                {
                    if (!anyOfEntityType(entityType.getRequirement(i)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the lowest-scoring candidate that the task accepts, sets the task on it and
        /// removes it from candidates. This lets the caller reuse the list across several tasks
        /// without assigning one human twice. Leaves everything unchanged when nobody qualifies.
        /// </summary>
        public void assignTask(Task task, TaskAvailability[] availableTools, List<Human> candidates)
        {
            float minScore = float.MaxValue;
            Human minHuman = null;
            Vector3 targetPosition = task.getPosition();
            bool needsTransport = task.canFinalizeWithTransport();
            TaskAvailability taskAvailability = TaskAvailability.Unknown;
            ResourceAttribute requiredTool = task.getAttribute();
            EntityAmounts requiredMaterials = task.getRequiredMaterials();
            ResourceType priorityResource = task.getPriorityResource();
            for (int i = 0, count = candidates.Count; i < count; i++)
            {
                Human human = candidates[i];
                // taskAvailability is shared by reference across all canAssign calls in this loop.
                if (task.canAssign(human, requiredMaterials, availableTools, ref taskAvailability, false))
                {
                    // The score starts at the distance to the task; lower is better. Example: 40
                    // units away, adult, idle, efficiency at least 1, tool attribute 1 for the
                    // needed tool, transport state matching: 40 - 25 - 50 - 50 - 100 - 50 = -235.
                    float score = Vector3.Distance(human.getPosition(), targetPosition);
                    if (human.getAge() == Age.Adult)
                    {
                        score -= 25;
                    }
                    if (human.isIdle())
                    {
                        score -= 50;
                    }
                    if (human.getEfficiencyRatio() >= 1f)
                    {
                        score -= 50;
                    }
                    // ResourceAttribute.Count means the task needs no tool, so no tool bonus
                    // applies.
                    if (requiredTool != ResourceAttribute.Count)
                    {
                        score -= human.getToolsAttribute(requiredTool) * 100;
                    }
                    if (priorityResource != null && human.containsAny(priorityResource))
                    {
                        score -= 50;
                    }
                    bool transportAssigned = human.getCurrentTransport() != null;
                    // The bonus applies when the human has a transport and the task can finalize
                    // with one, or when neither holds.
                    if (transportAssigned == needsTransport)
                    {
                        score -= 50; //Perform basic transport tasks with humans that don't use a transport for global tasks
                    }

                    if (score < minScore)
                    {
                        minScore = score;
                        minHuman = human;
                    }
                }
            }

            if (minHuman != null)
            {
                minHuman.setTask(task);
                candidates.Remove(minHuman);
            }
        }

        /// <summary>
        /// Counts every human on the player team, dead or alive. getAliveResidentCount counts only
        /// the living.
        /// </summary>
        public int getResidentCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                return humans.Count;
            }
            return 0;
        }

        public int getPlantCount()
        {
            List<Entity> plants = getTeamEntities(Team.Player).getTypeEntities<Plant>();
            if (plants != null)
            {
                return plants.Count;
            }
            return 0;
        }

        public int getAliveResidentCount()
        {
            return getAliveHumanCount(Team.Player);
        }

        /// <summary>
        /// Counts pregnancies as occupying capacity. Example: 8 living residents plus 1 pregnancy
        /// against a capacity of 10 gives 9 &lt; 10, so there is room; a second pregnancy would
        /// fill it.
        /// </summary>
        public bool hasResidentCapacity()
        {
            return getAliveResidentCount() + getPregnantHumanCount() < getHumanCapacity();
        }

        /// <summary>
        /// Counts living humans of the given team; it returns 0 when the team has no human list
        /// yet.
        /// </summary>
        public int getAliveHumanCount(Team team)
        {
            List<Human> humans = getTeamEntities(team).getHumans();
            if (humans != null)
            {
                int entityCount = humans.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (humans[i].isAlive())
                    {
                        count++;
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts player humans of the exact age and gender, with no alive check.
        /// </summary>
        public int getResidentCount(Gender gender, Age age)
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int entityCount = humans.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (humans[i].getAge() == age && humans[i].getGender() == gender)
                    {
                        count++;
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts living player humans whose age is Adult or later in the Age order.
        /// </summary>
        public int getAliveAdultResidentCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int entityCount = humans.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (humans[i].getAge() >= Age.Adult)
                    {
                        if (humans[i].isAlive())
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts living humans of the hostile team whose age is Adult or later.
        /// </summary>
        public int getAliveRaiderCount()
        {
            List<Human> raiders = getTeamEntities(Team.Hostile).getHumans();
            if (raiders != null)
            {
                int entityCount = raiders.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (raiders[i].getAge() >= Age.Adult)
                    {
                        if (raiders[i].isAlive())
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts player humans that report pregnancy, without checking whether they are alive.
        /// </summary>
        public int getPregnantHumanCount()
        {
            List<Human> humans = getTeamEntities(Team.Player).getHumans();
            if (humans != null)
            {
                int entityCount = humans.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (humans[i].isPregnant())
                    {
                        count++;
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts resources carrying the attribute whose type value equals amount exactly, not at
        /// least amount.
        /// </summary>
        public int getResourceCount(ResourceAttribute attribute, int amount)
        {
            List<Resource> resources = getAttributeResources(attribute);
            int count = 0;
            if (resources != null)
            {
                int resourcesCount = resources.Count;
                for (int i = 0; i < resourcesCount; i++)
                {
                    if (resources[i].getResourceType().getAttribute(attribute) == amount)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts living animals on the player team.
        /// </summary>
        public int getResidentAnimalCount()
        {
            List<Animal> animals = getTeamEntities(Team.Player).getAnimals();
            int count = 0;
            if (animals != null)
            {
                int animalCount = animals.Count;
                for (int i = 0; i < animalCount; i++)
                {
                    if (animals[i].isAlive())
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts living player animals whose type requires shelter and that have no attachments.
        /// </summary>
        public int getShelteringAnimalCount()
        {
            List<Animal> animals = getTeamEntities(Team.Player).getAnimals();
            int count = 0;
            if (animals != null)
            {
                int animalCount = animals.Count;
                for (int i = 0; i < animalCount; i++)
                {
                    Animal animal = animals[i];
                    if (animal.isAlive())
                    {
                        if (animal.getAnimalType().requiresShelter())
                        {
                            if (animal.getAttachmentCount() == 0)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
            return count;
        }

        public int getEntityCount()
        {
            return mEntities.Count;
        }

        /// <summary>
        /// A tech counts as unlocked when at least one entity of that TechType exists. A null tech
        /// throws instead of returning false.
        /// </summary>
        public bool isTechUnlocked(TechType techType)
        {
            if (techType == null)
            {
                throw new Exception("Tech can not be null");
            }
            return getEntityCount(techType) > 0;
        }

        /// <summary>
        /// Resolves the tech by id and applies the same existence rule.
        /// </summary>
        public bool isTechUnlocked(string techId)
        {
            return getEntityCount(TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(techId)) > 0;
        }

        /// <summary>
        /// Counts entities of the type across all teams, including those pending destruction.
        /// </summary>
        public int getEntityCount(EntityType entityType)
        {
            List<Entity> entities = getTypeEntities(entityType);
            if (entities != null)
            {
                return entities.Count;
            }
            return 0;
        }

        /// <summary>
        /// The type list is filtered again by exact being type, so only beings whose type equals
        /// beingType are counted, and only if alive.
        /// </summary>
        public int getAliveBeingCount(Team team, BeingType beingType)
        {
            int count = 0;
            List<Entity> beings = getTeamEntities(team).getTypeEntities(beingType);
            if (beings != null)
            {
                int beingsCount = beings.Count;
                for (int i = 0; i < beingsCount; i++)
                {
                    Being being = (Being)beings[i];
                    if (being.isAlive())
                    {
                        if (being.getBeingType() == beingType)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Same as the two-argument count, further narrowed to an exact gender and age.
        /// </summary>
        public int getAliveBeingCount(Team team, BeingType beingType, Gender gender, Age age)
        {
            int count = 0;
            List<Entity> beings = getTeamEntities(team).getTypeEntities(beingType);
            if (beings != null)
            {
                int beingsCount = beings.Count;
                for (int i = 0; i < beingsCount; i++)
                {
                    Being being = (Being)beings[i];
                    if (being.isAlive())
                    {
                        if (being.getBeingType() == beingType && being.getGender() == gender && being.getAge() == age)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Same as the two-argument count, further narrowed to an exact gender.
        /// </summary>
        public int getAliveBeingCount(Team team, BeingType beingType, Gender gender)
        {
            int count = 0;
            List<Entity> beings = getTeamEntities(team).getTypeEntities(beingType);
            if (beings != null)
            {
                int beingsCount = beings.Count;
                for (int i = 0; i < beingsCount; i++)
                {
                    Being being = (Being)beings[i];
                    if (being.isAlive())
                    {
                        if (being.getBeingType() == beingType && being.getGender() == gender)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts living animals of the given type across all teams.
        /// </summary>
        public int getAliveEntityCount(AnimalType animalType)
        {
            int count = 0;
            List<Animal> entities = mAllEntities.getAnimals();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    Animal entity = entities[i];
                    if (entity.isAlive())
                    {
                        if (entity.getAnimalType() == animalType)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts dead animals of the given type across all teams, using isDead rather than the
        /// negation of isAlive.
        /// </summary>
        public int getDeadAnimalCount(AnimalType animalType)
        {
            int count = 0;
            List<Animal> entities = mAllEntities.getAnimals();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    Animal entity = entities[i];
                    if (entity.isDead())
                    {
                        if (entity.getAnimalType() == animalType)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts regular structures, across all teams, that run the recipe as continuous
        /// production.
        /// </summary>
        public int getContinuousRecipeCount(Recipe recipe)
        {
            List<Entity> entities = mAllEntities.getRegularStructures();
            int count = 0;
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    Structure structure = (Structure)entities[i];
                    if (structure.isProductionContinuous(recipe))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts the team's entities of the buildable type that report being built; every one must
        /// be a Buildable, because each is cast directly.
        /// </summary>
        public int getBuiltEntityCount(Team team, BuildableType buildableType)
        {
            int count = 0;
            List<Entity> buildables = getTeamEntities(team).getTypeEntities(buildableType);
            if (buildables != null)
            {
                for (int i = 0; i < buildables.Count; i++)
                {
                    Buildable buildable = (Buildable)buildables[i];
                    if (buildable.isBuilt())
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts the team's entities of the type, whatever their state.
        /// </summary>
        public int getEntityCount(EntityType entityType, Team team)
        {
            List<Entity> entities = getTeamEntities(team).getTypeEntities(entityType);
            if (entities != null)
            {
                return entities.Count;
            }
            return 0;
        }

        /// <summary>
        /// Counts indexed resources of the subcategory; a list that was never created counts as
        /// zero.
        /// </summary>
        public int getSubCategoryCount(SubCategory category)
        {
            List<Resource> resources = mCategoryResources[(int)category];
            if (resources != null)
            {
                return resources.Count;
            }
            return 0;
        }

        /// <summary>
        /// Counts entities of class T across all teams.
        /// </summary>
        public int getEntityCount<T>() where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                return entities.Count;
            }
            return 0;
        }

        /// <summary>
        /// Counts entities of class T within one team.
        /// </summary>
        public int getEntityCount<T>(Team team) where T : Entity
        {
            List<Entity> entities = getTeamEntities(team).getTypeEntities<T>();
            if (entities != null)
            {
                return entities.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns the live master list itself, not a copy. Changes made through it bypass the
        /// indexes.
        /// </summary>
        public List<Entity> getEntities()
        {
            return mEntities;
        }

        /// <summary>
        /// Returns the player team's human list, which may be null before any player human exists.
        /// </summary>
        public List<Human> getPlayerHumans()
        {
            return getTeamEntities(Team.Player).getHumans();
        }

        /// <summary>
        /// All-team index lookups. Each may return null when no entity of that type has been
        /// indexed, so callers check before use.
        /// </summary>
        public List<Entity> getTypeEntities<T>() where T : Entity
        {
            return mAllEntities.getTypeEntities<T>();
        }

        public List<Entity> getTypeEntities(Type type)
        {
            return mAllEntities.getTypeEntities(type);
        }

        public List<Entity> getTypeEntities(EntityType entityType)
        {
            return mAllEntities.getTypeEntities(entityType);
        }

        /// <summary>
        /// Builds a new list on each call by concatenating the team's entities for every entity
        /// type carrying any of the flags.
        /// </summary>
        public List<Entity> getFlaggedEntities(Team team, EntityFlags entityFlags)
        {
            //Gather all the EntityTypes with the given flags
            List<Entity> entities = new List<Entity>();

            List<EntityType> flaggedEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(entityFlags);
            int flaggedTypesCount = flaggedEntityTypes.Count;
            for (int i = 0; i < flaggedTypesCount; i++)
            {
                List<Entity> typeEntities = getTypeEntities(team, flaggedEntityTypes[i]);
                if (typeEntities != null)
                {
                    entities.AddRange(typeEntities);
                }
            }
            return entities;
        }

        /// <summary>
        /// Team-scoped lookup by entity type; it may return null.
        /// </summary>
        public List<Entity> getTypeEntities(Team team, EntityType entityType)
        {
            return getTeamEntities(team).getTypeEntities(entityType);
        }

        /// <summary>
        /// Team-scoped lookup by class; it may return null.
        /// </summary>
        public List<Entity> getTypeEntities<T>(Team team) where T : Entity
        {
            return getTeamEntities(team).getTypeEntities<T>();
        }

        /// <summary>
        /// Returns the live attribute list, or null before any resource has been indexed.
        /// </summary>
        public List<Resource> getAttributeResources(ResourceAttribute attribute)
        {
            return mAttributeResources[(int)attribute];
        }

        /// <summary>
        /// Counts entities of class T that carry any of the flags.
        /// </summary>
        public int countEntitiesWithFlags<T>(EntityFlags flags) where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                int count = 0;
                for (int i = 0; i < entityCount; i++)
                {
                    if (entities[i].hasAnyFlag(flags))
                    {
                        count++;
                    }
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Counts plants whose plant type uses the given tree prototype index.
        /// </summary>
        public int countPlantsWithTreeIndex(int treePrototypeIndex)
        {
            List<Entity> plants = getTypeEntities<Plant>();
            int count = 0;
            if (plants != null)
            {
                int plantCount = plants.Count;
                for (int i = 0; i < plantCount; i++)
                {
                    Plant plant = (Plant)plants[i];
                    if (plant.getPlantType().getTreePrototypeIndex() == treePrototypeIndex)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Uses the entity both as the spawn origin and as the container that generated resources
        /// are offered to.
        /// </summary>
        public void generateEntities(EntityAmounts resources, PhysicalEntity entity, GenerationFlags generationFlags = GenerationFlags.None)
        {
            generateEntities(resources, entity.getPosition(), entity, generationFlags);
        }

        /// <summary>
        /// Spawns at a position with no container, so generated resources stay on the ground.
        /// </summary>
        public void generateEntities(EntityAmounts resources, Vector3 position, GenerationFlags generationFlags = GenerationFlags.None)
        {
            generateEntities(resources, position, null, generationFlags);
        }

        /// <summary>
        /// Spawns each entry amount times. Resources go through generateResource. Animals are
        /// created on the floor, with the adult and female generation flags applied, and are
        /// reported to KnowledgeManager when on the player team before onSpawn. Techs are unlocked
        /// without knowledge points. Any other type throws.
        /// </summary>
        public void generateEntities(EntityAmounts entities, Vector3 position, PhysicalEntity containerEntity, GenerationFlags generationFlags = GenerationFlags.None)
        {
            int count = entities.getEntryCount();
            Transport modifiedTransport = null;
            for (int i = 0; i < count; i++)
            {
                int amount = entities.getEntry(i).getAmount();

                for (int j = 0; j < amount; j++)
                {
                    // These parameters, with their own random offset, are used only for animals.
                    // Resources get a separately jittered position below.
                    EntityParameters parameters = new EntityParameters(position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1f), default(Quaternion), Age.Count, Gender.Count, null);
                    EntityType entityType = entities.getEntry(i).getEntityType();
                    if (entityType is ResourceType)
                    {
                        // Any transport that received items is remembered through the ref so it is
                        // refreshed once after the loop.
                        generateResource((ResourceType)entityType, position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1f), containerEntity, ref modifiedTransport);
                    }
                    else if (entityType is AnimalType)
                    {
                        if ((generationFlags & GenerationFlags.AdultAnimals) != 0)
                        {
                            parameters.setAge(Age.Adult);
                        }
                        if ((generationFlags & GenerationFlags.FemaleAnimals) != 0)
                        {
                            parameters.setGender(Gender.Female);
                        }
                        var entity = createEntityOnFloor<Animal>(entityType.getId(), parameters);
                        if (entity.getTeam() == Team.Player)
                        {
                            TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResidentAnimal(entity);
                        }
                        entity.onSpawn();
                    }
                    else if (entityType is TechType)
                    {
                        // The unlock call is made once per unit of amount.
                        TransientSingleton<KnowledgeManager>.CurrentInstance.unlockTech((TechType)entityType, UnlockTechFlags.NoKnowledgePoints);
                    }
                    else
                    {
                        throw new Exception("Invalid product type: " + entityType.getName());
                    }
                }
            }
            // Transport props are refreshed once at the end rather than per stored item.
            if (modifiedTransport != null)
            {
                modifiedTransport.updateProps();
            }
        }

        /// <summary>
        /// The position passed in is jittered again here before the resource is created on the
        /// floor. Every created resource is reported to KnowledgeManager as one acquired unit.
        /// </summary>
        private void generateResource(ResourceType resourceType, Vector3 position, PhysicalEntity containerEntity, ref Transport modifiedTransport)
        {
            EntityParameters parameters = new EntityParameters(position + Singleton<RandomGenerator>.Instance.rangeFlatVector(1f), default(Quaternion), Age.Count, Gender.Count, null);
            Resource resource = createEntityOnFloor<Resource>(resourceType.getId(), parameters);

            TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(resource.getResourceType(), resource.getPosition(), 1);

            //Bring back to player
            if (containerEntity != null && !resourceType.hasAnyFlag(EntityFlags.VeryHeavy))
            {
                // With a container that is not very heavy, a human container first tries its
                // current transport. Otherwise the resource goes into the container when the
                // container has resource space left.
                bool storedInHuman = false;
                Human human = containerEntity as Human;
                if (human != null)
                {
                    Transport transport = human.getCurrentTransport();
                    if (transport != null && transport.anySpaceLeft(SlotType.Resource))
                    {
                        transport.storeItem(resource, SlotType.Count);
                        modifiedTransport = transport;
                        storedInHuman = true;
                    }
                }
                if (!storedInHuman && containerEntity.anySpaceLeft(SlotType.Resource))
                {
                    // A human already holding a heavy item cannot take another heavy resource;
                    // non-human containers have no such limit.
                    bool validHeavyType = !(containerEntity is Human) || !containerEntity.containsAny(EntityFlags.Heavy);
                    if (!resource.hasAnyFlag(EntityFlags.Heavy) || validHeavyType)
                    {
                        // Uses the Resource slot type when the container already holds this
                        // resource type, and SlotType.Count otherwise.
                        if (containerEntity.containsAny(resource.getResourceType()))
                        {
                            containerEntity.storeItem(resource, SlotType.Resource);
                        }
                        else
                        {
                            containerEntity.storeItem(resource, SlotType.Count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass takes one unit of the first entry's type off resources. If a tradeable
        /// resource of that type is found near the position, it is queued for destruction. The unit
        /// is removed whether or not one was found, so the loop ends once resources has no entries
        /// left.
        /// </summary>
        public void destroyTradedResources(EntityAmounts resources, Vector3 position)
        {
            while (resources.getEntryCount() > 0)
            {
                var type = resources.getEntry(0).getResourceType();
                Resource nearestResource = findNearestTradeableResource(position, type);
                if (nearestResource != null)
                {
                    resources.remove(type, 1);
                    destroyPhysicalEntity(nearestResource);
                }
                else
                {
                    resources.remove(type, 1);
                }
            }
        }

        /// <summary>
        /// True as soon as any entry's resource type has at least one free resource; timed with
        /// mTimerAnyResourcesAvailable.
        /// </summary>
        public bool anyResourcesAvailable(EntityAmounts amounts)
        {
            mTimerAnyResourcesAvailable.start();
            bool available = false;
            for (int i = 0, count = amounts.getEntryCount(); i < count; ++i)
            {
                if (anyFreeResources(amounts.getEntry(i).getResourceType()))
                {
                    available = true;
                    break;
                }
            }
            mTimerAnyResourcesAvailable.stop();
            return available;
        }

        /// <summary>
        /// Returns the first entity of class T, in index order, that is not pending destruction, or
        /// null.
        /// </summary>
        public T getFirstEntity<T>() where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (!mEntitiesPendingDestruction.Contains(entities[i]))
                    {
                        return (T)entities[i];
                    }
                }
            }
            return (T)((Entity)null);
        }

        /// <summary>
        /// Same rule as the plain overload, limited to entities carrying any of the flags.
        /// </summary>
        public T getFirstEntity<T>(EntityFlags flags) where T : Entity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (entities[i].hasAnyFlag(flags))
                    {
                        if (!mEntitiesPendingDestruction.Contains(entities[i]))
                        {
                            return (T)entities[i];
                        }
                    }
                }
            }
            return (T)((Entity)null);
        }

        /// <summary>
        /// Same rule, by entity type; the result is cast to PhysicalEntity.
        /// </summary>
        public PhysicalEntity getFirstEntity(EntityType entityType)
        {
            List<Entity> entities = getTypeEntities(entityType);
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    if (!mEntitiesPendingDestruction.Contains(entities[i]))
                    {
                        return (PhysicalEntity)entities[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first animal of the type that is idle, not pending destruction and not
        /// targeted by any task. The type list is used without a null check.
        /// </summary>
        public Animal findRemovableAnimal(AnimalType animalType)
        {
            List<Entity> animals = getTypeEntities(animalType);
            for (int i = 0; i < animals.Count; i++)
            {
                Animal animal = (Animal)animals[i];
                if (!mEntitiesPendingDestruction.Contains(animal))
                {
                    if (animal.isIdle())
                    {
                        if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(animal))
                        {
                            return animal;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sums the prestige of every structure type instance across all teams, built or not.
        /// </summary>
        public int countStructurePrestige()
        {
            List<Entity> structures = getTypeEntities<Structure>();
            int prestige = 0;
            if (structures != null)
            {
                int count = structures.Count;
                for (int i = 0; i < count; i++)
                {
                    Structure structure = (Structure)structures[i];
                    prestige += structure.getStructureType().getPrestige();
                }
            }
            return prestige;
        }

        /// <summary>
        /// The find methods below hand a private predicate and an optional parameter to
        /// EntitySearch. Nearest searches rank by distance; Best searches rank by the score a
        /// scoring method writes. Reachable variants also take the searching being.
        /// </summary>
        public T findNearestActive<T>(Vector3 position) where T : PhysicalEntity
        {
            List<Entity> entities = getTypeEntities<T>();
            return EntitySearch.findNearestPredicate<T>(entities, position, isActive);
        }

        /// <summary>
        /// Nearest active, living being of class T across all teams.
        /// </summary>
        public T findNearestActiveAlive<T>(Vector3 position) where T : Being
        {
            List<Entity> entities = getTypeEntities<T>();
            return EntitySearch.findNearestPredicate<T>(entities, position, isActiveAlive);
        }

        /// <summary>
        /// Nearest active, living being of class T within one team.
        /// </summary>
        public T findNearestActiveAlive<T>(Team team, Vector3 position) where T : Being
        {
            List<Entity> entities = getTeamEntities(team).getTypeEntities<T>();
            return EntitySearch.findNearestPredicate<T>(entities, position, isActiveAlive);
        }

        /// <summary>
        /// Nearest active entity of the given physical entity type.
        /// </summary>
        public T findNearestActive<T>(Vector3 position, PhysicalEntityType physicalEntityType) where T : PhysicalEntity
        {
            List<Entity> entities = getTypeEntities(physicalEntityType);
            return EntitySearch.findNearestPredicate<T>(entities, position, isActive);
        }

        /// <summary>
        /// Like the typed overload, but excludes one entity, compared by reference.
        /// </summary>
        public T findNearestActive<T>(Vector3 position, PhysicalEntityType physicalEntityType, PhysicalEntity excludeEntity) where T : PhysicalEntity
        {
            List<Entity> entities = getTypeEntities(physicalEntityType);
            return EntitySearch.findNearestPredicate<T>(entities, position, isActiveExcluding, excludeEntity);
        }

        /// <summary>
        /// Searches regular structures across all teams for an emergency food source with a ready
        /// recipe that the being can reach.
        /// </summary>
        public Structure findNearestEmergencyFoodSource(Being being)
        {
            List<Entity> entities = mAllEntities.getRegularStructures();
            return EntitySearch.findNearestReachablePredicate<Structure>(entities, being, being.getPosition(), isEmergencyFoodSource);
        }

        /// <summary>
        /// Both searches share minScore and the running target, so the result is the nearest threat
        /// of either kind. That is a living predator attacking the settlement or targeting a
        /// resident, or any living Raider.
        /// </summary>
        public Being findNearestHumanThreat(Vector3 position)
        {
            float minScore = float.MaxValue;
            Being target = null;

            // Animals with Human Violence for now.
            target = (Being)EntitySearch.findNearestPredicate<Animal>(mAllEntities.getPredators(), position, isHumanAnimalThreat, null, target, ref minScore);

            target = (Being)EntitySearch.findNearestPredicate<Raider>(getTypeEntities<Raider>(), position, isHumanHumanThreat, null, target, ref minScore);
            return target;
        }

        /// <summary>
        /// Domestic non-defenders flee from living predators of other species that are not
        /// domestic. Predators watch for active humans. Other animals check predators of other
        /// species, dead animals of their own type and active humans, keeping the nearest overall
        /// through the shared minScore.
        /// </summary>
        public PhysicalEntity findNearestCriticalDanger(Vector3 position, AnimalType animalType)
        {
            PhysicalEntity target = null;
            float minScore = float.MaxValue;
            if (animalType.hasAnyFlag(EntityFlags.Domestic))
            {
                if (animalType.hasAnyFlag(EntityFlags.Defender) == false)
                {
                    target = EntitySearch.findNearestPredicate<Animal>(mAllEntities.getPredators(), position, isDangerForDomestic, animalType, target, ref minScore);
                }
            }
            else if (animalType.isPredator())
            {
                target = EntitySearch.findNearestPredicate<Human>(getTypeEntities<Human>(), position, isActive, null, target, ref minScore);
            }
            else
            {
                target = EntitySearch.findNearestPredicate<Animal>(mAllEntities.getPredators(), position, isDanger, animalType, target, ref minScore);
                target = EntitySearch.findNearestPredicate<Animal>(mAllEntities.getTypeEntities(animalType), position, isDead, animalType, target, ref minScore);
                target = EntitySearch.findNearestPredicate<Human>(getTypeEntities<Human>(), position, isActive, null, target, ref minScore);
            }

            return target;
        }

        /// <summary>
        /// Wild animals treat the nearest regular structure or plant as a static danger; domestic
        /// animals get null.
        /// </summary>
        public PhysicalEntity findNearestStaticDanger(Vector3 position, AnimalType animalType)
        {
            PhysicalEntity target = null;
            float minScore = float.MaxValue;
            if (!animalType.hasAnyFlag(EntityFlags.Domestic))
            {
                target = EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isTrue, null, target, ref minScore);
                target = EntitySearch.findNearestPredicate<Plant>(getTypeEntities<Plant>(), position, isTrue, null, target, ref minScore);
            }
            return target;
        }

        /// <summary>
        /// Nearest active, living player human or player animal, compared across both lists.
        /// </summary>
        public Being findNearestRaiderAnimalTarget(Vector3 position)
        {
            float minScore = float.MaxValue;
            Being target = null;
            target = (Being)EntitySearch.findNearestPredicate<Human>(getTeamEntities(Team.Player).getTypeEntities<Human>(), position, isActiveAlive, null, target, ref minScore);
            target = (Being)EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Player).getTypeEntities<Animal>(), position, isActiveAlive, null, target, ref minScore);
            return target;
        }

        /// <summary>
        /// Nearest reachable regular structure where the human can recover morale. canRecoverMorale
        /// decides the structure rule.
        /// </summary>
        public Structure findStructureToRecoverMorale(Human human)
        {
            List<Entity> entities = mAllEntities.getRegularStructures();
            return EntitySearch.findNearestReachablePredicate<Structure>(entities, human, human.getPosition(), canRecoverMorale, human);
        }

        /// <summary>
        /// Nearest adult-or-older living animal of the exact type with no followers.
        /// </summary>
        public Animal findClosestLoneAnimal(AnimalType animalType, Vector3 postion)
        {
            return EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), postion, isLoneAnimal, animalType);
        }

        /// <summary>
        /// Nearest non-flying, non-domestic living animal of very low danger, returned only if it
        /// lies within radius of the position.
        /// </summary>
        public Being findHumanEasyPrey(Vector3 position, float radius)
        {
            Animal animal = EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), position, isHumanEasyPrey);
            if (animal != null)
            {
                if ((animal.getPosition() - position).magnitude < radius)
                {
                    return animal;
                }
            }
            return null;
        }

        /// <summary>
        /// Nearest active, living resident within 5 units of the animal.
        /// </summary>
        public Being findThreatForAnimal(Animal animal)
        {
            Vector3 position = animal.getPosition();
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isHumanThreat, animal);
        }

        /// <summary>
        /// Humans close to the animal take priority; nature-team predators of another species are
        /// checked only when no such human is found.
        /// </summary>
        public Being findThreatToYoung(Animal animal)
        {
            Vector3 position = animal.getPosition();
            Being target = EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isHumanThreatToYoung, animal);
            if (target == null)
            {
                target = EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Nature).getPredators(), position, isThreatToYoung, animal);
            }
            return target;
        }

        /// <summary>
        /// Nearest free resource of any type.
        /// </summary>
        public Resource findNearestFreeResource(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isFree);
        }

        /// <summary>
        /// Searches only the given resource type and ignores free status; isTradeable alone
        /// decides.
        /// </summary>
        public Resource findNearestTradeableResource(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities(resourceType), position, isTradeable);
        }

        /// <summary>
        /// Runs one reachable search per flagged resource type, carrying the best entity and score
        /// across them, so the overall nearest wins.
        /// </summary>
        public Resource findNearestFreeResource(Being being, EntityFlags entityFlags)
        {
            List<EntityType> flaggedEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(entityFlags);
            int typeCount = flaggedEntityTypes.Count;
            PhysicalEntity bestEntity = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < typeCount; ++i)
            {
                bestEntity = EntitySearch.findNearestReachablePredicate<Resource>(getTypeEntities(flaggedEntityTypes[i]), being, being.getPosition(), isFree, null, bestEntity, ref bestScore);
            }
            return (Resource)bestEntity;
        }

        /// <summary>
        /// Nearest very heavy resource that has a parent.
        /// </summary>
        public PhysicalEntity findNearestReadyMegalith(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isReadyMegalith);
        }

        /// <summary>
        /// Filters by type inside the predicate, so it scans every resource rather than the type's
        /// own list.
        /// </summary>
        public Resource findNearestFreeResource(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isFreeOfType, resourceType);
        }

        /// <summary>
        /// Nearest active dead being with resources left to extract, not decaying and not of the
        /// excluded type.
        /// </summary>
        public Animal findNearestEdibleAnimal(Vector3 position, AnimalType excludedSpecies)
        {
            return EntitySearch.findNearestPredicate<Animal>(getTypeEntities<Animal>(), position, isEdible, excludedSpecies);
        }

        /// <summary>
        /// Transport searches scan only the player team's transports. The chosen predicate decides
        /// which transports qualify.
        /// </summary>
        public Transport findNearestFreeTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isFreeTransport);
        }

        public Transport findNearestFreeLoadedTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isFreeLoadedTransport);
        }

        public Transport findNearestFreeTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isFreeTransport);
        }

        public Transport findNearestEmptyTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isEmptyTransport);
        }

        public Transport findNearestUnpoweredTransport(Being being, Vector3 position)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, position, isUnpoweredTransport);
        }

        public Transport findNearestUnpoweredTransport(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, being.getPosition(), isUnpoweredTransport);
        }

        /// <summary>
        /// Nearest resident who is not dead, has tool space and does not already hold the given
        /// tool type.
        /// </summary>
        public Resident findNearestToollessResident(Vector3 position, ResourceType toolType)
        {
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isToolless, toolType);
        }

        /// <summary>
        /// Same rule with clothing space and the given clothing type.
        /// </summary>
        public Resident findNearestUnclothedResident(Vector3 position, ResourceType toolType)
        {
            return EntitySearch.findNearestPredicate<Resident>(getTypeEntities<Resident>(), position, isUnclothed, toolType);
        }

        /// <summary>
        /// Accepts every entity; used where only distance should decide.
        /// </summary>
        private bool isTrue(Entity entity, object parameter)
        {
            return true;
        }

        /// <summary>
        /// Nearest reachable fireplace that is operational and has fuel. See isFueledFireplace for
        /// the rest-place rule.
        /// </summary>
        public Structure findNearestFueledFireplace(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isFueledFireplace);
        }

        /// <summary>
        /// Nearest reachable operational shelter that can store the given entity type.
        /// </summary>
        public Structure findNearestAvailableShelter(Being being, EntityType entityType)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isAvailableShelter, entityType);
        }

        /// <summary>
        /// Scores player watchtowers against the average raider position; the minScore bound
        /// travels to the scoring method inside the pair.
        /// </summary>
        public Structure findBestAvailableWatchtower(Vector3 position, float minScore)
        {
            List<Entity> watchtowers = getFlaggedEntities(Team.Player, EntityFlags.Watchtower);
            Vector3 raiderPosition = getAvgRaiderPosition();
            return EntitySearch.findBestPredicate<Structure>(watchtowers, position, getAvailableWatchtowerScore, new Pair<Vector3, float>(raiderPosition, minScore));
        }

        /// <summary>
        /// Nearest operational gate among regular structures of any team.
        /// </summary>
        public Structure findNearestGate(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isGate);
        }

        /// <summary>
        /// Nearest reachable operational rest place that can store the given entity type.
        /// </summary>
        public Structure findNearestAvailableRestplace(Being being, EntityType entityType)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isAvailableRestplace, entityType);
        }

        /// <summary>
        /// Nearest reachable operational storage structure.
        /// </summary>
        public Structure findNearestStorageStructure(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isStorageStructure);
        }

        /// <summary>
        /// Nearest regular structure of any team, with no condition.
        /// </summary>
        public Structure findNearestRegularStructure(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isTrue);
        }

        /// <summary>
        /// One search per flagged structure type, sharing the best entity and score, so the nearest
        /// across all those types is returned, or null.
        /// </summary>
        public Structure findNearestStructure(Vector3 position, EntityFlags flags)
        {
            List<EntityType> flaggedEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int typeCount = flaggedEntityTypes.Count;
            PhysicalEntity bestEntity = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < typeCount; ++i)
            {
                bestEntity = EntitySearch.findNearestPredicate<Structure>(getTypeEntities(flaggedEntityTypes[i]), position, isTrue, null, bestEntity, ref bestScore);
            }
            return (Structure)bestEntity;
        }

        /// <summary>
        /// Same as findNearestStructure, but only operational structures count.
        /// </summary>
        public Structure findNearestOperationalStructure(Vector3 position, EntityFlags flags)
        {
            List<EntityType> flaggedEntityTypes = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int typeCount = flaggedEntityTypes.Count;
            PhysicalEntity bestEntity = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < typeCount; ++i)
            {
                bestEntity = EntitySearch.findNearestPredicate<Structure>(getTypeEntities(flaggedEntityTypes[i]), position, isOperational, null, bestEntity, ref bestScore);
            }
            return (Structure)bestEntity;
        }

        /// <summary>
        /// Nearest regular structure the being can reach, with no other condition.
        /// </summary>
        public Structure findNearestRegularStructure(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isTrue);
        }

        /// <summary>
        /// Nearest reachable regular structure carrying any of the flags.
        /// </summary>
        public Structure findNearestRegularStructure(Being being, EntityFlags flags)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isStructureWithFlags, flags);
        }

        /// <summary>
        /// Nearest reachable regular structure carrying any of the flags and operational.
        /// </summary>
        public Structure findNearestRegularOperationalStructure(Being being, EntityFlags flags)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), isOperationalStructureWithFlags, flags);
        }

        /// <summary>
        /// Nearest watchtower that holds at least one human.
        /// </summary>
        public Structure findNearestOccupiedWatchtower(Vector3 position)
        {
            return EntitySearch.findNearestPredicate<Structure>(mAllEntities.getRegularStructures(), position, isOccupiedWatchtower);
        }

        /// <summary>
        /// Nearest reachable storage structure holding an item flagged Drink.
        /// </summary>
        public Structure findNearestStorageWithDrinkableResource(Being being)
        {
            return EntitySearch.findNearestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, being.getPosition(), containsDrinkableResource);
        }

        /// <summary>
        /// Nearest resource matching the flags that sits free in a storage structure slot holding
        /// more than one item.
        /// </summary>
        public Resource findNearestStoredAnimalResource(Vector3 position, EntityFlags flags)
        {
            return EntitySearch.findNearestPredicate<Resource>(getTypeEntities<Resource>(), position, isStoredAnimalResource, flags);
        }

        /// <summary>
        /// The name is lowercased once here, because isNamed compares against an already lowercased
        /// target.
        /// </summary>
        public PhysicalEntity findNearestNamed(Vector3 position, string str)
        {
            return EntitySearch.findNearestPredicate<PhysicalEntity>(mEntities, position, isNamed, str.ToLower());
        }

        /// <summary>
        /// Lowercases once here, because isPartialNamed compares prefixes against an already
        /// lowercased target.
        /// </summary>
        public PhysicalEntity findNearestPartiallyNamed(Vector3 position, string str)
        {
            return EntitySearch.findNearestPredicate<PhysicalEntity>(mEntities, position, isPartialNamed, str.ToLower());
        }

        /// <summary>
        /// Player animals are checked first. Humans of any team are checked only when no active,
        /// living player animal is within radius. Each candidate is the nearest of its group,
        /// compared against radius afterwards.
        /// </summary>
        public Being findThunderTarget(Vector3 position, float radius)
        {
            Being target = null;
            Animal animal = EntitySearch.findNearestPredicate<Animal>(getTeamEntities(Team.Player).getTypeEntities<Animal>(), position, isThunderTargetAnimal);
            if (animal != null)
            {
                if ((animal.getPosition() - position).magnitude < radius)
                {
                    target = animal;
                }
            }
            if (target == null)
            {
                Human human = EntitySearch.findNearestPredicate<Human>(getTypeEntities<Human>(), position, isThunderTargetHuman);
                if (human != null)
                {
                    if ((human.getPosition() - position).magnitude < radius)
                    {
                        target = human;
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// A fireplace that is also a rest place qualifies only while it still has an empty human
        /// slot. Every other fireplace needs only to be operational and hold some fuel.
        /// </summary>
        private bool isFueledFireplace(Structure structure, object parameter)
        {
            StructureType structureType = structure.getStructureType();
            if (structureType.hasAnyFlag(EntityFlags.Fireplace))
            {
                if (structure.hasAnyFlag(EntityFlags.Restplace) && !structure.anyEmptySlots(SlotType.Human))
                {
                    return false;
                }
                return structure.isOperational() && structure.hasAnyFuel();
            }

            return false;
        }

        /// <summary>
        /// True for active, living animals.
        /// </summary>
        private bool isThunderTargetAnimal(Animal animal, object parameter)
        {
            if (animal.isActive() && animal.isAlive())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for active, living humans.
        /// </summary>
        private bool isThunderTargetHuman(Human human, object parameter)
        {
            if (human.isActive() && human.isAlive())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// parameter must be a PhysicalEntityType: the structure must be flagged Storage,
        /// operational and have space for that type.
        /// </summary>
        private bool isAvailableStorage(Structure structure, object parameter)
        {
            PhysicalEntityType physicalEntityType = (PhysicalEntityType)parameter;
            if (structure.hasAnyFlag(EntityFlags.Storage))
            {
                if (structure.isOperational() && structure.hasResourceSpace(physicalEntityType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches transports not yet built whose producer is the given structure, compared by
        /// reference.
        /// </summary>
        private bool isUnbuilt(Transport transport, object parameter)
        {
            if (!transport.isBuilt() && transport.getProducerStructure() == parameter)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// parameter must be a PhysicalEntityType: the structure must be operational, flagged
        /// Shelter and able to store that type.
        /// </summary>
        private bool isAvailableShelter(Structure structure, object parameter)
        {
            PhysicalEntityType physicalEntityType = (PhysicalEntityType)parameter;
            if (structure.isOperational())
            {
                if (structure.hasAnyFlag(EntityFlags.Shelter))
                {
                    if (structure.canStoreEntity(physicalEntityType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Operational structures flagged Gate, whether open or closed.
        /// </summary>
        private bool isGate(Structure structure, object parameter)
        {
            if (structure.isOperational())
            {
                if (structure.hasAnyFlag(EntityFlags.Gate))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like isAvailableShelter, but requires the Restplace flag.
        /// </summary>
        private bool isAvailableRestplace(Structure structure, object parameter)
        {
            PhysicalEntityType physicalEntityType = (PhysicalEntityType)parameter;
            if (structure.isOperational())
            {
                if (structure.hasAnyFlag(EntityFlags.Restplace))
                {
                    if (structure.canStoreEntity(physicalEntityType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Operational structures flagged Storage.
        /// </summary>
        private bool isStorageStructure(Structure structure, object parameter)
        {
            if (structure.hasAnyFlag(EntityFlags.Storage))
            {
                if (structure.isOperational())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// parameter must be boxed EntityFlags; entities that are not structures are rejected.
        /// </summary>
        private bool isStructureWithFlags(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                if (structure.hasAnyFlag((EntityFlags)parameter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for operational structures.
        /// </summary>
        private bool isOperational(Structure entity, object parameter)
        {
            Structure structure = (Structure)entity;
            if (structure != null)
            {
                if (structure.isOperational())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires both the operational state and any of the boxed flags.
        /// </summary>
        private bool isOperationalStructureWithFlags(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                if (structure.isOperational() && structure.hasAnyFlag((EntityFlags)parameter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Watchtowers holding at least one human.
        /// </summary>
        private bool isOccupiedWatchtower(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                if (structure.hasAnyFlag(EntityFlags.Watchtower) && structure.containsAny<HumanType>())
                {
                    return true;
                }
            }
            return false;
        }

        private bool isTrue(PhysicalEntity entity, object parameter)
        {
            return true;
        }

        /// <summary>
        /// Accepts active entities only.
        /// </summary>
        private bool isActive(PhysicalEntity entity, object parameter)
        {
            return entity.isActive();
        }

        /// <summary>
        /// Active, living humans within 5 units of the being in parameter, compared as squared
        /// distance against 25.
        /// </summary>
        private bool isHumanThreat(Human human, object parameter)
        {
            Being targetToAvoid = (Being)parameter;
            return human.isActive() && human.isAlive() && (human.getPosition() - targetToAvoid.getPosition()).sqrMagnitude < 5 * 5;
        }

        /// <summary>
        /// Active, living predators within 5 units of the parent whose being type differs from the
        /// parent's.
        /// </summary>
        private bool isThreatToYoung(Animal animal, object parameter)
        {
            Being parent = (Being)parameter;
            if (animal.isActive())
            {
                if ((animal.getPosition() - parent.getPosition()).sqrMagnitude < 5 * 5)
                {
                    if (animal.isAlive())
                    {
                        return animal.getAnimalType().isPredator() && animal.getBeingType() != parent.getBeingType();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Living, active humans within 5 units of the being in parameter.
        /// </summary>
        private bool isHumanThreatToYoung(Human human, object parameter)
        {
            if (human.isAlive() && human.isActive())
            {
                Being targetToAvoid = (Being)parameter;
                return (human.getPosition() - targetToAvoid.getPosition()).sqrMagnitude < 5 * 5;
            }
            return false;
        }

        /// <summary>
        /// Defers to the resource's own isFree.
        /// </summary>
        private bool isFree(Resource resource, object parameter)
        {
            return resource.isFree();
        }

        /// <summary>
        /// Free resources carrying any of the boxed flags.
        /// </summary>
        private bool isFreeWithFlags(Resource resource, object parameter)
        {
            return resource.hasAnyFlag((EntityFlags)parameter) && resource.isFree();
        }

        /// <summary>
        /// Very heavy resources that have a parent.
        /// </summary>
        private bool isReadyMegalith(Resource resource, object parameter)
        {
            return resource.hasAnyFlag(EntityFlags.VeryHeavy) && resource.getParent() != null;
        }

        /// <summary>
        /// Free resources whose type is exactly the given ResourceType, compared by reference.
        /// </summary>
        private bool isFreeOfType(Resource resource, object parameter)
        {
            return resource.isFree() && resource.getResourceType() == (ResourceType)parameter;
        }

        /// <summary>
        /// Defers to the resource's own isTradeable.
        /// </summary>
        private bool isTradeable(Resource resource, object parameter)
        {
            return resource.isTradeable();
        }

        /// <summary>
        /// Active entities other than the excluded one, compared by reference.
        /// </summary>
        private bool isActiveExcluding(PhysicalEntity entity, object excludedEntity)
        {
            return entity.isActive() && entity != excludedEntity;
        }

        /// <summary>
        /// Living animals that are attacking the settlement or whose current target is a Resident.
        /// </summary>
        private bool isHumanAnimalThreat(Animal animal, object entityType)
        {
            if (animal.isAlive())
            {
                if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement) || animal.getTargetEntity() is Resident)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Structures flagged EmergencyFoodSource with at least one ready recipe.
        /// </summary>
        private bool isEmergencyFoodSource(Structure structure, object entityType)
        {
            if (structure.hasAnyFlag(EntityFlags.EmergencyFoodSource))
            {
                if (structure.anyReadyRecipes())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any living human counts.
        /// </summary>
        private bool isHumanHumanThreat(Human human, object unused)
        {
            return human.isAlive();
        }

        /// <summary>
        /// Active and alive.
        /// </summary>
        private bool isActiveAlive(Being being, object parameter)
        {
            return being.isActive() && being.isAlive();
        }

        /// <summary>
        /// Living predators of a species other than the excluded one that are not themselves
        /// domestic.
        /// </summary>
        private bool isDangerForDomestic(Animal animal, object excludedSpecies)
        {
            return animal.isAlive() && animal.getAnimalType().isPredator() && animal.getAnimalType() != (AnimalType)excludedSpecies && !animal.hasAnyFlag(EntityFlags.Domestic);
        }

        /// <summary>
        /// Living predators of a species other than the excluded one.
        /// </summary>
        private bool isDanger(Animal animal, object excludedSpecies)
        {
            return animal.isAlive() && animal.getAnimalType().isPredator() && animal.getAnimalType() != (AnimalType)excludedSpecies;
        }

        /// <summary>
        /// Any animal that is not alive.
        /// </summary>
        private bool isDead(Animal animal, object parameter)
        {
            return !animal.isAlive();
        }

        /// <summary>
        /// Active dead beings of another type that are not decaying and still have resources to
        /// extract.
        /// </summary>
        private bool isEdible(Being being, object excludedSpecies)
        {
            return being.isActive() && being.isDead() && being.getBeingType() != (BeingType)excludedSpecies && !being.isDecaying() && being.hasExtractableResources();
        }

        /// <summary>
        /// Not dead, with tool space, and not already holding that tool type.
        /// </summary>
        private bool isToolless(Human human, object toolType)
        {
            return !human.isDead() && human.anySpaceLeft(SlotType.Tool) && human.findItem((ResourceType)toolType) == null;
        }

        /// <summary>
        /// Player transports that are not very heavy, free, and carrying resources.
        /// </summary>
        private bool isFreeLoadedTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree() && transport.isCarrying(SlotType.Resource);
        }

        /// <summary>
        /// Player transports that are not very heavy and are free.
        /// </summary>
        private bool isFreeTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree();
        }

        /// <summary>
        /// Player transports that are not very heavy, free, and carrying no resources.
        /// </summary>
        private bool isEmptyTransport(Transport transport, object toolType)
        {
            return transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree() && !transport.isCarrying(SlotType.Resource);
        }

        /// <summary>
        /// Defers to the transport's own isUnpowered.
        /// </summary>
        private bool isUnpoweredTransport(Transport transport, object toolType)
        {
            return transport.isUnpowered();
        }

        /// <summary>
        /// Not dead, with clothing space, and not already wearing that clothing type.
        /// </summary>
        private bool isUnclothed(Human human, object resourceType)
        {
            return !human.isDead() && human.anySpaceLeft(SlotType.Clothing) && human.findItem((ResourceType)resourceType) == null;
        }

        /// <summary>
        /// Living non-predators in the hunter's environment, of a species other than the hunter's.
        /// </summary>
        private bool isHuntable(Animal animal, object hunterSpecies)
        {
            AnimalType animalType = animal.getAnimalType();
            AnimalType hunterType = (AnimalType)hunterSpecies;
            return animalType.getEnvironmentType() == hunterType.getEnvironmentType() && !animalType.isPredator() && animal.isAlive() && animalType != hunterType;
        }

        /// <summary>
        /// The structure must have no targeters, be operational, restore some morale, and be a
        /// structure type this human can recover morale on.
        /// </summary>
        private bool canRecoverMorale(Structure structure, object humanTargeter)
        {
            StructureType structureType = structure.getStructureType();
            Human human = (Human)humanTargeter;
            return structure.getTargeterCount() == 0 && structure.isOperational() && structureType.getMoraleRestore() > 0 && human.canRecoverMoraleOnStructure(structureType);
        }

        /// <summary>
        /// Adult-or-older living animals with no followers. The type is compared to the object
        /// parameter by reference.
        /// </summary>
        private bool isLoneAnimal(Animal animal, object parameter)
        {
            return animal.getAge() >= Age.Adult && animal.getAnimalType() == parameter && animal.isAlive() && animal.getFollowerCount() == 0;
        }

        /// <summary>
        /// Animals in the air are never easy prey. Others qualify when alive, not domestic and at
        /// or below very low danger.
        /// </summary>
        private bool isHumanEasyPrey(Animal animal, object parameter)
        {
            AnimalType animalType = animal.getAnimalType();
            if (animal.getEnvironmentType() == EnvironmentType.Air)
            {
                return false;
            }
            return animal.getDangerLevel() <= DangerLevel.VeryLow && animal.isAlive() && !animalType.hasAnyFlag(EntityFlags.Domestic);
        }

        /// <summary>
        /// True for living humans.
        /// </summary>
        private bool isAlive(Human human, object parameter)
        {
            return human.isAlive();
        }

        /// <summary>
        /// Storage structures holding at least one item flagged Drink.
        /// </summary>
        private bool containsDrinkableResource(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null && structure.hasAnyFlag(EntityFlags.Storage))
            {
                return structure.findItem(EntityFlags.Drink) != null;
            }
            return false;
        }

        /// <summary>
        /// Checks run in this order: the resource carries a flag, sits in a container slot, that
        /// slot holds more than one item, the slot's parent is a storage structure, and the
        /// resource is free. The first failing check returns false.
        /// </summary>
        private bool isStoredAnimalResource(Resource resource, object parameter)
        {
            EntityFlags flags = (EntityFlags)parameter;
            if (!resource.hasAnyFlag(flags))
            {
                return false;
            }

            Slot parentSlot = resource.getContainer();
            if (parentSlot == null)
            {
                return false;
            }

            if (parentSlot.getAmount() <= 1)
            {
                return false;
            }

            Structure structure = parentSlot.getParent() as Structure;
            if (structure == null || !structure.hasAnyFlag(EntityFlags.Storage))
            {
                return false;
            }

            return resource.isFree();
        }

        /// <summary>
        /// Structures holding a tool with the boxed attribute. The second argument is passed to
        /// hasTool as true.
        /// </summary>
        private bool containsTool(Entity entity, object parameter)
        {
            Structure structure = entity as Structure;
            if (structure != null)
            {
                ResourceAttribute attribute = (ResourceAttribute)parameter;
                if (structure.hasTool(attribute, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Alerts animals and humans within their own combat distance of the attacker. The distance
        /// is squared so it can be compared against squared offsets. Example: a combat distance of
        /// 8 reaches beings whose squared offset is below 64.
        /// </summary>
        public void onViolence(PhysicalEntity attacker, PhysicalEntity attacked)
        {
            //Animals
            int animalCount = getEntityCount<Animal>();
            // The loop count comes from getEntityCount, which returns 0 when the list is null, so
            // a null list is never indexed.
            List<Entity> animals = getTypeEntities<Animal>();
            for (int i = 0; i < animalCount; i++)
            {
                Animal animal = (Animal)animals[i];
                float sqrCombatDistance = animal.getCombatDistance();

                //Only notify to nearby animals
                if ((animal.getPosition() - attacker.getPosition()).sqrMagnitude < sqrCombatDistance * sqrCombatDistance)
                {
                    animal.onViolenceNear(attacker, attacked);
                }
            }
            //Humans and Raiders
            int humanCount = getEntityCount<Human>();
            List<Entity> humans = getTypeEntities<Human>();
            for (int i = 0; i < humanCount; i++)
            {
                Human human = (Human)humans[i];
                float sqrCombatDistance = human.getCombatDistance();

                //Only notify to nearby humans
                if ((human.getPosition() - attacker.getPosition()).sqrMagnitude < sqrCombatDistance * sqrCombatDistance)
                {
                    human.onViolenceNear(attacker, attacked);
                }
            }
        }

        /// <summary>
        /// Exact match, after lowercasing, against the type id, the entity name or the class name.
        /// The target must already be lowercase.
        /// </summary>
        public bool isNamed(Entity entity, object parameter)
        {
            string target = (string)parameter;
            return entity.getEntityType().getId().ToLower() == target ||
                entity.getName().ToLower() == target ||
                entity.GetType().Name.ToLower() == target;
        }

        /// <summary>
        /// Prefix match on the same three strings, with the same lowercase requirement.
        /// </summary>
        public bool isPartialNamed(Entity entity, object parameter)
        {
            string target = (string)parameter;
            return entity.getEntityType().getId().ToLower().StartsWith(target) ||
                entity.getName().ToLower().StartsWith(target) ||
                entity.GetType().Name.ToLower().StartsWith(target);
        }

        /// <summary>
        /// True when any structure is operational storage with space for the resource type.
        /// </summary>
        public bool anyStorage(ResourceType resourceType)
        {
            return anyPredicate<Structure>(isAvailableStorage, resourceType);
        }

        /// <summary>
        /// True when any transport is unbuilt and has the given structure as its producer.
        /// </summary>
        public bool anyUnbuilt(TransportType transportType, Structure structure)
        {
            return anyPredicate<Transport>(isUnbuilt, structure);
        }

        //There is at least one structure with an empty resource slot
        public bool anyStorageSlots()
        {
            return anyPredicate<Structure>(structureHasEmptySlots, null);
        }

        /// <summary>
        /// True when any resource with the attribute is free; false before the attribute lists
        /// exist.
        /// </summary>
        public bool anyFreeResourcesWithAttibute(ResourceAttribute attribute)
        {
            List<Resource> resources = getAttributeResources(attribute);
            if (resources != null)
            {
                int resourcesCount = resources.Count;
                for (int i = 0; i < resourcesCount; i++)
                {
                    if (resources[i].isFree())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least one resource with the attribute exists, free or not.
        /// </summary>
        public bool anyResourcesWithAttibute(ResourceAttribute attribute)
        {
            List<Resource> resources = getAttributeResources(attribute);
            if (resources != null && resources.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the type's list and stops at the first free resource.
        /// </summary>
        public bool anyFreeResources(ResourceType resourceType)
        {
            List<Entity> resources = getTypeEntities(resourceType);
            if (resources != null)
            {
                int resourcesCount = resources.Count;
                for (int i = 0; i < resourcesCount; i++)
                {
                    Resource resource = (Resource)resources[i];
                    if (resource.isFree())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the class index of T and returns true on the first entity that passes the
        /// predicate. It returns false when no list exists.
        /// </summary>
        private bool anyPredicate<T>(EntityPredicate<T> predicate, object parameter) where T : PhysicalEntity
        {
            List<Entity> entities = getTypeEntities<T>();
            if (entities != null)
            {
                int entityCount = entities.Count;
                for (int i = 0; i < entityCount; i++)
                {
                    T entity = (T)entities[i];
                    if (predicate(entity, parameter))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Operational storage structures with at least one empty resource slot.
        /// </summary>
        private bool structureHasEmptySlots(Structure structure, object parameter)
        {
            if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Storage) && structure.anyEmptySlots(SlotType.Resource))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the best-scored reachable raider, then returns it only if the being can see it; a
        /// hidden best raider yields null rather than the next best.
        /// </summary>
        public Raider findBestRaiderToAttack(Being being, float maxDistance)
        {
            Raider raider = EntitySearch.findBestReachablePredicate<Raider>(getTypeEntities<Raider>(), being, getRaiderToAttackScore, maxDistance);
            if (raider != null && being.canSee(raider))
            {
                return raider;
            }
            return null;
        }

        /// <summary>
        /// Best here means nearest, by the distance to each bridge's center.
        /// </summary>
        public Structure findNearestBridge(Vector3 position)
        {
            return EntitySearch.findBestPredicate<Structure>(getTypeEntities(TransientSingleton<EntityTypeConstants>.CurrentInstance.getBridgeType()), position, getBridgeScore);
        }

        /// <summary>
        /// Best-scored storage for the resource type among regular structures of any team, without
        /// a reachability check.
        /// </summary>
        public Structure findBestStorage(Vector3 position, ResourceType resourceType)
        {
            return EntitySearch.findBestPredicate<Structure>(mAllEntities.getRegularStructures(), position, getStorageScore, resourceType);
        }

        /// <summary>
        /// Same scoring, but only structures the being can reach count.
        /// </summary>
        public Structure findBestStorage(Being being, ResourceType resourceType)
        {
            return EntitySearch.findBestReachablePredicate<Structure>(mAllEntities.getRegularStructures(), being, getStorageScore, resourceType);
        }

        /// <summary>
        /// Lower is better. The score starts at the distance; compatible unfilled slots subtract
        /// 50; each empty slot of the five listed types subtracts 5, capped at 100; and a structure
        /// whose first slot is a single-resource, food, wood or rock slot subtracts 200. Example:
        /// distance 30, unfilled slots, 3 empty resource and 2 empty food slots, first slot food:
        /// 30 - 50 - 25 - 200 = -245.
        /// </summary>
        private bool getStorageScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            ResourceType resourceType = (ResourceType)parameter;
            if (isAvailableStorage(structure, resourceType))
            {
                score = Vector3.Distance(structure.getPosition(), position);

                //Prioritize containers with unfilled compatible slots
                if (structure.containsUnfilledSlots(resourceType))
                {
                    score -= 50;
                }

                //Prioritize containers with free slots with compatible different resources
                float emptySlotValue = 0;
                emptySlotValue += structure.countEmptySlots(SlotType.Resource) * 5;
                emptySlotValue += structure.countEmptySlots(SlotType.Food) * 5;
                emptySlotValue += structure.countEmptySlots(SlotType.Wood) * 5;
                emptySlotValue += structure.countEmptySlots(SlotType.Rock) * 5;
                emptySlotValue += structure.countEmptySlots(SlotType.SingleResource) * 5;

                // The clamp caps the empty-slot bonus at 20 slots' worth.
                score -= Mathf.Clamp(emptySlotValue, 0, 100);

                SlotType firstSlotType = structure.getSlot(0).getSlotType();
                if (firstSlotType == SlotType.SingleResource || firstSlotType == SlotType.Food || firstSlotType == SlotType.Wood || firstSlotType == SlotType.Rock)
                {
                    score -= 200;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Living raiders closer than the straight-line maxDistance with fewer than 6 targeters
        /// qualify. Each targeter adds 10, spreading attackers out. Example: 12 units away with 2
        /// targeters scores 32.
        /// </summary>
        private bool getRaiderToAttackScore(Raider raider, Vector3 position, object parameter, ref float score)
        {
            if (raider.isAlive())
            {
                float maxDistance = (float)parameter;
                float sqrDistance = Vector3.Distance(raider.getPosition(), position);
                if (sqrDistance < maxDistance && raider.getTargeterCount() < 6)
                {
                    score = Vector3.Distance(raider.getPosition(), position);
                    score += raider.getTargeterCount() * 10;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lower is better: the distance minus 200 per point of the primary attribute and 100 per
        /// point of the secondary. Items above maxWarmth and items lacking the primary attribute
        /// are skipped. Reachability is tested only when a candidate would beat the current best.
        /// Example: 40 units away, primary 1, secondary 1 gives -260.
        /// </summary>
        public Resource findBestOutfit(Being being, ResourceAttribute attribute, ResourceAttribute secondaryAttribute, int maxWarmth)
        {
            float minScore = float.MaxValue;
            Resource minResource = null;
            List<Resource> clothes = getAttributeResources(attribute);
            int clothesCount = clothes.Count;
            for (int i = 0; i < clothesCount; i++)
            {
                Resource resource = clothes[i];
                if (resource.hasAnyFlag(EntityFlags.Clothing) && resource.isFree())
                {
                    int warmth = resource.getResourceType().getAttribute(ResourceAttribute.Warmth);
                    if (warmth > maxWarmth)
                    {
                        continue;
                    }
                    int totalClothing = resource.getResourceType().getAttribute(attribute);
                    if (totalClothing <= 0)
                    {
                        continue;
                    }
                    // ResourceAttribute.Count means no secondary attribute, which contributes
                    // zero.
                    int totalSecondaryClothing = secondaryAttribute != ResourceAttribute.Count ? resource.getResourceType().getAttribute(secondaryAttribute) : 0;
                    float score = Vector3.Distance(resource.getPosition(), being.getPosition()) - (totalClothing * 200) - (totalSecondaryClothing * 100);
                    if (score < minScore && being.reachable(resource))
                    {
                        minScore = score;
                        minResource = resource;
                    }
                }
            }
            return minResource;
        }

        /// <summary>
        /// The distance limit is squared here because getFreeResourceNearScore compares squared
        /// distances.
        /// </summary>
        public Resource findBestFreeResource(Being being, ResourceType resourceType, float maxDistance)
        {
            float sqrDistance = maxDistance * maxDistance;
            return EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities(resourceType), being, getFreeResourceNearScore, sqrDistance);
        }

        /// <summary>
        /// Pairs the plain distance limit with the resource type for the scoring method.
        /// </summary>
        public Transport findFreeTransportWithResource(Being being, ResourceType resourceType, float maxDistance)
        {
            return EntitySearch.findBestReachablePredicate<Transport>(getTeamEntities(Team.Player).getTypeEntities<Transport>(), being, getFreeTransportWithResourceNearScore, new KeyValuePair<float, ResourceType>(maxDistance, resourceType));
        }

        /// <summary>
        /// Free resources inside the squared limit score their distance plus 100 times their
        /// condition value, so a lower condition value ranks first at equal distance. Example:
        /// distance 12, condition 0.3 gives 42.
        /// </summary>
        private bool getFreeResourceNearScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            float sqrMaxDistance = (float)parameter;
            if (resource.isFree())
            {
                if ((resource.getPosition() - position).sqrMagnitude < sqrMaxDistance)
                {
                    score = Vector3.Distance(resource.getPosition(), position) + (resource.getCondition().getValue() * 100);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Player transports that are not very heavy, free, holding the resource type and within
        /// the plain maxDistance score their distance.
        /// </summary>
        private bool getFreeTransportWithResourceNearScore(Transport transport, Vector3 position, object parameter, ref float score)
        {
            KeyValuePair<float, ResourceType> values = (KeyValuePair<float, ResourceType>)parameter;
            float maxDistance = values.Key;
            ResourceType resourceType = values.Value;
            if (transport.getTeam() == Team.Player && !transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.isFree() && transport.containsAny(resourceType))
            {
                if (Vector3.Distance(transport.getPosition(), position) < maxDistance)
                {
                    score = Vector3.Distance(transport.getPosition(), position);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same score as the near version, for any free resource, with no distance limit.
        /// </summary>
        private bool getFreeResourceAnywhereScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.isFree())
            {
                score = Vector3.Distance(resource.getPosition(), position) + (resource.getCondition().getValue() * 100);
                return true;
            }
            return false;
        }

        /// <summary>
        /// One reachable search per flagged resource type, sharing the best entity and score across
        /// them.
        /// </summary>
        public Resource findBestFreeResource(Being being, EntityFlags flags)
        {
            List<EntityType> typeList = TransientSingleton<EntityTypeManager>.CurrentInstance.getFlaggedEntityTypes(flags);
            int typeCount = typeList.Count;
            PhysicalEntity bestEntity = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < typeCount; ++i)
            {
                bestEntity = EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities(typeList[i]), being, getFreeResourceAnywhereScore, 10000f, bestEntity, ref bestScore);
            }
            return (Resource)bestEntity;
        }

        /// <summary>
        /// Searches only resources that have the attribute; the pair carries the distance limit and
        /// the attribute.
        /// </summary>
        public Resource findBestFreeResourceWithAttribute(Being being, ResourceAttribute attribute, float maxDistance)
        {
            return EntitySearch.findBestReachablePredicateTyped<Resource>(getAttributeResources(attribute), being, getResourceWithAttributeScore, new KeyValuePair<float, ResourceAttribute>(maxDistance, attribute));
        }

        /// <summary>
        /// Free resources whose straight-line distance is below the limit score that distance minus
        /// 10 per point of the attribute. Example: 25 units away with attribute 2 gives 5.
        /// </summary>
        public bool getResourceWithAttributeScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.isFree())
            {
                KeyValuePair<float, ResourceAttribute> values = (KeyValuePair<float, ResourceAttribute>)parameter;
                float sqrMaxDistance = values.Key;
                ResourceAttribute requiredAttribute = values.Value;

                float sqrDistance = Vector3.Distance(resource.getPosition(), position);
                if (sqrDistance < sqrMaxDistance)
                {
                    int scoreAttribute = resource.getResourceType().getAttribute(requiredAttribute);
                    score = Vector3.Distance(resource.getPosition(), position) - (scoreAttribute * 10);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scoring, restricted to resources that are free and inactive.
        /// </summary>
        public Resource findBestStoredResourceWithAttribute(Being being, ResourceAttribute attribute, float maxDistance)
        {
            return EntitySearch.findBestReachablePredicateTyped<Resource>(getAttributeResources(attribute), being, getStoredResourceWithAttributeScore, new KeyValuePair<float, ResourceAttribute>(maxDistance, attribute));
        }

        /// <summary>
        /// Same distance rule and score as getResourceWithAttributeScore, but only for resources
        /// that are free and not active.
        /// </summary>
        public bool getStoredResourceWithAttributeScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.isFree() && !resource.isActive())
            {
                KeyValuePair<float, ResourceAttribute> values = (KeyValuePair<float, ResourceAttribute>)parameter;
                float sqrMaxDistance = values.Key;
                ResourceAttribute requiredAttribute = values.Value;

                float sqrDistance = Vector3.Distance(resource.getPosition(), position);
                if (sqrDistance < sqrMaxDistance)
                {
                    int scoreAttribute = resource.getResourceType().getAttribute(requiredAttribute);
                    score = Vector3.Distance(resource.getPosition(), position) - (scoreAttribute * 10);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A prey animal is returned only when the best-scored one lies within the hunt radius.
        /// Otherwise the nearest active, living player human within the radius is tried, then null.
        /// </summary>
        public Being findBestAnimalPrey(Animal predator)
        {
            Vector3 position = predator.getPosition();
            float huntRadius = predator.getAnimalType().getHuntRadius();
            Animal animal = EntitySearch.findBestPredicate<Animal>(getTypeEntities<Animal>(), position, getAnimalPreyScore, predator.getAnimalType());
            if (animal != null)
            {
                if ((animal.getPosition() - position).magnitude < huntRadius)
                {
                    return animal;
                }
            }

            Human human = EntitySearch.findNearestPredicate<Human>(getTeamEntities(Team.Player).getTypeEntities<Human>(), position, isActiveAlive);
            if (human != null)
            {
                if ((human.getPosition() - position).magnitude < huntRadius)
                {
                    return human;
                }
            }
            return null;
        }

        /// <summary>
        /// Active, living non-predators in the predator's environment, of another species, qualify.
        /// The score is distance plus 50 for adults, 100 for domestic, 100 for neutral team, a
        /// tenth of max health and 5 per targeter. Example: 20 units, adult, domestic, max health
        /// 200, 2 targeters: 20 + 50 + 100 + 20 + 10 = 200.
        /// </summary>
        public bool getAnimalPreyScore(Animal animal, Vector3 position, object parameter, ref float score)
        {
            AnimalType predatorSpecies = (AnimalType)parameter;
            AnimalType animalType = animal.getAnimalType();
            if (animal.isActive() && animalType.getEnvironmentType() == predatorSpecies.getEnvironmentType() && !animalType.isPredator() && animal.isAlive() && animalType != predatorSpecies)
            {
                score = Vector3.Distance(position, animal.getPosition());
                if (animal.getAge() == Age.Adult)
                {
                    score += 50;
                }
                if (animal.hasAnyFlag(EntityFlags.Domestic))
                {
                    score += 100;
                }
                if (animal.getTeam() == Team.Neutral)
                {
                    score += 100;
                }
                score += animal.getMaxHealth() * 0.1f;
                score += animal.getTargeterCount() * 5;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the living males and females of the player's herd. With no males, the oldest
        /// animal of any gender is chosen. With more than two females per male, the oldest female.
        /// Otherwise the oldest male. Example: 7 females to 3 males (2.33) picks a female; 6 to 3
        /// (exactly 2) picks a male. Returns null when the player has no animals of the type.
        /// </summary>
        public Animal findAnimalForSlaughter(AnimalType animalType)
        {
            List<Entity> animals = getTeamEntities(Team.Player).getTypeEntities(animalType);
            if (animals != null)
            {
                int males = 0;
                int females = 0;
                for (int i = 0, count = animals.Count; i < count; ++i)
                {
                    Animal animal = (Animal)animals[i];
                    if (animal.isAlive())
                    {
                        if (animal.getGender() == Gender.Male)
                        {
                            males++;
                        }
                        else if (animal.getGender() == Gender.Female)
                        {
                            females++;
                        }
                    }
                }
                if (males > 0)
                {
                    float ratio = (float)females / (float)males;
                    if (ratio > 2f)
                    {
                        return findOldestAnimal(animalType, Gender.Female);
                    }
                    return findOldestAnimal(animalType, Gender.Male);
                }
                else
                {
                    return findOldestAnimal(animalType, Gender.Count);
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the first living animal with the highest years old, since ties do not replace it.
        /// Gender.Count accepts any gender. Returns null when none qualify.
        /// </summary>
        public Animal findOldestAnimal(AnimalType animalType, Gender gender)
        {
            int oldestAge = -1;
            Animal animal = null;
            List<Entity> animals = getTeamEntities(Team.Player).getTypeEntities(animalType);
            if (animals != null)
            {
                for (int i = 0, count = animals.Count; i < count; ++i)
                {
                    Animal candidate = (Animal)animals[i];
                    if (candidate.isAlive())
                    {
                        if (candidate.getYearsOld() > oldestAge)
                        {
                            if (candidate.getGender() == gender || gender == Gender.Count)
                            {
                                oldestAge = candidate.getYearsOld();
                                animal = candidate;
                            }
                        }
                    }
                }
            }
            return animal;
        }

        /// <summary>
        /// Chains searches that share one running best and minScore, so the lowest score across
        /// every group wins. The groups are player humans in range, occupied watchtowers for ranged
        /// weapons, closed gates and built walls for melee, player animals in range, then any
        /// attackable regular structure.
        /// </summary>
        public PhysicalEntity findBestRaiderTarget(Raider raider, float maxBeingDistance, bool meleeWeapon, bool rangedWeapon)
        {
            float minScore = float.MaxValue;
            PhysicalEntity entity = null;
            float sqrBeingDistance = maxBeingDistance * maxBeingDistance;
            entity = EntitySearch.findBestReachablePredicateTyped<Human>(getTeamEntities(Team.Player).getHumans(), raider, getBeingRaiderTargetScore, sqrBeingDistance, entity, ref minScore);
            if (rangedWeapon)
            {
                // float.MaxValue is passed as the squared limit, so watchtowers have no distance
                // cap.
                entity = EntitySearch.findBestPredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(), raider.getPosition(), getWatchtowerRaiderTargetScore, float.MaxValue, entity, ref minScore);
            }

            if (meleeWeapon)
            {
                entity = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(), raider, getGateRaiderTargetScore, raider.getGateDistancePenalty(), entity, ref minScore);
            }
            if (meleeWeapon)
            {
                entity = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getTypeEntities<Structure>(), raider, getWallRaiderTargetScore, raider.getWallDistancePenalty(), entity, ref minScore);
            }

            entity = EntitySearch.findBestReachablePredicateTyped<Animal>(getTeamEntities(Team.Player).getAnimals(), raider, getBeingRaiderTargetScore, sqrBeingDistance, entity, ref minScore);
            entity = EntitySearch.findBestReachablePredicate<Structure>(getTeamEntities(Team.Player).getRegularStructures(), raider, getStructureRaiderTargetScore, null, entity, ref minScore);
            return entity;
        }

        /// <summary>
        /// Valid attack targets that are not swimming, older than Young and inside the squared
        /// distance score their distance plus 10 per targeter, with 25 more for domestic beings.
        /// </summary>
        public bool getBeingRaiderTargetScore(Being target, Vector3 position, object parameter, ref float score)
        {
            float sqrDistance = (float)parameter;
            if (target.isValidAttackTarget() && !target.isSwimming())
            {
                if ((target.getPosition() - position).sqrMagnitude < sqrDistance && target.getAge() > Age.Young)
                {
                    score = Vector3.Distance(target.getPosition(), position);
                    score += target.getTargeterCount() * 10;
                    if (target.hasAnyFlag(EntityFlags.Domestic))
                    {
                        score += 25;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Occupied watchtowers inside the squared limit score their distance minus 25 plus 10 per
        /// targeter, ranking ahead of humans at equal distance.
        /// </summary>
        public bool getWatchtowerRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float sqrDistance = (float)parameter;
            if (target.isValidAttackTarget() && target.hasAnyFlag(EntityFlags.Watchtower) && target.containsAny<HumanType>())
            {
                if ((target.getPosition() - position).sqrMagnitude < sqrDistance)
                {
                    score = Vector3.Distance(target.getPosition(), position);
                    score -= 25;
                    score += target.getTargeterCount() * 10;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only closed gates qualify. They score the distance minus 10, plus 10 per targeter, plus
        /// the raider's gate distance penalty.
        /// </summary>
        public bool getGateRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float gateDistancePenalty = (float)parameter;
            if (target.isValidAttackTarget() && target.hasAnyFlag(EntityFlags.Gate))
            {
                if (!target.isOpen())
                {
                    score = Vector3.Distance(target.getPosition(), position);
                    score -= 10;
                    score += target.getTargeterCount() * 10;
                    score += gateDistancePenalty;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Built walls score the distance plus 10 per targeter, plus 15 and the raider's wall
        /// distance penalty.
        /// </summary>
        public bool getWallRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            float wallDistancePenalty = (float)parameter;
            if (target.isValidAttackTarget() && target.isBuilt() && target.hasAnyFlag(EntityFlags.Wall))
            {
                score = Vector3.Distance(target.getPosition(), position);
                score += target.getTargeterCount() * 10;
                score += 15;
                score += wallDistancePenalty;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any valid attack target scores the distance plus 10 per targeter, plus 100 for shelters
        /// or 200 for other structures.
        /// </summary>
        public bool getStructureRaiderTargetScore(Structure target, Vector3 position, object parameter, ref float score)
        {
            if (target.isValidAttackTarget())
            {
                score = Vector3.Distance(target.getPosition(), position);
                score += target.getTargeterCount() * 10;

                //Prioritize attacks to expansions over the fully populated settlement
                if (target.hasAnyFlag(EntityFlags.Shelter))
                {
                    score += 100;
                }
                else
                {
                    score += 200;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Operational towers within a straight-line distance of 100 with room left qualify. Room
        /// is the tower's free human space minus residents already targeting it. The score is the
        /// combat position score minus 25 per free place and must not exceed minScore. Example: 3
        /// free places, 1 resident targeter, base score 80: 2 places remain and the score is 30.
        /// </summary>
        private bool getAvailableWatchtowerScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            Pair<Vector3, float> parameters = (Pair<Vector3, float>)parameter;
            Vector3 raiderPosition = parameters.getFirst();
            float minScore = parameters.getSecond();

            float sqrDistance = Vector3.Distance(structure.getPosition(), position);
            if (sqrDistance > 100)
            {
                return false;
            }
            if (!structure.isOperational())
            {
                return false;
            }
            int spaceLeft = structure.getSpaceLeft(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPrimitiveHumanType());
            int targeterCount = structure.getTargeterCount();
            for (int i = 0; i < targeterCount; i++)
            {
                Being being = structure.getTargeter(i);
                if (being is Resident)
                {
                    --spaceLeft;
                }
            }
            if (spaceLeft <= 0)
            {
                return false;
            }

            float defaultScore = EntitySearch.getCombatPositionScore(structure.getPosition(), position, raiderPosition);
            float adjustedScore = defaultScore - (spaceLeft * 25);
            if (adjustedScore > minScore)
            {
                return false;
            }
            score = adjustedScore;
            return true;
        }

        /// <summary>
        /// Best-scored wall or gate of any team.
        /// </summary>
        public Structure findBestBarrierToAttack(Vector3 position)
        {
            return EntitySearch.findBestPredicate<Structure>(getTypeEntities<Structure>(), position, getBarrierScore);
        }

        /// <summary>
        /// Walls and gates score their distance plus condition value times the type's max health,
        /// so damaged barriers rank first. Example: 30 units away, condition 0.5, max health 200:
        /// 130.
        /// </summary>
        public bool getBarrierScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            if (structure.hasAnyFlag(EntityFlags.Wall | EntityFlags.Gate))
            {
                score = Vector3.Distance(position, structure.getPosition());
                score += structure.getCondition().getValue() * structure.getStructureType().getMaxHealth();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The cooldown is shared by every caller and saved with the game. A search that finds
        /// nothing sets it to 1, and fixedUpdate counts it down by each time step. Until it reaches
        /// zero, this method returns null without searching.
        /// </summary>
        public Resource findBestUnstoredResource(Human human)
        {
            if (mState.FindUnstoredResourceCooldown <= 0)
            {
                Resource resource = EntitySearch.findBestReachablePredicate<Resource>(getTypeEntities<Resource>(), human, getUnstoredResourceScore, human);
                if (resource == null)
                {
                    mState.FindUnstoredResourceCooldown = 1;
                }
                return resource;
            }
            return null;
        }

        /// <summary>
        /// Untargeted resources that are currently unstored, with positive unstored time, that the
        /// human can carry, qualify. The score is the distance minus the unstored time minus 50
        /// times one less the condition value. Example: 20 units, 15 unstored, condition 0.6: 20 -
        /// 15 - 20 = -15.
        /// </summary>
        public bool getUnstoredResourceScore(Resource resource, Vector3 position, object parameter, ref float score)
        {
            if (resource.getUnstoredTime() > 0 && resource.getTargeterCount() == 0 && resource.isCurrentlyUnstored())
            {
                Human human = (Human)parameter;
                if (human.canCarryResource(resource))
                {
                    score = Vector3.Distance(position, resource.getPosition());
                    score -= resource.getUnstoredTime();
                    score -= (1 - resource.getCondition().getValue()) * 50;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every bridge qualifies, scored by its distance from center to the position.
        /// </summary>
        public bool getBridgeScore(Structure structure, Vector3 position, object parameter, ref float score)
        {
            score = Vector3.Distance(structure.getCenter(), position);
            return true;
        }

        /// <summary>
        /// Collects the player's unbuilt transports made by the structure that are not pending
        /// destruction. It returns null when the player has no transport list, and an empty list
        /// when none match.
        /// </summary>
        public List<Transport> findUnbuildTransports(Structure producerStructure)
        {
            List<Entity> transports = getTeamEntities(Team.Player).getTypeEntities<Transport>();
            if (transports != null)
            {
                List<Transport> unbuiltTransports = new List<Transport>(transports.Count);
                for (int i = 0, count = transports.Count; i < count; ++i)
                {
                    Transport transport = (Transport)transports[i];
                    if (!transport.isBuilt() && transport.getProducerStructure() == producerStructure && !isPendingDestruction(transport))
                    {
                        unbuiltTransports.Add(transport);
                    }
                }
                return unbuiltTransports;
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive name match across humans of all teams.
        /// </summary>
        public Human findNamed(string name)
        {
            List<Human> humans = mAllEntities.getHumans();
            for (int i = 0, count = humans.Count; i < count; ++i)
            {
                if (humans[i].getName() == name)
                {
                    return humans[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Structures flagged Well within radius, tested with squared distances.
        /// </summary>
        public List<Structure> findWells(Vector3 position, float radius)
        {
            List<Structure> wells = new List<Structure>();
            float sqrRadius = radius * radius;
            List<Entity> structures = getTypeEntities<Structure>();
            int structCount = structures.Count;
            for (int i = 0; i < structCount; ++i)
            {
                Structure structure = (Structure)structures[i];
                if (structure.hasAnyFlag(EntityFlags.Well))
                {
                    if ((structure.getPosition() - position).sqrMagnitude < sqrRadius)
                    {
                        wells.Add(structure);
                    }
                }
            }
            return wells;
        }

        /// <summary>
        /// Returns the first free tool within range whose type is better than the existing one, in
        /// index order, not the nearest. The tool list comes from the existing tool's primary
        /// attribute.
        /// </summary>
        public Resource findBetterTool(Vector3 position, ResourceType existingToolType, float maxDistance)
        {
            ResourceAttribute attribute = existingToolType.getPrimaryAttribute();
            List<Resource> tools = getAttributeResources(attribute);
            int toolCount = tools.Count;
            float sqrMaxDistance = maxDistance * maxDistance;
            for (int i = 0; i < toolCount; i++)
            {
                Resource tool = tools[i];
                if (tool.isFree())
                {
                    float sqrDistance = (tool.getPosition() - position).sqrMagnitude;
                    if (sqrDistance < sqrMaxDistance && tool.getResourceType().isBetterThan(existingToolType))
                    {
                        return tool;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Nearest free player transport to the position that the being can reach, kept only if
        /// within maxDistance.
        /// </summary>
        private Transport findFreeTransportNearby(Being being, Vector3 position, float maxDistance)
        {
            Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestFreeTransport(being, position);
            if (transport != null)
            {
                float sqrMaxDistance = maxDistance * maxDistance;
                if ((transport.getPosition() - position).sqrMagnitude < sqrMaxDistance)
                {
                    return transport;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries around the start point, then the end point, then the midpoint, each within a fixed
        /// 75 units. The first hit wins.
        /// </summary>
        public Transport findFreeTransport(Being being, Vector3 initialPosition, Vector3 endPosition, float maxDistance)
        {
            Transport transport = findFreeTransportNearby(being, initialPosition, 75);
            if (transport == null)
            {
                transport = findFreeTransportNearby(being, endPosition, 75);
            }
            if (transport == null)
            {
                transport = findFreeTransportNearby(being, (endPosition + initialPosition) * 0.5f, 75);
            }
            return transport;
        }

        /// <summary>
        /// Nearest empty player transport to the position that the being can reach, kept only if
        /// within maxDistance.
        /// </summary>
        private Transport findEmptyTransportNearby(Being being, Vector3 position, float maxDistance)
        {
            Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestEmptyTransport(being, position);
            if (transport != null)
            {
                float sqrMaxDistance = maxDistance * maxDistance;
                if ((transport.getPosition() - position).sqrMagnitude < sqrMaxDistance)
                {
                    return transport;
                }
            }
            return null;
        }

        /// <summary>
        /// Same three-point order and 75-unit range as findFreeTransport, for empty transports.
        /// </summary>
        public Transport findEmptyTransport(Being being, Vector3 initialPosition, Vector3 endPosition, float maxDistance)
        {
            Transport transport = findEmptyTransportNearby(being, initialPosition, 75);
            if (transport == null)
            {
                transport = findEmptyTransportNearby(being, endPosition, 75);
            }
            if (transport == null)
            {
                transport = findEmptyTransportNearby(being, (endPosition + initialPosition) * 0.5f, 75);
            }
            return transport;
        }

        /// <summary>
        /// First living, active, idle player resident of adult age or later holding no tool-flagged
        /// item. Each player human is cast to Resident.
        /// </summary>
        public Resident findToolLessResident()
        {
            List<Human> residents = getTeamEntities(Team.Player).getHumans();
            if (residents != null)
            {
                for (int i = 0, count = residents.Count; i < count; ++i)
                {
                    Resident resident = (Resident)residents[i];
                    if (resident.isAlive() && resident.isActive() && resident.getAge() >= Age.Adult && resident.isIdle() && resident.findItem(EntityFlags.Tool) == null)
                    {
                        return resident;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First living, active player resident with no outfit.
        /// </summary>
        public Resident findResidentWithNoOutfit()
        {
            List<Human> residents = getTeamEntities(Team.Player).getHumans();
            if (residents != null)
            {
                for (int i = 0, count = residents.Count; i < count; ++i)
                {
                    Resident resident = (Resident)residents[i];
                    if (resident.isAlive() && resident.isActive() && resident.getOutfit() == null)
                    {
                        return resident;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when any resource anywhere, stored or not, has fuel content above zero.
        /// </summary>
        public bool anyFuel()
        {
            List<Entity> resources = getTypeEntities<Resource>();
            if (resources != null)
            {
                for (int i = 0, count = resources.Count; i < count; ++i)
                {
                    Resource resource = (Resource)resources[i];
                    if (resource.getResourceType().getFuelContent() > 0f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mine structures within radius whose produced resource type equals the given type.
        /// </summary>
        public List<Structure> findMines(ResourceType resourceType, Vector3 position, float radius)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            float sqrRadius = radius * radius;
            List<Structure> mines = new List<Structure>();
            for (int i = 0, count = structures.Count; i < count; ++i)
            {
                Structure structure = (Structure)structures[i];
                if ((structure.getPosition() - position).sqrMagnitude < sqrRadius)
                {
                    if (structure.hasAnyFlag(EntityFlags.Mine))
                    {
                        if (structure.getStructureType().getProducedResource().getEntityType() == resourceType)
                        {
                            mines.Add(structure);
                        }
                    }
                }
            }
            return mines;
        }

        /// <summary>
        /// Gathers up to max other unstored, untargeted resources within radius of the given
        /// resource that the human can carry, in index order. Heavy ones are skipped unless
        /// heavyAllowed.
        /// </summary>
        public List<Resource> findUnstoredResourcesNear(Human human, Resource resource, float radius, int max, bool heavyAllowed)
        {
            List<Entity> resources = getTypeEntities<Resource>();
            Vector3 position = resource.getPosition();
            float sqrRadius = radius * radius;
            List<Resource> nearResources = new List<Resource>();
            for (int i = 0, count = resources.Count; i < count; ++i)
            {
                Resource nearResource = (Resource)resources[i];
                if (nearResource != resource)
                {
                    if (heavyAllowed || !nearResource.hasAnyFlag(EntityFlags.Heavy))
                    {
                        if (nearResource.getTargeterCount() == 0 && human.canCarryResource(nearResource))
                        {
                            if (nearResource.isCurrentlyUnstored())
                            {
                                if ((position - nearResource.getPosition()).sqrMagnitude < sqrRadius)
                                {
                                    nearResources.Add(nearResource);
                                    if (nearResources.Count >= max)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return nearResources;
        }

        /// <summary>
        /// Works on a clone of the required amounts, so the caller's object is untouched. Each pick
        /// lowers the needed count of its type, so the total returned is bounded both by max and by
        /// the requirements. Example: needing 2 wood and 1 stone with max 5 returns at most 3.
        /// </summary>
        public List<Resource> findFreeResourcesNear(Resource resource, EntityAmounts requiredResources, float radius, int max, bool heavyAllowed)
        {
            List<Resource> nearResources = new List<Resource>();
            if (requiredResources != null && requiredResources.anyEntities())
            {
                List<Entity> resources = getTypeEntities<Resource>();
                Vector3 position = resource.getPosition();
                float sqrRadius = radius * radius;
                EntityAmounts neededAmounts = requiredResources.clone();
                for (int i = 0, count = resources.Count; i < count; ++i)
                {
                    Resource nearResource = (Resource)resources[i];
                    if (nearResource != resource)
                    {
                        if (heavyAllowed || !nearResource.hasAnyFlag(EntityFlags.Heavy))
                        {
                            if (nearResource.isFree())
                            {
                                if ((position - nearResource.getPosition()).sqrMagnitude < sqrRadius)
                                {
                                    ResourceType neededResourceType = nearResource.getResourceType();
                                    if (neededAmounts.getAmount(neededResourceType) > 0)
                                    {
                                        nearResources.Add(nearResource);
                                        neededAmounts.remove(neededResourceType, 1);
                                        if (nearResources.Count >= max)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return nearResources;
        }

        /// <summary>
        /// Delegates to the navigation graph through the singleton instance.
        /// </summary>
        public NavigationNode findNearestNode(Vector3 position, NodePredicate predicate, object parameter = null)
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestNode(position, predicate, parameter);
        }

        /// <summary>
        /// Passes a height of water level plus 10 to the graph's walkable-node search.
        /// </summary>
        public NavigationNode findNearestWalkableNode(Vector3 position)
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestWalkableNode(position, TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 10);
        }

        /// <summary>
        /// Applies the texture set to every structure and reports whether any structure accepted
        /// it.
        /// </summary>
        public bool setTransitionShader(TextureSet textureSet)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            bool set = false;
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure structure = (Structure)structures[i];
                    if (structure.setTransitionShader(textureSet))
                    {
                        set = true;
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Spreads the work over four frames: structure i updates when its low two bits match
        /// frameIndex's. Example: i = 6 updates on frames 2, 6, 10 and so on.
        /// </summary>
        public void setTransition(float transition, int frameIndex)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    if ((i & (4 - 1)) == (frameIndex & (4 - 1)))
                    {
                        Structure structure = (Structure)structures[i];
                        structure.setTransition(transition);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the static shader to every structure at once.
        /// </summary>
        public void setStaticShader(TextureSet textureSet)
        {
            List<Entity> structures = getTypeEntities<Structure>();
            if (structures != null)
            {
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure structure = (Structure)structures[i];
                    structure.setStaticShader(textureSet);
                }
            }
        }

        /// <summary>
        /// Sums human slot capacity over operational rest places of every team.
        /// </summary>
        public int getHumanCapacity()
        {
            List<Entity> entities = getTypeEntities<Structure>();
            int capacity = 0;
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    Structure structure = (Structure)entities[i];
                    if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Restplace))
                    {
                        capacity += structure.getStructureType().getCapacity(SlotType.Human);
                    }
                }
            }
            return capacity;
        }

        /// <summary>
        /// Sums animal slot capacity over operational shelters of every team.
        /// </summary>
        public int getAnimalCapacity()
        {
            List<Entity> entities = getTypeEntities<Structure>();
            int capacity = 0;
            if (entities != null)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    Structure structure = (Structure)entities[i];
                    if (structure.isOperational() && structure.hasAnyFlag(EntityFlags.Shelter))
                    {
                        capacity += structure.getStructureType().getCapacity(SlotType.Animal);
                    }
                }
            }
            return capacity;
        }

        /// <summary>
        /// Collects the seed points passed to the navigation graph's area coloring. Gates give
        /// points 3 units before and behind along their direction. Other structures give a point 2
        /// units ahead of each door anchor, moved into world space through the renderer, or their
        /// own position when the model has no anchors. The result is null when the player has no
        /// regular structures.
        /// </summary>
        public Vector3[] calculateColorExpansionPositions()
        {
            List<Entity> structures = getTeamEntities(Team.Player).getRegularStructures();
            List<Vector3> positions = null;
            if (structures != null)
            {
                positions = new List<Vector3>();
                for (int i = 0; i < structures.Count; i++)
                {
                    Structure structure = (Structure)structures[i];
                    if (!structure.isDestroyed())
                    {
                        if (structure.hasAnyFlag(EntityFlags.Gate))
                        {
                            //Doors are special as they need the space in front of them
                            positions.Add(structure.getPosition() - (structure.getDirection() * 3));
                            positions.Add(structure.getPosition() + (structure.getDirection() * 3));
                        }
                        else
                        {
                            GameObject[] doorAnchors = Util.getObjectsWithTextTag(structure.getStructureType().getModel(0), "DoorAnchor");
                            GameObject render = structure.getRendererObject();

                            if (doorAnchors != null && doorAnchors.Length > 0)
                            {
                                for (int j = 0; j < doorAnchors.Length; j++)
                                {
                                    GameObject doorLocator = doorAnchors[j];
                                    Vector3 doorPosition = render.transform.TransformPoint(doorLocator.transform.position + doorLocator.transform.forward * 2);
                                    positions.Add(doorPosition);
                                }
                            }
                            else
                            {
                                positions.Add(structure.getPosition());
                            }
                        }
                    }
                }
            }
            return positions != null ? positions.ToArray() : null;
        }

        /// <summary>
        /// Recomputes the seed points from the current structures and hands them to the graph.
        /// </summary>
        public void onNavigationGraphUpdated()
        {
            Vector3[] expandingPositions = calculateColorExpansionPositions();
            mNavigationGraph.onUpdated(expandingPositions);
        }

        /// <summary>
        /// First plant, in index order, whose plant type uses the tree prototype index.
        /// </summary>
        public Plant getFirstPlantedTree(int treePrototypeIndex)
        {
            List<Entity> plants = getTypeEntities<Plant>();
            if (plants != null)
            {
                int plantCount = plants.Count;
                for (int i = 0; i < plantCount; i++)
                {
                    Plant plant = (Plant)plants[i];
                    if (plant.getPlantType().getTreePrototypeIndex() == treePrototypeIndex)
                    {
                        return plant;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Indexes by the team's integer value, which must be below 4.
        /// </summary>
        public TeamEntities getTeamEntities(Team team)
        {
            return mTeamEntities[(int)team];
        }

        /// <summary>
        /// True when any being of the type is male and of adult age or later, without an alive
        /// check. The type list is used without a null check.
        /// </summary>
        public bool anyFertileMales(BeingType beingType)
        {
            List<Entity> beings = getTypeEntities(beingType);
            for (int i = 0, count = beings.Count; i < count; ++i)
            {
                Being human = (Being)beings[i];
                if (human.getGender() == Gender.Male && human.getAge() >= Age.Adult)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flags adult-or-older player residents within radius as Victorious.
        /// </summary>
        public void setResidentVictorious(Vector3 position, float radius)
        {
            List<Human> residents = getTeamEntities(Team.Player).getHumans();
            int residentCount = residents.Count;
            float sqrRadius = radius * radius;
            for (int i = 0; i < residentCount; i++)
            {
                Resident resident = (Resident)residents[i];
                if ((resident.getPosition() - position).sqrMagnitude < sqrRadius)
                {
                    if (resident.getAge() >= Age.Adult)
                    {
                        resident.setStatusFlag(StatusFlags.Victorious);
                    }
                }
            }
        }

        /// <summary>
        /// Offsets the morale of every player resident within radius, of any age.
        /// </summary>
        public void offsetResidentMorale(Vector3 position, float radius, float amount)
        {
            List<Human> residents = getTeamEntities(Team.Player).getHumans();
            int residentCount = residents.Count;
            float sqrRadius = radius * radius;
            for (int i = 0; i < residentCount; i++)
            {
                Resident resident = (Resident)residents[i];
                if ((resident.getPosition() - position).sqrMagnitude < sqrRadius)
                {
                    resident.getMorale().offset(amount);
                }
            }
        }

        /// <summary>
        /// Counts tech types with no matching entity, using the existence rule of isTechUnlocked.
        /// </summary>
        public int countLockedTechs()
        {
            List<EntityType> techs = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();
            int count = 0;
            for (int i = 0; i < techs.Count; i++)
            {
                if (!isTechUnlocked((TechType)techs[i]))
                {
                    count++;
                }
            }
            return count;
        }

        public bool shouldShowMarkers()
        {
            return mShouldShowMarkers;
        }

        /// <summary>
        /// Counts coloring areas from the current seed points.
        /// </summary>
        public int calculateAreaColorCount()
        {
            return mNavigationGraph.calculateAreaColorCount(calculateColorExpansionPositions());
        }

        /// <summary>
        /// Averages the positions of hostile-team raiders. Example: raiders at (0,0,0) and (10,0,4)
        /// give (5,0,2). With no raiders, it returns the settlement position.
        /// </summary>
        public Vector3 getAvgRaiderPosition()
        {
            List<Entity> raiders = getTypeEntities<Raider>(Team.Hostile);
            if (raiders != null && raiders.Count > 0)
            {
                int raiderCount = raiders.Count;
                Vector3 position = Constants.Vector3Zero;
                for (int i = 0; i < raiderCount; i++)
                {
                    Raider raider = (Raider)raiders[i];
                    position += raider.getPosition();
                }
                return position / (float)raiderCount;
            }
            else
            {
                return TransientSingleton<SettlementManager>.CurrentInstance.getSettlementPositon();
            }
        }

        /// <summary>
        /// The persisted part of the manager. NextId starts at 1, so ids are positive.
        /// FindUnstoredResourceCooldown starts at 0, so the first unstored-resource search runs at
        /// once.
        /// </summary>
        private class SaveState
        {
            public List<Entity> Entities;
            public int NextId = 1;
            public float FindUnstoredResourceCooldown = 0;
        }
    }
}
