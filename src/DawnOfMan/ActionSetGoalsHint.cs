using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the string-list id of the hint shown in the goals panel; no id
    /// clears it.
    /// </summary>
    public class ActionSetGoalsHint : ScenarioAction
    {
        class State
        {
            public string Hint = null;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<GoalManager>.CurrentInstance.setHintId(mState.Hint);
        }
    }
}
