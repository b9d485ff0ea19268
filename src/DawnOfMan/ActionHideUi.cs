using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that hides entity types and buildable categories from the menus, and
    /// optionally the disabled controls and the quick panels.
    /// </summary>
    public class ActionHideUi : ScenarioAction
    {
        class State
        {
            public EntityTypeRef<EntityType>[] EntityTypes = null;
            public BuildableCategory[] BuildableCategories = null;
            public bool HideDisabledUi = false;
            public bool HideQuickPanels = false;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.hideUI(mState.EntityTypes, mState.BuildableCategories, mState.HideDisabledUi, mState.HideQuickPanels);
        }
    }
}
