using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the period and variance between outbreaks, and the chance that
    /// each animal falls ill in one.
    /// </summary>
    public class ActionSetDiseaseParameters : ScenarioAction
    {
        class State
        {
            public TimeValue Period = new TimeValue(7200, TimeUnit.Seconds);
            public TimeValue Variance = new TimeValue(2400, TimeUnit.Seconds);
            public float IndividualDiseaseChance = 0.5f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<DiseaseManager>.CurrentInstance.setDiseaseParameters(mState.Period.Value, mState.Variance.Value, mState.IndividualDiseaseChance);
        }
    }
}
