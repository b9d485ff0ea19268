/*
 * Inverts one nested condition that deserialize builds from data, and passes the same event reason
 * down to it.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionNot : LogicalCondition
    {
        private State mState = new State();

        public ConditionNot()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // SubCondition must have been set by deserialize before evaluate is called.
            return !mState.SubCondition.evaluate(eventReason);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public LogicalCondition SubCondition;
        }
    }
}
