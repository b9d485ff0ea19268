/*
 * Holds when an entity count read through GameValue is at least a configured threshold.
 * deserialize checks that the threshold was given.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionEntityCountReached : LogicalCondition
    {
        private State mState = new State();

        public ConditionEntityCountReached()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // The test is inclusive: with Value 10, a count of 10 passes and 9 does not.
            return GameValue.getEntityCountGameValue(mState.Counter, mState.EntityType.Value) >= mState.Value;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            validate();
        }

        private void validate()
        {
            // An untouched Value still holds its int.MaxValue default, which means the data left
            // it out, so loading stops with a ValidationException.
            if (mState.Value == int.MaxValue)
            {
                throw new ValidationException("Unspecified Value in EntityCountReached condition, with counter: " + mState.Counter);
            }
        }

        public EntityType getEntityType()
        {
            return mState.EntityType.Value;
        }

        private class State
        {
            public EntityCountGameValue Counter;
            public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
            public int Value = int.MaxValue;
        }
    }
}
