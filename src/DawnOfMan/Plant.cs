using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
/// <summary>
/// A field cell that owns at most one planted tree and one collected tree, and raises plant,
/// harvest and collect tasks for them while the season and stock limits allow it.
/// </summary>
public class Plant : PhysicalEntity
{
	/// <summary>
	/// Cell footprint and fallback collision box used while no tree is taller than
	/// MinCollisionScale; the size is also compared to tell whether a real tree volume is in place.
	/// </summary>
	private static readonly Bounds DefaultBounds = new Bounds(Constants.Vector3Zero,
	                                                          new Vector3(4.0f, 0.5f, 4.0f));

	private ProductionMode     mProductionMode;
	private bool               mRemoved;
	private string             mHarvestSeason;
	private string             mPlantingSeason;
	private PlantSaveState     mPlantSaveState = new PlantSaveState();
	private EntityAmounts      mProducedResources = new EntityAmounts();

	private const float GrowthSpeed               = 0.005f;
	/// <summary>
	/// Fruit trees grow far slower than crops: at this rate a tree goes from 0 to full height in
	/// 4800 time units, against 200 for a crop at GrowthSpeed.
	/// </summary>
	private const float FruitTreeGrowthSpeed      = 0.00020833334f;
	private const float MinCollisionScale         = 0.1f;
	/// <summary>
	/// Floor on concurrent unassigned tasks per tree type, so small farms and small populations
	/// still get work.
	/// </summary>
	private const int MinTasksPerTreeType         = 4;
	private const float TaskRatioPerTreeType      = 0.20f;
	private const float TaskRatioPerPopulation    = 0.05f;

	public class PlantSaveState
	{
		public TreeRef PlantedTree;
		public TreeRef CollectedTree;
		public float   PlantingProgress;
		public bool    Diseased;
		public bool    Grown;
	}

	public Plant()
	{
		// The derived state is linked once here so saving and loading the base entity also carries
		// the plant fields.
		mPhysicalEntitySaveState.DerivedState = mPlantSaveState;
	}

	public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
	{
		base.initState(entityId, entityType, parameters);

		// Cutting-mode prototypes take their mode from the secondary parameters, so a tree that is
		// both cut and harvested still gets the repeat actions.
		ProductionMode productionMode = getProductionMode();

		if (productionMode == ProductionMode.Harvesting)
		{
			setRepeatContextAction(ContextActionType.Plant, true);
			setRepeatContextAction(ContextActionType.Harvest, true);
		}
		else if (productionMode == ProductionMode.Collection)
		{
			setRepeatContextAction(ContextActionType.Plant, true);
			setRepeatContextAction(ContextActionType.Collect, true);
		}
	}

	public override void init()
	{
		GameplayParameters gameplayParameters = getPlantType().getTreePrototypeParameters().GameplayParameters;
		GameplayParameters gameplayParameters2 = getPlantType().getTreePrototypeParameters().SecondaryGameplayParameters;
		CultivationParameters cultivationParameters = getPlantType().getTreePrototypeParameters().CultivationParameters;

		mPlantingSeason = cultivationParameters.PlantingSeason;

		// Get harvest season from primary or secondary parameters
		mHarvestSeason = gameplayParameters.SeasonalAvailability;

		// An empty primary availability falls back to the secondary one; if both are empty, no
		// season id equals it and harvest tasks never start.
		if (mHarvestSeason.Length == 0 &&
		    gameplayParameters2.SeasonalAvailability.Length > 0)
		{
			mHarvestSeason = gameplayParameters2.SeasonalAvailability;
		}

		mProductionMode = getProductionMode();

		// Resources from both parameter sets are merged, so a plant may count several resource
		// types when checking limits.
		if (gameplayParameters.ProductionMode == ProductionMode.Collection ||
		    gameplayParameters.ProductionMode == ProductionMode.Harvesting)
		{
			mProducedResources.add(new EntityAmounts(gameplayParameters.ProducedResources));
		}

		if (gameplayParameters2.ProductionMode == ProductionMode.Collection ||
		    gameplayParameters2.ProductionMode == ProductionMode.Harvesting)
		{
			mProducedResources.add(new EntityAmounts(gameplayParameters2.ProducedResources));
		}

		mBoundingVolume = calculateBoundingVolume();

		// Harvesting fields get one ground texture and collection fields another; remove()
		// repaints neighbours with a third.
		TerrainManager.CurrentInstance.addFoundations(getCellBounds(),
		                                              mProductionMode == ProductionMode.Harvesting ?
		                                              TerrainTexture.Field :
		                                              TerrainTexture.Dirt);

		mNearestActiveNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
	}

