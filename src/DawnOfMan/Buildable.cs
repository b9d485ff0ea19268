/*
 * Manages an entity that is built up from zero to full progress, decays once built and can be
 * recycled back into floor resources, keeping all of that progress in a BuildableSaveState linked
 * into the physical entity's save state. Each tick asks the task manager for a build task while
 * unbuilt and decays condition once built. increaseBuildProgress and increaseRecycleProgress drive
 * getModel's choice of construction, fill or damaged model; refreshModel swaps the child object
 * whenever that choice changes. updateConstructionMaterialProps keeps a scattered pile of material
 * props in step with progress, and createRecycledMaterials turns costs back into resources.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/** An object that the player or the NPCs can build or construct. */
	public abstract class Buildable : PhysicalEntity
	{
		public Buildable()
		{
			// Hooks the buildable state into the physical entity's save state, so it is saved
			// along with the rest of the entity.
			mPhysicalEntitySaveState.DerivedState = mBuildableSaveState;
			mCondition = addStat(StatType.Condition, Icon.Condition, WarningSign.Count);
		}

		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			EntityAmounts pendingMaterials = parameters.getPendingMaterials();
			// The buildable fields are filled before base.initState runs, so they are already in
			// place during the base setup.
			mBuildableSaveState.BuildProgress = parameters.getBuildProgress();
			if (pendingMaterials != null)
			{
				mBuildableSaveState.PendingConstructionMaterials = parameters.getPendingMaterials().clone();
			}
			base.initState(entityId, entityType, parameters);
		}

		public override void init()
		{
			base.init();
			// The renderer object built by base.init becomes the swappable child; refreshModel
			// later replaces it and keeps both fields pointing at the new instance.
			mChildObject = mRendererObject;
			// The instance is named after its prefab because refreshModel detects a model change
			// by comparing these names.
			mChildObject.name = getModel().name;
			if (getBuildableType() is StructureType)
			{
				mChildObject.transform.localPosition = ((StructureType) getBuildableType()).getChildOffset();
			}
			updateConstructionMaterialProps();
			mBoundingVolume = calculateBoundingVolume();
			Util.setLayerRecursive(mObject, getBuildableType().getLayer());
			// Renderers are cached here and recached in refreshModel each time the child model is
			// swapped.
			mRenderers = mRendererObject.GetComponentsInChildren<Renderer>();
		}

		public override void tick(float timeStep)
		{
			base.tick(timeStep);
			generateBuildTask();
			updateConditionDecay(timeStep);
		}

		public bool isBuilt()
		{
			return mBuildableSaveState.BuildProgress >= 1.0f;
		}

		public bool isBeingRecycled()
		{
			return mBuildableSaveState.RecycleProgress > 0.0f;
		}

		public bool isPendingConstructionMaterial(ResourceType materialResourceType)
		{
			EntityAmounts constructionMaterials = mBuildableSaveState.PendingConstructionMaterials;
			if (constructionMaterials == null)
			{
				return false;
			}
			return constructionMaterials.getAmount(materialResourceType) > 0;
		}

		/**
		 * Increase the current build progress of this Buildable.
		 * @return True if the Buildable is finished being built.
		 */
		public virtual bool increaseBuildProgress(float amount)
		{
			mBuildableSaveState.BuildProgress += amount;
			// Any build progress clears the pending materials, so later prop updates and recycling
			// count the full cost as delivered.
			mBuildableSaveState.PendingConstructionMaterials = null;
			refreshModel();
			if (mBuildableSaveState.BuildProgress >= 1.0f)
			{
				onBuilt();
				return true;
			}
			else if (mBuildableSaveState.BuildProgress > mBuildableSaveState.NextPropUpdate)
			{
				updateConstructionMaterialProps();
				mBuildableSaveState.NextPropUpdate += 0.05f;
			}
			return false;
		}

		protected bool refreshModel()
		{
			GameObject model = getModel();
			// getModel returns a prefab and the child instance carries that prefab's name, so
			// differing names mean the model has changed.
			if (model.name != mChildObject.name)
			{
				Vector3 childOffset = mChildObject.transform.localPosition;
				// Unity defers Destroy until the end of the frame, so the old child is also
				// unparented to stop it counting as a child in the meantime.
				Object.Destroy(mChildObject);
				mChildObject.transform.parent = null;
				mChildObject = instantiateModel(model);
				mRendererObject = mChildObject;
				mChildObject.name = model.name;
				mChildObject.transform.SetParent(mObject.transform, false);
				// The old child's offset, such as a structure's child offset, is carried over to
				// the new instance.
				mChildObject.transform.localPosition = childOffset;
				if (mAnimationPlayer != null)
				{
					mAnimationPlayer.setAnimation(mChildObject.GetComponentInChildren<Animation>());
				}
				Util.setLayerRecursive(mChildObject, getBuildableType().getLayer());
				mBoundingVolume = calculateBoundingVolume();
				mGameplaySize = null;
				// Parts are also snapped when progress is exactly 0, so the first construction
				// model sits on the terrain.
				if (hasAnyFlag(EntityFlags.SnapPartsToFloor) || getBuildProgress() == 0.0f)
				{
					snapPartsToFloor(mChildObject);
				}
				if (TransientSingleton<Selection>.CurrentInstance.isSelected(this))
				{
					TransientSingleton<Selection>.CurrentInstance.refresh(this);
				}
				mRenderers = mRendererObject.GetComponentsInChildren<Renderer>();
				// Returning true tells increaseRecycleProgress that the model changed and anchors
				// must be updated.
				return true;
			}
			return false;
		}

		public static void snapPartsToFloor(GameObject gameObject)
		{
			int childCount = gameObject.transform.childCount;
			// Only multi-part models are snapped, and only parts with a Renderer. The Animation
			// check is made on the parent object, so an animated parent leaves every part where it
			// is.
			if (childCount > 1)
			{
				for (int i = 0; i < childCount; ++i)
				{
					GameObject child = gameObject.transform.GetChild(i).gameObject;
					if (child.GetComponent<Renderer>() != null && gameObject.GetComponent<Animation>() == null)
					{
						child.transform.position = GameUtil.tryFloorPosition(child.transform.position);
					}
				}
			}
		}

		private float getFillRatio()
		{
			SlotStorage storage = mPhysicalEntitySaveState.SlotStorage;
			if (storage != null)
			{
				int slotCount = storage.getSlotCount();
				int totalAmount = 0;
				int capacity = 0;
				for (int i = 0; i < slotCount; ++i)
				{
					totalAmount += storage.getSlot(i).getAmount();
					capacity += storage.getSlot(i).getCapacity();
				}
				return (float) totalAmount / (float) capacity;
			}
			else // Always consider it full if it can't be filled.
			{
				return 1.0f;
			}
		}

		protected virtual void onBuilt()
		{
			// Clamps any overshoot from increaseBuildProgress back to exactly 1.
			mBuildableSaveState.BuildProgress = 1.0f;
			// Since the buildable now counts as built, this call only removes the material pile.
			updateConstructionMaterialProps();
			initRepeatContextActions();
			setHighPriority(false);
		}

		protected void initRepeatContextActions()
		{
			// Called both from onSpawn and from onBuilt. Repair is always enabled, and the other
			// repeat actions depend on flags and animal slots.
			setRepeatContextAction(ContextActionType.Repair, true);
			if (hasAnyFlag(EntityFlags.Well))
			{
				setRepeatContextAction(ContextActionType.ExtractWater, true);
			}
            if (hasAnyFlag(EntityFlags.Mine))
            {
                setRepeatContextAction(ContextActionType.Mine, true);
            }
			if (hasAnyFlag(EntityFlags.Fireplace))
			{
				setRepeatContextAction(ContextActionType.Refuel, true);
			}
			if (mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.Animal))
			{
				setRepeatContextAction(ContextActionType.KeepAnimals, true);
			}
		}

		public float getBuildProgress()
		{
			return mBuildableSaveState.BuildProgress;
		}

		public EntityAmounts getPendingConstructionMaterials()
		{
			return mBuildableSaveState.PendingConstructionMaterials;
		}

		public bool anyPendingConstructionMaterials()
		{
			// A non-null but empty amounts object counts as having nothing pending.
			return mBuildableSaveState.PendingConstructionMaterials != null && mBuildableSaveState.PendingConstructionMaterials.getEntryCount() > 0;
		}

		protected void addConstructionMaterial(Resource resource)
		{
			TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);
			// Assumes PendingConstructionMaterials is non-null; exactly one unit is removed per
			// delivered resource, and the resource entity itself is destroyed first.
			mBuildableSaveState.PendingConstructionMaterials.remove(resource.getResourceType(), 1);
			updateConstructionMaterialProps();
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
		}

		public virtual void addMaterial(PhysicalEntity container, Resource resource, MaterialPurpose purpose)
		{
			addConstructionMaterial(resource);
		}

		public virtual bool canAddMaterial(MaterialPurpose purpose)
		{
			// Materials are accepted for any purpose until the buildable is built; subclasses can
			// narrow this.
			return !isBuilt();
		}

		/** Update the pile of materials next to the Buildable. */
		private void updateConstructionMaterialProps()
		{
			// The whole pile is destroyed and rebuilt on every update rather than adjusted.
			Object.Destroy(mConstructionMaterialProps);
			mConstructionMaterialProps = null;
			// Only show extra materials for structures that are not yet built.
			if (!isBuilt())
			{
				// With RemoveConstructionResources set, the pile disappears once building starts;
				// otherwise it shrinks in proportion to the remaining progress.
				float propRatio = hasAnyFlag(EntityFlags.RemoveConstructionResources) && mBuildableSaveState.BuildProgress > 0.0f ? 0.0f : 1.0f - mBuildableSaveState.BuildProgress;
				EntityAmounts neededMaterials = getBuildableType().getCosts().clone();
				if (mBuildableSaveState.PendingConstructionMaterials != null)
				{
					// Materials still pending have not been delivered, so they are left out of the
					// pile.
					neededMaterials.remove(mBuildableSaveState.PendingConstructionMaterials);
				}

				mConstructionMaterialProps = new GameObject();
				mConstructionMaterialProps.name = "Construction material props";
				mConstructionMaterialProps.transform.SetParent(mObject.transform, false);

				// Build a list of the required materials
				List<ResourceType> matsList = new List<ResourceType>(16);
				for (int i = 0, len = neededMaterials.getEntryCount(); i < len; ++i)
				{
					EntityAmount entry = neededMaterials.getEntry(i);
					for (int j = 0; j < entry.getAmount(); ++j)
					{
						matsList.Add(entry.getResourceType());
					}
				}

				// Assuming size is symmetric
				float scatterDist = 1.0f;
				if (getBuildableType() is StructureType)
				{
					Vector2i cellSize = ((StructureType) getBuildableType()).getCellSize();
					scatterDist = Mathf.Min(cellSize.x, cellSize.y) * 0.5f;
				}
				// Example: costs of 4 wood and 2 stone with nothing pending give 6 entries. At
				// progress 0.5, startOffset is RoundToInt(3) = 3, so the last three entries
				// (indices 3 to 5) get props.
				int startOffset = Mathf.RoundToInt(propRatio * matsList.Count);

				// Spread out the unbuilt materials in a circle around it
				for (int i = matsList.Count - startOffset; i < matsList.Count; ++i)
				{
					// Seeding with id plus index keeps each prop at the same spot and rotation
					// every time the pile is rebuilt.
					RandomGenerator rand = new RandomGenerator(getId() + i);
					GameObject model = (GameObject) Object.Instantiate(matsList[i].getModel(0));

					model.transform.SetParent(mConstructionMaterialProps.transform, false);
					model.transform.position = getPosition() + rand.rangeFlatVector(scatterDist);
					model.transform.rotation = Quaternion.Euler(0.0f, rand.range(0.0f, 360.0f), 0.0f);
				}
				Util.setLayerRecursive(mConstructionMaterialProps, GameConstants.StructurePropsLayerIndex);
			}
		}

		/** Recycle this Buildable to a array of Resources that will be place next to it. Returns the spawned resources. */
		public virtual List<Resource> recycle()
		{
			return createRecycledMaterials();
		}

		protected List<Resource> createRecycledMaterials()
		{
			List<Resource> resources = new List<Resource>();
			EntityAmounts costs = getBuildableType().getCosts().clone();
			if (mBuildableSaveState.PendingConstructionMaterials != null)
			{
				// Materials that were never delivered are left out of what can be recovered.
				costs.remove(mBuildableSaveState.PendingConstructionMaterials);
			}

			// If it's not fully built, we should keep as much of the materials as possible. We simulate
			// recovering some of the materials.
			RandomGenerator recoveryGenerator = new RandomGenerator(getId());
			int totalMaterials = 0;
			List<ResourceType> recoveredMaterials = new List<ResourceType>();
			for (int i = 0; i < costs.getEntryCount(); ++i)
			{
				EntityAmount entry = costs.getEntry(i);
				for (int j = 0; j < entry.getAmount(); ++j)
				{
					if (recoveryGenerator.randomBool(getMaterialRecoveryChance(entry.getResourceType())))
					{
						recoveredMaterials.Add(entry.getResourceType());
					}
					totalMaterials++;
				}
			}

			// Spawn all the recovered materials
			for (int i = 0; i < recoveredMaterials.Count; ++i)
			{
				// Each recovered unit becomes its own resource on the floor, scattered within the
				// buildable's max half size around its position.
				resources.Add(TransientSingleton<EntityManager>.CurrentInstance.createResourceOnFloor(recoveredMaterials[i], getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(getMaxHalfSize())));
			}

			// Any stored items are dropped as well, in addition to the recovered materials.
			dropAllItems(null);
			return resources;
		}

		private float getMaterialRecoveryChance(ResourceType resourceType)
		{
			if (!isBuilt())
			{
				// An unbuilt buildable gives back every delivered unit.
				return 1.0f;
			}
			else
			{
				const float recovery = 0.666f;
				if (resourceType.hasAnyFlag(EntityFlags.Durable))
				{
					return recovery;
				}
				else
				{
					// Non-durable materials scale with condition. For example, condition 0.5 gives
					// 0.666 * 0.5 ≈ 0.333 chance per unit.
					return recovery * getCondition().getValue();
				}
			}
		}

		public BuildableType getBuildableType()
		{
			return (BuildableType) getEntityType();
		}

		public virtual bool increaseRecycleProgress(float amount, ref List<Resource> spawnedResources)
		{
			mBuildableSaveState.RecycleProgress += amount;
			// Recycle progress runs the construction model backwards, so the model may change on
			// any call.
			if (refreshModel())
			{
				updateAnchors();
			}
			if (mBuildableSaveState.RecycleProgress >= 1.0f)
			{
				// Clamped so that isRecycled's exact comparison with 1.0 holds after an overshoot.
				mBuildableSaveState.RecycleProgress = 1.0f;
				// spawnedResources is only assigned on the call that completes recycling.
				spawnedResources = recycle();
				TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
				return true;
			}
			else
			{
				return false;
			}
		}

		/** Update the position of anything that needs to move when the anchor in your model changes. This should be
		called if your anchor needs to move at all. Add anchors to properly manage position. */
		protected virtual void updateAnchors()
		{
		}

		public float getRecycleProgress()
		{
			return mBuildableSaveState.RecycleProgress;
		}

		public bool isRecycled()
		{
			return mBuildableSaveState.RecycleProgress == 1.0f;
		}

		public int getVariant()
		{
			return mBuildableSaveState.Variant;
		}

		public override GameObject getModel()
		{
			BuildableType buildableType = getBuildableType();
			if (isBuilt() && buildableType.hasFillModel())
			{
				// A built buildable with a fill model shows it according to its resource count,
				// which takes priority over recycling and damage.
				return buildableType.getFillModel(countResources(), mBuildableSaveState.Variant);
			}
			else if (mBuildableSaveState.RecycleProgress > 0.0f)
			{
				// Recycling plays construction backwards. For example, recycle progress 0.3
				// selects the construction model at 0.7.
				return buildableType.getConstructionModel(1.0f - mBuildableSaveState.RecycleProgress, mBuildableSaveState.Variant,
					mBuildableSaveState.WallModel);
			}
			else if (mBuildableSaveState.BuildProgress < 1.0f || mBuildableSaveState.WallModel != WallModel.Count)
			{
				return buildableType.getConstructionModel(mBuildableSaveState.BuildProgress, mBuildableSaveState.Variant,
					mBuildableSaveState.WallModel);
			}
			else
			{
				// Only a fully built buildable with no fill model and no wall model shows
				// condition damage.
				return buildableType.getDamagedModel(getConditionValue(), mBuildableSaveState.Variant);
			}
		}

		public override void onSpawn()
		{
			initRepeatContextActions();
		}

		/**
		 * Generate a build task at the start of every tick. Is internally delayed if another build task exists that targets this entity.
		 */
		public void generateBuildTask()
		{
			if (!isBuilt())
			{
				TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
				// While any build task already targets this entity, no new one is created.
				if (!taskManager.anyTasksTargeting<TaskBuild>(new TaskTarget(this)))
				{
					// Integer division caps build tasks per buildable type. For example, 25
					// residents with 10 people per task allow 1 + 2 = 3 tasks.
					int buildTaskCount = 1 + TransientSingleton<EntityManager>.CurrentInstance.getResidentCount() /getBuildableType().getPeoplePerBuildTask();
					if (taskManager.countBuildTasks(getBuildableType()) < buildTaskCount)
					{
						TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskBuild>(this);
					}
				}
			}
		}

		/**
		 * Update the decaying of the Buildable.
		 */
		protected void updateConditionDecay(float timeStep)
		{
			if (isBuilt())
			{
				float decayTime = getBuildableType().getConditionDecayTime();
				// A decay time of zero or less disables decay.
				if (decayTime > 0.0f)
				{
					// Example: a 0.5 s step with a 100 s decay time decays condition by 0.005.
					decayCondition(timeStep / decayTime);
				}
			}
		}

		public void decayCondition(float amount)
		{
			// Operational state is read before decaying, so onConditionDecay can detect a change
			// caused by this decay.
			bool operational = isOperational();
			mCondition.decay(amount);
			onConditionDecay(operational);
		}

		/** Called after the condition was decayed. */
		protected virtual void onConditionDecay(bool wasOperational)
		{
		}

		public Stat getCondition()
		{
			return mCondition;
		}

		protected float getConditionValue()
		{
			return mCondition.getValue();
		}

		/** Get the targeting position based on the position of the entity that is wants to target this one. */
		public virtual Vector3 getDynamicTargetingPosition(Vector3 targeterPosition)
		{
			return getTargetingPosition();
		}

		/** Get the position a person should stand at to build it from. */
		public virtual Vector3 getConstructionPosition(Vector3 targeterPosition)
		{
			return getPosition();
		}

		/// <summary>
		/// addBuilder and removeBuilder must be paired. The sound starts with the first builder and
		/// stops when the count returns to 0.
		/// </summary>
		public void addBuilder()
		{
			startBuildingSound();
			mBuildableSaveState.BuilderCount++;
		}

		public void removeBuilder()
		{
			mBuildableSaveState.BuilderCount--;
			if (mBuildableSaveState.BuilderCount == 0)
			{
				stopBuildingSound();
			}
		}

		private void startBuildingSound()
		{
			// The -1 guard keeps extra builders from starting a second looping sound.
			if (mBuildingSoundSlotIndex == -1)
			{
				SfxDefinition definition = AudioList<AudioListGame>.Instance.Building;
				if (definition != null)
				{
					mBuildingSoundSlotIndex = Singleton<SfxPlayer>.Instance.play3D(definition, getPosition(), AudioFlags.Loop | AudioFlags.Fade, 1.0f, 0.0f);
				}
			}
		}

		private void stopBuildingSound()
		{
			if (mBuildingSoundSlotIndex != -1)
			{
				// Resetting to -1 lets a later builder start the sound again.
				Singleton<SfxPlayer>.Instance.stop(mBuildingSoundSlotIndex, AudioFlags.Loop | AudioFlags.Fade, 1.0f);
				mBuildingSoundSlotIndex = -1;
			}
		}

		protected override WarningSign calculateWarningSign(ref Color color)
		{
			if (isHighPriority())
			{
				color = GuiSettings.Instance.BarYellow;
				// When not high priority, returns the same WarningSign.Count that the constructor
				// passes when registering the condition stat.
				return WarningSign.HighPriority;
			}
			return WarningSign.Count;
		}

		public class BuildableSaveState
		{
			public float BuildProgress = 0.0f;
			/// <summary>
			/// Progress threshold for the next prop refresh in increaseBuildProgress; it advances
			/// in steps of 0.05.
			/// </summary>
			public float NextPropUpdate = 0.0f;
			/// <summary>
			/// Amounts not yet delivered. It is null once building has started, and every reader
			/// checks for null.
			/// </summary>
			public EntityAmounts PendingConstructionMaterials;
			public float RecycleProgress = 0.0f;
			public int Variant = 0;
			public object DerivedState;
			/// <summary>
			/// Number of current builders; it controls the looping building sound.
			/// </summary>
			public int BuilderCount = 0;
			public WallModel WallModel = WallModel.Count;
		}

		private const float RecycleRecovery = 0.666f;

		protected BuildableSaveState mBuildableSaveState = new BuildableSaveState();
		protected GameObject mChildObject;
		private GameObject mConstructionMaterialProps;
		protected Stat mCondition;
		/// <summary>
		/// Slot of the looping building sound in SfxPlayer, or -1 while no sound is playing.
		/// </summary>
		private int mBuildingSoundSlotIndex = -1;
		protected Renderer[] mRenderers;
	}
}
