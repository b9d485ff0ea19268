using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the size and period of migrant groups, and how migration falls
    /// off with population.
    /// </summary>
    public class ActionSetMigrationParameters : ScenarioAction
    {
        class State
        {
            public int Min = 0;
            public int Max = 0;
            public TimeValue Period = new TimeValue(0, TimeUnit.Seconds);
            public int DecreaseStartPopulation = 50;
            public int DecreaseHalfingPopulation = 50;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setMigrationParameters(mState.Min, mState.Max, mState.Period,
                mState.DecreaseStartPopulation, mState.DecreaseHalfingPopulation);
        }
    }
}
