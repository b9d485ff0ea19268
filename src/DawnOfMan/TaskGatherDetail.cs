/*
 * Gathers the resources of a terrain detail. init reads what the detail layer's prototype
 * produces, and createState hands the detail reference and that list to the gathering being state.
 * The task ends when no details remain at the reference. It needs only some empty slot and can run
 * as a child task.
 */
namespace DawnOfMan
{
    public class TaskGatherDetail : TaskTerrain
    {
        /// <summary>
        /// Set in init; the target description and icon both read its first entry.
        /// </summary>
        public EntityAmounts mResourcesToGather;
        
        public TaskGatherDetail()
        {
        }

        public override void init()
        {
            base.init();

            var detailRef = (DetailRef)mTerrainSaveState.TerrainRef;

            mResourcesToGather = new EntityAmounts();

            // The prototype is found by the detail's layer index, and all of its produced
            // resources are added.
            mResourcesToGather.add(MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getDetailPrototype(detailRef.getLayerIndex()).ProducedResources);
        }

        public override BeingState createState()
        {
            var detailRef = (DetailRef)mTerrainSaveState.TerrainRef;
            
            return BeingStateGatheringDetail.create(detailRef, mResourcesToGather);
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.Any;
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.Gather);
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.Gather);
        }

        public override bool isDone()
        {
            return !MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.anyDetails((DetailRef)mTerrainSaveState.TerrainRef);
        }

        public override string getTargetDescription()
        {
            // Assumes the prototype produces at least one resource, since entry 0 must exist here
            // and in getTargetIcon.
            return mResourcesToGather.getEntry(0).getResourceType().getName();
        }

        public override UnityEngine.Texture2D getTargetIcon()
        {
            return mResourcesToGather.getEntry(0).getResourceType().getIcon();
        }

        public override bool isChildDoable()
        {
            return true;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.CollectMaterials;
        }
    }
}
