/*
 * Fetches water from either a bank or a well structure, depending on which initState overload was
 * used. The derived state holds one target. createState prefers the structure when its reference
 * resolves, while description, icon and targeting decide by whether the bank is set. The task ends
 * when the first performer's resource slots are full.
 */
using System;

namespace DawnOfMan
{
    public class TaskExtractWater : Task
    {
        /// <summary>
        /// Only one of the two fields is filled per task; the other stays unset.
        /// </summary>
        private class ExtractWaterState
        {
            public BankRef Bank;
            public EntityRef<Structure> Structure;
        }

        private ExtractWaterState mExtractWaterState = new ExtractWaterState();

        public TaskExtractWater()
        {
            mTaskSaveState.DerivedState = mExtractWaterState;
        }

        public void initState(int id, BankRef bank)
        {
            initState(id, bank.getPosition());
            // The base initState runs first with the bank's position, and then the bank is stored.
            mExtractWaterState.Bank = bank;
        }

        public void initState(int id, Structure structure)
        {
            initState(id, structure.getPosition());
            mExtractWaterState.Structure = new EntityRef<Structure>(structure);

            // The check comes after the structure has been stored, so a non-well structure is
            // already written into the state when the exception is thrown.
            if (!structure.hasAnyFlag(EntityFlags.Well))
            {
                throw new Exception("Trying to extract water from structure that is not well: " + structure.getName());
            }

        }

        public override BeingState createState()
        {
            BeingState state = null;

            if (mExtractWaterState.Structure.Value != null)
            {
                // The extra true argument is passed only on the well path; the bank path uses the
                // single-argument overload.
                state = BeingStateExtractingWater.create(mExtractWaterState.Structure.Value, true);
            }
            else
            {
                state = BeingStateExtractingWater.create(mExtractWaterState.Bank);
            }

            return state;
        }

        public override RequiredEmptySlots getRequiredEmptySlots()
        {
            return RequiredEmptySlots.All;
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.ExtractWater);
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.ExtractWater);
        }

        public override bool isDone()
        {
            // Only inventory space is checked, never the amount of water at the source.
            return !getFirstPerformer().anySpaceLeft(SlotType.Resource);
        }

        public override string getTargetDescription()
        {
            if (mExtractWaterState.Bank != null)
            {
                return MeldeMex.StringList.get("bank");
            }
            else
            {
                return mExtractWaterState.Structure.Value.getName();
            }
        }

        public override UnityEngine.Texture2D getTargetIcon()
        {
            if (mExtractWaterState.Bank != null)
            {
                return MeldeMex.TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType().getIcon();
            }
            else
            {
                return mExtractWaterState.Structure.Value.getIcon();
            }
        }

        public override bool isTargetting(TaskTarget taskTarget)
        {
            if (mExtractWaterState.Bank != null)
            {
                return mExtractWaterState.Bank.isEquivalent(taskTarget.getTerrainRef());
            }
            else
            {
                return mExtractWaterState.Structure.Value == taskTarget.getEntity();
            }
        }

        public override TerrainRef getTargetTerrainRef()
        {
            // Stays unset for well targets; getTargetEntity covers that case.
            return mExtractWaterState.Bank;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.ExtractWater;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mExtractWaterState.Structure.Value;
        }

        public override bool isChildDoable()
        {
            return true;
        }
    }
}
