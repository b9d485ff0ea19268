/*
 * True once the current era from KnowledgeManager reaches or passes the configured era, going by
 * the enum's ordering.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionEraUnlocked : LogicalCondition
    {
        private State mState = new State();

        public ConditionEraUnlocked()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return KnowledgeManager.CurrentInstance.getEra() >= mState.Era;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            /// <summary>
            /// Keeps Era.Count when the data gives no era; getEra() must then be at or above that
            /// member.
            /// </summary>
            public Era Era = Era.Count;
        }
    }
}
