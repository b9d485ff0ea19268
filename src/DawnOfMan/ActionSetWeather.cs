/*
 * A scenario action that reads a weather value from scenario data into its state and, when run,
 * passes it unchanged to the current season manager.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ActionSetWeather : ScenarioAction
    {
        class State
        {
            public Weather Value;
        }

        private State mState = new State();

        public override void run(Scenario scenario)
        {
            TransientSingleton<SeasonManager>.CurrentInstance.setWeather(mState.Value);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }
}
