/*
 * Reads a feature and an on/off flag from scenario data. When run, it routes the flag to the
 * manager that owns that feature: hints and warnings to their own managers, knowledge and tech
 * confirm messages both to KnowledgeManager, and tameable animal spawns to FaunaManager.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that turns one game feature on or off in the manager that owns it.
    /// </summary>
    public class ActionSetFeatureEnabled : ScenarioAction
    {
        class State
        {
            /// <summary>
            /// With no initializer, this field starts at the enum's zero value.
            /// </summary>
            public Feature Feature;
            public bool Enabled = true;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // A Feature value with no case here makes run do nothing.
            switch (mState.Feature)
            {
                case Feature.Hints:
                    TransientSingleton<HintManager>.CurrentInstance.setEnabled(mState.Enabled);
                    break;
                case Feature.Warnings:
                    TransientSingleton<WarningManager>.CurrentInstance.setEnabled(mState.Enabled);
                    break;
                case Feature.Knowledge:
                    TransientSingleton<KnowledgeManager>.CurrentInstance.setKnowledgeEnabled(mState.Enabled);
                    break;
                case Feature.TameableAnimalSpawn:
                    TransientSingleton<FaunaManager>.CurrentInstance.setTameableAnimalSpawn(mState.Enabled);
                    break;
                case Feature.TechConfirmMessages:
                    TransientSingleton<KnowledgeManager>.CurrentInstance.setShowTechConfirmMessages(mState.Enabled);
                    break;
            }
        }
    }
}
