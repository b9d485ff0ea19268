/*
 * Records a harvested tree reference and an optional replacement tree reference. Both are kept in
 * a nested SaveState, which is serialized as a single object.
 */
using MeldeMex;

namespace DawnOfMan {
	public class HarvestedTreeData : SelfSerializable {
		SaveState mState = new SaveState ();

		public HarvestedTreeData() {
		}

		public HarvestedTreeData(TreeRef originalTree, TreeRef swapperTree) {
			mState.OriginalTree = originalTree;
			mState.SwapperTree = swapperTree;
		}

		/// <summary>
		/// Leaves SwapperTree null, so callers must handle a missing swapper.
		/// </summary>
		public HarvestedTreeData(TreeRef originalTree) {
			mState.OriginalTree = originalTree;
		}

		public TreeRef getOriginalTree() {
			return mState.OriginalTree;
		}

		public TreeRef getSwapperTree() {
			return mState.SwapperTree;
		}

		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serialize (mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize (mState, deserializerState);
		}

		class SaveState {
			public TreeRef OriginalTree, SwapperTree;
		}
	}
}
