using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    // This WorkAreaType specifies tasks for gathering detail objects (non-3d ground cover objects)
    // that are designated as collectable by the designer as they're painting the level's terrain.
    // Field Root and Wild Onion are examples.

    public class WorkAreaTypeGatherDetail : WorkAreaType
    {
        /// <summary>
        /// Fewer than 5 plants of this layer in the radius is not a valid location.
        /// </summary>
        private const int MinDetails = 5;
        /// <summary>
        /// Stays -1 only until the constructor finishes; the constructor throws rather than leave
        /// it unset.
        /// </summary>
        private int mDetailIndex = -1;

        public WorkAreaTypeGatherDetail(string id, string resourceTypeId) :
            base(id, typeof(TaskGatherDetail), resourceTypeId)
        {
            // Figure out which layer produces the resource.

            TerrainManager terrainManager = TerrainManager.CurrentInstance;

            int layerCount = terrainManager.getDetailPrototypeCount();
            for (int i = 0; i < layerCount; i++)
            {
                string resources = terrainManager.getDetailPrototype(i).ProducedResources;
                if (resources.Length > 0)
                {
                    EntityAmounts amounts = new EntityAmounts(resources);
                    // Matches on the first produced resource only. The lowest layer index that
                    // matches wins.
                    if (amounts.getEntry(0).getEntityTypeId() == resourceTypeId)
                    {
                        mDetailIndex = i;
                        break;
                    }
                }
            }

            if (mDetailIndex == -1)
            {
                throw new GameException("Could not find detail layer that produces resource: " + resourceTypeId);
            }
        }

        public override Task createTask(Vector3 position, float radius, out bool exhausted)
        {
            exhausted = false;

            List<DetailRef> details = TerrainManager.CurrentInstance.findDetails(position, radius, mDetailIndex);

            if (details != null)
            {
                EntityComparer comparer = new EntityComparer(position);
                details.Sort(comparer.villageDistance);

                TaskManager taskManager = TaskManager.CurrentInstance;

                int count = details.Count;
                for (int i = 0; i < count; i++)
                {
                    // Unlike trees, details have no busy flag, so only existing tasks are checked.
                    if (!taskManager.anyTasksTargeting(new TaskTarget(details[i])))
                    {
                        return taskManager.createTerrainTask<TaskGatherDetail>(details[i]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A task counts as generated here only when it targets this area's detail layer, so gather
        /// tasks from other layers are excluded.
        /// </summary>
        public override bool isGeneratedTask(Task task)
        {
            TaskGatherDetail gatherDetail = task as TaskGatherDetail;

            if (gatherDetail != null)
            {
                DetailRef detailRef = gatherDetail.getTerrainRef() as DetailRef;

                if (detailRef != null)
                {
                    return detailRef.getLayerIndex() == mDetailIndex;
                }
            }

            return false;
        }

        public override bool isValidLocation(Vector3 position, float radius)
        {
            List<DetailRef> details = TerrainManager.CurrentInstance.findDetails(position, radius, mDetailIndex);

            // We only want to create crops in a location with multiple field plants. Single field plants by
            // themselves will be what we create crops from.

            return details != null && details.Count >= MinDetails;
        }

        public override TerrainRef[] getTerrainRefs(Vector3 position, float radius)
        {
            return convertToTerrainRefs(TerrainManager.CurrentInstance.findDetails(position, radius, mDetailIndex));
        }
    }
}
