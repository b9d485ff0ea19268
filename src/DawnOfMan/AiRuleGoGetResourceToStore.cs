/*
 * Sends a human to pick up unstored resources for storage. run takes the best unstored resource
 * that is within fetch distance and closer than the storage the human would otherwise head to.
 * Some storage must also exist for its type. run may route the human to a transport first, and
 * queues unstored resources within 8 units as secondary targets. onTarget either loads the
 * resource with its secondaries, or attaches the human to the transport and heads for the first
 * secondary target.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleGoGetResourceToStore : AiRule
    {
        /// <summary>
        /// Radius for extra resources around the primary one, used both when queueing them and when
        /// loading.
        /// </summary>
        private const float SecondaryTargetRadius = 8;

        public AiRuleGoGetResourceToStore()
        {
        }

        public override bool run(Being being)
        {
            Human human = being as Human;

            if(canPerform(human))
            {
                EntityManager em = EntityManager.CurrentInstance;
                Resource resource = em.findBestUnstoredResource(human);
                
                if(resource != null && isWorthGoingToGet(human, resource))
                {
                    if(em.anyStorage(resource.getResourceType()))
                    {
                        Transport transport = human.getCurrentTransport();

                        // Only adults with no current transport look for a free one, with 75 as
                        // the search limit.
                        if(transport == null && human.getAge() >= Age.Adult)
                        {
                            transport = em.findFreeTransport(human, human.getPosition(), resource.getPosition(), 75f);
                        }

                        int freeSlots = human.countEmptySlots(SlotType.Resource);
                        // One slot is left for the primary resource. Example: 4 empty transport
                        // slots allow 3 secondaries; with no transport, 2 empty hand slots allow
                        // 1.
                        int secondarySlots = (transport != null ? transport.countEmptySlots(SlotType.Resource) : freeSlots) - 1;

                        List<Resource> secondaryTargets = null;

                        if(canFetchSecondaryTargets(human, resource, transport))
                        {
                            bool anyTransport = transport != null;
                            secondaryTargets = em.findUnstoredResourcesNear(human, resource, SecondaryTargetRadius, secondarySlots, anyTransport);
                        }

                        PhysicalEntity target = resource;

                        if(human.getAttachedEntity() == null)
                        {
                            // The transport becomes the first destination only when nothing is
                            // attached to the human, and either the secondaries outnumber the free
                            // hand slots or the primary is heavy.
                            bool useTransport = secondaryTargets != null && secondaryTargets.Count > freeSlots;

                            if(transport != null && (useTransport || resource.hasAnyFlag(EntityFlags.Heavy)))
                            {
                                target = transport;
                            }
                        }
                    
                        human.goTo(target, this);

                        if(target == transport)
                        {
                            // The primary resource is queued as a secondary target when heading to
                            // the transport, so it is the first entry onTarget reads after
                            // attaching.
                            human.addSecondaryTarget(resource);
                        }

                        if(secondaryTargets != null)
                        {
                            human.addSecondaryTargets<Resource>(secondaryTargets, null);
                        }

                        human.clearTask(); // Since human does not immediatly decide the task
                        return true;
                    }
                }
            }

            return false;
        }

        private bool canPerform(Human human)
        {
            // Every check must pass; any failure ends the rule without an order.
            if(human.hasAnyBehaviorFlag(BehaviorFlags.NoTasks))
            {
                return false;
            }
         
            if(human.hadDirectTaskRecently())
            {
                return false;
            }

            if(SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.Alert) // Let alerted set defenses first
            {
                return false;
            }

            if(!human.canGoGetResourcesToStore())
            {
                return false;
            }

            if(!human.hasSpaceLeftForResources())
            {
                return false;
            }

            return true;
        }

        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Resource resource = being.getTargetEntity() as Resource;
            bool addShortRangeTask = true;

            if(resource != null && !resource.isLocked())
            {
                if(!resource.isDestroyed())
                {
                    Vector3 position = resource.getPosition() - being.getPosition();
                    position.y = 0;

                    // Loading needs the being within the resource's target distance plus 1,
                    // measured on the flat plane with y zeroed.
                    if(position.magnitude < resource.getTargetDistance() + 1f &&
                        human.loadResources(resource, human.getSecondaryTargets(), SecondaryTargetRadius))
                    {
                        human.setIdle(AnimationType.Loading);
                        addShortRangeTask = false;
                        return;
                    }
                }
            }
            else
            {
                Transport transport = being.getTargetEntity() as Transport;

                if(transport != null && transport.canAttachHuman())
                {
                    EntityList<PhysicalEntity> entitites = human.getSecondaryTargets();
                    // The first secondary target becomes the next destination after attaching, and
                    // the list is handed back to the human together with it.
                    PhysicalEntity nextTarget = entitites[0];
                    
                    if(nextTarget != null)
                    {
                        transport.attachHuman(human);
                        human.goTo(nextTarget, this);
                        human.addSecondaryTargets<PhysicalEntity>(entitites, nextTarget);                        
                        addShortRangeTask = false;
                        return;
                    }
                }
            }

            // Reached only when loading or attaching did not happen; the human then idles.
            if(addShortRangeTask)
            {
                human.setIdle(AnimationType.Count);
            }
        }
        
        private bool isWorthGoingToGet(Human human, Resource resource)
        {
            Vector3 position = human.getPosition();
            float distance = Vector3.Distance(resource.getPosition(), position);

            if(distance > human.getMaxFetchDistance())
            {
                return false;
            }

            bool isCarrying = human.isCarrying(SlotType.Resource);
            Structure structure = null;

            if(isCarrying)
            {
                structure = EntityManager.CurrentInstance.findBestStorage(human, resource.getResourceType());
            }

            // Not carrying returns true once within fetch distance. Example: when carrying, with
            // the resource 30 away and the best storage 20 away, it returns false.
            return !isCarrying || (structure != null && Vector3.Distance(structure.getPosition(), position) > distance);
        }

        private bool canFetchSecondaryTargets(Human human, Resource resource, Transport transport)
        {
            // Young humans fetch only the primary resource.
            if(human.getAge() == Age.Young)
            {
                return false;
            }

            if(resource.hasAnyFlag(EntityFlags.Heavy) && transport == null) // Wait for transport
            {
                return false;
            }

            return true;
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
