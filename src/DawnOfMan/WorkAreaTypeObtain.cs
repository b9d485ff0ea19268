/*
 * Creates tasks for picking up or mining minable terrain objects of the target resource types. For
 * each resource type still under its limit, createTask searches the area, tries minables nearest
 * the village first, and returns a gather task for ordinary pickups or a mine task for objects
 * whose context action is Mine, the latter only once composite tools exist. The exhausted flag
 * tells the caller whether any minable was found at all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    // This WorkAreaType specifies tasks for gathering free minables like small stones, which are scattered about the
    // landscape.

    public class WorkAreaTypeObtain : WorkAreaType
    {
        /// <summary>
        /// Looked up once per instance; createTask counts entities of this tech type to decide
        /// whether mining is possible.
        /// </summary>
        private TechType mCompositeToolsTech;

        public WorkAreaTypeObtain(string id, string resourceTypeId, string requiredTechId = null) :
            base(id, new Type[] {typeof(TaskGatherProp), typeof(TaskMine)}, resourceTypeId, requiredTechId)
        {
            mCompositeToolsTech = EntityTypeManager.CurrentInstance.findById<TechType>("composite_tools");
        }

        public WorkAreaTypeObtain(string id, string[] resourceTypeIds, string requiredTechId = null) :
            base(id, new Type[] {typeof(TaskMine), typeof(TaskMineUnderground)}, resourceTypeIds, requiredTechId)
        {
            mCompositeToolsTech = EntityTypeManager.CurrentInstance.findById<TechType>("composite_tools");
        }

        public override Task createTask(Vector3 position, float radius, out bool exhausted)
        {
            // Starts true and is cleared as soon as any minable is seen, so it stays true only
            // when every type was at its limit or had no minables; a minable rejected for tech,
            // targeting or missing tools still clears it.
            exhausted = true;

            bool haveCompositeTools = EntityManager.CurrentInstance.getEntityCount(mCompositeToolsTech) > 0;

            TaskManager taskManager = TaskManager.CurrentInstance;

            for (int i = 0; i < mTargetResourceTypes.Length; i++)
            {
                ResourceType resourceType = mTargetResourceTypes[i].Value;

                // Resource types with nothing left to reach their limit are skipped entirely.
                if (LimitsManager.CurrentInstance.getAmountToLimit(resourceType) > 0)
                {
                    List<MinableRef> minables = TerrainManager.CurrentInstance.findMinables(position, radius,
                        resourceType.getId());

                    if (minables != null)
                    {
                        EntityComparer comparer = new EntityComparer(position);
                        minables.Sort(comparer.villageDistance);

                        int count = minables.Count;

                        for (int j = 0; j < count; j++)
                        {
                            exhausted = false;

                            // Create appropriate task depending on the minable's context action.

                            MinableRef minableRef = minables[j];

                            TechType techType = minableRef.getMinable().getTechType();
                            // A null tech type means no tech is needed for this minable.
                            if (techType == null || EntityManager.CurrentInstance.isTechUnlocked(techType))
                            {
                                if (!taskManager.anyTasksTargeting(new TaskTarget(minableRef)))
                                {
                                    if (minableRef.getMinable().getContextAction() == "Mine")
                                    {
                                        // A Mine minable without composite tools is passed over
                                        // and the loop moves on to the next one.
                                        if (haveCompositeTools)
                                        {
                                            return taskManager.createTerrainTask<TaskMine>(minableRef);
                                        }
                                    }
                                    else
                                    {
                                        return taskManager.createTerrainTask<TaskGatherProp>(minableRef);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public override bool isValidLocation(Vector3 position, float radius)
        {
            // If there's any mine  in the area, we think it's valid. We don't care how many.

            for (int i = 0; i < mTargetResourceTypes.Length; i++)
            {
                ResourceType resourceType = mTargetResourceTypes[i].Value;

                // Stops at the first type with any minable; limits, techs and existing tasks are
                // ignored here.
                List<MinableRef> minables = TerrainManager.CurrentInstance.findMinables(position, radius,
                    resourceType.getId());

                if (minables != null && minables.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
        {
            // We only take one resource type, so just find the first.

            ResourceType resourceType = mTargetResourceTypes[0].Value;

            // Only mTargetResourceTypes[0] is searched.
            List<MinableRef> minables = TerrainManager.CurrentInstance.findMinables(position, radius,
                resourceType.getId());

            TerrainRef[] minableRefs = new TerrainRef[minables.Count];
            for (int i = 0; i < minables.Count; i++)
            {
                minableRefs[i] = minables[i];
            }

            return minableRefs;
        }
    }
}
