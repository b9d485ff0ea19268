/*
 * Asks for one unit of every fuel-bearing resource type as its required materials. It finishes
 * once the target structure reports being fueled.
 */
namespace DawnOfMan
{
    /// <summary>
    /// The <see cref="Task"/> to fuel a structure.
    /// </summary>
    public class TaskFuel : TaskEntity
    {
        /// <summary>
        /// Filled in init, so getRequiredMaterials returns null until init has run.
        /// </summary>
        private EntityAmounts mEntityAmounts;

        public TaskFuel()
        {
        }

        public override void init()
        {
            base.init();

            var resources = MeldeMex.TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<ResourceType>();
            int size = resources.Count;
            mEntityAmounts = new EntityAmounts();
            // Walks all registered resource types and gives each one with positive fuel content an
            // amount of 1. Three fuel types give three entries of 1 each; none leaves the list
            // empty.
            for (int i = 0; i < size; i++)
            {
                ResourceType resource = (ResourceType)resources[i];
                if (resource.getFuelContent() > 0)
                {
                    mEntityAmounts.add(resources[i], 1);
                }
            }
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.Refuel);
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.Refuel);
        }

        public override EntityAmounts getRequiredMaterials() { return mEntityAmounts; }

        public override bool isDone()
        {
            return getStructure().isFueled();
        }

        public override MaterialPurpose getMaterialPurpose() {
            return MaterialPurpose.Fuel;
        }

        private Structure getStructure()
        {
            // The cast assumes the target entity is a Structure.
            return (Structure)mEntitySaveState.Entity.Value;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.Fuel;
        }
    }
}
