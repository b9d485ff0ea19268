/*
 * Keeps a record for each scenario event of whether it has fired, plus elapsed-time counters that
 * are saved with the game, and evaluates events on a new game, on load and on every update.
 * initState builds fresh records for a new game. init reconciles records loaded from a save with
 * the scenario's current event list. update advances the timers and then runs events, and any
 * event that passes its evaluation resets the event timer. Actions and other managers reset single
 * timers through onGoalSet, onShowMessage and onEraUnlocked.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class EventManager : TransientSingleton<EventManager>, SelfSerializable
    {
        /// <summary>
        /// Save record for one event. Event refers to the scenario event by its index, and no code
        /// here sets Triggered back to false after the event fires.
        /// </summary>
        class ScenarioEventData
        {
            public ScenarioEventRef Event;
            public bool Triggered;

            public ScenarioEventData() {}

            public ScenarioEventData(int eventIndex)
            {
                Event = new ScenarioEventRef(eventIndex);
                Triggered = false;
            }
        }

        /// <summary>
        /// All counters use the units of the time steps passed to update. Only GameTimeElapsed
        /// follows the scaled step.
        /// </summary>
        class SaveState
        {
            public ScenarioEventData[] EventData;
            public double RealTimeElapsed = 0;
            public double GameTimeElapsed = 0;
            public double EraRealTimeElapsed = 0;
            public double PrimalVisionTimeElapsed = 0;
            public double EventTriggeredTimeElapsed = 0;
            public double MessageTimeElapsed = 0;
            public double GoalsCompletedTimeElapsed = 0;
        }

        private SaveState mSaveState = new SaveState();
        
        /// <summary>
        /// Creates one record per scenario event, each pointing at its own index. When the scenario
        /// has no events, EventData is left untouched.
        /// </summary>
        public void initState()
        {
            ScenarioEvent[] events = TransientSingleton<Scenario>.CurrentInstance.getEvents();
            if (events != null)
            {
                int eventCount = events.Length;
                mSaveState.EventData = new ScenarioEventData[eventCount];
                for (int i = 0; i < eventCount; ++i)
                {
                    mSaveState.EventData[i] = new ScenarioEventData(i);
                }
            }
        }

        public void init()
        {
            ScenarioEvent[] events = TransientSingleton<Scenario>.CurrentInstance.getEvents();
            if (events != null)
            {
                // EventData is null when the save had no events; when events shrink,
                // the array is truncated and the loop below does nothing.
                int prevEventLength = mSaveState.EventData != null ? mSaveState.EventData.Length : 0;
                if (events.Length != prevEventLength)
                {
                    Array.Resize(ref mSaveState.EventData, events.Length);
                }

                // Only slots beyond the saved length get new records, so the saved Triggered flags
                // for existing indexes are kept. For example, a save with 3 events and a scenario
                // with 5 keeps slots 0 to 2 and creates slots 3 and 4.
                for (int i = prevEventLength; i < events.Length; ++i)
                {
                    mSaveState.EventData[i] = new ScenarioEventData(i);
                }
            }
        }

        public void onNewGame()
        {
            // NewGame events run before InitGame events, and both run before the initial animal
            // population is spawned.
            runEvents(EventReason.NewGame);
            runEvents(EventReason.InitGame);

            TransientSingleton<FaunaManager>.CurrentInstance.initialPopulationSpawn();
        }

        public void onLoadGame()
        {
            // A loaded game runs only InitGame events, so NewGame events do not run again.
            runEvents(EventReason.InitGame);
        }

        public void update(float timeStep, float scaledTimeStep)
        {
            mSaveState.GameTimeElapsed += scaledTimeStep;
            mSaveState.EraRealTimeElapsed += timeStep;
            mSaveState.RealTimeElapsed += timeStep;
            mSaveState.EventTriggeredTimeElapsed += timeStep;

            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                // The message timer pauses while a modal panel is open, and onShowMessage resets
                // it.
                mSaveState.MessageTimeElapsed += timeStep;
            }

            // This timer measures how long there have been neither pending goals nor a modal
            // panel. Either condition puts it back to zero.
            if (TransientSingleton<GoalManager>.CurrentInstance.anyPendingGoals() || Singleton<GuiManager>.Instance.anyModalPanels())
            {
                mSaveState.GoalsCompletedTimeElapsed = 0.0;
            }
            else
            {
                mSaveState.GoalsCompletedTimeElapsed += timeStep;
            }

            // Primal vision time counts only the current enabled stretch and drops to zero while
            // vision is disabled.
            if(TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                mSaveState.PrimalVisionTimeElapsed += timeStep;
            }
            else
            {
                mSaveState.PrimalVisionTimeElapsed = 0.0;
            }

            // Events are evaluated after the timers advance, so conditions that read the getters
            // see this step's totals.
            runEvents(EventReason.Update);   
        }

        public double getRealTimeElapsed()
        {
            return mSaveState.RealTimeElapsed;
        }

        public double getEraRealTimeElapsed()
        {
            return mSaveState.EraRealTimeElapsed;
        }

        public double getGoalsCompletedTimeElapsed()
        {
            return mSaveState.GoalsCompletedTimeElapsed;
        }

        public double getMessageTimeElapsed()
        {
            return mSaveState.MessageTimeElapsed;
        }
        
        public double getEventTriggeredTimeElapsed()
        {
            return mSaveState.EventTriggeredTimeElapsed;
        }

        public double getPrimalVisionTimeElapsed()
        {
            return mSaveState.PrimalVisionTimeElapsed;
        }

        public double getGameTimeElapsed()
        {
            return mSaveState.GameTimeElapsed;
        }

        /// <summary>
        /// Events are walked in index order. An event is evaluated only if it has not fired yet or
        /// allows multiple executions. An event that passes is marked and run at once, so its
        /// actions take effect before later events in the same pass are evaluated.
        /// </summary>
        private void runEvents(EventReason eventReason)
        {
            ScenarioEventData[] eventData = mSaveState.EventData;
            if (eventData != null)
            {
                int eventCount = eventData.Length;
                for (int i = 0; i < eventCount; ++i)
                {
                    ScenarioEventData data = eventData[i];
                    ScenarioEvent scenarioEvent = data.Event.Value;
					if (!data.Triggered || scenarioEvent.hasAnyFlag(EventFlags.MultipleExecutions))
                    {
                        if (scenarioEvent.evaluate(i, eventReason))
                        {
                            mSaveState.EventTriggeredTimeElapsed = 0.0;
                            data.Triggered = true;
                            data.Event.Value.run(TransientSingleton<Scenario>.CurrentInstance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs EventData with the scenario's event list by index. Returns true if any event with
        /// this id has fired.
        /// </summary>
        public bool isEventTriggered(string id)
        {
            int eventCount = mSaveState.EventData.Length;
            ScenarioEvent[] events = TransientSingleton<Scenario>.CurrentInstance.getEvents();
            for (int i = 0; i < eventCount; ++i)
            {
                if (events[i].getId() == id && mSaveState.EventData[i].Triggered)
                {
                    return true;
                }
            }
            return false;
        }

        public bool isEventTriggered(int index)
        {
            return mSaveState.EventData[index].Triggered;
        }

        public override void destroy()
        {
            base.destroy();

            // Every member reads mSaveState, so the manager must not be used after destroy.
            mSaveState = null;
        }

        public void onGoalSet()
        {
            mSaveState.GoalsCompletedTimeElapsed = 0.0;
        }

        public void onShowMessage()
        {
            mSaveState.MessageTimeElapsed = 0.0;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }

        public void onEraUnlocked()
        {
            mSaveState.EraRealTimeElapsed = 0.0;
        }
    }
}
