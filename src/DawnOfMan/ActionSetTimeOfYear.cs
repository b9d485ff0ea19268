using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the time of year, from 0 at the start of the year to just below
    /// 1 at its end.
    /// </summary>
    public class ActionSetTimeOfYear : ScenarioAction
    {
        class State
        {
            public float Value = 0f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SeasonManager>.CurrentInstance.setTimeOfYear(mState.Value);
        }
    }
}
