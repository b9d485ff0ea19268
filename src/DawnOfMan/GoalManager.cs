/*
 * Holds the current goals with their completion flags and a hint id, saves them with the game, and
 * keeps the goals panel in step with them. Each update evaluates the unfinished goals and marks
 * those that pass as complete, and no method sets a flag back to false. Other code asks whether
 * goals are pending, completed or the last one left, and the event manager's goals timer depends
 * on those answers.
 */
using System.Collections.Generic;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Saved entry for one current goal, which refers to its goal through a GoalRef that serializes
    /// as the goal id.
    /// </summary>
    public class GoalData
    {
        public GoalRef Goal;
        public bool Completed = false;

        public GoalData()
        {
        }

        public GoalData(GoalRef goal)
        {
            Goal = goal;
        }
    }

    public class GoalManager : TransientSingleton<GoalManager>, SelfSerializable
    {
        class State
        {
            public string HintId;
            public List<GoalData> CurrentGoals = new List<GoalData>();
        }

        private State mState = new State();
        
        public void init()
        {
            // After loading, the panel is shown only if the saved list has goals.
            if (mState.CurrentGoals.Count > 0)
            {
                TransientSingleton<GameGuiManager>.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
            }
        }

        public void update()
        {
            evaluate();
        }

        public void evaluate()
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                // Each goal that completes in this pass redraws the panel, so two goals completing
                // together redraw it twice.
                if (!mState.CurrentGoals[i].Completed && mState.CurrentGoals[i].Goal.Value.evaluate())
                {
                    mState.CurrentGoals[i].Completed = true;
                    TransientSingleton<GameGuiManager>.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
                    TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
                }
            }
        }

        public void setGoal(GoalRef goal)
        {
            // Adding the same goal twice creates two entries, and isGoalCompleted then looks only
            // at the first.
            mState.CurrentGoals.Add(new GoalData(goal));       
            TransientSingleton<GameGuiManager>.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
        }

        public void clearGoals()
        {
            mState.CurrentGoals.Clear();
            mState.HintId = null;
            TransientSingleton<GameGuiManager>.CurrentInstance.hideGoalsPanel();
        }

        public bool anyPendingGoals()
        {
            for (int i=0; i<mState.CurrentGoals.Count; ++i)
            {
                if(!mState.CurrentGoals[i].Completed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the given goal is the only unfinished one. Any other pending goal, or
        /// a completed entry for this goal, gives false. An empty list, or a list without this goal
        /// where nothing is pending, also gives true.
        /// </summary>
        public bool isOnlyGoalLeft(Goal goal)
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (mState.CurrentGoals[i].Goal.Value != goal && !mState.CurrentGoals[i].Completed)
                {
                    return false;
                }
                else if (mState.CurrentGoals[i].Goal.Value == goal &&  mState.CurrentGoals[i].Completed)
                {
                    return false;
                }
            }
            return true;
        }

        public bool isGoalCompleted(Goal goal)
        {
            for (int i = 0; i < mState.CurrentGoals.Count; ++i)
            {
                if (mState.CurrentGoals[i].Goal.Value == goal)
                {
                    return mState.CurrentGoals[i].Completed;
                }
            }
            // A goal not in the current list counts as not completed.
            return false;
        }

        public void serialize(Serializer serializer, SerializerState serialzerState)
        {
            serializer.serialize(mState, serialzerState);
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public string getHintId()
        {
            return mState.HintId;
        }

        public void setHintId(string id)
        {
            mState.HintId = id;
            TransientSingleton<GameGuiManager>.CurrentInstance.showGoalsPanel(mState.CurrentGoals, mState.HintId);
        }
    }
}
