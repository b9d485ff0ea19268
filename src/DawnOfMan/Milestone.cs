/*
 * A scenario milestone read from data, holding an id and a logical condition that evaluate checks
 * for the update reason. getRelevantPhysicalEntity returns a physical entity type only when the
 * condition is an entity-count condition on such a type, and null otherwise. serialize writes
 * nothing, so milestone definitions are only ever read.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Milestone : SelfSerializable
    {
        class State
        {
            public string Id;
            public LogicalCondition Condition;
        }

        private State mState = new State();        

        public bool evaluate()
        {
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

        public PhysicalEntityType getRelevantPhysicalEntity()
        {
            ConditionEntityCountReached conditionEntityCountReached = mState.Condition as ConditionEntityCountReached;
            if(conditionEntityCountReached != null)
            {
                PhysicalEntityType entityType = conditionEntityCountReached.getEntityType() as PhysicalEntityType;
                if (entityType != null)
                {
                    return entityType;
                }
            }

            return null;
        }
    }
}
