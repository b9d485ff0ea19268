/*
 * Compares an entity count read through GameValue with a configured number, using a configured
 * ComparisonType. deserialize fills the state and then checks it, so bad data fails at load time.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionEntityCountComparison : LogicalCondition
    {
        private State mState = new State();

        public ConditionEntityCountComparison()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return Comparison.compare(mState.Comparison, GameValue.getEntityCountGameValue(mState.Counter, mState.EntityType.Value), mState.Value);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            // Validation runs straight after reading, so a missing Value raises a
            // ValidationException while loading rather than on the first evaluate.
            validate();
        }

        private void validate()
        {
            // int.MaxValue is this field's default, so finding it here means the data gave no
            // Value.
            if (mState.Value == int.MaxValue)
            {
                throw new ValidationException("Unspecified Value in EntityCountReached condition, with counter: " + mState.Counter);
            }
        }

        /// <summary>
        /// Reads the referenced type on each call; nothing is cached here.
        /// </summary>
        public EntityType getEntityType()
        {
            return mState.EntityType.Value;
        }

        private class State
        {
            public EntityCountGameValue Counter;
            public EntityTypeRef<EntityType> EntityType = new EntityTypeRef<EntityType>();
            public int Value = int.MaxValue;
            public ComparisonType Comparison = ComparisonType.Count;
        }
    }
}
