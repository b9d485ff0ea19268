/*
 * A value-type reference to a scenario goal. It stores the goal id, resolves the goal through the
 * current scenario on first use, and serializes as that id.
 */
using MeldeMex;
using System;

namespace DawnOfMan
{
    public struct GoalRef : StringSerializable
    {
        private Goal mGoal;
        private string mId;

        public GoalRef(string id)
        {
            mId = id;
            mGoal = null;
        }

        public Goal Value
        {
            get
            {
                // The first read looks up the id and caches the goal, and an unknown id throws.
                // Because this is a struct, the cache lands only in the instance the getter runs
                // on, so a copy taken from a property or a readonly field looks the id up again
                // each time.
                if(mGoal == null && mId != null)
                {
                    int index = TransientSingleton<Scenario>.CurrentInstance.findGoalIndex(mId);
                    if(index < 0)
                    {
                        throw new Exception("Could not find goal with id: " + mId);
                    }
                    mGoal = TransientSingleton<Scenario>.CurrentInstance.getGoals()[index];
                }
                return mGoal;
            }
            set
            {
                // Setting null clears both the id and the goal.
                mId = null;
                if (value != null)
                {
                    mId = value.getId();
                }
                mGoal = value;
            }
        }

        public string toString()
        {
            return mId;
        }

        /// <summary>
        /// Null or empty text leaves the reference empty, so Value returns null. The cached goal is
        /// dropped in every case.
        /// </summary>
        public void fromString(string str)
        {
            mId = null;
            if (str != null && str.Length > 0)
            {
                mId = str;
            }
            mGoal = null;
        }
    }
}
