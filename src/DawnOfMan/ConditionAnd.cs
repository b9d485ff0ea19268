/*
 * Two data-loaded logical conditions. The first is true only when every listed sub-condition
 * holds. The second is true when the task manager reports tasks of a given type with at least a
 * given number of performers.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionAnd : LogicalCondition
    {
        private class State
        {
            public LogicalCondition[] SubConditions;
        }

        private State mState = new State();

        public ConditionAnd()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // Evaluation stops at the first false sub-condition, and an empty list yields true.
            // Each sub-condition is evaluated with EventReason.Update whatever reason was passed
            // in.
            for (int i = 0; i < mState.SubConditions.Length; i++)
            {
                if (!mState.SubConditions[i].evaluate(EventReason.Update))
                {
                    return false;
                }
            }

            return true;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }

    public class ConditionAnyTasksActive : LogicalCondition
    {
        private class State
        {
            public string TaskType;
            public int MinPerformers;
        }

        private State mState = new State();

        public ConditionAnyTasksActive()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // The type name gets the prefix Task, so a TaskType of Hunt queries TaskHunt.
            return MeldeMex.TransientSingleton<TaskManager>.CurrentInstance.anyTasks("Task" + mState.TaskType, mState.MinPerformers);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
