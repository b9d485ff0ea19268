/*
 * A scenario goal read from data, holding an id, a logical condition, an optional prerequisite
 * goal and a flag for showing its status. evaluate returns false while the prerequisite is set but
 * not completed in the goal manager; otherwise it checks the condition for the update reason.
 * serialize writes nothing, so goal definitions are only ever read.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Goal : SelfSerializable
    {
        class State
        {
            public string Id;
            public LogicalCondition Condition;
            public GoalRef RequiredGoal = new GoalRef();
            public bool ShowStatus = true;
        }

        private State mState = new State();        

        public bool evaluate()
        {
            if(mState.RequiredGoal.Value != null && !TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mState.RequiredGoal.Value))
            {
                return false;
            }

            return mState.Condition.evaluate(EventReason.Update);
        }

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

        public bool hasToShowStatus()
        {
            return mState.ShowStatus;
        }
    }
}
