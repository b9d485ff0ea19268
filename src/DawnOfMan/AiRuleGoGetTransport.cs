/*
 * Sends an adult with empty hands to take a transport. canPerform excludes full alert, carried
 * resources, the NoTasks flag, an attached entity and young age. A free transport already carrying
 * resources is preferred, and it is taken whenever it is within fetch distance. An empty one is
 * taken only when the nearest storage lies over 100 units from it. On arrival the human attaches
 * if the transport allows it, and idles either way.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetTransport : AiRule
    {
        public AiRuleGoGetTransport()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;

            if(canPerform(human))
            {
                Transport transport = EntityManager.CurrentInstance.findNearestFreeLoadedTransport(being);

                if(transport == null)
                {
                    transport = EntityManager.CurrentInstance.findNearestFreeTransport(being);
                }
                
                // Fetch distance is checked only on the transport picked above; a loaded transport
                // that is too far is not swapped for a nearer empty one.
                if(transport != null && human.distance(transport) < human.getMaxFetchDistance())
                {
                    if(transport.isCarrying(SlotType.Resource))
                    {
                        being.goTo(transport, this);
                        return true;
                    }
                    else
                    {
                        // The squared threshold of 10000 equals 100 units, for example a storage
                        // 120 units away gives 14400, so the transport is fetched. With no storage
                        // at all, an empty transport is not fetched.
                        Vector3 position = transport.getPosition();
                        Structure nearestStorage = EntityManager.CurrentInstance.findNearestStorageStructure(being);

                        // Prevent men to get a transporter when the storage is near, above 100 squared for storage + min extra space
                        if(nearestStorage != null && (nearestStorage.getPosition() - position).sqrMagnitude > 10000)
                        {
                            being.goTo(transport, this);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool canPerform(Human human)
        {
            if(SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert)
            {
                return false;
            }

            if(human.isCarrying(SlotType.Resource))
            {
                return false;
            }

            if(human.hasAnyBehaviorFlag(BehaviorFlags.NoTasks))
            {
                return false;
            }

            if(human.getAttachedEntity() != null)
            {
                return false;
            }

            if(human.getAge() == Age.Young)
            {
                return false;
            }

            return true;
        }

        public override void onTarget(Being being)
        {
            Transport transport = being.getTargetEntity() as Transport;

            if(transport != null)
            {
                if(transport.canAttachHuman())
                {
                    transport.attachHuman((Human)being);
                }

                // The being idles whether or not attaching succeeded.
                being.setIdle(AnimationType.Count);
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
