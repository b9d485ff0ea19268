/*
 * Lets an adult who needs to recover morale drink alcohol. Carried alcohol is drunk at once.
 * Otherwise the human walks to the nearest free alcoholic resource, and on arrival loads it and
 * starts drinking. If the target is gone or loading fails, the human idles.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleDrinkAlcohol : AiRule
    {
        public AiRuleDrinkAlcohol()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            
            // Non-adults never use this rule, whatever their morale.
            if(human.hasToRecoverMorale() && being.getAge() >= Age.Adult)
            {
                Resource resource = human.findResource(EntityFlags.Alcoholic);
                
                if(resource != null)
                {
                    human.dropHeavyItemsAndTransport();
                    human.setState(BeingStateDrinkingAlcohol.create());
                    return true;
                }
                else
                {
                    // This world search runs only when nothing alcoholic is carried.
                    resource = EntityManager.CurrentInstance.findNearestFreeResource(being, EntityFlags.Alcoholic);

                    if(resource != null)
                    {
                        human.dropHeavyItemsAndTransport();
                        human.goTo(resource, this);
                        return true;
                    }
                }
            }

            return false;
        }
        
        public override void onTarget(Being being)
        {
            Resource resource = (Resource)being.getTargetEntity();

            // The drinking state starts only after loading succeeds, so the resource is in hand
            // first.
            if(resource != null && being.loadResourceFromStructureOrGround(resource, SlotType.Count))
            {
                being.setState(BeingStateDrinkingAlcohol.create());
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
        
        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
