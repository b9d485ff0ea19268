/*
 * Passes the configured GameInteractionFlags to GameGuiManager and returns its answer. The event
 * reason is not used.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionIsGameInteractionPending : LogicalCondition
    {
        private State mState = new State();

        public ConditionIsGameInteractionPending()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return GameGuiManager.CurrentInstance.isGameInterationPending(mState.Value);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            /// <summary>
            /// Read from data by deserialize; it keeps the enum's default when the data does not
            /// give it.
            /// </summary>
            public GameInteractionFlags Value;
        }
    }
}