	/// <summary>
	/// Returns the secondary mode only when the primary one is Cutting; otherwise the primary mode
	/// wins, even when it produces nothing.
	/// </summary>
	public ProductionMode getProductionMode()
	{
		PlantType plantType = getPlantType();
		GameplayParameters gameplayParameters = plantType.getTreePrototypeParameters().GameplayParameters;
		GameplayParameters gameplayParameters2 = plantType.getTreePrototypeParameters().SecondaryGameplayParameters;

		if (gameplayParameters.ProductionMode == ProductionMode.Cutting)
		{
			return gameplayParameters2.ProductionMode;
		}

		return gameplayParameters.ProductionMode;
	}
	
	// Remove seen as a tick destroy, has to anchieve old foundations activation when reused
	public void tagForRemoval()
	{
		mRemoved = true;
	}
	
	/// <summary>
	/// Frees both tree references before clearing the foundations, so no terrain tree is left
	/// behind without an owner.
	/// </summary>
	public void remove()
	{
		if (mPlantSaveState.PlantedTree != null)
		{
			TerrainManager.CurrentInstance.removeHarvestedTree(mPlantSaveState.PlantedTree);
			TerrainManager.CurrentInstance.removeTree(mPlantSaveState.PlantedTree);
			mPlantSaveState.PlantedTree = null;
		}

		if (mPlantSaveState.CollectedTree != null)
		{
			TerrainManager.CurrentInstance.removeTree(mPlantSaveState.CollectedTree);
			mPlantSaveState.CollectedTree = null;
		}
		
		TerrainManager.CurrentInstance.removeFoundations(getCellBounds());
		
		List<Entity> allPlants = EntityManager.CurrentInstance.getTypeEntities<Plant>();
		
		// Clearing this cell's foundations can also clear ground shared with nearby plants, so
		// every plant within 8 units that is not tagged for removal gets its foundation painted
		// again.
		for (int i = 0; i < allPlants.Count; i++)
		{
			Plant plant = (Plant) allPlants[i];
			
			if (!plant.mRemoved && 
			    Vector3.Distance(plant.getPosition(), getPosition()) < 8.0f)
			{
				TerrainManager.CurrentInstance.addFoundations(plant.getCellBounds(),
				                                              TerrainTexture.Field);
			}
		}
	}

	public override void destroy()
	{
		base.destroy();

	}

	public override bool isSelectable()
	{
		return true;
	}

	/// <summary>
	/// Runs every frame but only changes anything while a planted tree is still growing.
	/// </summary>
	public override void update(float timeStep)
	{
		if (mPlantSaveState.PlantedTree != null && !mPlantSaveState.Grown)
		{
			CultivationParameters cultivationParameters = getPlantType().getTreePrototypeParameters().CultivationParameters;
			GameplayParameters gameplayParameters = getPlantType().getTreePrototypeParameters().GameplayParameters;
			string currentSeason = SeasonManager.CurrentInstance.getSeasonId();
			string plantingSeason = cultivationParameters.PlantingSeason;
			string harvestSeason = gameplayParameters.SeasonalAvailability;

			// Only grow if we are outside planting season and harvesting season, it should give a small time of grace between
			// season change and next tick update before removal
			if (currentSeason != harvestSeason &&
			    currentSeason != plantingSeason)
			{
				TerrainManager tm = TerrainManager.CurrentInstance;
				TreeInstance treeInstance = tm.getTreeInstance(mPlantSaveState.PlantedTree);

				// Once the height reaches 1 the tree stops growing, even if Grown was reset later.
				if (treeInstance.heightScale < 1.0f)
				{
					float scale;

					if (mProductionMode == ProductionMode.Collection)
					{
						scale = treeInstance.heightScale + timeStep * FruitTreeGrowthSpeed;
						tm.setTreeScale(mPlantSaveState.PlantedTree, scale, scale);
					}
					else
					{
						scale = treeInstance.heightScale + timeStep * GrowthSpeed;
						// Crops keep their width between 0.75 and 1 while the height grows, so a
						// young crop looks wide and short; fruit trees scale evenly.
						tm.setTreeScale(mPlantSaveState.PlantedTree, 0.75f +
																	 scale * 0.25f, scale);
					}

					// The first growth step past MinCollisionScale swaps the default box for the
					// model bounds; after that only the matrix is updated.
					if (mBoundingVolume.getSize() == DefaultBounds.size &&
					    scale > MinCollisionScale)
					{
						mBoundingVolume = calculateBoundingVolume();
					}
					else
					{
						mBoundingVolume.setMatrix(getTreeMatrix(mPlantSaveState.PlantedTree));
					}

					// Grown gates harvest task creation; it is cleared again in generatePlantTask
					// when replanting starts.
					if (scale >= 1.0f)
					{
						mPlantSaveState.Grown = true;
					}
				}
			}
		}
	}

