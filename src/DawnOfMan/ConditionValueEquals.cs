/*
 * Compares a named game value with an expected string. The Id is tried as an IntGameValue first
 * and then as a StringGameValue, and the current value is read through GameValue. deserialize
 * rejects data with no Id or no Value.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionValueEquals : LogicalCondition
    {
        private State mState = new State();

        public ConditionValueEquals()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // Enum.IsDefined matches member names case-sensitively, so the Id must spell a member
            // exactly.
            if (System.Enum.IsDefined(typeof(IntGameValue), mState.Id))
            {
                IntGameValue gameValue = (IntGameValue)System.Enum.Parse(typeof(IntGameValue), mState.Id);
                // Integers are compared as text, so Value must match what ToString prints: 12
                // matches "12" but not "012".
                return GameValue.getIntGameValue(gameValue).ToString() == mState.Value;
            }

            if (System.Enum.IsDefined(typeof(StringGameValue), mState.Id))
            {
                StringGameValue gameValue = (StringGameValue)System.Enum.Parse(typeof(StringGameValue), mState.Id);
                return GameValue.getStringGameValue(gameValue) == mState.Value;
            }

            // An Id that names neither enum is reported only here, at evaluation time, and not
            // during validation.
            throw new System.Exception("Unknown game value id: " + mState.Id);
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            validate();
        }

        public void validate()
        {
            if (mState.Id == null)
            {
                throw new ValidationException("Unspecified Id in ValueEquals condition");
            }

            if (mState.Value == null)
            {
                throw new ValidationException("Unspecified Value in ValueEquals condition");
            }
        }

        private class State
        {
            public string Id;
            public string Value;
        }
    }
}
