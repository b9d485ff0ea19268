/*
 * Sends a worker to fish at a bank, starting the fishing being state on the task's bank reference.
 * It reports the fishing attribute and needs all slots empty.
 */
namespace DawnOfMan
{
    public class TaskFish : TaskTerrain
    {
        public TaskFish()
        {
        }

        public override BeingState createState()
        {
            return BeingStateFishing.create((BankRef)mTerrainSaveState.TerrainRef);
        }

        public override ResourceAttribute getAttribute()
        {
            return ResourceAttribute.Fishing;
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.Fish);
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.Fish);
        }

        public override bool isDone()
        {
            var bankRef = (BankRef)mTerrainSaveState.TerrainRef;

            // Either condition alone ends the task: fish amount at or below 0.332, or no resource
            // space left on the first performer.
            return bankRef.getBank().getFishAmount() <= 0.332f || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
        }

        public override string getTargetDescription()
        {
            return MeldeMex.StringList.get("bank");
        }

        public override UnityEngine.Texture2D getTargetIcon()
        {
            return GlobalResources.getIcon(Icon.Bank);
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.Fish;
        }
    }
}
