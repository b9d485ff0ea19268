/*
 * Manages the felling of one terrain tree. initState records the tree's original-tree reference.
 * createState picks the cutting parameter set from the tree's prototype and starts the cutting
 * being state. Each successful update keeps the task marker at the top of the tree. The task is
 * done once the terrain manager reports the tree removed.
 */
namespace DawnOfMan
{
    public class TaskCutDown : TaskTerrain
    {
        public class CutDownState
        {
            public TreeRef OriginalTree;
        }

        private CutDownState mCutDownState = new CutDownState();
        /// <summary>
        /// Null until the first call to getPredictedProducedResources, which fills it once and
        /// reuses it afterwards.
        /// </summary>
        private EntityAmounts mProducedEntityAmounts;

        public TaskCutDown()
        {
            // Hooks the cut-down state into the terrain save state's DerivedDtate slot, so the
            // original-tree reference is kept with that state object.
            mTerrainSaveState.DerivedDtate = mCutDownState;
        }

        public override void initState(int id, TerrainRef terrainRef)
        {
            base.initState(id, terrainRef);

            // Runs after base.initState so the terrain reference is already set. The cast assumes
            // a tree target and throws InvalidCastException for any other TerrainRef.
            mCutDownState.OriginalTree = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.findOriginalTree((TreeRef)terrainRef);
        }

        public override void init()
        {
            base.init();

            updatePosition();
        }

        public override BeingState createState()
        {
            var tree = getTree();

            // This takes two lookups: the tree's prototype index gives a tree model, and that
            // model's own index gives the prototype that holds the gameplay parameters.
            var treeModel = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(tree.getTreePrototypeIndex());

            var treePrototype = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(treeModel.getIndex());

            // The primary parameter set is used when its production mode is Cutting; otherwise the
            // secondary set is passed on.
            var parameters = (treePrototype.GameplayParameters.ProductionMode == ProductionMode.Cutting ? treePrototype.GameplayParameters : treePrototype.SecondaryGameplayParameters);

            return BeingStateCuttingDown.create(tree, mCutDownState.OriginalTree, parameters);
        }

        public override bool update(float realTime, float gameTime)
        {
            // If the base update fails, the marker stays where it is and false is passed on.
            if (!base.update(realTime, gameTime))
            {
                return false;
            }

            updatePosition();

            return true;
        }

        private void updatePosition()
        {
            TreeRef tree = getTree();

            var treeInstance = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreeInstance(tree);

            var renderer = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(tree).Prefab.GetComponentInChildren<UnityEngine.Renderer>();

            // Lifts the marker by the prefab renderer's full height times this instance's height
            // scale. For example, extents.y 3 and heightScale 1.2 give 3 × 2 × 1.2 = 7.2 units
            // above the task position.
            mObject.transform.position = mTaskSaveState.Position + MeldeMex.Constants.Vector3Up * renderer.bounds.extents.y * 2.0f * treeInstance.heightScale;
        }
        
        public override ResourceAttribute getAttribute()
        {
            return ResourceAttribute.Woodcutting;
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.CutDown);
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.CutDown);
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

        public override float getTargetDistance(Human human)
        {
            // A fixed approach distance, the same for every human.
            return 1.5f;
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        private TreeRef getTree()
        {
            return (TreeRef)mTerrainSaveState.TerrainRef;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.CutTrees;
        }

        public override bool canFinalizeWithTransport()
        {
            return true;
        }

        public override int getPredictedProducedResources(ResourceType resourceType)
        {
            if (mProducedEntityAmounts == null)
            {
                var treePrototype = MeldeMex.TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototype(getTree());

                // Built from the prototype's primary GameplayParameters on the first call and
                // cached, so later calls skip the tree lookup.
                mProducedEntityAmounts = new EntityAmounts(treePrototype.GameplayParameters.ProducedResources);
            }

            return mProducedEntityAmounts.getAmount(resourceType);
        }
    }
}
