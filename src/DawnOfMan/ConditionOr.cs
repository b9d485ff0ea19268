/*
 * True when any nested condition is true. The conditions are checked in array order, each with the
 * same event reason.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionOr : LogicalCondition
    {
        private State mState = new State();

        public ConditionOr()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // Checking stops at the first true entry, so later conditions are not called. An empty
            // array returns false.
            for (int i = 0; i < mState.SubConditions.Length; i++)
            {
                if (mState.SubConditions[i].evaluate(eventReason))
                {
                    return true;
                }
            }

            return false;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public LogicalCondition[] SubConditions;
        }
    }
}
