/*
 * Wraps one raw byte layer with its chunk index and its index within that chunk, so the serializer
 * can write and read them as a single nested state object. getData reads through Data, which only
 * the byte constructor or deserialize sets.
 */
using MeldeMex;
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace DawnOfMan
{
	public class SerializableLayer : SelfSerializable
	{
		private class SaveState
		{
			public Vector2i ChunkIndex;
			public int Index;
			public SerializableData Data;
		}

		public SerializableLayer()
		{
		}

		public SerializableLayer(byte[] data, Vector2i chunkIndex, int index)
        {
			mState.Data = new SerializableData(data);
			mState.ChunkIndex = chunkIndex;
			mState.Index = index;
        }

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		public Vector2i getChunkIndex()
        {
			return mState.ChunkIndex;
        }

		public int getIndex()
        {
			return mState.Index;
        }

		public byte[] getData()
        {
			return mState.Data.getData();
        }

		private SaveState mState = new SaveState();
	}
}
