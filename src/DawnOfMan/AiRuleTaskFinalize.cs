/*
 * This drives a human to perform its current task once the task can be finalized. mTasksTypes set
 * to All admits every task; any other value admits only direct tasks. When the task can use a
 * transport, run may first send the human to an empty one within 75 units. It then sets the tool
 * prop for the task attribute and calls goTarget, which moves to the target entity, the terrain
 * ref or the task position. onTarget does one of three things: attaches a reached transport and
 * moves on, starts the task's state once the target is reached, or clears the task.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleTaskFinalize : AiRule
    {
        private TaskType mTasksTypes;

        public AiRuleTaskFinalize(TaskType tasksTypes = TaskType.All)
        {
            mTasksTypes = tasksTypes;
        }

        public override bool run(Being being)
        {
            Human human = being as Human;
            if (human != null)
            {
                Task task = human.getTask();
                if (task != null)
                {
                    if (mTasksTypes == TaskType.All || task.isDirect())
                    {
                        if (task.canFinalize(human))
                        {
                            if (task.canFinalizeWithTransport())
                            {
                                // Only heavy items are dropped here; if an entity is still
                                // attached afterwards, no transport is searched for.
                                human.dropHeavyItemsOnly();
                                if (human.getAttachedEntity() == null)
                                {
                                    Transport transport = EntityManager.CurrentInstance.findEmptyTransport(human, human.getPosition(), task.getPosition(), 75f);
                                    if (transport != null)
                                    {
                                        // Arriving at the transport leads to onTarget, which
                                        // attaches it and then calls goTarget.
                                        human.goTo(transport, this, task);
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                human.dropHeavyItemsAndTransport();
                            }

                            ResourceAttribute resourceAttribute = task.getAttribute();
                            // ResourceAttribute.Count marks a task with no tool attribute, and in
                            // that case the prop is cleared.
                            if (resourceAttribute != ResourceAttribute.Count)
                            {
                                ResourceType resourceType = human.findToolType(resourceAttribute);
                                human.setToolProp(resourceType);
                            }
                            else
                            {
                                human.setActiveProp(null);
                            }

                            goTarget(human);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void goTarget(Human human)
        {
            Task task = human.getTask();
            float targetDist = task.getTargetDistance(human);
            PhysicalEntity targetEntity = task.getTargetEntity();
            TerrainRef terrainRef = task.getTargetTerrainRef();
            if (targetEntity != null)
            {
                Structure structure = targetEntity as Structure;
                if (structure != null)
                {
                    // For a structure, the aim point is computed from the human's current
                    // position.
                    human.actionTo(structure, structure.getDynamicTargetingPosition(human.getPosition()), targetDist, task.getActionDistance(), this, task.getMoveFlags(), task);
                }
                else
                {
                    human.actionTo(targetEntity, task.getNextPerformer(human), targetDist, task.getActionDistance(), this, task.getMoveFlags(), task);
                }
            }
            else if (terrainRef != null && !terrainRef.isDestroyed())
            {
                // Terrain refs use goTo, without the action distance or the task's move flags.
                human.goTo(terrainRef, targetDist, this, task);
            }
            else
            {
                human.actionTo(task.getPosition(), targetDist, task.getActionDistance(), this, task.getMoveFlags(), task);
            }
        }

        public override void onTarget(Being being)
        {
            Human human = (Human)being;
            Task task = human.getTaskParameter();
            if (task != null && task == human.getTask() && !task.isDestroyed())
            {
                Transport transport = being.getTargetEntity() as Transport;
                PhysicalEntity actionEntity = task.getTargetEntity();
                // The check against actionEntity separates reaching a transport to ride from a
                // task whose target is that same transport.
                if (transport != null && actionEntity != transport)
                {
                    if (transport.canAttachHuman())
                    {
                        if (human.getAttachedEntity() != null)
                        {
                            // Attaching on top of an existing attachment is treated as an error
                            // and throws.
                            throw new GameException("Trying to attach " + transport + " to " + human + ", but already has " + human.getAttachedEntity() + " attached, task: " + task + ", target: " + task.getTargetEntity());
                        }

                        transport.attachHuman(human);
                    }

                    goTarget(human);
                }
                else if (hasReachedTarget(human, task))
                {
                    ResourceAttribute resourceAttribute = task.getAttribute();
                    // A task with a tool attribute starts only if the human's tools have a
                    // positive value for it. For example, Hunting with a tools value of 0 clears
                    // the task.
                    if (resourceAttribute == ResourceAttribute.Count || human.getToolsAttribute(resourceAttribute) > 0)
                    {
                        being.setState(task.createState());
                    }
                    else
                    {
                        human.clearTask();
                        human.setIdle(AnimationType.Count);
                    }
                }
                else
                {
                    // The target has not been reached yet, so goTarget reissues the move.
                    goTarget(human);
                }
            }
            else
            {
                human.clearTask();
                human.setIdle(AnimationType.Count);
            }
        }

        private bool hasReachedTarget(Human human, Task task)
        {
            PhysicalEntity targetEntity = task.getTargetEntity();
            // Terrain targets and immobile entities count as reached on arrival; only other cases
            // get the distance check below.
            if (task.getTargetTerrainRef() != null)
            {
                return true;
            }

            if (targetEntity != null && !targetEntity.isMobile())
            {
                return true;
            }

            // This is a horizontal distance check with 0.5 of slack. For example, a target
            // distance of 2 gives a limit of 2.5 squared, which is 6.25, so a squared offset of
            // 6.0 passes and 6.5 fails.
            float targetDistance = task.getTargetDistance(human) + 0.5f;
            Vector3 deviation = human.getPosition() - task.getPosition();
            deviation.y = 0f;
            float sqrDeviation = deviation.sqrMagnitude;
            if (sqrDeviation < targetDistance * targetDistance)
            {
                return true;
            }

            return false;
        }

        public override string getId()
        {
            // Only DirectOnly gets a distinct id; any other value returns the plain class name.
            if (mTasksTypes == TaskType.DirectOnly)
            {
                return GetType().Name + "Direct";
            }

            return GetType().Name;
        }
    }
}
