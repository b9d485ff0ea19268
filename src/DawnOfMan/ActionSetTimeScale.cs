/*
 * Reads one speed value from scenario data and, when run, hands it to the current TimeManager's
 * setTimeScale.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the game speed; 1 is normal speed.
    /// </summary>
    public class ActionSetTimeScale : ScenarioAction
    {
        class State
        {
            /// <summary>
            /// The default of 1 is normal speed; a value of 2 would pass double speed to the time
            /// manager.
            /// </summary>
            public float Value = 1f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<TimeManager>.CurrentInstance.setTimeScale(mState.Value);
        }
    }
}
