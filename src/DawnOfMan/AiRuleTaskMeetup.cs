/*
 * Makes performers of a task that requires a meetup gather at a leader before going on. The leader
 * is the active, living performer nearest the task position. Any other performer who is still
 * beyond 1.5 times the task's action distance, and more than 8 units from the leader, drops heavy
 * items and sprints to it. The constructor's filter can limit the rule to direct tasks, and getId
 * names that variant separately.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleTaskMeetup : AiRule
    {
        private const float MeetupTriggerDistance = 8.0f;
        private const float SprintDistance = 50.0f;

        /// <summary>
        /// With All the rule covers every meetup task; any other value restricts it to tasks where
        /// isDirect holds.
        /// </summary>
        private TaskType mTasksTypes;

        public AiRuleTaskMeetup(TaskType tasksTypes = TaskType.All)
        {
            mTasksTypes = tasksTypes;
        }

        public override bool run(Being being)
        {
            Human human = being as Human;
            if (human != null)
            {
                Task task = human.getTask();
                if (task != null && task.requiresMeetup())
                {
                    if (mTasksTypes == TaskType.All || task.isDirect())
                    {
                        Human leader = getLeader(task);
                        // The leader never chases itself, so for the leader the rule returns
                        // false.
                        if (leader != null && leader != human)
                        {
                            float distance = Vector3.Distance(human.getPosition(), task.getPosition());
                            // For example, with an action distance of 4 a performer within 6 units
                            // of the task is left alone.
                            if (distance > task.getActionDistance() * 1.5f)
                            {
                                if (leader.distance(human) > MeetupTriggerDistance)
                                {
                                    human.dropHeavyItemsAndTransport();
                                    human.actionTo(leader, 4.0f, SprintDistance, this, MoveFlags.Sprint, null);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private Human getLeader(Task task)
        {
            int performerCount = task.getPerformerCount();
            // Starting at float.MaxValue means the first valid performer is always taken. Squared
            // distances keep the same order without a square root, and the result is null when no
            // performer is active and alive.
            float maxDistance = float.MaxValue;
            Human nearestHuman = null;
            Vector3 position = task.getPosition();
            for (int i = 0; i < performerCount; i++)
            {
                Human human = task.getPerformer(i);
                if (human != null && human.isActive() && human.isAlive())
                {
                    float distance = (human.getPosition() - position).sqrMagnitude;
                    if (distance < maxDistance)
                    {
                        nearestHuman = human;
                        maxDistance = distance;
                    }
                }
            }

            return nearestHuman;
        }

        public override string getId()
        {
            // Only DirectOnly adds the suffix; other non-All values filter the same way but report
            // the plain class name.
            if (mTasksTypes == TaskType.DirectOnly)
            {
                return GetType().Name + "Direct";
            }
            return GetType().Name;
        }
    }
}
