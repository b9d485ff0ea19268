/*
 * Holds when a named integer or float game value is at or above an integer threshold. The Id is
 * tried as an IntGameValue and then as a FloatGameValue. deserialize rejects data with no Id or no
 * Value.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionValueReached : LogicalCondition
    {
        private State mState = new State();

        public ConditionValueReached()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            if (System.Enum.IsDefined(typeof(IntGameValue), mState.Id))
            {
                IntGameValue gameValue = (IntGameValue)System.Enum.Parse(typeof(IntGameValue), mState.Id);
                int currentValue = GameValue.getIntGameValue(gameValue);
                return currentValue >= mState.Value;
            }

            if (System.Enum.IsDefined(typeof(FloatGameValue), mState.Id))
            {
                FloatGameValue gameValue = (FloatGameValue)System.Enum.Parse(typeof(FloatGameValue), mState.Id);
                float currentValue = GameValue.getFloatGameValue(gameValue);
                // The int threshold is widened to float: with Value 5, a reading of 4.9 fails and
                // 5.0 passes.
                return currentValue >= mState.Value;
            }

            // Unlike ConditionValueEquals, an Id that names neither enum gives false instead of
            // throwing.
            return false;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            validate();
        }

        private void validate()
        {
            if (mState.Id == null)
            {
                throw new ValidationException("Unspecified Id in ValueReached condition");
            }

            // int.MaxValue is the field's default, so it means the data gave no Value.
            if (mState.Value == int.MaxValue)
            {
                throw new ValidationException("Unspecified Value in ValueReached condition, with id: " + mState.Id);
            }
        }

        private class State
        {
            public string Id;
            public int Value = int.MaxValue;
        }
    }
}
