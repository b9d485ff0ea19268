/*
 * Keeps a structure's animal water and food topped up. Required materials are worked out fresh
 * from the structure's stock on each call, with grain standing in where too little straw exists.
 * The task ends once both stocks reach their requirements or the structure holds nothing Domestic.
 */
namespace DawnOfMan
{
    /// <summary>
    /// The <see cref="Task"/> to keep (feed) animals in a structure.
    /// </summary>
    public class TaskKeepAnimals : TaskEntity
    {
        /// <summary>
        /// Cached in init; both material methods read them, so init must run first.
        /// </summary>
        private ResourceType mWaterResourceType;
        private ResourceType mStrawResourceType;
        private ResourceType mGrainResourceType;

        public TaskKeepAnimals()
        {
        }

        public override void init()
        {
            base.init();

            mWaterResourceType = MeldeMex.TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType();
            mStrawResourceType = MeldeMex.TransientSingleton<EntityTypeConstants>.CurrentInstance.getStrawType();
            mGrainResourceType = MeldeMex.TransientSingleton<EntityTypeConstants>.CurrentInstance.getGrainType();
        }

        public override UnityEngine.Texture2D getMarker()
        {
            return GlobalResources.getTaskMarker(TaskMarker.KeepAnimals);
        }

        public override UnityEngine.Texture2D getIcon()
        {
            return GlobalResources.getTaskIcon(TaskMarker.KeepAnimals);
        }

        public override EntityAmounts getRequiredMaterials()
        {
            var amounts = new EntityAmounts();

            Structure structure = getStructure();

            int animalFood = structure.getAnimalFood();
            int animalWater = structure.getAnimalWater();

            // The scarcer stock is added first: with food 1 and water 3, the food entries come
            // before water. A tie puts water first.
            if (animalFood < animalWater)
            {
                addFood(amounts, animalFood);
                addWater(amounts, animalWater);
            }
            else
            {
                addWater(amounts, animalWater);
                addFood(amounts, animalFood);
            }
            return amounts;
        }

        private void addFood(EntityAmounts amounts, int foodAmount)
        {
            int requiredAnimalFood = getStructure().getRequiredAnimalFood();

            int missingAnimalFood = requiredAnimalFood - foodAmount;

            if (missingAnimalFood > 0)
            {
                amounts.add(mStrawResourceType, missingAnimalFood);

                // Straw covers the whole shortfall, and any part not matched by straw counted in
                // the world is requested again as grain. For example, required 5, food 1 and 1
                // straw counted give 4 straw plus 3 grain.
                int amountExcess = missingAnimalFood - MeldeMex.TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(mStrawResourceType);

                if (amountExcess > 0)
                {
                    amounts.add(mGrainResourceType, amountExcess);
                }
            }
        }

        private void addWater(EntityAmounts amounts, int waterAmount)
        {
            int requiredAnimalWater = getStructure().getRequiredAnimalWater();
            
            int missingAnimalWater = requiredAnimalWater - waterAmount;

            // Water is added only for a positive shortfall, so a stock at or above the requirement
            // adds nothing.
            if (missingAnimalWater > 0)
            {
                amounts.add(mWaterResourceType, missingAnimalWater);
            }
        }

        public override bool update(float realTime, float gameTime)
        {
            Structure structure = getStructure();

            if (structure == null)
            {
                return false;
            }

            // With no animal inside, the task stops without running the base update.
            if (!structure.containsAny<AnimalType>())
            {
                return false;
            }

            return base.update(realTime, gameTime);
        }

        public override EntityAmounts getOptionalMaterials()
        {
            // A new list of 2 water and 2 straw is built on every call.
            return new EntityAmounts(new EntityAmount[] { new EntityAmount(mWaterResourceType, 2), new EntityAmount(mStrawResourceType, 2) });
        }

        public override bool isDone()
        {
            Structure structure = getStructure();

            if (structure != null)
            {
                // Tests the Domestic flag, whereas update tests for any AnimalType.
                if (!structure.containsAny(EntityFlags.Domestic))
                {
                    return true;
                }

                // Done only when both water and food meet their required amounts.
                return structure.getAnimalWater() >= structure.getRequiredAnimalWater() && structure.getAnimalFood() >= structure.getRequiredAnimalFood();
            }

            // A missing structure also counts as done.
            return true;
        }

        public override MaterialPurpose getMaterialPurpose()
        {
            return MaterialPurpose.KeepAnimals;
        }

        private Structure getStructure()
        {
            return (Structure)mEntitySaveState.Entity.Value;
        }

        public override TaskPriorityGroup getPriorityGroup()
        {
            return TaskPriorityGroup.FeedAnimals;
        }

        public override int getMaxPerformers()
        {
            return 3;
        }

        public override bool isChildDoable()
        {
            return true;
        }
    }
}
