/*
 * Defines the base for all work orders that residents can be assigned to, with a marker object
 * placed over the work spot in the scene. A subclass fills in markers, icons, completion and
 * priority group, and may override the targets, materials, tools and limits used in the checks.
 * The required order is initState, then init, then repeated update and tick calls, and finally
 * destroy. Assignment is checked in two stages: canBeAssigned for the task on its own, then
 * canAssign for each human. All persistent data lives in one TaskSaveState, which serialize and
 * deserialize write and read as a whole.
 */
using MeldeMex;
using UnityEngine;


namespace DawnOfMan
{
	
	public abstract class Task : SelfSerializable
	{
		/// <summary>
		/// Marker object created in init and cleared in destroy; isInited and isDestroyed both test
		/// it, so a task that was never initialised also reports itself as destroyed.
		/// </summary>
		protected GameObject mObject;
		/// <summary>
		/// Reading Renderer.material in Unity gives a per-object copy of the material, so destroy
		/// must release it explicitly.
		/// </summary>
		private Material mMaterial;

		public abstract Texture2D getMarker();
		public abstract Texture2D getIcon();
		public abstract bool isDone();
		public abstract TaskPriorityGroup getPriorityGroup();

		/// <summary>
		/// Holds everything that gets serialized for a task. Subclasses put their own state object
		/// in DerivedState so that it is saved in the same pass.
		/// </summary>
		protected class TaskSaveState
		{
			public int Id;
			public EntityList<Human> Performers;
			public Vector3 Position;
			public bool Direct;
			public bool HighPriority;
			/// <summary>
			/// RealTime and GameTime are totals built up by update. GameTime drives getPriority,
			/// and RealTime drives the timeout for Temporary markers.
			/// </summary>
			public float RealTime;
			public float GameTime;
			public bool Done = false;
			public object DerivedState;
			/// <summary>
			/// Starts at -1. setWorkAreaId replaces it.
			/// </summary>
			public int WorkAreaId = -1;
		};
		protected TaskSaveState mTaskSaveState = new TaskSaveState();

		public Task()
		{
			mTaskSaveState.Performers = new EntityList<Human>();
		}

		/// <summary>
		/// Must run before init, because init places the marker at this position, lifted by
		/// Constants.Vector3Up.
		/// </summary>
		public void initState(int id, Vector3 position)
		{
			mTaskSaveState.Id = id;
			mTaskSaveState.Position = position;
		}

		/// <summary>
		/// Requires a current TaskManager, and parents the marker under that manager's object. The
		/// marker is active only if markers are shown globally and the task's indicator is not
		/// None.
		/// </summary>
		public virtual void init()
		{
			TaskManager taskManager = TaskManager.CurrentInstance;
		
			GameObject parent = taskManager.getGameObject();
			mObject = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.TaskMarker)) as GameObject;
			mObject.transform.parent = parent.transform;
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up;
			mObject.transform.localScale = new Vector3(4.0f, 4.0f, 1.0f);
			mObject.name = "Marker " + GetType().Name;

			if (EntityManager.CurrentInstance.shouldShowMarkers())
			{
				mObject.SetActive(getTaskIndicator() != TaskIndicator.None);
			}
			else
			{
				mObject.SetActive(false);
			}

			Renderer renderer = mObject.GetComponentInChildren<Renderer>();
			if (renderer != null)
			{
				mMaterial = renderer.material;
			}
			mObject.setLayerRecursive(GameConstants.BillboardMarkersLayerIndex);

