/*
 * Swaps a human's outfit when it is not wearing the right one, unless the human has the
 * NoOutfitChange behaviour flag. At 15 degrees or below, it searches by Warmth, then Style, with
 * no cap. Above 15 degrees it searches by Style alone with a cap of 1. The human goes only if the
 * found outfit scores strictly higher than the current one on the first attribute. On arrival the
 * old outfit goes into the new outfit's storage, or is dropped, and the new one is taken.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetOutfit : AiRule
    {
        public AiRuleGoGetOutfit()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(!human.isWearingRightOutfit() && !human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange))
            {
                float temperature = SeasonManager.CurrentInstance.getTemperature();
                int maxValue = int.MaxValue;
                ResourceAttribute attribute1 = ResourceAttribute.Warmth;
                ResourceAttribute attribute2 = ResourceAttribute.Style;

                // Example: at 20 degrees the search uses Style with maxValue 1; at exactly 15 it
                // uses Warmth, then Style.
                if(temperature > 15f)
                {
                    maxValue = 1;
                    attribute1 = ResourceAttribute.Style; // Only want at least one style point
                    attribute2 = ResourceAttribute.Count;
                }

                Resource outfit = EntityManager.CurrentInstance.findBestOutfit(being, attribute1, attribute2, maxValue);
                
                if(outfit != null)
                {
                    Resource currentOutfit = human.getOutfit();

                    // Equal scores do not trigger a trip; with no current outfit, any outfit found
                    // qualifies.
                    if(currentOutfit == null || outfit.getResourceType().getAttribute(attribute1) > currentOutfit.getResourceType().getAttribute(attribute1))
                    {
                        human.dropHeavyItemsAndTransport();
                        being.goTo(outfit, this);
                        return true;
                    }
                }
            }

            return false;
        }
        
        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Resource outfit = (Resource)being.getTargetEntity();

            if(outfit != null)
            {   
                Resource currentOutfit = human.getOutfit();
                Structure structure = outfit.getParentStructure();
                
                if(structure != null)
                {
                    // If the storage will not take the old outfit, it is dropped instead.
                    if(currentOutfit != null && !being.transferItemTo(structure, currentOutfit, SlotType.Count))
                    {
                        being.extractItem(currentOutfit);
                    }

                    structure.transferItemTo(being, outfit, SlotType.Count);
                }
                else if(outfit.isActive())
                {
                    if(currentOutfit != null)
                    {
                        being.extractItem(currentOutfit);
                    }

                    being.storeItem(outfit, SlotType.Count);
                }

                being.rectivate();
                being.setIdle(AnimationType.Loading);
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
