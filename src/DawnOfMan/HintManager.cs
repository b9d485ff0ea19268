/*
 * Checks one hint definition per tick, in round-robin order, and posts each newly satisfied hint
 * once to the message log as a help topic. Definitions are read from data in init; saved state
 * holds only the enabled flag and the ids already shown.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {

	public class HintManager: TransientSingleton<HintManager>, SelfSerializable {
		private State mState = new State();
		private SaveState mSaveState = new SaveState();
		private int mNextHintToCheck;

		public HintManager() {
		}

		public void init() {
			Deserializer deserializer = new Deserializer("Main/Hints/hint_definitions", null);
			LogicalCondition.addAllToDeserializer(deserializer);
			deserializer.deserialize(mState);
		}

		public void tick() {
			if (mSaveState.Enabled && mState.Hints != null) {
				Hint hint = mState.Hints[mNextHintToCheck];
				if (!isHintShown(hint.getId())) {
					if (hint.evaluate()) {
						showHint(hint.getId());
					}
				}
				// Advances cyclically: with 5 hints the index runs 0 to 4 and back to 0, so each
				// hint is checked every fifth tick.
				mNextHintToCheck = ++mNextHintToCheck % mState.Hints.Length;
			}
		}

		public bool isHintShown(string id) {
			return mSaveState.ShownHints.Contains(id);
		}

		public void showHint(string id) {
			mSaveState.ShownHints.Add(id);
			// The hint id must also be a help topic id, since this topic supplies the message
			// title.
			HelpTopic topic = TransientSingleton<HelpManager>.CurrentInstance.findTopic(id);
			TransientSingleton<MessageLog>.CurrentInstance.add(topic.getTitle(), GlobalResources.getIcon(Icon.Help), topic.getId(), MessageFlags.Hint);
		}

		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public void setEnabled(bool enabled) {
			mSaveState.Enabled = enabled;
		}

		private class State {
			public Hint[] Hints;

			public State() {
			}
		}

		private class SaveState {
			public bool Enabled;
			public List<string> ShownHints = new List<string>();

			public SaveState() {
			}
		}
	}
}
