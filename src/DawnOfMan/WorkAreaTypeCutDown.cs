/*
 * Creates cutting tasks for trees the terrain manager reports as cuttable within an area; the base
 * is given the log resource and the composite_tools tech id, and an area is valid whenever at
 * least one such tree exists.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    // This WorkAreaType specifies tasks for cutting down trees, specifically those which yield logs when
    // cut and require a saw.

    public class WorkAreaTypeCutDown : WorkAreaType
    {
        public WorkAreaTypeCutDown(string id) : base(id, typeof(TaskCutDown),
            new string[] {"log"}, "composite_tools")
        {

        }

        public override Task createTask(Vector3 position, float radius, out bool exhausted)
        {
            exhausted = false;

            List<TreeRef> trees = TerrainManager.CurrentInstance.findCuttableTrees(position, radius);

            if (trees != null)
            {
                EntityComparer comparer = new EntityComparer(position);
                // Trees are tried nearest to the village first.
                trees.Sort(comparer.villageDistance);

                TaskManager taskManager = TaskManager.CurrentInstance;
                
                int count = trees.Count;
                for (int i = 0; i < count; i++)
                {
                    // The first tree neither busy nor targeted by an existing task gets the new
                    // TaskCutDown; null means every tree found was taken or none were found.
                    if (!trees[i].isBusy() && !taskManager.anyTasksTargeting(new TaskTarget(trees[i])))
                    {
                        return taskManager.createTerrainTask<TaskCutDown>(trees[i]);
                    }
                }
            }

            return null;
        }

        public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
        {
            return convertToTerrainRefs(TerrainManager.CurrentInstance.findCuttableTrees(position, radius));
        }

        public override bool isValidLocation(Vector3 position, float radius)
        {
            List<TreeRef> trees = TerrainManager.CurrentInstance.findCuttableTrees(position, radius);

            return trees != null && trees.Count > 0;
        }
    }
}
