/*
 * Points at a minable by its index in the current TerrainManager's list, and that index is the
 * only state saved. Position and name are looked up again on each call, so they follow the
 * minable's current model and resource. Two references match only when both are MinableRefs with
 * the same index.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Reference to a minable by its index in the terrain's minable list, saved with the game.
	/// </summary>
	public class MinableRef : TerrainRef
	{
		private class SaveState
		{
			public int MinableIndex;
		}

		private SaveState mSaveState = new SaveState();

		public MinableRef()
		{
		}

		public MinableRef(int minableIndex)
		{
			mSaveState.MinableIndex = minableIndex;
		}

		public Minable getMinable()
		{
			// The index is resolved on every call rather than held as an object, so the reference
			// survives a reload.
			return TransientSingleton<TerrainManager>.CurrentInstance.getMinable(mSaveState.MinableIndex);
		}

		public override void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public override bool isEquivalent(TerrainRef terrainRef)
		{
			// A null or any other TerrainRef kind fails this cast and gives false.
			MinableRef other = terrainRef as MinableRef;
			if (other != null)
			{
				return other.mSaveState.MinableIndex == mSaveState.MinableIndex;
			}
			return false;
		}

		public override Vector3 getPosition()
		{
			return getMinable().getPosition();
		}

		public override string getName()
		{
			return getMinable().getResourceType().getName();
		}

		public override bool isDestroyed()
		{
			return false;
		}
	}
}
