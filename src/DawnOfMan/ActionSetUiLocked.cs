using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets which parts of the interface are locked; None unlocks all.
    /// </summary>
    public class ActionSetUiLocked : ScenarioAction
    {
        class State
        {
            public LockFlags LockFlags = LockFlags.None;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiLockFlags(mState.LockFlags);
        }
    }
}
