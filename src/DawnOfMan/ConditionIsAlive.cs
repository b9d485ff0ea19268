/*
 * Finds a human by the configured name and reports whether it is alive, keeping the found human
 * between calls.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionIsAlive : LogicalCondition
    {
        private State mState = new State();
        private Human mHuman;

        public ConditionIsAlive()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // The lookup repeats on every call until it finds someone. Once a human is cached,
            // that same human is checked on later calls, even after it has died.
            if (mHuman == null)
            {
                mHuman = EntityManager.CurrentInstance.findNamed(mState.Name);
            }

            return mHuman != null && mHuman.isAlive();
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public string Name;
        }
    }
}
