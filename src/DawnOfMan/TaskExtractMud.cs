/*
 * Sends a worker to dig mud from a bank, starting the mud-extracting being state on the task's
 * bank reference. The task ends when the bank runs low on mud or the first performer is full. It
 * can run as a child task.
 */
namespace DawnOfMan
{
    public class TaskExtractMud : TaskTerrain
    {
        public TaskExtractMud()
        {
        }

        public override void init()
        {
            base.init();
        }

        public override BeingState createState()
        {
            // The terrain reference is cast to BankRef, so the task must be created for a bank.
            return BeingStateExtractingMud.create((BankRef)mTerrainSaveState.TerrainRef);
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.ExtractMud);
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.ExtractMud);
        }

        public override bool isDone()
        {
            var bankRef = (BankRef)mTerrainSaveState.TerrainRef;

            // Either condition alone ends the task: mud at or below 0.332, or no resource space
            // left on the first performer.
            return bankRef.getBank().getMudAmount() <= 0.332f || !getFirstPerformer().anySpaceLeft(SlotType.Resource);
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
            return TaskPriorityGroup.CollectMaterials;
        }

        public override bool isChildDoable()
        {
            return true;
        }
    }
}