			updateColor();
			updateIcon();
		}

		/// <summary>
		/// HighPriority takes precedence over Direct. If neither flag is set, the plain marker
		/// colour is used.
		/// </summary>
		private void updateColor()
		{
			Color color = mTaskSaveState.Direct ? GuiSettings.Instance.DirectTaskColor : GuiSettings.Instance.MarkerColor;
			if (mTaskSaveState.HighPriority)
			{
				color = GuiSettings.Instance.HighPriorityTaskColor;
			}
			mObject.setColorRecursive(color);
		}

		public void setDirect(bool direct)
		{
			mTaskSaveState.Direct = direct;
			updateColor();
		}

		public void setHighPriority(bool highPriority)
		{
			mTaskSaveState.HighPriority = highPriority;
			updateColor();
		}

		protected void updateIcon()
		{
			Texture2D iconTexture = getIcon();
			// The null check is made on getIcon, while the texture that gets assigned comes from
			// getMarker.
			if (iconTexture != null)
			{
				mMaterial.mainTexture = getMarker();
			}
		}

		/// <summary>
		/// Sets Performers to null. Once this has run, getPerformerCount is the only performer
		/// accessor here that tolerates the null list.
		/// </summary>
		public virtual void destroy()
		{
            Object.Destroy(mMaterial);
            mMaterial = null;
            Object.Destroy(mObject);
            mObject = null;

            mTaskSaveState.Performers = null;
		}

		public Vector3 getPosition()
		{
			return mTaskSaveState.Position;
		}

		public virtual PhysicalEntity getTargetEntity()
		{
			return null;
		}

		public virtual TerrainRef getTargetTerrainRef()
		{
			return null;
		}

		/// <summary>
		/// ResourceAttribute.Count means "no attribute". canAssign, canFinalize and
		/// getTargetDistance all check for this value.
		/// </summary>
		public virtual ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Count;
		}

		public virtual ResourceAttribute getSecondaryAttribute()
		{
			return ResourceAttribute.Count;
		}

		public virtual BeingState createState()
		{
			return BeingStateIdle.create();
		}

		public void addPerformer(Human human)
		{
			mTaskSaveState.Performers.add(human);
		}

		/// <summary>
		/// Removes only the first match. When a direct task loses its last performer, it asks the
		/// TaskManager to destroy it.
		/// </summary>
		public void removePerformer(Human human)
		{
			for (int i = mTaskSaveState.Performers.Count, j = 0; j < i; j++)
			{
				if (mTaskSaveState.Performers[j] == human)
				{
					mTaskSaveState.Performers.removeAt(j);
					break;
				}
			}
			if (mTaskSaveState.Direct && mTaskSaveState.Performers.Count == 0)
			{
				TaskManager.CurrentInstance.destroyTask(this);
			}
		}

		// Step 1: Can this Task be assigned to any Resident 
		//      EXTREMELY EXPENSIVE CHECK - should be cached when possible
		public virtual bool canBeAssigned()
		{
			// Direct tasks are never given to AI performers. Other tasks stop accepting performers
			// once the count reaches getMaxPerformers.
			if (!needsAIPerformer())
			{
				return false;
			}

			return true;
		}

		private static PerformanceTimer mTimer = new PerformanceTimer("Task.canAssign()", 1);

		// Step 2: Task assignment checks for inidivdual Resident (VERY Expensive Compared to canBeAssigned())
		public bool canAssign(Human human, EntityAmounts requiredMaterials, TaskAvailability[] availableTools, ref TaskAvailability resourcesAvailable, bool command = false)
		{
			// Checks run from cheapest to most specific: the no-task flag, hunger, child age,
			// inventory slots, tools, materials, and reachability last. Once assignable is false,
			// every later check is skipped.
			mTimer.start();
			bool assignable = true;
			if (human.hasAnyBehaviorFlag(BehaviorFlags.NoTasks))
			{
				// No tasks type of human specifically designed to not do tasks (children, chickens)
				return false;
			}

			if (!canDoHungry()) // we don't want to perform tasks when we're hungry
			{
				if (human.hasToEat())
				{
					return false;
				}
			}

			// An age cast to 0 marks a child, so child-restricted tasks are refused for it.
			if (!isChildDoable() && (int)human.getAge() == 0)
			{
				assignable = false;
			}

			// A player command skips the slot requirement.
			if (assignable && !command && !areEmptySlotsOk(human))
			{
				assignable = false;
			}

			// We require certain tools to be available, which was already precomputed by Entity Manager
			if (assignable)
			{
				ResourceAttribute attribute = getAttribute();
				if (attribute != ResourceAttribute.Count) 
				{
					// The human's own tools are checked first. After that, any free resource in
					// the world with the attribute counts, using the cache shared by the caller.
					if (!human.hasToolsAttribute(attribute) && !isToolAvailable(attribute, availableTools))
					{
						// No Resources available with the required attribute
						assignable = false;
					}
				}
			}

			// Materials Availability
			if (assignable && (requiredMaterials != null) && (requiredMaterials.getEntryCount() > 0))
			{
				if (!areResourcesAvailable(requiredMaterials, ref resourcesAvailable))
				{
					assignable = false;
				}
			}

			if (assignable)
			{
				// Reachability is going to be evaluated and cached per Task.
				if (!human.reachable(getPosition()))
				{
					assignable = false;
				}
			}
			mTimer.stop();
			return assignable;
		}

		private bool areEmptySlotsOk(Human human)
		{
			if (isDirect())
			{
				return true;
			}
			
			RequiredEmptySlots requiredEmptySlots = getRequiredEmptySlots();

			// Apparently RequiredEmptySlots is being used as a more "generic" boolean for checking inventory capacities, 
			//  an improvement to this system could be a function in the inventory that would fully support the flags.
			if (requiredEmptySlots == RequiredEmptySlots.Any && !human.anyEmptySlots(SlotType.Resource))
			{
				return false;
			}
			if (requiredEmptySlots == RequiredEmptySlots.All && human.isCarrying(SlotType.Resource))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// availableTools is indexed by the attribute's enum value. Unknown entries are filled in
		/// on first use, so across many humans the EntityManager is asked once per attribute for
		/// each caller-owned array.
		/// </summary>
		private bool isToolAvailable(ResourceAttribute resourceAttribute, TaskAvailability[] availableTools)
		{
			int index = (int)resourceAttribute;
			if (availableTools[index] == TaskAvailability.Unknown)
			{
				availableTools[index] = EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(resourceAttribute) ? TaskAvailability.Yes : TaskAvailability.No;
			}
			return availableTools[index] == TaskAvailability.Yes;
		}

		/// <summary>
		/// Same lazy caching as isToolAvailable, but a single ref flag covers the whole materials
		/// set.
		/// </summary>
		private bool areResourcesAvailable(EntityAmounts materials, ref TaskAvailability resourcesAvailable)
		{
			if (resourcesAvailable == TaskAvailability.Unknown)
			{
				resourcesAvailable = EntityManager.CurrentInstance.anyResourcesAvailable(materials) ? TaskAvailability.Yes : TaskAvailability.No;
			}
			return resourcesAvailable == TaskAvailability.Yes;
		}

		/// <summary>
		/// Unlike canAssign, only a tool the human actually holds counts here. Any outstanding
		/// required material blocks finalizing.
		/// </summary>
		public virtual bool canFinalize(Human human)
		{
			if (!mTaskSaveState.Direct && !areEmptySlotsOk(human))
			{
				return false;
			}
			ResourceAttribute attribute = getAttribute();
			if (attribute != ResourceAttribute.Count)
			{
				if (!human.hasTool(attribute, false))
				{
					return false;
				}
			}

			EntityAmounts requiredMaterials = getRequiredMaterials();
			if ((requiredMaterials != null) && (requiredMaterials.getEntryCount() > 0))
			{
				return false;
			}

			return true;
		}

		public virtual EntityAmounts getRequiredMaterials()
		{
			return null;
		}

		public virtual EntityAmounts getOptionalMaterials()
		{
			return null;
		}

		public bool needsAIPerformer()
		{
			if (mTaskSaveState.Direct)
			{
				return false;
			}
			if (mTaskSaveState.Performers.Count >= getMaxPerformers())
			{
				return false;
			}
			return true;
		}

		public virtual RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.None;
		}

		public virtual int getMaxDirectPerformers()
		{
			return 1;
		}

		public virtual int getMaxPerformers()
		{
			return 1;
		}

		public virtual bool update(float realTime, float gameTime)
		{
			mTaskSaveState.RealTime += realTime;
			mTaskSaveState.GameTime += gameTime;

			// Dead or destroyed performer should be removed
			for (int i = 0; i < mTaskSaveState.Performers.Count; i++)
			{
				Human human = mTaskSaveState.Performers[i];
				if ((human == null) || human.isDestroyed())
				{
					mTaskSaveState.Performers.removeAt(i);
					i--;
				}
			}

			TaskIndicator taskIndicator = getTaskIndicator();

			// Apparently this is already done at every tick via MarkerManager, but that stops if the task state says Done (which isn't set instantly for some reason)
			if (taskIndicator == TaskIndicator.Temporary && mTaskSaveState.RealTime > 0.5f && mObject.activeSelf)
			{
				mObject.SetActive(false);
			}

			return true;
		}

		public virtual bool tick()
		{
			TaskIndicator taskIndicator = getTaskIndicator();
			// Only tasks with indicator None hide their marker while work is under way.
			if (taskIndicator == TaskIndicator.None)
			{
				// Minions near by don't need marker
				bool hideMarker = false;
				for (int i = 0; i < mTaskSaveState.Performers.Count; i++)
				{
					Human human = mTaskSaveState.Performers[i];
					if (human != null)
					{
						// sqrMagnitude < 25 means a performer within 5 units. One such performer
						// hides the marker.
						if ((human.getPosition() - getPosition()).sqrMagnitude < 25.0f)
						{
							hideMarker = true;
						}
					}
				}

				if (EntityManager.CurrentInstance.shouldShowMarkers())
				{
					mObject.SetActive(!hideMarker);
				}
				else
				{
					mObject.SetActive(false);
				}
			}

			return true;
		}

		public bool isDestroyed()
		{
			return mObject == null;
		}

		public virtual bool isTargetting(TaskTarget taskTarget)
		{
			return false;
		}

		public EntityList<Human> getPerformers()
		{
			return mTaskSaveState.Performers;
		}

		public int getPerformerCount()
		{
			return mTaskSaveState.Performers == null ? 0 : mTaskSaveState.Performers.Count;
		}
		
		public Human getPerformer(int i)
		{
			return mTaskSaveState.Performers[i];
		}

		public Human getPerformer()
		{
			return (mTaskSaveState.Performers.Count > 0) ? mTaskSaveState.Performers[0] : null;
		}
		
		public bool isPerformer(Resident resident)
		{
			for (int i = mTaskSaveState.Performers.Count, j = 0; j < i; j++)
			{
				if (mTaskSaveState.Performers[j] == resident)
				{
					return true;
				}
			}
			return false;
		}

		public virtual string getTargetDescription()
		{
			PhysicalEntity physicalEntity = getTargetEntity();
			if (physicalEntity != null)
			{
				return physicalEntity.getName();
			}
			return StringList.get("task_target_none");
		}

		public virtual Texture2D getTargetIcon()
		{
			if (isDestroyed())
			{
				throw new System.Exception("Task is destroyed");
			}
			PhysicalEntity physicalEntity = getTargetEntity();
			if (physicalEntity != null)
			{
				return physicalEntity.getIcon();
			}
			return null;
		}

		public virtual float getActionDistance()
		{
			return 0.1f;
		}

		public virtual MoveFlags getMoveFlags()
		{
			return MoveFlags.None;
		}

		public string getName()
		{
			// The localized name comes from the type name run through camelCaseToLowerCase and
			// used as a StringList key.
			return StringList.get(GetType().Name.camelCaseToLowerCase());
		}

		public int getId()
		{
			return mTaskSaveState.Id;
		}

		public bool isInited()
		{
			return mObject != null;
		}

		/// <summary>
		/// Each performer that is not already idle loses its task. Only those that are still active
		/// and alive are then set idle.
		/// </summary>
		public virtual void onDone()
		{
			for (int i = 0; i < mTaskSaveState.Performers.Count; i++)
			{
				Human human = mTaskSaveState.Performers[i];
				if ((human != null) && !human.isIdle())
				{
					human.clearTask();
					if (human.isActive() && human.isAlive())
					{
						human.setIdle(AnimationType.Count, 0.0f);
					}
				}
			}
		}

		public virtual MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Count;
		}

		public virtual void onCancel()
		{
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mTaskSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mTaskSaveState, deserializerState);
		}

		public float getPriority()
		{
			if (isHighPriority())
			{
				// The priority value drops by 1 for every 120 units of accumulated game time. For
				// example, group value 3 at GameTime 240 gives 3 - 2 = 1. High-priority tasks
				// start from 0 instead of their group value.
				return 0.0f - mTaskSaveState.GameTime * 0.008333334f;
			}
			return (int)getPriorityGroup() - mTaskSaveState.GameTime * 0.008333334f;
		}

		public virtual TaskIndicator getTaskIndicator()
		{
			return TaskIndicator.Permanent;
		}

		public Human getFirstPerformer()
		{
			return mTaskSaveState.Performers[0];
		}

		public Human getNextPerformer(Human human)
		{
			// Cycles through the performers. With three performers, the one at index 2 is followed
			// by index 0. Returns null when there is one performer or fewer, or when the human is
			// not in the list.
			if (mTaskSaveState.Performers.Count <= 1)
			{
				return null;
			}
			for (int i = mTaskSaveState.Performers.Count, j = 0; j < i; j++)
			{
				if (mTaskSaveState.Performers[j] == human)
				{
					return mTaskSaveState.Performers[(j + 1) % i];
				}
			}
			return null;
		}

		public virtual float getDeliverResourceTargetDistance()
		{
			return getTargetEntity().getTargetDistance();
		}

		public virtual float getTargetDistance(Human human)
		{
			ResourceAttribute attribute = getAttribute();
			Resource tool = human.findTool(attribute, false);
			float toolRange = 1.0f;
			if (tool != null)
			{
				// Uses the held tool's range for the attribute minus 0.25, otherwise 1.0, but
				// never less than the target entity's own distance. For example, a range of 2.0
				// gives 1.75; against a target distance of 3, the result is 3.
				toolRange = tool.getResourceType().getRange(getAttribute()) - 0.25f;
			}

			PhysicalEntity targetEntity = getTargetEntity();
			if (targetEntity != null)
			{
				toolRange = Mathf.Max(targetEntity.getTargetDistance(), toolRange);
			}
			return toolRange;
		}

		/// <summary>
		/// Meetup, in this case, means that a peasant set out to do this task. 
		/// Upon arriving, she would have to wait for the rest to arrive before performing the task as well.
		/// </summary>
		public virtual bool requiresMeetup()
		{
			return false;
		}

		public int getWorkAreaId()
		{
			return mTaskSaveState.WorkAreaId;
		}

		public void setWorkAreaId(int id)
		{
			mTaskSaveState.WorkAreaId = id;
			// Tints the marker to 80% of the default marker colour. Later calls to updateColor
			// overwrite this tint.
			mObject.setColorRecursive((Color)GuiSettings.Instance.MarkerColor * 0.8f);
		}

		public virtual bool isChildDoable()
		{
			return false;
		}

		public bool isDirect()
		{
			return mTaskSaveState.Direct;
		}

		public float getGameTime()
		{
			return mTaskSaveState.GameTime;
		}

		public bool isHighPriority()
		{
			return mTaskSaveState.HighPriority;
		}

		public virtual bool isJoinable()
		{
			return false;
		}

		public virtual bool canFinalizeWithTransport()
		{
			return false;
		}

		/// <summary>
		/// Sould the resident perform this task, even when feeling hungry?
		/// </summary>
		public virtual bool canDoHungry()
		{
			return true;
		}

		public virtual int getPredictedProducedResources(ResourceType resourceType)
		{
			return 1;
		}

		public override string ToString()
		{
			return getName();
		}

		public virtual ResourceType getPriorityResource()
		{
			return null;
		}
	}
}
