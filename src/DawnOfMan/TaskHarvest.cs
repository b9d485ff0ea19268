/*
 * Harvests from a tree. init places the marker above the tree, validates its prototype index and
 * picks the harvesting parameter set, which createState passes to the harvesting being state.
 * update keeps the task alive only in the season those parameters name, and the task ends when the
 * tree is removed.
 */
namespace DawnOfMan
{
    public class TaskHarvest : TaskTerrain
    {
        private GameplayParameters mParameters;

        public TaskHarvest()
        {
        }

        public override void init()
        {
            base.init();

            var renderer = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree()).Prefab.GetComponentInChildren<UnityEngine.Renderer>();

            // Raised by the prefab renderer's full height (extents.y × 2) with no instance height
            // scale, so extents.y 3 puts the marker 6 units up.
            mObject.transform.position = mTaskSaveState.Position + MeldeMex.Constants.Vector3Up * renderer.bounds.extents.y * 2.0f;

            int treePrototypeIndex = getTree().getTreePrototypeIndex();

            // The index must lie in [0, prototype count); anything else throws, naming the index
            // and the tree.
            if (treePrototypeIndex < 0 || treePrototypeIndex >= MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototypeCount())
            {
                throw new System.Exception("Invalid prototype index: " + treePrototypeIndex + ", for tree: " + getTree());
            }

            var treePrototype = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(treePrototypeIndex);

            // The primary parameters are used when their mode is Harvesting; otherwise the
            // secondary set is used.
            mParameters = (treePrototype.GameplayParameters.ProductionMode == ProductionMode.Harvesting ? treePrototype.GameplayParameters : treePrototype.SecondaryGameplayParameters);
        }

        public override BeingState createState()
        {
            return BeingStateHarvesting.create(getTree(), mParameters);
        }

        public override ResourceAttribute getAttribute()
        {
            return ResourceAttribute.Harvesting;
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.Harvest);
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.Harvest);
        }

        public override bool isDone()
        {
            return MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.treeIsRemoved(getTree());
        }

        public override string getTargetDescription()
        {
            return MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree()).getLocalizedName();
        }

        public override UnityEngine.Texture2D getTargetIcon()
        {
            return MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree()).getIcon();
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        public override bool update(float realTime, float gameTime)
        {
            // The base result is ignored.
            base.update(realTime, gameTime);

            // The return value depends only on whether mParameters.SeasonalAvailability equals the
            // current season id; every other season returns false.
            return mParameters.SeasonalAvailability == MeldeMex.TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId();
        }

        public TreeRef getTree()
        {
            return (TreeRef)mTerrainSaveState.TerrainRef;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.Harvest;
        }

        public override float getTargetDistance(Human human)
        {
            return 2.0f;
        }
    }
}
