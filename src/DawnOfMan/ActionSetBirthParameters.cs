/*
 * Reads two population figures from scenario data into a private State and, when run, hands both
 * unchanged to the current SettlementManager instance.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets how the birth chance falls off with population.
    /// </summary>
    public class ActionSetBirthParameters : ScenarioAction
    {
        class State
        {
            /// <summary>
            /// Both counts go to the settlement manager in this order: the start population first,
            /// then the halving population.
            /// </summary>
            public int ChanceFactorStartPopulation = 150;
            public int ChanceFactorHalfingPopulation = 100;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setBirthParamaters(mState.ChanceFactorStartPopulation, mState.ChanceFactorHalfingPopulation);
        }
    }
}
