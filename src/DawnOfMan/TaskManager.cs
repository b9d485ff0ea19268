/*
 * Keeps the player's tasks and work areas in one saved state, creates tasks on request or from
 * work areas, hands them to residents and removes them. Each fixedUpdate updates every task and
 * ticks one sixty-fourth of them. It then flushes tasks queued by destroyTask, assigns the rest in
 * sorted priority order and finally flushes queued work areas. tick() lets each work area spawn at
 * most one new task per call. Destruction is deferred through two pending lists so loops over the
 * live lists keep stable indices, and the targeting and search queries skip tasks already queued.
 * init() initialises whatever tasks and work areas are already in the saved state, so state loaded
 * by deserialize is set up only if it arrives before init runs.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class TaskManager : TransientSingleton<TaskManager>, SelfSerializable
    {
        //----------------------------------------------------------------------
        // Attributes
        //----------------------------------------------------------------------
        private SaveState mSaveState = new SaveState();

        /// <summary>
        /// Tasks passed to destroyTask wait here until fixedUpdate removes them from the saved list
        /// and destroys them, so loops over the live list never see it shrink mid-iteration.
        /// </summary>
        private List<Task> mTasksPendingDestruction;
        /// <summary>
        /// Work areas queued by destroyWorkArea; fixedUpdate removes and destroys them after the
        /// task assignment pass.
        /// </summary>
        private List<WorkArea> mWorkAreasPendingDestruction;

        /// <summary>
        /// Built by init and not part of the saved state; getWorkAreaType(i) reads it by index.
        /// </summary>
        private WorkAreaType[] mWorkAreaTypes;

        /// <summary>
        /// Last camera direction seen by update(); it starts as the zero vector, so the first real
        /// direction triggers faceCamera on every work area.
        /// </summary>
        private Vector3 mCameraDirection;

        /// <summary>
        /// Created in init and destroyed in destroy; getGameObject returns it.
        /// </summary>
        private GameObject mTasksObject;
        private GameObject mWorkAreasObject;

        //----------------------------------------------------------------------
        // Constants
        //----------------------------------------------------------------------
        public const string TasksObjectName = "Tasks";
        public const string WorkAreasObjectName = "WorkAreas";
				
		//performance timers
		PerformanceTimer mUpdateTimer = new PerformanceTimer("TaskManager update()", 0);
		/// <summary>
		/// Each timer wraps one phase: mUpdateTimer the whole fixedUpdate, the others tick, the
		/// assignment pass and each single assignTask call.
		/// </summary>
		PerformanceTimer mTickTimer = new PerformanceTimer("TaskManager tick()",1);
		PerformanceTimer mAssignTimer = new PerformanceTimer("TaskManager assign()",1);
		PerformanceTimer mAssignTaskTimer = new PerformanceTimer("TaskManager assignTask()",1);


        //----------------------------------------------------------------------
        // Creators
        //----------------------------------------------------------------------
        public TaskManager()
        {
            // The saved lists exist from construction, so create calls and deserialize can fill
            // them before init runs.
            mSaveState.Tasks = new List<Task>();
            mSaveState.WorkAreas = new List<WorkArea>();
            mTasksPendingDestruction = new List<Task>();
            mWorkAreasPendingDestruction = new List<WorkArea>();
        }

        public void init()
        {
			//init work area types
			mWorkAreaTypes = new WorkAreaType[]
            {
                new WorkAreaTypeGatherDetail("gather_sticks", "sticks"),
                new WorkAreaTypeObtain("obtain_flint", "flint", (string)null),
                new WorkAreaTypeHunt("hunt"),
                new WorkAreaTypeBank("fish", "raw_fish", null),
                new WorkAreaTypeCollect("collect_and_harvest", new string[] { "berries", "fruit", "nuts", "pulses", "grain" }, (string)null),
                new WorkAreaTypeObtain("obtain_stone", "stone", (string)null),
                new WorkAreaTypeCutDown("cut_down"),

                new WorkAreaTypeBank( "extract_water", "water", "pottery"),
                new WorkAreaTypeCollect( "collect_tannin", "tannin", "tanning"),

                new WorkAreaTypeBank(  "extract_mud", "mud", "thatching" ),
                new WorkAreaTypeObtain("mine_ore", new string[] { "copper_ore", "tin_ore", "iron_ore" }, "copper_smelting")
            };
			
			// Fresh scene objects are created on each init and destroyed again in destroy().
			mTasksObject = new GameObject();
            mTasksObject.name = TasksObjectName;

            mWorkAreasObject = new GameObject();
            mWorkAreasObject.name = WorkAreasObjectName;
			
			

			// Only entries already present at this point are initialised; for a newly constructed
			// manager both lists are empty and these loops do nothing.
			for (int i = 0; i < mSaveState.Tasks.Count; i++)
            {
                mSaveState.Tasks[i].init();
            }

            for (int i = 0; i < mSaveState.WorkAreas.Count; i++)
            {
                mSaveState.WorkAreas[i].init();
            }
        }

        public override void destroy()
        {
            base.destroy();

            // Every task and work area is destroyed before its list is cleared and its scene
            // object removed.
            for (int i = 0; i < mSaveState.Tasks.Count; i++)
            {
                mSaveState.Tasks[i].destroy();
            }

            mSaveState.Tasks.Clear();

            GameObject.Destroy(mTasksObject);

            for (int i = 0; i < mSaveState.WorkAreas.Count; i++)
            {
                mSaveState.WorkAreas[i].destroy();
            }

            mSaveState.WorkAreas.Clear();

            GameObject.Destroy(mWorkAreasObject);

            // Null when init never ran, in which case there are no types to destroy.
            if (mWorkAreaTypes != null)
            {
                for (int i = 0; i < mWorkAreaTypes.Length; i++)
                {
                    mWorkAreaTypes[i].destroy();
                }
            }

            mWorkAreaTypes = null;
        }

        //----------------------------------------------------------------------
        // Public Methods
        //----------------------------------------------------------------------
        public void fixedUpdate(float realTime, float gameTime, int frameIndex)
        {
			mUpdateTimer.startSample();
			
            // With gameTime 0 neither update nor tick runs, but tasks already queued are still
            // flushed below.
            if (gameTime > 0)
			{
				// The count is taken once; destroyTask only queues tasks, so the list keeps this
				// length through both passes.
				int count = mSaveState.Tasks.Count;
            
				// Task update
				for (int i = 0; i < count; i++)
				{
					Task task = mSaveState.Tasks[i];
					if (!task.update(realTime, gameTime))
					{
						destroyTask(task);
					}
				}
			
                // Task tick
                for (int i = 0; i < count; i++)
                {
					// Spreads ticks over 64 frames: a task ticks only when the low six bits of its
					// index equal frameIndex, e.g. frameIndex 5 ticks tasks 5, 69, 133 and so on.
					// A frameIndex outside 0..63 ticks none.
					if ((i & 63) == frameIndex)
					{
                    	Task task = mSaveState.Tasks[i];
                    	if (!task.tick())
                    	{
                        	destroyTask(task);
                    	}
					}
                }
			}

            // The flush runs after both passes because removal shifts later tasks down, which
            // would break the indices used above.
            for (int i = 0; i < mTasksPendingDestruction.Count; i++)
            {
                Task task = mTasksPendingDestruction[i];
                mSaveState.Tasks.Remove(task);
                task.destroy();
            }

            mTasksPendingDestruction.Clear();
			
            if (gameTime > 0)
			{
				mAssignTimer.startSample();
				// Assignment runs after the flush, so removed tasks are never handed out, and it
				// is skipped entirely when no tasks exist.
				if (mSaveState.Tasks.Count > 0)
					assignTasks();
				mAssignTimer.stopSample();
			}

            // Work areas queued during this step, including those queued by spawnTasks through
            // refreshWorkAreaTasks, are removed last.
            for (int i = 0; i < mWorkAreasPendingDestruction.Count; i++)
            {
                WorkArea workArea = mWorkAreasPendingDestruction[i];
                mSaveState.WorkAreas.Remove(workArea);
                workArea.destroy();
            }

            mWorkAreasPendingDestruction.Clear();

            mUpdateTimer.stopSample();
        }

        public void update()
        {
            // Work areas are re-oriented only when the camera direction changes, not every frame.
            Vector3 cameraDirection = GameCamera.CurrentInstance.getDirection();
            // Unity's Vector3 inequality tolerates tiny differences, so only a noticeable rotation
            // triggers the refresh.
            if (mCameraDirection != cameraDirection)
            {
                for (int i = 0; i < mSaveState.WorkAreas.Count; i++)
                {
                    mSaveState.WorkAreas[i].faceCamera();
                }

                mCameraDirection = cameraDirection;
            }
        }

        public void tick(float timeStep)
        {
			mTickTimer.startSample();
			
            // The count is cached; spawnTasks can only queue a work area for destruction, never
            // remove it, so indices stay valid.
            for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
			{
				spawnTasks(mSaveState.WorkAreas[i]);
			}
			
			mTickTimer.stopSample();
        }

        private void assignTasks()
        {
            // Do not release resident workers from their task during an alert
            if (SettlementManager.CurrentInstance.getAlertLevel() != AlertLevel.NoAlert)
            {
                return;
            }

            // One array per pass is handed to every assignTask call below, so whatever
            // EntityManager stores in it is shared across this pass's tasks and dropped
            // afterwards.
            TaskAvailability[] availableTools = new TaskAvailability[9];

            List<Human> residents = new List<Human>();
            List<Human> humans = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans();
            int humansCount = humans.Count;
            for (int i = 0; i < humansCount; i++)
            {
                // The cast requires every player human to be a Resident; any other Human would
                // throw InvalidCastException.
                Resident resident = (Resident)humans[i];
                if (resident.canBeAssignedTask())
                {
                    residents.Add(resident);
                }
            }

            // Tasks are visited in the ascending order produced by priorityComparer, and every
            // call receives the same candidate list.
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
				
				mAssignTaskTimer.startSample();
                assignTask(mSaveState.Tasks[i], availableTools, residents);
				mAssignTaskTimer.stopSample();
            }
        }

        private void assignTask(Task task, TaskAvailability[] availableTools, List<Human> candidates)
        {
            // Tasks that report they cannot be assigned are skipped without touching the
            // candidates.
            if (task.canBeAssigned())
            {
                EntityManager.CurrentInstance.assignTask(task, availableTools, candidates);
            }
        }

        /// <summary>
        /// Adds at most one task to a work area per call: only while the area has fewer tasks than
        /// getMaxTasks, and only for the first target resource type still under its limit.
        /// excludeTask is left out of both counts, which lets refreshWorkAreaTasks replace a task
        /// that is being destroyed.
        /// </summary>
        private void spawnTasks(WorkArea workArea, Task excludeTask = null)
        {
            WorkAreaType workAreaType = workArea.getWorkAreaType();
            
			int taskCount = countTasks(workArea, excludeTask);
            if (taskCount < workArea.getMaxTasks())
            {
                int outputResourceTypeCount = workAreaType.getTargetResourceTypeCount();
                SettlementManager settlement = SettlementManager.CurrentInstance;
                EntityManager entityManager = EntityManager.CurrentInstance;
                
                for (int i = 0; i < outputResourceTypeCount; i++)
                {
                    ResourceType resourceType = workAreaType.getTargetResourceType(i);
                    
					// Headroom is the limits manager's remaining amount minus what this area's
					// tasks are predicted to produce; e.g. 20 allowed and 15 predicted leaves 5,
					// so a task is created, while 20 predicted leaves 0 and the next resource type
					// is tried.
					int amountToLimit = LimitsManager.CurrentInstance.getAmountToLimit(resourceType);
                    amountToLimit -= countTaskResources(workArea, excludeTask, resourceType);

                    if (amountToLimit > 0)
                    {
                        bool configurationFailure;
                        Task newTask = workAreaType.createTask(workArea.getPosition(), workArea.getRadius(), out configurationFailure);
                        if (newTask != null)
                        {
                            // The work area id ties the task to this area; countTasks,
                            // countTaskResources and refreshWorkAreaTasks all match on it.
                            newTask.setWorkAreaId(workArea.getId());

                        }
                        else if (configurationFailure)
                        {
                            // A null task with configurationFailure set means the area can yield
                            // no more work: the player gets a message, the area is queued for
                            // removal and dropped from the selection.
                            MessageLog.CurrentInstance.add(StringList.get("message_work_area_exhausted") + StringList.get("colon") + workAreaType.getName(), workAreaType.getIcon(), null, workArea.getPosition(), MessageFlags.None);
                            destroyWorkArea(workArea);
                            Selection.CurrentInstance.deselect(workArea);
                        }

                        // The break applies whether or not a task was created, so a null result
                        // without failure simply waits for a later tick.
                        break;
                    }
                }
            }
        }

        public void addTask(Task task)
        {
            // Each add re-sorts the whole list, so an index taken before an add may point at a
            // different task afterwards.
            mSaveState.Tasks.Add(task);

            // Sorting by priority since this list will be read our of order
            // during task assignment - priority for each task is ensured
            // to be less than 1
            mSaveState.Tasks.Sort(priorityComparer);
        }

        /// <summary>
        /// Scales by 1000 and rounds, so priorities within about 0.0005 compare equal; e.g. 0.25
        /// against 0.7 gives 250 - 700 = -450, placing lower priority values first. Because
        /// priorities stay below 1, the difference stays well inside int range.
        /// </summary>
        private int priorityComparer(Task a, Task b)
        {
            return Mathf.RoundToInt(a.getPriority() * 1000) - Mathf.RoundToInt(b.getPriority() * 1000);
        }

        public int getTaskCount()
        {
            return mSaveState.Tasks.Count;
        }

        public Task getTask(int i)
        {
            // The index refers to the current sorted order and includes tasks queued for
            // destruction.
            return mSaveState.Tasks[i];
        }

        /// <summary>
        /// Detaches all performers at once but only queues the task; it stays in the saved list
        /// until fixedUpdate flushes it.
        /// </summary>
        public void destroyTask(Task task)
        {
            if (task == null)
            {
                throw new GameException("Can not destroy null task");
            }

            // isDestroyed becomes true only when the flush destroys the task, so this guard
            // catches flushed tasks, not ones that are merely queued.
            if (task.isDestroyed())
            {
                throw new GameException("Can not destroy destroyed task");
            }

            EntityList<Human> performers = task.getPerformers();
            // Element 0 is read every time, so the loop ends only as clearTask shrinks this list.
            while (performers.Count > 0)
            {
                Human performer = performers[0];
                performer.clearTask();
                // Performers still finishing the task are moved on: swimmers head for the nearest
                // dry navigation node, others go idle.
                if (performer.isFinalizingTask())
                {
                    if (performer.isSwimming())
                    {
                        //exit the water
                        NavigationNode navNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(performer.getPosition());
                        // If no dry node is found, the swimmer is left where it is.
                        if (navNode != null)
                        {
                            performer.goTo(navNode.getPosition(), 1);
                        }
                    }
                    else
                    {
                        performer.setIdle(AnimationType.Count);
                    }
                }
            }

            // Runs before queueing so spawnTasks can ignore this task when counting and spawn a
            // replacement in its work area straight away.
            refreshWorkAreaTasks(task);      
            mTasksPendingDestruction.Add(task);
        }

        public bool isPendingDestruction(Task task)
        {
            // Linear search over the pending list.
            return mTasksPendingDestruction.Contains(task);
        }

        public void destroyWorkArea(WorkArea workArea)
        {
            // Only queues; the area stays live and is still ticked until fixedUpdate flushes it.
            mWorkAreasPendingDestruction.Add(workArea);
        }

        public void setWorkAreaPerimetersVisible(bool visible)
        {
            for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
            {
                mSaveState.WorkAreas[i].setPerimeterVisible(visible);
            }
        }

        public bool anyTasksTargeting(PhysicalEntity entity)
        {
            // The entity overloads wrap the entity in a TaskTarget and fall through to
            // getTaskTargetting.
            return anyTasksTargeting(new TaskTarget(entity));
        }

        public bool anyTasksTargeting(PhysicalEntity entity, Type[] types)
        {
            return anyTasksTargeting(new TaskTarget(entity), types);
        }

        public bool anyTasksTargeting(TaskTarget taskTarget)
		{
			return getTaskTargetting(taskTarget) != null;
		}

        public bool anyTasksTargeting(TaskTarget taskTarget, Type[] types)
        {
            return getTaskTargetting(taskTarget, types) != null;
        }

        public Task getTaskTargetting(PhysicalEntity entity, Type[] types)
        {
            return getTaskTargetting(new TaskTarget(entity), types);
        }

        /// <summary>
        /// Returns the first live task in sorted priority order that targets the given target;
        /// queued tasks are ignored.
        /// </summary>
        public Task getTaskTargetting(TaskTarget taskTarget)
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task.isTargetting(taskTarget) && !mTasksPendingDestruction.Contains(task))
                {
                    return task;
                }
            }

            return null;
        }

        public Task getTaskTargetting(TaskTarget taskTarget, Type[] types)
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                // Array.IndexOf matches the exact runtime type, so subclasses of a listed type do
                // not match, unlike the generic overloads that use is.
                if (task.isTargetting(taskTarget) && Array.IndexOf(types, task.GetType()) != -1 && !mTasksPendingDestruction.Contains(task))
                {
                    return task;
                }
            }

            return null;
        }

        public bool anyTasksTargeting<T>(PhysicalEntity physicalEntity)
            where T : Task
        {
            return anyTasksTargeting<T>(new TaskTarget(physicalEntity));
        }

        public bool anyTasksTargeting<T>(TaskTarget taskTarget)
            where T : Task
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                // is T also accepts subclasses of T.
                if (task is T && task.isTargetting(taskTarget) && !mTasksPendingDestruction.Contains(task))
                {
                    return true;
                }
            }

            return false;
        }

        public void cancelTasks<T>(TaskTarget taskTarget)
		    where T : Task
		{
			for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
			{
				T task = mSaveState.Tasks[i] as T;
				// Cancelling only queues, so count and indices stay valid; the pending check skips
				// tasks already queued earlier.
				if (task != null && task.isTargetting(taskTarget) && !mTasksPendingDestruction.Contains(task))
				{
					cancelTask(task);
				}
			}
        }

        public void cancelTasks(TaskTarget taskTarget)
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task != null && task.isTargetting(taskTarget) && !mTasksPendingDestruction.Contains(task))
                {
                    cancelTask(task);
                }
            }
        }

        public void cancelTasks(Selection selection)
        {
            // A task targeting several selected entities is cancelled at most once: after the
            // first match it is pending and the check fails for the remaining entities.
            for (int i = 0, c1 = mSaveState.Tasks.Count; i < c1; i++)
            {
                for (int j = 0; j < selection.getCount(); j++)
                {
                    PhysicalEntity entity = selection.getEntity(j);
                    if (mSaveState.Tasks[i].isTargetting(new TaskTarget(entity)) && !mTasksPendingDestruction.Contains(mSaveState.Tasks[i]))
                    {
                        cancelTask(mSaveState.Tasks[i]);
                    }
                }
                

            }
        }

        /// <summary>
        /// Compares squared distances to avoid square roots; with the strict comparison the
        /// earliest task in list order wins a tie. Returns null when no unassigned live task of
        /// type T exists.
        /// </summary>
        public Task findNearestUnassignedTask<T>(Vector3 position)
            where T : Task
        {
            Task result = null;
            float distance2 = float.MaxValue;

            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task is T && task.getPerformerCount() == 0 && !mTasksPendingDestruction.Contains(task))
                {
                    float taskPositionDistance2 = (task.getPosition() - position).sqrMagnitude;
                    if (taskPositionDistance2 < distance2)
                    {
                        distance2 = taskPositionDistance2;
                        result = task;
                    }
                }
            }

            return result;
        }

        public void setPriority(Selection selection, bool highPriority)
        {
            for (int i = 0; i < selection.getCount(); i++)
            {
                PhysicalEntity entity = selection.getEntity(i);
                // Only entities that offer the priority context action are changed.
                if (entity.shouldHavePriorityContextAction())
                {
                    entity.setHighPriority(highPriority);
                    entity.refreshWarning();

                    Structure structure = entity as Structure;
                    // An unbuilt structure with no build task gets one here, before
                    // setTaskPriotity runs, so the new task also receives the priority flag.
                    if (structure != null && !structure.isBuilt() && !TaskManager.CurrentInstance.anyTasksTargeting<TaskBuild>(structure))
                    {
                        TaskManager.CurrentInstance.createEntityTask<TaskBuild>(structure);
                    }

                    setTaskPriotity(entity, highPriority) ;
                }
            }
        }

        private void setTaskPriotity(PhysicalEntity entity, bool highPriority)
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                // Flags every live task that targets the entity.
                if (!mTasksPendingDestruction.Contains(mSaveState.Tasks[i]) && mSaveState.Tasks[i].isTargetting(new TaskTarget(entity)))
                {
                    mSaveState.Tasks[i].setHighPriority(highPriority);
                }
            }
        }

        public void cancelTask(Task task)
        {
            // A destroyed task is ignored; otherwise onCancel runs before destroyTask detaches the
            // performers.
            if (!task.isDestroyed())
            {
                task.onCancel();

                destroyTask(task);
            }
        }

        public Task createTask(PhysicalEntity entity, ContextActionType contextAction)
        {
            // Terrain actions target the entity's wrapped terrain object and the rest target the
            // entity itself; an action with no case throws.
            switch (contextAction)
            {
                case ContextActionType.CutDown:
                    TreeRef treeRef = entity.getWrappedTerrainEntity() as TreeRef;
                    // Cut down needs a tree; any other wrapped terrain object throws
                    // GameException.
                    if (treeRef == null)
                    {
                        throw new GameException("No tree while trying to generate cut down task for entity: " + entity);
                    }

                    return createTerrainTask<TaskCutDown>(treeRef);
                case ContextActionType.Harvest:
                    return createTerrainTask<TaskHarvest>(entity.getWrappedTerrainEntity());
                case ContextActionType.Collect:
                    return createTerrainTask<TaskCollect>(entity.getWrappedTerrainEntity());
                case ContextActionType.GatherDetail:
                    return createTerrainTask<TaskGatherDetail>(entity.getWrappedTerrainEntity());
                case ContextActionType.GatherProp:
                    return createTerrainTask<TaskGatherProp>(entity.getWrappedTerrainEntity());
                case ContextActionType.Repair:
                    return createEntityTask<TaskRepair>(entity);
                case ContextActionType.Hunt:
                    {
                        TaskHunt taskHunt = createEntityTask<TaskHunt>(entity);
                        // The cast assumes hunting targets are Animals; the performer cap comes
                        // from the animal itself.
                        taskHunt.setMaxPerformers(((Animal)entity).getMaxHunters());

                        return taskHunt;
                    }
                case ContextActionType.Capture:
                    return createEntityTask<TaskCapture>(entity);
                case ContextActionType.Butcher:
                    return createEntityTask<TaskButcher>(entity);
                case ContextActionType.Slaughter:
                    return createEntityTask<TaskSlaughter>(entity);
                case ContextActionType.Recycle:
                    return createEntityTask<TaskRecycle>(entity);
                case ContextActionType.Upgrade:
                    return createEntityTask<TaskUpgrade>(entity);
                case ContextActionType.Fish:
                    return createTerrainTask<TaskFish>(entity.getWrappedTerrainEntity());
                case ContextActionType.ExtractMud:
                    return createTerrainTask<TaskExtractMud>(entity.getWrappedTerrainEntity());
                case ContextActionType.ExtractWater:
                    // entity as Structure yields null for non-structures, in which case the bank
                    // becomes the target.
                    return createTaskExtractWater(entity as Structure, entity.getWrappedTerrainEntity() as BankRef);
                case ContextActionType.Refuel:
                    return createEntityTask<TaskFuel>(entity);
                case ContextActionType.Plant:
                    return createEntityTask<TaskPlant>(entity);
                case ContextActionType.Shear:
                    return createEntityTask<TaskShear>(entity);
                case ContextActionType.Milk:
                    return createEntityTask<TaskMilk>(entity);
                case ContextActionType.KeepAnimals:
                    return createEntityTask<TaskKeepAnimals>(entity);
                case ContextActionType.Mine:
                    {
                        // Minable entities are mined through their terrain object; anything else
                        // becomes an underground mine task on the entity.
                        if (entity is MinableEntity)
                        {
                            return createTerrainTask<TaskMine>(entity.getWrappedTerrainEntity());
                        }
                        
						else
						{
							return createEntityTask<TaskMineUnderground>(entity);
						}
					}
                default:
                    throw new Exception("Could not create task for context action: " + contextAction);
            }

        }

        public WorkArea createWorkArea(Vector3 position, float radius, int workAreaTypeIndex)
        {
            // Ids come from the saved counter, start at 1 and are never reused, so they survive
            // save and load.
            WorkArea workArea = new WorkArea(position, radius, workAreaTypeIndex, mSaveState.NextWorkAreaId++);
            workArea.init();
            mSaveState.WorkAreas.Add(workArea);

            return workArea;
        }
        
        public T createTerrainTask<T>(TerrainRef terrainRef)
            where T : TaskTerrain, new()
        {
            // Ids come from NextId, starting at 1. initState runs before init and addTask, so the
            // task's state, including its priority, is set before it is sorted into the list.
            T task = new T();
            task.initState(mSaveState.NextId++, terrainRef);
            task.init();
            addTask(task);

            return task;
        }

        public T createEntityTask<T>(PhysicalEntity entity)
            where T : TaskEntity, new()
        {
            // A null entity is rejected before an id is consumed.
            if (entity == null)
            {
                throw new Exception("Trying to create entity task for null entity");
            }

            T task = new T();
            task.initState(mSaveState.NextId++, entity);
            task.init();

            addTask(task);

            return task;
        }

        public TaskCraft createTaskCraft(Structure structure, CraftRecipe craftRecipe, EntityAmounts optionalMaterials)
        {
            TaskCraft task = new TaskCraft();
            task.initState(mSaveState.NextId++, structure, craftRecipe, optionalMaterials);
            task.init();

            addTask(task);

            return task;
        }

        public TaskExtractWater createTaskExtractWater(Structure structure, BankRef bank)
        {
            TaskExtractWater task = new TaskExtractWater();
            // A non-null structure wins over the bank; only one of the two becomes the target.
            if (structure != null)
            {
                task.initState(mSaveState.NextId++, structure);
            }
            else
            {
                task.initState(mSaveState.NextId++, bank);
            }

            task.init();

            addTask(task);

            return task;
        }

        public GameObject getGameObject()
        {
            return mTasksObject;
        }

        public GameObject getWorkAreasGameObject()
        {
            return mWorkAreasObject;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
		{
			// The whole SaveState is written, including both id counters, so new ids continue
			// where the save left off; the pending lists and work area types are not part of it.
			serializer.serialize(mSaveState, serializerState);
		}
		
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

        public Task findById(int id)
        {
            // Linear search that includes tasks queued for destruction; null when no id matches.
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                if (mSaveState.Tasks[i].getId() == id)
                {
                    return mSaveState.Tasks[i];
                }
            }

            return null;
        }
        
        public WorkArea workAreaCast(Ray ray)
        {
            for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
            {
                // Returns the first area in list order whose bounds the ray hits, which need not
                // be the closest.
                if (mSaveState.WorkAreas[i].getBounds().IntersectRay(ray))
                {
                    return mSaveState.WorkAreas[i];
                }
            }

            return null;
        }

        public List<WorkAreaEntity> workAreaCast(Rect screenRect, int max)
        {
            int count = mSaveState.WorkAreas.Count;
            List<WorkAreaEntity> result = new List<WorkAreaEntity>();
            Camera camera = GameCamera.CurrentInstance.getCameraComponent();
            for (int i = 0; i < count; i++)
            {
                WorkArea workArea = mSaveState.WorkAreas[i];

                // Only the screen x and y of the projected centre are tested against the
                // rectangle.
                Vector3 screenPosition = camera.WorldToScreenPoint(workArea.getPosition());

                if (screenRect.Contains(new Vector2(screenPosition.x, screenPosition.y)))
                {
                    // Each hit gets a new, initialised WorkAreaEntity wrapper.
                    WorkAreaEntity entity = new WorkAreaEntity(workArea);
                    entity.init();
                    result.Add(entity);
                }

                if (result.Count >= max)
                {
                    break;
                }
            }

            return result;
        }

        public WorkArea findNearestWorkArea(Vector3 position, string id)
        {
            int count = mSaveState.WorkAreas.Count;
            float smallestDistance = float.MaxValue;
            WorkArea smallestDistanceWorkArea = null;

            for (int i = 0; i < count; i++)
            {
                WorkArea workArea = mSaveState.WorkAreas[i];
                if (workArea.getWorkAreaType().getId() == id)
                {
                    // Distance is measured to each area's centre; null when no area has the
                    // requested type id.
                    float distance = Vector3.Distance(position, workArea.getPosition());
                    if (distance < smallestDistance)
                    {
                        smallestDistance = distance;
                        smallestDistanceWorkArea = workArea;
                    }
                }
            }

            return smallestDistanceWorkArea;
        }

        public List<WorkArea> findSameNearbyWorkAreas(WorkAreaEntity entity, float radius)
        {
            List<WorkArea> result = new List<WorkArea>();

            int count = mSaveState.WorkAreas.Count;
            float radius2 = radius * radius;

            for (int i = 0; i < count; i++)
            {
                WorkArea candidate = mSaveState.WorkAreas[i];
                // The work area type is not compared: every other area whose centre lies strictly
                // within radius of the entity is returned, the entity's own area excluded. Squared
                // distances avoid square roots.
                if ((entity.getPosition() - candidate.getPosition()).sqrMagnitude < radius2 &&
                    entity.getWorkArea() != candidate)
                {
                    result.Add(candidate);
                }
            }

            return result;
        }

        public int countTasks(WorkArea workArea, Task excludeTask)
        {
            int count = 0;
            for (int i = 0, tasksCount = mSaveState.Tasks.Count; i < tasksCount; i++)
            {
                Task task = mSaveState.Tasks[i];
                // Every task linked to the area counts, including queued ones, except excludeTask.
                if (task != excludeTask && task.getWorkAreaId() == workArea.getId())
                {
                    count++;
                }
            }

            return count;
        }

        public int countTaskResources(WorkArea workArea, Task excludeTask, ResourceType resourceType)
        {
            int count = 0;
            for (int i = 0, tasksCount = mSaveState.Tasks.Count; i < tasksCount; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task != excludeTask && task.getWorkAreaId() == workArea.getId())
                {
                    // Sums each linked task's predicted output of one resource type; spawnTasks
                    // subtracts this from the limit headroom.
                    count += task.getPredictedProducedResources(resourceType);
                }
            }

            return count;
        }

        public bool anyTasks(string typeName, int minPerformers)
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                // Compares the runtime type's short name, so a subclass does not match its base's
                // name; minPerformers 0 matches any task of that type.
                if (task.GetType().Name == typeName && task.getPerformerCount() >= minPerformers)
                {
                    return true;
                }
            }

            return false;
        }

        public bool anyWorkAreas(string id, int maxWorkers)
        {
            for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
            {
                WorkArea workArea = mSaveState.WorkAreas[i];
                // True when an area of the given type id allows at least maxWorkers tasks.
                if (workArea.getWorkAreaType().getId() == id && workArea.getMaxTasks() >= maxWorkers)
                {
                    return true;
                }
            }

            return false;
        }

        public bool anyTask<T>(PhysicalEntityType physicalEntityType)
    where T : Task
        {
            for (int i = 0, tCount = mSaveState.Tasks.Count; i < tCount; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task is T)
                {
                    PhysicalEntity taskTarget = task.getTargetEntity();
                    // Tasks without a target entity are skipped; queued tasks are not filtered out
                    // here.
                    if (taskTarget != null && taskTarget.getPhysicalEntityType() == physicalEntityType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public int countTasks<T>(PhysicalEntityType physicalEntityType)
            where T : Task
        {
            int coutTasks = mSaveState.Tasks.Count;
            int result = 0;
            for (int i = 0; i < coutTasks; i++)
            {
                Task task = mSaveState.Tasks[i];
                if (task is T)
                {
                    // Counting counterpart of anyTask<T>(PhysicalEntityType), with the same
                    // filters.
                    PhysicalEntity taskTarget = task.getTargetEntity();
                    if (taskTarget != null && taskTarget.getPhysicalEntityType() == physicalEntityType)
                    {
                        result++;
                    }
                }
            }
            return result;

        }

        public bool anyTask<T>() 
            where T : Task
        {
            for (int i = 0, count = mSaveState.Tasks.Count; i < count; i++)
            {
                Task task = mSaveState.Tasks[i];
                // is T also matches subclasses, and queued tasks count.
                if (task is T)
                {
                    return true;
                }
            }

            return false;
        }

        public int getWorkAreaTypeCount()
        {
            return mWorkAreaTypes.Length;
        }

        public WorkAreaType getWorkAreaType(int i)
        {
            return mWorkAreaTypes[i];
        }

        public int getWorkAreaCount()
        {
            return mSaveState.WorkAreas.Count;
        }

        public WorkArea getWorkArea(int i)
        {
            return mSaveState.WorkAreas[i];
        }

        public int getWorkAreaIndex(WorkArea workArea)
        {
            for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
            {
                if (mSaveState.WorkAreas[i] == workArea)
                {
                    return i;
                }
            }

            // -1 when the area is not in the list.
            return -1;
        }

        public void selectWorkArea(float offset)
        {
            Selection selection = Selection.CurrentInstance;

            int count = mSaveState.WorkAreas.Count;
            // Does nothing when there are no work areas; otherwise exactly one area ends up
            // selected and focused.
            if (count > 0)
            {
                GameCamera camera = GameCamera.CurrentInstance;
                Vector3 cameraPosition = camera.getPosition();
                // Crossing up with the view direction gives a horizontal axis across the view; dot
                // products with it measure each area's sideways offset from the camera.
                Vector3 cameraNormal = Vector3.Cross(Constants.Vector3Up, camera.getDirection()).normalized;
                
                // The search is seeded with the first area; because lower scores win, an area on
                // the requested side always beats one on the other side.
                WorkArea bestCandidate = mSaveState.WorkAreas[0];
                float bestCandidateScore = workAreaSelectScore(bestCandidate, offset, cameraPosition, cameraNormal);
                for (int i = 1; i < count; i++)
                {
                    WorkArea candidate = mSaveState.WorkAreas[i];
                    float candidateScore = workAreaSelectScore(mSaveState.WorkAreas[i], offset, cameraPosition, cameraNormal);
                    if (candidateScore < bestCandidateScore)
                    {
                        bestCandidate = candidate;
                        bestCandidateScore = candidateScore;
                    }
                }

                selection.clear(false);
                selection.select(WorkAreaEntity.create(bestCandidate));
                GameCamera.CurrentInstance.focus(bestCandidate.getPosition());
            }
        }

        private float workAreaSelectScore(WorkArea workArea, float direction, Vector3 cameraPosition, Vector3 cameraNormal)
        {
            // Selected areas score float.MaxValue so they lose to any unselected one.
            if (Selection.CurrentInstance.isSelected(workArea))
            {
                return float.MaxValue;
            }

            Vector3 distance = workArea.getPosition() - cameraPosition;
            float dot = Vector3.Dot(distance, cameraNormal);
            // An area on the requested side scores its sideways distance, so the nearest wins; one
            // on the other side scores 100000 minus it, so the farthest wins and selection wraps
            // around. E.g. offset +1: dot 30 scores 30 and dot -50 scores 99950; with only dots
            // -50 and -10, scores 99950 and 99990 pick the -50 area. A dot of 0 counts as the
            // requested side.
            if (dot * direction < 0)
            {
                return 100000 - Mathf.Abs(dot);
            }

            return Mathf.Abs(dot);
        }

        public void refreshWorkAreaTasks(Task task)
        {
            int workAreaId = task.getWorkAreaId();
            // Negative ids mean the task belongs to no work area.
            if (workAreaId >= 0)
            {
                for (int i = 0, count = mSaveState.WorkAreas.Count; i < count; i++)
                {
                    // Work area ids are unique, so at most one area matches.
                    if (mSaveState.WorkAreas[i].getId() == workAreaId)
                    {
                        spawnTasks(mSaveState.WorkAreas[i], task);
                    }
                }
            }
        }

        /// <summary>
        /// Each harvest or collect task adds its tree's produced resources once per parameter set
        /// whose mode is collection or harvesting, so a tree qualifying on both sets adds both.
        /// </summary>
        public EntityAmounts calculatePredictedTreeProduction()
        {
            EntityAmounts result = new EntityAmounts();
            for (int i = 0; i < mSaveState.Tasks.Count; i++)
            {
                TaskTerrain taskTerrain = mSaveState.Tasks[i] as TaskTerrain;

                if ( taskTerrain is TaskHarvest || taskTerrain is TaskCollect )
                {
                    // The cast requires every harvest and collect task to target a tree; any other
                    // terrain ref throws InvalidCastException.
                    TreeRef tree = (TreeRef)taskTerrain.getTerrainRef();
                    TreePrototypeParameters prototype = TerrainManager.CurrentInstance.getTreePrototype(tree);

                    if (prototype.GameplayParameters.ProductionMode == ProductionMode.Collection ||
                        prototype.GameplayParameters.ProductionMode == ProductionMode.Harvesting)
                    {
                        result.add(prototype.GameplayParameters.ProducedResources);
                    }

                    if (prototype.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection ||
                        prototype.SecondaryGameplayParameters.ProductionMode == ProductionMode.Harvesting)
                    {
                        result.add(prototype.SecondaryGameplayParameters.ProducedResources);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts plant and harvest tasks for one tree prototype whose performer is absent or not
        /// yet planting or harvesting, so a task whose performer is still on the way counts as
        /// unassigned.
        /// </summary>
        public int calculateUnassignedTaskCount(int treePrototypeIndex)
        {
            int count = mSaveState.Tasks.Count;
            int result = 0;
            for (int i = 0; i < count; i++)
            {
                TaskPlant taskPlant = mSaveState.Tasks[i] as TaskPlant;
                if (taskPlant != null && 
                    !(taskPlant.getPerformer() != null && taskPlant.getPerformer().isPlanting()) &&
                    taskPlant.getPlant().getPlantType().getTreePrototypeIndex() == treePrototypeIndex)
                {
                    result++;
                }

                TaskHarvest taskHarvest = mSaveState.Tasks[i] as TaskHarvest;
                if (taskHarvest != null &&
                    !(taskHarvest.getPerformer() != null && taskHarvest.getPerformer().isHarvesting()) &&
                    taskHarvest.getTree().getTreePrototypeIndex() == treePrototypeIndex)
                {
                    result++;
                }
            }

            return result;
        }

        public int countBuildTasks(BuildableType buildableType)
        {
            int count = mSaveState.Tasks.Count;
            int result = 0;
            for (int i = 0; i < count; i++)
            {
                TaskBuild taskBuild = mSaveState.Tasks[i] as TaskBuild;
                // Only build tasks whose target's entity type equals buildableType are counted.
                if (taskBuild != null &&
                    taskBuild.getTargetEntity().getEntityType() == buildableType)
                {
                    result++;
                }
            }

            return result;
        }

        public float getWorkLoad()
        {
            // Tasks per resident, queued ones included; e.g. 12 tasks for 8 residents gives 1.5.
            // With no residents it returns 0 instead of dividing by zero.
            int numAvailableResidents = EntityManager.CurrentInstance.getResidentCount();

            if (numAvailableResidents > 0)
                return (float)mSaveState.Tasks.Count / numAvailableResidents;
            else
                return 0;
        }

        //----------------------------------------------------------------------
        // CancelConstruction
        //----------------------------------------------------------------------
        public void cancelConstruction(Buildable buildable)
        {
            // Built buildables are left untouched.
            if (!buildable.isBuilt())
            {
                // With a build task present, every live task targeting the buildable is cancelled,
                // not only the build task; without one the entity is destroyed at once.
                if (TaskManager.CurrentInstance.anyTasksTargeting<TaskBuild>(buildable))
                {
                    TaskManager.CurrentInstance.cancelTasks(new TaskTarget(buildable));
                }
                else
                {
                    EntityManager.CurrentInstance.destroyPhysicalEntity(buildable);
                }

                GameGuiManager.CurrentInstance.requestRefresh(buildable);

                // A transport also refreshes the GUI of its producer structure.
                Transport transport = buildable as Transport;
                if (transport != null && transport.getProducerStructure() != null)
                {
                    GameGuiManager.CurrentInstance.requestRefresh(transport.getProducerStructure());
                }
            }
        }

        //----------------------------------------------------------------------
        // Saving and Loading
        //----------------------------------------------------------------------
        private class SaveState
        {
            /// <summary>
            /// Kept sorted by priorityComparer through addTask.
            /// </summary>
            public List<Task> Tasks;
            public List<WorkArea> WorkAreas;

            /// <summary>
            /// Both counters start at 1 and only increase; they are saved so ids stay unique across
            /// loads.
            /// </summary>
            public int NextId = 1;
            public int NextWorkAreaId = 1;
        }
    }
}
