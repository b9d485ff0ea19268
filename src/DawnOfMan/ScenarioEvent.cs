/*
 * A scenario event keeps deserialized state: an id, an optional required event, a condition,
 * actions and flags. evaluate tests prerequisites before the condition, and run optionally resets
 * time, primal vision, goals, markers and camera before running the actions in order.
 * ScenarioEventRef points at an event by its index in the current Scenario's event array, writes
 * that index as its string form and resolves the event lazily after fromString.
 */
using System;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
    public class ScenarioEvent : SelfSerializable
    {
        private class State
        {
            public string Id;
            public string RequiredEvent = null;
            public LogicalCondition Condition = null;
            public ScenarioAction[] Actions = null;
            public EventFlags Flags = EventFlags.None;
        }

        private State mState = new State();

        public ScenarioEvent()
        {
        }

        /// <summary>
        /// index is this event's position in the scenario's event array; with RequiresPrevious,
        /// index 3 needs event 2 triggered, while index 0 skips that check. An event with no
        /// condition never passes, even when every prerequisite holds.
        /// </summary>
        public bool evaluate(int index, EventReason eventReason)
        {
            if (mState.RequiredEvent != null)
            {
                if (!TransientSingleton<EventManager>.CurrentInstance.isEventTriggered(mState.RequiredEvent))
                    return false;
            }
            if (index > 0 && hasAnyFlag(EventFlags.RequiresPrevious))
            {
                if (!TransientSingleton<EventManager>.CurrentInstance.isEventTriggered(index - 1))
                    return false;
            }
            if (mState.Condition != null)
            {
                return mState.Condition.evaluate(eventReason);
            }

            return false;
        }

        public void run(Scenario scenario)
        {
            if (hasAnyFlag(EventFlags.ClearUi))
            {
                var timeManager = TransientSingleton<TimeManager>.CurrentInstance;
                // Only a time scale above 1 is reset to normal speed; slower or paused scales are
                // left alone.
                if (timeManager.getTimeScale() > 1)
                    timeManager.setNormalSpeed();

                var pvManager = TransientSingleton<PrimalVisionManager>.CurrentInstance;

                // toggle is called only while enabled, so this always turns primal vision off.
                if (pvManager.isEnabled())
                    pvManager.toggle();

                TransientSingleton<GoalManager>.CurrentInstance.clearGoals();
                var markerManager = TransientSingleton<MarkerManager>.CurrentInstance;

                markerManager.clearLocationMarkers();
                markerManager.clearUiMarkers();

                TransientSingleton<GameCamera>.CurrentInstance.updateReferencePositionAndRotation();
            }

            var actions = mState.Actions;
            if (actions != null)
            {
                var actionCount = mState.Actions.Length;
                for (int i = 0; i < actionCount; i++)
                {
                    actions[i].run(scenario);
                }
            }
        }

        /// <summary>
        /// Writes nothing; event state comes only from deserialize.
        /// </summary>
        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getId()
        {
            return mState.Id;
        }

        public bool hasAnyFlag(EventFlags flags)
        {
            // True when the stored flags share at least one bit with flags.
            return !((mState.Flags & flags) == 0);
        }
    }

    public struct ScenarioEventRef : StringSerializable
    {
        ScenarioEvent mScenarioEvent;
        int mIndex;

        public ScenarioEventRef(int index)
        {
            mIndex = index;
            // Resolved at construction, so an index outside the event array throws here.
            mScenarioEvent = TransientSingleton<Scenario>.CurrentInstance.getEvents()[index];
        }

        public ScenarioEvent Value
        {
            get
            {
                // fromString clears the cached event, so the first Value access afterwards looks
                // it up again by index.
                if (mScenarioEvent == null)
                {
                    mScenarioEvent = TransientSingleton<Scenario>.CurrentInstance.getEvents()[mIndex];
                    if (mScenarioEvent == null)
                        throw new Exception("Could not find event with id: " + mIndex);
                }
                return mScenarioEvent;
            }
        }


        public string toString()
        {
            return mIndex.ToString();
        }

        public void fromString(string str)
        {
            // A non-integer string throws; a parsed index is not range-checked until Value is
            // read.
            if (!Int32.TryParse(str, out mIndex))
                throw new Exception("String '" + str + "' is not a valid int, trying to deserialize event");
            mScenarioEvent = null;
        }
    }

}
