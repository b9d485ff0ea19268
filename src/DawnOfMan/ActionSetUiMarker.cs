/*
 * Builds one UiMarker from scenario data and registers it with the MarkerManager. run picks a
 * constructor by checking the entity type, then the context action, then the work area id, and
 * uses the first one that is set. It then attaches the goal conditions and the danger limit.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that highlights a UI element: a marker type alone, or with an entity type,
    /// a context action or a work area type id.
    /// </summary>
    public class ActionSetUiMarker : ScenarioAction
    {
        class State
        {
            public UiMarkerType MarkerType;
            public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
            /// <summary>
            /// Count serves as the unset value, since run tests against it.
            /// </summary>
            public ContextActionType ContextActionType = ContextActionType.Count;
            public string WorkAreaType = null;
            public GoalRef RequiredGoal = new GoalRef();
            public GoalRef ExcludedGoal = new GoalRef();
            /// <summary>
            /// Defaults to VeryHigh and is always passed to setMaxDangerLevel.
            /// </summary>
            public DangerLevel MaxDangerLevel = DangerLevel.VeryHigh;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            UiMarker marker;
            // Only one target is used: if both an entity type and a work area are set, the work
            // area is ignored.
            if (mState.EntityType.Value != null)
            {
                marker = new UiMarker(mState.MarkerType, mState.EntityType.Value);
            }
            else if (mState.ContextActionType != ContextActionType.Count)
            {
                marker = new UiMarker(mState.MarkerType, mState.ContextActionType);
            }
            else if (mState.WorkAreaType != null)
            {
                marker = new UiMarker(mState.MarkerType, mState.WorkAreaType);
            }
            else
            {
                marker = new UiMarker(mState.MarkerType);
            }

            marker.setRequiredGoal(mState.RequiredGoal.Value);
            marker.setExcludedGoal(mState.ExcludedGoal.Value);
            marker.setMaxDangerLevel(mState.MaxDangerLevel);
            TransientSingleton<MarkerManager>.CurrentInstance.setUiMarker(marker);
        }
    }
}
