/*
 * Collects the resource of a minable terrain prop. init caches the prop's resource type, and
 * createState passes the prop reference and that type to the gathering being state. The task ends
 * when the prop is empty or the first performer is full.
 */
namespace DawnOfMan
{
    public class TaskGatherProp : TaskTerrain
    {
        /// <summary>
        /// Cached in init; the description and icon read it, so both need init to have run.
        /// </summary>
        private ResourceType mResourceType;

        public TaskGatherProp()
        {
        }

        public override void init()
        {
            base.init();

            mResourceType = getMinable().getResourceType();
        }

        public override BeingState createState()
        {
            return BeingStateGatheringProp.create((MinableRef)mTerrainSaveState.TerrainRef, mResourceType);
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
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
            // Ends only at an amount of exactly 0, or when the first performer has no resource
            // space left.
            return getMinable().getAmount() == 0 || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
        }

        private Minable getMinable()
        {
            return ((MinableRef)mTerrainSaveState.TerrainRef).getMinable();
        }

        public override string getTargetDescription()
        {
            return mResourceType.getName();
        }

        public override UnityEngine.Texture2D getTargetIcon()
        {
            return mResourceType.getIcon();
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.CollectMaterials;
        }
    }
}
