/*
 * This takes the materials a human or its transport carries to the target of the human's current
 * task. run starts a move only when all of these hold: the target has a free resource slot or the
 * purpose is not Craft, the task still requires materials, and the target is reachable. At least
 * one carried slot must also hold a required type. Human slots are checked before transport slots,
 * and the first match decides the move flags. onTarget checks that the task passed with the move
 * is still current and that the target accepts materials. It then hands over required and then
 * optional materials, and detaches everything.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using UnityEngine;

    public class AiRuleTaskDeliverResource : AiRule
    {
        public AiRuleTaskDeliverResource()
        {
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            Task task = human.getTask();
            if (task != null)
            {
                PhysicalEntity targetEntity = task.getTargetEntity();
                if (targetEntity != null)
                {
                    // Crafting targets need a free resource slot; for other purposes the delivery
                    // goes ahead regardless of slots.
                    if (targetEntity.anyEmptySlots(SlotType.Resource) || task.getMaterialPurpose() != MaterialPurpose.Craft)
                    {
                        EntityAmounts requiredMaterials = task.getRequiredMaterials();
                        if (requiredMaterials != null && requiredMaterials.getEntryCount() > 0 && human.reachable(targetEntity))
                        {
                            // containsAny skips the slot loop when the human carries no resource
                            // at all.
                            if (human.containsAny<ResourceType>())
                            {
                                for (int i = 0; i < human.getSlotCount(); ++i)
                                {
                                    Slot slot = human.getSlot(i);
                                    ResourceType resourceType = slot.getEntityType() as ResourceType;
                                    if (resourceType != null && requiredMaterials.getAmount(resourceType) > 0)
                                    {
                                        human.setAutoResourceProp();
                                        // The task is passed with the move and read back in
                                        // onTarget through getTaskParameter.
                                        human.goTo(targetEntity, task.getDeliverResourceTargetDistance(), this, task.getMoveFlags(), task);
                                        return true;
                                    }
                                }
                            }

                            Transport transport = human.getCurrentTransport();
                            if (transport != null && transport.containsAny<ResourceType>())
                            {
                                for (int i = 0; i < transport.getSlotCount(); ++i)
                                {
                                    Slot slot = transport.getSlot(i);
                                    ResourceType resourceType = slot.getEntityType() as ResourceType;
                                    if (resourceType != null && requiredMaterials.getAmount(resourceType) > 0)
                                    {
                                        human.setAutoResourceProp();
                                        // When the materials are carried by transport, the move
                                        // uses MoveFlags.None instead of the task's flags.
                                        human.goTo(targetEntity, task.getDeliverResourceTargetDistance(), this, MoveFlags.None, task);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            // The cast assumes the target is a Buildable; a null target goes to the idle branch
            // below.
            Buildable targetEntity = (Buildable)being.getTargetEntity();
            Human human = (Human)being;
            Task task = human.getTaskParameter();
            // Comparing with human.getTask() rejects an arrival for a task that was replaced while
            // the human was walking.
            if (task != null && targetEntity != null && task == human.getTask() && targetEntity.canAddMaterial(task.getMaterialPurpose()))
            {
                deliverMaterials(targetEntity, human, task.getRequiredMaterials(), task);
                deliverMaterials(targetEntity, human, task.getOptionalMaterials(), task);
                being.detachAll();
                being.setIdle(AnimationType.Unloading);
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }

            human.setActiveProp(null);
        }

        private void deliverMaterials(Buildable buildable, Human human, EntityAmounts materials, Task task)
        {
            if (materials != null)
            {
                MaterialPurpose purpose = task.getMaterialPurpose();

                // The count goes down on the clone rather than on the task's own amounts, and each
                // call makes its own clone.
                materials = materials.clone();

                int slotCount = human.getSlotCount();
                for (int i = 0; i < slotCount; i++)
                {
                    Slot slot = human.getSlot(i);
                    if (slot.getAmount() > 0)
                    {
                        // Only the first entity of each slot is delivered, at most one unit per
                        // slot. For example, with 2 wood required and slots holding wood, wood and
                        // stone, two deliveries happen and the stone is skipped.
                        Resource resource = (Resource)slot.getEntity(0);
                        if (materials.getAmount(resource.getResourceType()) > 0)
                        {
                            buildable.addMaterial(human, resource, purpose);
                            materials.remove(resource.getResourceType(), 1);
                        }
                    }
                }

                Transport transport = human.getCurrentTransport();
                if (transport != null)
                {
                    slotCount = transport.getSlotCount();
                    for (int i = 0; i < slotCount; i++)
                    {
                        Slot slot = transport.getSlot(i);
                        if (slot.getAmount() > 0)
                        {
                            Resource resource = (Resource)slot.getEntity(0);
                            if (materials.getAmount(resource.getResourceType()) > 0)
                            {
                                buildable.addMaterial(transport, resource, purpose);
                                materials.remove(resource.getResourceType(), 1);
                            }
                        }
                    }

                    // An Unbuildable transport starts recycling after unloading; any other
                    // transport only refreshes its props.
                    if (transport.hasAnyFlag(EntityFlags.Unbuildable))
                    {
                        transport.startRecycling();
                    }
                    else
                    {
                        transport.updateProps();
                    }
                }
            }
        }
    }
}
