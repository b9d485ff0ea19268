/*
 * Hint definition read from data: deserialize fills its id and optional condition, and evaluate
 * checks that condition for an update event, returning false when none is set. serialize writes
 * nothing.
 */
using MeldeMex;

namespace DawnOfMan {
	
	public class Hint: SelfSerializable {
		private State mState = new State();
		
		public Hint() {
		}
		
		public bool evaluate() {
			if (mState.Condition != null) {
				return mState.Condition.evaluate(EventReason.Update);
			}
			return false;
		}
		
		public void serialize(Serializer serializer, SerializerState serialzerState) {
		}
		
		public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize(mState, deserializerState);
		}

		public string getId() {
			return mState.Id;
		}

		private class State {
			public string Id;
			public LogicalCondition Condition;

			public State() {
			}
		}
	}
}
