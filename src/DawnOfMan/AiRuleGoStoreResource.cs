/*
 * This sends a human carrying a storeable resource to storage, unless they had a direct task
 * recently or the alert level is Alert. run prefers the best storage for that type, and otherwise
 * picks a point in front of the nearest storage structure. onTarget handles the arrival. With a
 * Structure target it stores the human's resource slots and any transport's contents; without one
 * it drops them. In both cases it then clears the prop, resets the wander time and plays
 * unloading.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoStoreResource : AiRule
    {
        public AiRuleGoStoreResource()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            if (canPerform(human))
            {
                PhysicalEntityType resourceType = human.getStoreableResource();
                if (resourceType != null)
                {
                    if (human.getCurrentTransport() == null)
                    {
                        // The carried prop is set only when the human walks without a transport.
                        human.setAutoResourceProp();
                    }

                    Structure structure = EntityManager.CurrentInstance.findBestStorage(human, (ResourceType)resourceType);
                    if (structure != null)
                    {
                        human.goTo(structure, this);
                        return true;
                    }

                    structure = EntityManager.CurrentInstance.findNearestStorageStructure(human);
                    if (structure != null)
                    {
                        // This targets the point one max half-size along the structure's
                        // direction, not the structure itself.
                        human.goTo(structure.getPosition() + structure.getDirection() * structure.getMaxHalfSize(), 1f, this);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool canPerform(Human human)
        {
            if (human.hadDirectTaskRecently())
            {
                return false;
            }

            // Only the full Alert level blocks storing; all other levels allow it.
            if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert)
            {
                return false;
            }

            return true;
        }

        public override void onTarget(Being being)
        {
            Human human = being as Human;
            Structure structure = being.getTargetEntity() as Structure;
            if (structure != null)
            {
                human.storeAllResources(structure, SlotType.Resource);
                Transport transport = human.getCurrentTransport();
                if (transport != null)
                {
                    transport.storeAllResources(structure);
                    transport.updateProps();
                    // After the transport has been emptied into storage, the human detaches
                    // whatever entity is attached.
                    human.detach(human.getAttachedEntity());
                }
            }
            else
            {
                // If the target on arrival is not a Structure, the human's resource items and the
                // transport's items are dropped where the human stands.
                human.dropItems(SlotType.Resource);
                Transport transport = human.getCurrentTransport();
                if (transport != null)
                {
                    transport.dropAllItems();
                    transport.updateProps();
                }
            }

            human.setActiveProp(null);
            human.setWanderTime(0f);
            human.setIdle(AnimationType.Unloading);
        }
    }
}
