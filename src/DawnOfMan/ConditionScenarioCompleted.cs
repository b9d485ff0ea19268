/*
 * Asks the player's Profile whether the scenario with the configured id has been completed in the
 * configured game mode.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionScenarioCompleted : LogicalCondition
    {
        private State mState = new State();

        public ConditionScenarioCompleted()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return Profile.Instance.isCompleted(mState.Id, mState.GameMode);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            /// <summary>
            /// Id and GameMode come from data; if either is missing, its default here is passed to
            /// isCompleted unchanged.
            /// </summary>
            public string Id = string.Empty;
            public GameModeType GameMode;
        }
    }
}
