/*
 * Feeds a hungry human in order of preference. First it cooks carried cookable food at the nearest
 * fueled fireplace, then it eats carried edible food, then carried raw edible food. Food that is
 * cookable and also edible raw goes to a fireplace only within 50 units, while food that is only
 * cookable goes at any distance. onTarget checks the fireplace again on arrival, places the human
 * on its rim facing the centre and starts cooking.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleEat : AiRule
    {
        /// <summary>
        /// Past this distance, cookable food that can also be eaten raw is not taken to the
        /// fireplace.
        /// </summary>
        private const float CookingDistance = 50;
        /// <summary>
        /// Nutrition must be at or below this value for the rule to fire; values under 1 are
        /// appended to the id in getId.
        /// </summary>
        private float mMaxNutrition = 1;

        public AiRuleEat(float maxNutrition = 1)
        {
            mMaxNutrition = maxNutrition;
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(human.hasToEat() && human.getNutrition().getValue() <= mMaxNutrition)
            {
                Resource resource = human.findResource(EntityFlags.Cookable);
                
                if(resource != null)
                {
                    Structure structure = EntityManager.CurrentInstance.findNearestFueledFireplace(being);
                    ResourceType resourceType = resource.getResourceType();

                    if(structure != null)
                    {
                        // Example: raw-edible meat with the fireplace 60 units away skips cooking
                        // and falls through to the edible checks below.
                        if(!resourceType.hasAnyFlag(EntityFlags.RawEdible) || structure.distance(human) < CookingDistance)
                        {
                            // Structures with human slots are approached to 0.5 units; others to
                            // their maximum half size.
                            float size = structure.getStructureType().hasSlots(SlotType.Human) ? 0.5f : structure.getMaxHalfSize();
                            human.dropHeavyItemsAndTransport();
                            human.goTo(structure, size, this);
                            human.setActiveProp(resource.getResourceType(), null, null); // Will use fireplace as "storage" prop
                            return true;
                        }
                    }
                }

                // Also reached when carried cookable food has no usable fireplace.
                resource = human.findResource(EntityFlags.Edible);

                if(resource != null)
                {
                    human.dropHeavyItemsAndTransport();
                    human.setState(BeingStateEating.create(resource));
                    return true;
                }
                else
                {
                    resource = human.findResource(EntityFlags.RawEdible);

                    if(resource != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        human.setState(BeingStateEating.create(resource));
                        return true;
                    }
                }
            }

            return false;
        }
        
        public override void onTarget(Being being)
        {
            Structure structure = (Structure)being.getTargetEntity();
            Resource resource = being.findResource(EntityFlags.Cookable);

            // All must hold on arrival: a carried cookable resource, an operational fueled
            // structure, and either no human slots or a free one.
            if(structure != null && resource != null && structure.isOperational() && structure.hasAnyFuel() &&
                (!structure.getStructureType().hasSlots(SlotType.Human) || structure.anySpaceLeft(SlotType.Human)))
            {
                Vector3 direction = Singleton<RandomGenerator>.Instance.randomFlatDirection();
                // The human is placed at a random point on a circle of the structure's half size
                // and turned toward its centre.
                being.setTransform(structure.getPosition() + direction * structure.getMaxHalfSize(), -direction);
                being.setState(BeingStateCooking.create(structure, resource));
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }

        public override string getId()
        {
            if(mMaxNutrition < 1)
            {
                return this.GetType().Name + mMaxNutrition;
            }
            else
            {
                return this.GetType().Name;
            }
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
