/*
 * This collects the materials a human's task still needs before delivery. run estimates what
 * remains by subtracting what other performers hold, target or have queued. For the first entry
 * the human lacks, it tries three sources in order. First comes a free transport already holding
 * that resource, then a well or bank for water, then the best free resource plus nearby extras,
 * possibly reached through an empty transport. Extra pickups are queued as secondary targets on
 * the human. onTarget acts on what was reached: it loads a resource, attaches a transport, draws
 * water at a well or bank, or clears the task. If nothing required is held and nothing could be
 * fetched, run clears the task.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleTaskGetResource : AiRule
    {
        /// <summary>
        /// This radius is used both when searching for extras around the main resource and when
        /// loading them on arrival.
        /// </summary>
        private const float SecondaryTargetRadius = 3f;

        public AiRuleTaskGetResource()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            EntityManager entityManager = EntityManager.CurrentInstance;
            if (canPerform(human))
            {
                Task task = human.getTask();
                // run later removes entries from this result while searching for extras.
                EntityAmounts requiredMaterials = calculateTaskPredictedRequiredMaterials(task, human);
                if (requiredMaterials != null && requiredMaterials.anyEntities())
                {
                    int containedCount = 0;
                    for (int i = 0; i < requiredMaterials.getEntryCount(); ++i)
                    {
                        EntityAmount entityAmount = requiredMaterials.getEntry(i);
                        int containedAmount = human.getContainedAmountInSlotsOrTransport(entityAmount.getResourceType());
                        // Only entries the human and its transport hold too few of trigger a
                        // search. Entries that are covered, or for which nothing was found, add
                        // their held amount to containedCount.
                        if (containedAmount < entityAmount.getAmount())
                        {
                            ResourceType resourceType = entityAmount.getResourceType();
                            // Only adults with nothing attached may take over a transport that
                            // already holds the resource.
                            if (human.getAttachedEntity() == null && human.getAge() >= Age.Adult)
                            {
                                Transport transport = entityManager.findFreeTransportWithResource(being, resourceType, human.getMaxFetchDistance());
                                if (transport != null)
                                {
                                    human.goTo(transport, this);
                                    return true;
                                }
                            }

                            // Hack to make humans fetch water cleanly
                            Resource resource = entityManager.findBestFreeResource(being, resourceType, human.getMaxFetchDistance());
                            // fetchWater also runs when no free water resource was found; it then
                            // gets null and compares against an infinite resource distance.
                            if (resourceType == EntityTypeConstants.CurrentInstance.getWaterType() && fetchWater(human, task, resource))
                            {
                                return true;
                            }

                            if (resource != null)
                            {
                                Transport currentTransport = human.getCurrentTransport();
                                Transport transport = currentTransport;
                                if (transport == null && human.getAge() >= Age.Adult)
                                {
                                    transport = entityManager.findEmptyTransport(human, human.getPosition(), resource.getPosition(), 75f);
                                }

                                int emptySlots = human.countEmptySlots(SlotType.Resource);
                                // One slot is kept for the main resource. For example, a transport
                                // with 4 empty slots gives freeCount 3, so up to 3 extras; walking
                                // with 2 empty slots gives 1.
                                int freeCount = (transport != null ? transport.countEmptySlots(SlotType.Resource) : emptySlots) - 1;
                                List<Resource> secondaryTargets = new List<Resource>();
                                if (freeCount > 0)
                                {
                                    bool isTransposrt = transport != null;
                                    // The main resource's unit is removed first, so the extras
                                    // search asks for one unit less of that type.
                                    requiredMaterials.remove(resource.getResourceType(), 1);
                                    secondaryTargets.AddRange(entityManager.findFreeResourcesNear(resource, requiredMaterials, SecondaryTargetRadius, freeCount, isTransposrt));
                                }

                                freeCount -= secondaryTargets.Count;
                                if (freeCount > 0)
                                {
                                    // Any capacity left over is filled with optional materials
                                    // near the main resource.
                                    secondaryTargets.AddRange(entityManager.findFreeResourcesNear(resource, task.getOptionalMaterials(), SecondaryTargetRadius, freeCount, transport != null));
                                }

                                PhysicalEntity goTarget = resource;
                                if (human.getAttachedEntity() == null)
                                {
                                    // Go for transport, additional resources found nearby or big resource.
                                    bool carriesMoreResources = secondaryTargets != null && secondaryTargets.Count > emptySlots;
                                    // The transport is used only when the extras outnumber the
                                    // human's own empty slots or the main resource is Heavy. For
                                    // example, 2 empty slots and 3 extras choose the transport.
                                    if (transport != null)
                                    {
                                        if (carriesMoreResources || resource.hasAnyFlag(EntityFlags.Heavy))
                                        {
                                            goTarget = transport;
                                        }
                                    }
                                }

                                // A VeryHeavy target makes the human detach everything first.
                                if (goTarget.hasAnyFlag(EntityFlags.VeryHeavy))
                                {
                                    human.detachAll();
                                }

                                human.goTo(goTarget, this);
                                // When heading to the transport, the main resource is queued as a
                                // secondary target before the extras added next.
                                if (goTarget == transport)
                                {
                                    human.addSecondaryTarget(resource);
                                }

                                if (secondaryTargets != null)
                                {
                                    human.addSecondaryTargets(secondaryTargets);
                                }

                                return true;
                            }
                        }

                        containedCount += containedAmount;
                    }

                    if (containedCount == 0)
                    {
                        // We don't have everything that we need, but the rest of the resources is either missing or not available,
                        // should not get this task, but still try to perform it to finalize it.
                        human.clearTask();
                    }
                }
            }

            return false;
        }

        private bool fetchWater(Human human, Task task, Resource waterResource)
        {
            // Every distance here is measured from the task's target entity, not from the human.
            Vector3 taskPosition = task.getTargetEntity().getPosition();
            Structure well = EntityManager.CurrentInstance.findNearestOperationalStructure(taskPosition, EntityFlags.Well);
            BankRef bank = BankManager.CurrentInstance.findNearest(taskPosition);
            float resourceDist = waterResource != null ? Vector3.Distance(waterResource.getPosition(), taskPosition) : float.MaxValue;
            float bankDist = Vector3.Distance(bank.getPosition(), taskPosition);
            if (well != null)
            {
                float wellDist = Vector3.Distance(well.getPosition(), taskPosition);
                // The well wins only if it is strictly closer than both the free resource and the
                // nearest bank. For example, with well 40, resource 60 and bank 30, the bank is
                // picked.
                if (wellDist < resourceDist && wellDist < bankDist)
                {
                    human.goTo(well, this);
                    return true;
                }
            }

            // Without a winning well, a bank closer than the resource is used; otherwise this
            // returns false and run falls back to the resource.
            if (bankDist < resourceDist)
            {
                human.goTo(bank, 1f, this);
                return true;
            }

            return false;
        }

        private bool canPerform(Human human)
        {
            Task task = human.getTask();
            if (task == null)
            {
                return false;
            }

            PhysicalEntity targetEntity = task.getTargetEntity();
            if (targetEntity == null)
            {
                return false;
            }

            // A Craft target without a free resource slot cannot take more material, so nothing is
            // fetched.
            if (task.getMaterialPurpose() == MaterialPurpose.Craft && !targetEntity.anyEmptySlots(SlotType.Resource))
            {
                return false;
            }

            EntityAmounts requiredMaterials = task.getRequiredMaterials();
            if (requiredMaterials == null || !requiredMaterials.anyEntities())
            {
                return false;
            }

            // Needs to deliver irrelevant resources
            if (human.hasAnyTaskIrrelevantResources())
            {
                return false;
            }

            // No storage for more resources
            if (!human.hasSpaceLeftForResources())
            {
                return false;
            }
            
            return true;
        }

        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Resource resource = being.getTargetEntity() as Resource;
            Transport transport = being.getTargetEntity() as Transport;
            Structure well = being.getTargetEntity() as Structure;
            BankRef bank = being.getTargetTerrainRef() as BankRef;
            // A destroyed or locked resource falls through to the final branch and clears the
            // task, because the transport and structure casts of the same entity are null.
            if (resource != null && !resource.isDestroyed() && !resource.isLocked())
            {
                loadResources(human, resource);
            }
            else if (transport != null && transport.canAttachHuman())
            {
                attachTransport(human, transport);
            }
            else if (well != null && well.isOperational() && well.hasAnyFlag(EntityFlags.Well))
            {
                human.setState(BeingStateExtractingWater.create(well, true));
            }
            else if (bank != null)
            {
                human.setState(BeingStateExtractingWater.create(bank));
            }
            else
            {
                human.clearTask();
                human.setIdle(AnimationType.Count);
            }
        }

        private void loadResources(Human human, Resource resource)
        {
            PhysicalEntity attachedEntity = null;
            bool loaded = false;
            // The human must be within the resource's target distance plus 1 unit; arriving
            // farther away clears the task.
            if ((resource.getTargetingPosition() - human.getPosition()).magnitude < resource.getTargetDistance() + 1f)
            {
                // Special case for items that require 2 persons to carry, don't go back and forth for the second pick up
                if (resource.hasAnyFlag(EntityFlags.VeryHeavy))
                {
                    // A VeryHeavy resource on a transport is taken by attaching this human as
                    // another carrier. The human then follows the entity that was already
                    // attached, or plays loading if there was none.
                    Transport transport = resource.getParent() as Transport;
                    if (transport != null && transport.canAttachHuman())
                    {
                        attachedEntity = transport.getAttachedEntity();
                        transport.attach(human);
                        loaded = true;
                    }
                }
                else
                {
                    // This loads the main resource together with the queued secondary targets
                    // within SecondaryTargetRadius.
                    loaded = human.loadResources(resource, human.getSecondaryTargets(), SecondaryTargetRadius);
                }
            }

            if (loaded)
            {
                if (attachedEntity != null)
                {
                    human.setState(BeingStateFollowing.create(attachedEntity));
                }
                else
                {
                    human.setIdle(AnimationType.Loading);
                }
            }
            else
            {
                human.clearTask();
                human.setIdle(AnimationType.Count);
            }
        }

        private void attachTransport(Human human, Transport transport)
        {
            if (human.getAttachedEntity() != null)
            {
                // Attaching on top of an existing attachment is treated as an error and throws.
                throw new GameException("Trying to attach transport " + transport + " to " + human + ", but already has: " + human.getAttachedEntity() + " attached, task: " + human.getTask());
            }

            EntityList<PhysicalEntity> secondaryTargets = human.getSecondaryTargets();
            // The transport is attached when there is a queued target to go to or resources are
            // already on it. An empty transport with nothing queued clears the task instead.
            if (secondaryTargets != null && secondaryTargets[0] != null)
            {
                transport.attachHuman(human);
                PhysicalEntity firstTarget = secondaryTargets[0];
                human.goTo(firstTarget, this);
                human.addSecondaryTargets(secondaryTargets, firstTarget);
            }
            else
            {
                if (transport.isCarrying(SlotType.Resource))
                {
                    transport.attachHuman(human);
                }
                else
                {
                    human.clearTask();
                }

                human.setIdle(AnimationType.Count);
            }
        }

        private EntityAmounts calculateTaskPredictedRequiredMaterials(Task task, Human human)
        {
            if (task.getPerformerCount() == 1 && task.getPerformer(0) == human)
            {
                // Quick check for task with single performer (likely the most common)
                return task.getRequiredMaterials().clone();
            }

            // In tasks with multiple performers, remove the already collected materials or with
            // resource in their hands from the required materials, plus the resource they have is
            // currently on the way to the task
            EntityAmounts requiredMaterials = task.getRequiredMaterials().clone();
            int count = task.getPerformerCount();
            for (int i = 0; i < count; ++i)
            {
                Human performer = task.getPerformer(i);
                if (performer != human)
                {
                    removeSlotMaterials(requiredMaterials, performer);
                    Transport transport = performer.getCurrentTransport();
                    if (transport != null)
                    {
                        removeSlotMaterials(requiredMaterials, transport);
                    }

                    // Each other performer's current target and queued targets count as already
                    // claimed, one unit per entity.
                    Entity targetEntity = performer.getTargetEntity();
                    if (targetEntity != null)
                    {
                        EntityType entityType = targetEntity.getEntityType();
                        // Only types that are still needed are reduced.
                        if (requiredMaterials.getAmount(entityType) > 0)
                        {
                            requiredMaterials.remove(entityType, 1);
                        }

                        EntityList<PhysicalEntity> secondaryTargets = performer.getSecondaryTargets();
                        if (secondaryTargets != null)
                        {
                            int targetCount = secondaryTargets.Count;
                            for (int j = 0; j < targetCount; ++j)
                            {
                                PhysicalEntity target = secondaryTargets[j];
                                if (target != null)
                                {
                                    EntityType targetType = target.getEntityType();
                                    if (requiredMaterials.getAmount(targetType) > 0)
                                    {
                                        requiredMaterials.remove(targetType, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return requiredMaterials;
        }

        private void removeSlotMaterials(EntityAmounts amounts, PhysicalEntity entity)
        {
            // Each non-empty slot removes one unit, whatever the slot's amount.
            int slotCount = entity.getSlotCount();
            for (int j = 0; j < slotCount; ++j)
            {
                Slot slot = entity.getSlot(j);
                if (slot.getAmount() > 0)
                {
                    EntityType entityType = slot.getEntity(0).getEntityType();
                    Transport transport = entity as Transport;
                    // A VeryHeavy item on a transport counts as covered only when the transport
                    // has all its attachments. For example, with a maximum of 2 and 1 attached,
                    // the requirement stays, leaving room for this human to help carry.
                    if (entityType.hasAnyFlag(EntityFlags.VeryHeavy) && transport != null)
                    {
                        if (transport.getAttachmentCount() >= transport.getTransportType().getMaxAttachments())
                        {
                            amounts.remove(entityType, 1);
                        }
                    }
                    else if (amounts.getAmount(entityType) > 0)
                    {
                        amounts.remove(entityType, 1);
                    }
                }
            }
        }
    }
}