	public override void tick(float timeStep)
	{
		// Harvest runs before planting, so a tree that is still standing is used before a new
		// plant task is considered.
		generateHarvestTask();
		generatePlantTask();

		if (mPlantSaveState.PlantedTree != null &&
			TerrainManager.CurrentInstance.treeIsRemoved(mPlantSaveState.PlantedTree))
		{
			// Tree has been removed because of collision.
			if (mBoundingVolume.getSize() != DefaultBounds.size)
			{
				mBoundingVolume = calculateBoundingVolume();
			}
		}
	}

	private bool anyProducedResourcesUnderLimit()
	{
		TaskManager taskManager = TaskManager.CurrentInstance;
		
		// Predicted output from tasks already queued counts against the limit, so the same
		// shortfall is not met twice.
		EntityAmounts treeProductionOutput = taskManager.calculatePredictedTreeProduction();

		// Check which resources are relevant for this plant type
		for (int i = 0; i < mProducedResources.getEntryCount(); i++)
		{
			EntityAmount producedResource = mProducedResources.getEntry(i);
			ResourceType resourceType = producedResource.getResourceType();
			int amountUnderLimit = LimitsManager.CurrentInstance.getAmountToLimit(resourceType);
					
			// Consider amounts we are going to produce
			amountUnderLimit -= treeProductionOutput.getAmount(resourceType);
			
			// If there is at least one resource that is under limit and needed, we should plant if possible
			if (amountUnderLimit > 0)
			{
				return true;
			}
		}

		// Every resource needed by this tree type is above limit
		return false;
	}
	
