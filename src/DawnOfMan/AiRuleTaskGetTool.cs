/*
 * Sends a human with a task to fetch the tool that task needs, then picks the tool up on arrival.
 * run checks the task's primary attribute first. If the human lacks that tool, it walks to the
 * best free resource with the attribute within fetch distance, or drops the task when none exists.
 * Only when the primary tool is held or not needed does it try the secondary attribute, and then
 * only for a nearby resource. Because goTo passes this rule, onTarget handles the arrival: it
 * frees a tool slot, loads the resource and may take the secondary tool from the same storage.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleTaskGetTool : AiRule
    {
        /// <summary>
        /// Secondary tools are optional, so one is fetched only when the found resource is closer
        /// than this straight-line distance to the being, and a miss does not clear the task.
        /// </summary>
        private const float SecondaryAttributeDistance = 50.0f;

        public AiRuleTaskGetTool()
        {
        }

        public override bool run(Being being)
        {
            // The hard cast throws if this rule is run on a being that is not a Human.
            Human human = (Human)being;
            Task task = human.getTask();
            if (task != null)
            {
                float distance = human.getMaxFetchDistance();
                ResourceAttribute attribute = task.getAttribute();
                // ResourceAttribute.Count serves as "no attribute" throughout this rule.
                if (attribute != ResourceAttribute.Count)
                {
                    if (!human.hasTool(attribute, false))
                    {
                        // PRIMARY
                        Resource resource = TransientSingleton<EntityManager>.CurrentInstance.findBestFreeResourceWithAttribute(being, attribute, distance);
                        if (resource != null)
                        {
                            human.goTo(resource, this, null);
                            return true;
                        }

                        // fallback
                        human.clearTask();

                        // Even after the task is dropped the rule returns true, so it still claims
                        // this pass.
                        return true;
                    }
                }
                
                // Reached when the task has no primary attribute or the human already holds a tool
                // for it.
                ResourceAttribute attribute2 = task.getSecondaryAttribute();
                if (attribute2 != ResourceAttribute.Count)
                {
                    if (!human.hasTool(attribute2, false))
                    {
                        // SECONDARY
                        Resource resource = TransientSingleton<EntityManager>.CurrentInstance.findBestFreeResourceWithAttribute(being, attribute2, distance);
                        // For example, a matching resource 60 units away is ignored and run
                        // returns false, leaving the human to other rules.
                        if (resource != null && Vector3.Distance(resource.getPosition(), being.getPosition()) < SecondaryAttributeDistance)
                        {
                            human.goTo(resource, this, null);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called on arrival at the tool; if the pickup fails the task is dropped, and the
        /// human is left idle in every case.
        /// </summary>
        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Task task = human.getTask();

            // Proceeds only when the task names at least one attribute; otherwise the human just
            // goes idle.
            if (task != null && (task.getAttribute() != ResourceAttribute.Count || task.getSecondaryAttribute() != ResourceAttribute.Count))
            {
                // The primary attribute wins whenever it is set. The secondary one is used only
                // when the primary is Count, and the result decides which tool ensureFreeSlot
                // treats as the worst.
                ResourceAttribute toolAttribute = task.getAttribute() != ResourceAttribute.Count ? task.getAttribute() : task.getSecondaryAttribute();
                // try pickup
                bool pickup = false;
                Resource resource = (Resource)being.getTargetEntity();
                if (resource != null)
                {
                    // This must run before the space check below; with every tool slot full, the
                    // check would otherwise block each pickup.
                    ensureFreeSlot(being, resource, toolAttribute);
                    if (being.anySpaceLeft(SlotType.Tool))
                    {
                        // pickup reflects only this load, so the secondary transfer below is still
                        // attempted when the load fails.
                        if (being.loadResourceFromStructureOrGround(resource, SlotType.Tool))
                        {
                            pickup = true;
                        }

                        // transfer 2nd tool if possible
                        ResourceAttribute secondaryAttribute = task.getSecondaryAttribute();
                        if (!human.hasTool(secondaryAttribute, false))
                        {
                            Structure structure = resource.getParentStructure();
                            // The secondary tool is taken only from a storage structure that also
                            // held the picked resource, so it costs no extra walk.
                            if (secondaryAttribute != ResourceAttribute.Count && structure != null && structure.hasAnyFlag(EntityFlags.Storage))
                            {
                                Resource tool = structure.findTool(secondaryAttribute, false);
                                if (tool != null)
                                {
                                    structure.transferItemTo(being, tool);
                                }
                            }
                        }
                    }
                }

                // A failed pickup, or a missing target, drops the whole task instead of retrying
                // the fetch.
                if (!pickup)
                {
                    human.clearTask();
                }
            }

            human.setIdle(AnimationType.Count, 0.0f);
        }

        /// <summary>
        /// Does nothing while a tool slot is free. Otherwise it evicts the carried tool rated
        /// lowest for primaryAttribute. It first tries to hand that tool to the structure holding
        /// the target resource, then falls back to extractItem.
        /// </summary>
        private void ensureFreeSlot(Being being, Resource resource, ResourceAttribute primaryAttribute)
        {
            if (!being.anySpaceLeft(SlotType.Tool))
            {
                // carrying tool: attempt transfer to storage
                Structure structure = resource.getParentStructure();

                // if full or transfer failed, drop it
                Resource worstTool = findToolWithLowestAttribute(being, primaryAttribute);
                if (worstTool != null)
                {
                    // Short-circuit: no transfer is attempted when the resource has no parent
                    // structure, and the tool is extracted straight away.
                    if (structure == null ||
                        !being.transferItemTo(structure, worstTool))
                    {
                        being.extractItem(worstTool);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every slot but counts only non-empty tool slots, and keeps the resource whose type
        /// scores lowest for the attribute. The comparison is strict, so with scores 3, 1, 1 the
        /// second slot wins. It returns null when no tool slot holds anything.
        /// </summary>
        private Resource findToolWithLowestAttribute(Being being, ResourceAttribute attribute)
        {
            int count = being.getSlotCount();
            int lowestAttribute = int.MaxValue;
            Resource resource = null;
            for (int i = 0; i < count; i++)
            {
                Slot slot = being.getSlot(i);
                if (slot.getSlotType() == SlotType.Tool && slot.getAmount() > 0)
                {
                    Resource slotResource = slot.getResource();
                    if (slotResource != null)
                    {
                        int slotAttribute = slotResource.getResourceType().getAttribute(attribute);
                        if (slotAttribute < lowestAttribute)
                        {
                            resource = slotResource;
                            lowestAttribute = slotAttribute;
                        }
                    }
                }
            }

            return resource;
        }
    }
}
