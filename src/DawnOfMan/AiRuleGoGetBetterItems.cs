/*
 * Lets adults swap a carried tool for a better one within 50 units. run scans the tool slots and
 * sends the human to the first better tool found whose type it does not already carry. On arrival,
 * onTarget drops the first carried tool the target beats and puts it into the target's parent
 * structure if that structure can hold it. The new tool is loaded only if a tool slot is then
 * free.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetBetterItems : AiRule
    {
        private const float MaxDistance = 50f;

        public AiRuleGoGetBetterItems()
        {
        }

        public override bool run(Being being)
        {
            if(being.getAge() >= Age.Adult)
            {
                for(int i = 0; i < being.getSlotCount(); i++)
                {     
                    Slot slot = being.getSlot(i);

                    if(slot.getSlotType() == SlotType.Tool && slot.getAmount() > 0)
                    {
                        Resource tool = slot.getEntity(0) as Resource;

                        if(tool != null)
                        {
                            Resource betterTool = EntityManager.CurrentInstance.findBetterTool(being.getPosition(), tool.getResourceType(), MaxDistance);

                            // Skips a better tool whose type the being already carries in any
                            // slot.
                            if(betterTool != null && !being.containsAny(betterTool.getResourceType()))
                            {
                                Human human = (Human)being;
                                human.dropHeavyItemsAndTransport();
                                being.goTo(betterTool, this);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
        
        public override void onTarget(Being being)
        {
            Resource resource = (Resource)being.getTargetEntity();

            if(resource != null)
            {
                for(int i = 0; i < being.getSlotCount(); i++)
                {     
                    Slot slot = being.getSlot(i);

                    if(slot.getSlotType() == SlotType.Tool && slot.getAmount() > 0)
                    {
                        Resource currentTool = slot.getEntity(0) as Resource;

                        // Only the first tool the new one beats is replaced; the break stops
                        // further swaps.
                        if(currentTool != null && resource.getResourceType().isBetterThan(currentTool.getResourceType()))
                        {
                            // Extracting the old tool first frees the tool slot that the load
                            // below needs.
                            being.extractItem(currentTool);

                            Structure resourceStructure = resource.getParentStructure();

                            if(resourceStructure != null && resourceStructure.canStoreEntity(currentTool.getResourceType()))
                            {
                                resourceStructure.storeItem(currentTool, SlotType.Count);
                            }

                            break;
                        }
                    }
                }

                // If no slot was freed, for example because the resource beats none of the carried
                // tools, nothing is loaded, but the loading idle still plays.
                if(being.anyEmptySlots(SlotType.Tool))
                {
                    being.loadResourceFromStructureOrGround(resource, SlotType.Tool);
                }

                being.setIdle(AnimationType.Loading);
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}