	private void generatePlantTask()
	{
		// If plant is outside season, it will not try to plant
		if (mPlantingSeason.Length == 0 ||
		    mPlantingSeason == SeasonManager.CurrentInstance.getSeasonId())
		{
			if (mPlantSaveState.PlantedTree == null)
			{
				TaskManager taskManager = TaskManager.CurrentInstance;

				// At most one plant task targets this plant; the per-type cap limits how many
				// unassigned tasks exist across the settlement.
				if (isRepeatContextAction(ContextActionType.Plant) &&
				    !taskManager.anyTasksTargeting<TaskPlant>(new TaskTarget(this)))
				{
					int treePrototype = getPlantType().getTreePrototypeIndex();
					int taskCount = taskManager.calculateUnassignedTaskCount(treePrototype);
					int maxTasks = calculateMaxTasksPerTreeType(treePrototype);

					if (taskCount < maxTasks)
					{
						Task task = taskManager.createEntityTask<TaskPlant>(this);
						task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
					}

					// Grown is cleared even when the cap blocks the task, so harvesting waits
					// until the new tree has grown.
					mPlantSaveState.Grown = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Every check has to pass in turn: right season, repeat enabled, grown, a resource still under
	/// its limit, a healthy planted tree that still holds resources, no task already present, and
	/// room under the per-type cap.
	/// </summary>
	private void generateHarvestTask()
	{
		// Don't harvest in wrong season
		if (SeasonManager.CurrentInstance.getSeasonId() != mHarvestSeason)
		{
			return;
		}
		
		if (!isRepeatContextAction(ContextActionType.Harvest) &&
			!isRepeatContextAction(ContextActionType.Collect))
		{
			return;
		}

		if (!mPlantSaveState.Grown)
		{
			return;
		}
		
		if (!anyProducedResourcesUnderLimit())
		{
			return;
		}
		
		if (mPlantSaveState.PlantedTree == null || mPlantSaveState.Diseased)
		{
			return;
		}

		if (!TerrainManager.CurrentInstance.treeHasResources(mPlantSaveState.PlantedTree))
		{
			return;
		}

		TaskManager taskManager = TaskManager.CurrentInstance;
		
		if (mProductionMode == ProductionMode.Harvesting)
		{
			if (!taskManager.anyTasksTargeting<TaskHarvest>(new TaskTarget(this)))
			{
				int treePrototype = getPlantType().getTreePrototypeIndex();
				int taskCount = taskManager.calculateUnassignedTaskCount(treePrototype);
				int maxTasks = calculateMaxTasksPerTreeType(treePrototype);

				if (taskCount < maxTasks)
				{
					// Harvest tasks target the terrain tree rather than the plant; onSeasonStart
					// cancels them by that tree reference.
					Task task = taskManager.createTerrainTask<TaskHarvest>(mPlantSaveState.PlantedTree);
					task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
					GameGuiManager.CurrentInstance.requestRefresh(this);
				}
			}
		}
		else if (mProductionMode == ProductionMode.Collection)
		{
			if (!taskManager.anyTasksTargeting<TaskCollect>(new TaskTarget(this)))
			{
				int treePrototype = getPlantType().getTreePrototypeIndex();
				int taskCount = taskManager.calculateUnassignedTaskCount(treePrototype);
				int maxTasks = calculateMaxTasksPerTreeType(treePrototype);

				if (taskCount < maxTasks)
				{
					TaskCollect task = taskManager.createTerrainTask<TaskCollect>(mPlantSaveState.PlantedTree);
					// Collect tasks keep a link back to the plant that raised them.
					task.setPlant(this);
					task.setHighPriority(mPhysicalEntitySaveState.HighPriority);
					GameGuiManager.CurrentInstance.requestRefresh(this);
				}
			}
		}
	}
	
	private int calculateMaxTasksPerTreeType(int treePrototypeIndex)
	{
		// Calculates max number of tasks allowed for a tree type, good for when harvesting/cutting trees of that type
		// This is used to scale with resource consumption (not limits) for each type. tasks = amount of tile to cut until 
		// specific resource is over limit, this smooths out the forest cutting
		// Higher the amount of tasks, faster the cutting/harvesting, at least while far away from limit
		
		int treeCountPerType =
			EntityManager.CurrentInstance.countPlantsWithTreeIndex(treePrototypeIndex);

		// The cap grows with plant count and population. For example, 30 plants of this type and
		// 40 residents give round(6 + 2) = 8; 5 plants and 10 residents give round(1.5) = 2, which
		// is raised to 4.
		return Mathf.Max(MinTasksPerTreeType, Mathf.RoundToInt(TaskRatioPerTreeType * treeCountPerType +
		                                                       TaskRatioPerPopulation *
		                                                       EntityManager.CurrentInstance.getResidentCount()));
	}

	public override void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
	{
		TaskManager taskManager = TaskManager.CurrentInstance;
	
		// The seasons are checked in order, so when planting and harvest share an id only the
		// planting branch runs.
		if (season.Id == mPlantingSeason)
		{
			// Start of planting season
			mPlantSaveState.PlantingProgress = 0.0f;
		}
		else if (season.Id == mHarvestSeason)
		{
			// Start of harvest season
			if (mPlantSaveState.PlantedTree != null)
			{
				int treeIndex = mPlantSaveState.PlantedTree.getTreePrototypeIndex();
			
				// Roll chance of disease for each tree, different diseases have different chances 
				if (DiseaseManager.CurrentInstance.getDiseasedCropIndex() == treeIndex)
				{
					float diseaseChance = DiseaseManager.CurrentInstance.getIndividualDiseaseChance();
		
					// Resistance is subtracted straight from the chance; a resistance at or above
					// the chance should leave the tree healthy, assuming randomBool treats values
					// of zero or below as false.
					diseaseChance -= TerrainManager.CurrentInstance.getTreePrototype(treeIndex).
					                 CultivationParameters.DiseaseResistance;

					if (RandomGenerator.Instance.randomBool(diseaseChance))
					{
						// The diseased tree replaces the reference, so later tasks and removal act
						// on the new tree.
						mPlantSaveState.PlantedTree =
							TerrainManager.CurrentInstance.diseaseTree(mPlantSaveState.PlantedTree);

						MessageLog.CurrentInstance.add(StringList.get("message_crop_disease") +
						                               StringList.get("colon") + getName(),
													   GlobalResources.getIcon(Icon.Disease), getIcon(), null,
													   MessageFlags.Negative | MessageFlags.Condensable);
						mPlantSaveState.Diseased = true;
					}
				}
				else
				{
					// Disease is cleared only when this crop type is not the current diseased
					// type; a tree that survives the roll keeps its old flag.
					mPlantSaveState.Diseased = false;
				}
			}
		}
		else
		{
			// If production mode is harvesting and we de-attach it here (was on harvest season and not remove auto-planted trees, 
			// we remove tree from terrain
			if (mProductionMode == ProductionMode.Harvesting)
			{
				if (previousSeason.Id == mHarvestSeason && 
				    mPlantSaveState.PlantedTree != null)
				{
					// De-attach tree from this plant if it's harvesting plant
					TerrainManager.CurrentInstance.removeTree(mPlantSaveState.PlantedTree);
					mPlantSaveState.PlantedTree = null;
				}
				
				// End of harvest season, cancel planting tasks
				// Note that removeTree must be called before Plant tasks are removed, otherwise
				// we get into a never-ending loop where Plant tasks are recreated infinitely.
				taskManager.cancelTasks<TaskPlant>(new TaskTarget(this));
			}

			// Non-harvesting plants need to remove remaining tasks as well since they don't remove the tree themselves...
			// Just go ahead and target the tree even though the task type is removed
			taskManager.cancelTasks<TaskHarvest>(new TaskTarget((TerrainRef) mPlantSaveState.PlantedTree));
		}
	}

	public override List<ContextAction> getContextActions()
	{
		List<ContextAction> outActions = new List<ContextAction>();
		
		// While any task targets the plant, the only other action offered is cancelling that task.
		if (!TaskManager.CurrentInstance.anyTasksTargeting(this))
		{
			// User can command plant tasks only to unassigned location
			ContextAction plantAction = new ContextAction(ContextActionType.Plant);
			plantAction.setFlag(ContextActionFlags.RequiresNotPlanted | ContextActionFlags.RepeaterAllowed);

			if (mPlantingSeason.Length > 0)
			{
				plantAction.setRequiredSeason(mPlantingSeason);
			}

			outActions.Add(plantAction);

			if (mProductionMode == ProductionMode.Harvesting)
			{
				ContextAction harvestAction = new ContextAction(ContextActionType.Harvest, GameAction.Count,
				                                                ContextActionFlags.RepeaterAllowed |
				                                                ContextActionFlags.RequiresGrown);
				
				harvestAction.setRequiredSeason(mHarvestSeason);
				
				outActions.Add(harvestAction);
			}
			else if (mProductionMode == ProductionMode.Collection)
			{
				ContextAction collectAction = new ContextAction(ContextActionType.Collect,
				                                                ContextActionFlags.RepeaterAllowed |
				                                                ContextActionFlags.RequiresResource |
				                                                ContextActionFlags.RequiresGrown);

				// Only the first produced resource is used as the collect target, so this needs at
				// least one entry, which Collection mode supplies from init.
				collectAction.setTargetEntityType(mProducedResources.getEntry(0).getResourceType());
				collectAction.setRequiredSeason(mHarvestSeason);

				outActions.Add(collectAction);
			}
			
			outActions.Add(new ContextAction(ContextActionType.RemovePlant, GameAction.Remove));
		}
		else
		{
			Task task = TaskManager.CurrentInstance.getTaskTargetting(new TaskTarget(this));
			ContextAction action = new ContextAction(ContextActionType.CancelTask, GameAction.Remove);

			action.setTargetTask(task);

			outActions.Add(action);
		}

		if (shouldHavePriorityContextAction())
		{
			if (mPhysicalEntitySaveState.HighPriority)
			{
				outActions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
			}
			else
			{
				outActions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
			}
		}

		return outActions;
	}

	public TreeRef getPlantedTree()
	{
		return mPlantSaveState.PlantedTree;
	}
	
	public void setPlanted(TreeRef plantedTree)
	{
		mPlantSaveState.PlantedTree = plantedTree;
		mBoundingVolume = calculateBoundingVolume();
	}

	public void setCollected(TreeRef collectedTree)
	{
		mPlantSaveState.CollectedTree = collectedTree;
		mBoundingVolume = calculateBoundingVolume();
	}
	
	public bool isPlanted()
	{
		// A pattern test against null skips any overloaded equality operator on TreeRef.
		return !(mPlantSaveState.PlantedTree is null);
	}

	public PlantType getPlantType()
	{
		return (PlantType) mSaveState.EntityType.Value;
	}

	/// <summary>
	/// Returns true once accumulated progress reaches 1; the value is reset to 0 at the start of
	/// the planting season, not here.
	/// </summary>
	public bool increasePlantingProgress(float step)
	{
		mPlantSaveState.PlantingProgress += step;

		return mPlantSaveState.PlantingProgress >= 1.0f;
	}

	public float getPlantingProgress()
	{
		return mPlantSaveState.PlantingProgress;
	}

	public override TerrainRef getWrappedTerrainEntity()
	{
		return mPlantSaveState.PlantedTree;
	}
	
	/// <summary>
	/// Volume preference runs from the planted tree, to the collected tree, to the default box. A
	/// tree only counts once its height is above MinCollisionScale, so seedlings use the default
	/// box.
	/// </summary>
	public override OrientedVolume calculateBoundingVolume()
	{
		TreeRef planted = getPlantedTree();

		if (planted is not null)
		{
			if (TerrainManager.CurrentInstance.getTreeInstance(planted).heightScale > MinCollisionScale)
			{
				return new OrientedVolume(getTreeMatrix(planted),
				                          TerrainManager.CurrentInstance.getTreeModel(getPlantType().
					                          getTreePrototypeIndex()).getBounds());
			}
		}
		
		TreeRef collected = mPlantSaveState.CollectedTree;
		
		if (collected is not null)
		{
			if (TerrainManager.CurrentInstance.getTreeInstance(collected).heightScale > MinCollisionScale)
			{
				return new OrientedVolume(getTreeMatrix(collected),
				                          TerrainManager.CurrentInstance.getTreeModel(getPlantType().
					                          getTreePrototypeIndex()).getBounds());
			}
		}
		
		return new OrientedVolume(getTreeMatrix(null), new BoundingBox(DefaultBounds));
	}

	private Matrix4x4 getTreeMatrix(TreeRef tree)
	{
		if (tree is not null)
		{
			TreeInstance treeInstance = TerrainManager.CurrentInstance.getTreeInstance(tree);
			
			if (treeInstance.heightScale > MinCollisionScale)
			{
				// Tree rotation is stored in radians and converted to degrees around Y; width
				// scale is used on both X and Z.
				return Matrix4x4.TRS(tree.getPosition(),
				                     Quaternion.Euler(0, treeInstance.rotation * Mathf.Rad2Deg, 0),
				                     new Vector3(treeInstance.widthScale,
				                                 treeInstance.heightScale,
				                                 treeInstance.widthScale));
			}
		}

		// The fallback uses the plant's own position with no rotation or scale, matching the
		// default box.
		return Matrix4x4.TRS(getPosition(), Quaternion.identity, Constants.Vector3One);
	}

	public Bounds getCellBounds()
	{
		return new Bounds(getPosition(), DefaultBounds.size);
	}

	public bool isDiseased()
	{
		return mPlantSaveState.Diseased;
	}

	public override bool shouldHavePriorityContextAction()
	{
		return true;
	}
}
} // namespace DawnOfMan
