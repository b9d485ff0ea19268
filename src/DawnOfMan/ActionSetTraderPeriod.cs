using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets how often the settlement manager spawns a trader.
    /// </summary>
    public class ActionSetTraderPeriod : ScenarioAction
    {
        class State
        {
            public TimeValue Period = new TimeValue(0, TimeUnit.Seconds);
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setTraderPeriod(mState.Period);
        }
    }
}
