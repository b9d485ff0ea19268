using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that adds one of the scenario's goals to the current goals.
    /// </summary>
    public class ActionSetGoal : ScenarioAction
    {
        class State
        {
            public GoalRef Goal = new GoalRef();
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<GoalManager>.CurrentInstance.setGoal(mState.Goal);
            // Restarts the goals-completed timer that event conditions read.
            TransientSingleton<EventManager>.CurrentInstance.onGoalSet();
        }
    }
}
