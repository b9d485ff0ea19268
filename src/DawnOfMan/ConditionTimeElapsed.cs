/*
 * Holds when the chosen timer from GameValue has reached a configured duration. When the data
 * names no timer, real time is used.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionTimeElapsed : LogicalCondition
    {
        private State mState = new State();

        public ConditionTimeElapsed()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // The comparison is inclusive, so the condition holds from the moment the timer equals
            // the threshold.
            return GameValue.getTimeGameValue(mState.Timer) >= mState.Value.Value;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public void validate()
        {
            // A zero duration is the field's default, so it marks a Value that the data left out.
            if (mState.Value.Value == 0)
            {
                throw new ValidationException("Unspecified Value in TimeElapsed condition");
            }
        }

        private class State
        {
            public TimeGameValue Timer = TimeGameValue.RealTime;
            public TimeValue Value = new TimeValue(0, TimeUnit.Seconds);
        }
    }
}
