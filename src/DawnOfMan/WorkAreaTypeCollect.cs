/*
 * Builds tasks for collecting from wild plants and trees whose prototype yields one of the given
 * resources. The constructors scan the terrain tree prototypes once and record each matching
 * prototype index alongside the gameplay parameters that matched, so the two lists pair up by
 * position. createTask filters those prototypes by current season and unlocked collection tech,
 * searches the area, and turns the closest free, grown, stocked tree into a collect or harvest
 * task. Location checks and terrain refs search a wider index set that also includes each
 * prototype's harvested model.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    // This WorkAreaType specifies a task to collect wild plants or trees that yield resources,
    // such as bison berries and frankincense.

    public class WorkAreaTypeCollect : WorkAreaType
    {
        /// <summary>
        /// Scratch list rebuilt on every createTask call with the prototype indices usable right
        /// now; kept as a field so the list is reused between calls.
        /// </summary>
        private List<int> mValidTreeInstances = new List<int>();
        /// <summary>
        /// Matching prototype indices; entry i pairs with mParameters[i]. A prototype appears more
        /// than once when several requested resources match it.
        /// </summary>
        private List<int> mTreeIndices = new List<int>();
        /// <summary>
        /// mTreeIndices plus the harvested-model index of each, so location checks also find trees
        /// already switched to their harvested model.
        /// </summary>
        private List<int> mExtraTreeIndices = new List<int>();
        private List< GameplayParameters > mParameters = new List<GameplayParameters>();

        public WorkAreaTypeCollect(string id, string resourceTypeId, string requiredTechId = null) :
            base(id, typeof(TaskCollect), resourceTypeId, requiredTechId)
        {
		    init(new string[] {resourceTypeId});
        }

        public WorkAreaTypeCollect(string id, string[] resourceTypeIds, string requiredTechId = null) :
            base(id, typeof(TaskCollect), resourceTypeIds, requiredTechId)
        {
		    init(resourceTypeIds);
        }

	    private void init(string[] resourceTypeIds)
	    {
		    TerrainManager terrainManager = TerrainManager.CurrentInstance;

		    int treePrototypeCount = terrainManager.getTreePrototypeCount();

		    // Outer loop over resources, inner over prototypes: for resources {"a", "b"}, a
		    // prototype matching only "b" is recorded during the second outer pass. Primary
		    // parameters are tested before secondary ones, and only the first that matches is
		    // stored for that prototype and resource.
		    for (int j = 0; j < resourceTypeIds.Length; j++)
		    {
			    for (int i = 0; i < treePrototypeCount; i++)
			    {
				    TreePrototypeParameters treePrototypeParameters = terrainManager.getTreePrototype(i);

				    if (producesResource(treePrototypeParameters.GameplayParameters, resourceTypeIds[j]))
				    {
					    addIndex(i);
					    mParameters.Add(treePrototypeParameters.GameplayParameters);
				    }
				    else if (producesResource(treePrototypeParameters.SecondaryGameplayParameters, resourceTypeIds[j]))
				    {
					    addIndex(i);
					    mParameters.Add(treePrototypeParameters.SecondaryGameplayParameters);
				    }
			    }
		    }
	    }

	    private void addIndex(int i)
	    {
		    mTreeIndices.Add(i);
		    mExtraTreeIndices.Add(i);

		    // A harvested index of -1 means the model has no harvested variant, so nothing extra
		    // is added.
		    int harvestedIndex = TerrainManager.CurrentInstance.getTreeModel(i).getHarvestedIndex();
            if (harvestedIndex != -1)
            {
                mExtraTreeIndices.Add(harvestedIndex);
            }
	    }

        private bool producesResource(GameplayParameters gameplayParameters, string resourceTypeId)
        {
            // Matches only for Collection or Harvesting mode when the first entry of the
            // produced-resources string names the resource; later entries are ignored and an empty
            // string never matches.
            if (gameplayParameters.ProductionMode == ProductionMode.Collection ||
                gameplayParameters.ProductionMode == ProductionMode.Harvesting)
            {
                string producedResources = gameplayParameters.ProducedResources;
                if (producedResources.Length > 0)
                {
                    EntityAmounts resources = new EntityAmounts(producedResources);
                    if (resources.getEntry(0).getEntityTypeId() == resourceTypeId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override Task createTask(Vector3 position, float radius, out bool exhausted)
        {
            exhausted = false;

            mValidTreeInstances.Clear();

            // Determine which instances are valid based on current conditions.

            int count = mTreeIndices.Count;

            for (int i = 0; i < count; i++)
            {
                // A prototype is eligible only when its seasonal availability equals the current
                // season id and, if it names a collection tech, that tech is unlocked.
                if (mParameters[i].SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId())
                {
                    bool valid = true;

                    string collectionTechId = mParameters[i].CollectionTech;
                    if (collectionTechId.Length > 0)
                    {
                        valid = EntityManager.CurrentInstance.isTechUnlocked(collectionTechId);
                    }

                    if (valid)
                    {
                        mValidTreeInstances.Add(mTreeIndices[i]);
                    }
                }
            }

            if (mValidTreeInstances.Count > 0)
            {
                TerrainManager terrainManager = TerrainManager.CurrentInstance;

                List<TreeRef> trees = TerrainManager.CurrentInstance.findWildPlantsAndTrees(position, radius,
                    mValidTreeInstances.ToArray());
                if (trees != null)
                {
                    EntityComparer comparer = new EntityComparer(position);
                    // Sorting by village distance means the first tree passing the checks below is
                    // the one closest to the village.
                    trees.Sort(comparer.villageDistance);

                    int treeCount = trees.Count;

                    TaskManager taskManager = TaskManager.CurrentInstance;

                    for (int i = 0; i < treeCount; i++)
                    {
                        TreeRef treeRef = trees[i];

                        // Trees out of resources, still growing, busy, or already targeted by any
                        // task are skipped, so two tasks do not claim the same tree.
                        if (terrainManager.treeHasResources(treeRef) && terrainManager.treeIsFullyGrown(treeRef)
                            && !treeRef.isBusy() &&
                            !taskManager.anyTasksTargeting(new TaskTarget(treeRef)))
                        {
                            // Look up the production mode for this tree instance.

                            GameplayParameters gameplayParameters = findGameplayParameters(trees[i].getTreePrototypeIndex());
                            // The stored parameters choose the task type: Collection gives
                            // TaskCollect, and any other stored mode, which producesResource
                            // limits to Harvesting, gives TaskHarvest.
                            if (gameplayParameters.ProductionMode == ProductionMode.Collection)
                            {
                                return taskManager.createTerrainTask<TaskCollect>(trees[i]);
                            }
                            else
                            {
                                return taskManager.createTerrainTask<TaskHarvest>(trees[i]);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the parameters of the first recorded occurrence of the prototype, or null when
        /// it was never recorded.
        /// </summary>
        private GameplayParameters findGameplayParameters(int prototypeIndex)
        {
            for (int i = 0; i < mTreeIndices.Count; i++)
            {
                if (mTreeIndices[i] == prototypeIndex)
                {
                    return mParameters[i];
                }
            }

            return null;
        }

        public override bool isValidLocation(Vector3 position, float radius)
        {
            // Uses mExtraTreeIndices and ignores season and tech, unlike createTask, so an area
            // can be valid while no task can be made there yet.
            List<TreeRef> trees = TerrainManager.CurrentInstance.findWildPlantsAndTrees(position, radius,
                mExtraTreeIndices.ToArray());

            return trees != null && trees.Count > 0;
        }

        public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
        {
            List<TreeRef> trees = TerrainManager.CurrentInstance.findWildPlantsAndTrees(position, radius,
                mExtraTreeIndices.ToArray());

            // A null search result is passed on as null rather than as an empty array.
            if (trees != null)
            {
                TerrainRef[] treeRefs = new TerrainRef[trees.Count];
                for (int i = 0; i < trees.Count; i++)
                {
                    treeRefs[i] = trees[i];
                }

                return treeRefs;
            }

            return null;
        }
    }
}
