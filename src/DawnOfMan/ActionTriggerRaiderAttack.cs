/*
 * A scenario action that reads an attack size from scenario data, one by default, and when run
 * asks the current attack manager to launch a raider attack of that size.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ActionTriggerRaiderAttack : ScenarioAction
    {
        class State
        {
            public int Amount = 1;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<AttackManager>.CurrentInstance.launchRaiderAttack(mState.Amount);
        }
    }
}
