/*
 * Reads one tech cost multiplier from scenario data and, when run, passes it to the current
 * KnowledgeManager.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the factor applied to tech costs.
    /// </summary>
    public class ActionSetKnowledgeParameters : ScenarioAction
    {
        class State
        {
            /// <summary>
            /// The default factor of 1 leaves tech costs as they are.
            /// </summary>
            public float TechCostMultiplier = 1.0f;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<KnowledgeManager>.CurrentInstance.setKnowledgeParameters(mState.TechCostMultiplier);
        }
    }
}
