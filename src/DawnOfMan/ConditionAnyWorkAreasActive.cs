/*
 * Asks the current TaskManager whether work areas exist that match a configured id and worker
 * limit. deserialize fills both values from data, and the event reason passed to evaluate is
 * ignored.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionAnyWorkAreasActive : LogicalCondition
    {
        private State mState = new State();

        public ConditionAnyWorkAreasActive()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return TaskManager.CurrentInstance.anyWorkAreas(mState.WorkAreaId, mState.MaxWorkers);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public string WorkAreaId;
            /// <summary>
            /// Keeps the value 1 when the data leaves it out.
            /// </summary>
            public int MaxWorkers = 1;
        }
    }
}
