/*
 * Identifies one detail cell on the terrain by layer, position, chunk and cell, and keeps those
 * values in a nested SaveState that the serializer reads and writes as a whole. Its display name
 * is looked up lazily from the detail prototype's produced resources.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class DetailRef : TerrainRef, SelfSerializable {
		SaveState mSaveState = new SaveState ();
		string mName;

		public DetailRef() {
		}

		public DetailRef(int layerIndex, Vector3 position, Vector2i chunkIndex, Vector2i cellIndex) {
			// Rejects positions within 10 units of the world origin, because the squared length is
			// compared against 100.
			if (position.sqrMagnitude < 100) {
				throw new System.Exception ("Invalid detail position: " + position);
			}

			mSaveState.LayerIndex = layerIndex;
			mSaveState.Position = position;
			mSaveState.ChunkIndex = chunkIndex;
			mSaveState.CellIndex = cellIndex;
		}

		/// <summary>
		/// Equivalence compares only chunk and cell indices, so two refs on different layers or
		/// with different positions still match if they point at the same cell. Any other
		/// TerrainRef type never matches.
		/// </summary>
		public override bool isEquivalent(TerrainRef terrainEntity) {
			DetailRef detailRef = terrainEntity as DetailRef;
			if (detailRef != null) {
				return detailRef.getChunkIndex () == mSaveState.ChunkIndex && detailRef.getCellIndex () == mSaveState.CellIndex;
			}
			return false;
		}

		public int getLayerIndex() {
			return mSaveState.LayerIndex;
		}

		public override Vector3 getPosition() {
			return mSaveState.Position;
		}

		public Vector2i getChunkIndex() {
			return mSaveState.ChunkIndex;
		}

		public Vector2i getCellIndex() {
			return mSaveState.CellIndex;
		}

		public override void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serialize (mSaveState, serializerState);
		}

		public override void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserialize (mSaveState, deserializerState);
		}

		/// <summary>
		/// The name is cached after the first successful lookup. If the prototype has no produced
		/// resources, or the string has no colon, the result is null and the lookup runs again on
		/// the next call. Only the part before the first colon forms the string key; for example,
		/// "wood:2" looks up "resource_wood".
		/// </summary>
		public override string getName() {
			if (mName == null) {
				string producedResources = TransientSingleton<TerrainManager>.CurrentInstance.getDetailPrototype (mSaveState.LayerIndex).ProducedResources;
				if (producedResources != null && producedResources.Contains (":")) {
					mName = StringList.get ("resource_" + producedResources.Split (':') [0]);
				}
			}
			return mName;
		}

		public override bool isDestroyed() {
			return false;
		}

		class SaveState {
			public int LayerIndex;
			public Vector3 Position;
			public Vector2i ChunkIndex, CellIndex;
		}
	}
}
