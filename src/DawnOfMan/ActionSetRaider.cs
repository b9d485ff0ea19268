/*
 * Reads one era's raid settings from scenario data and, when run, passes all nine fields in
 * declaration order to the current AttackManager's setRaidParameters.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the raid parameters of one era: raider types, group size, and
    /// the grace period, period and variance between raids.
    /// </summary>
    public class ActionSetRaider : ScenarioAction
    {
        class State
        {
            public Era Era = Era.Paleolithic;
            /// <summary>
            /// This and the grace period, period and variance are passed as whole TimeValues rather
            /// than as their Value.
            /// </summary>
            public TimeValue HardcoreTimer = new TimeValue(0, TimeUnit.Seconds);
            /// <summary>
            /// Null by default, so an action that lists no raider types passes null to the attack
            /// manager.
            /// </summary>
            public EntityTypeRef<PhysicalEntityType>[] EntityTypes = null;
            public int Min = 0;
            public int Max = 0;
            public int ExtraRaiderPerPopulation = 0;
            public TimeValue GracePeriod = new TimeValue(0, TimeUnit.Seconds);
            public TimeValue Period = new TimeValue(0, TimeUnit.Seconds);
            public TimeValue Variance = new TimeValue(0, TimeUnit.Seconds);
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<AttackManager>.CurrentInstance.setRaidParameters(mState.Era, mState.HardcoreTimer, mState.EntityTypes, mState.Min, mState.Max,
                mState.ExtraRaiderPerPopulation, mState.GracePeriod, mState.Period, mState.Variance);
        }
    }
}
