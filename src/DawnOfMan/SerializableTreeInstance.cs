/*
 * Converts a terrain TreeInstance, tagged with its chunk and index, into a flat state saved in
 * condensed form, and rebuilds it with createInstance. Width and height scale share one Vector2,
 * with x as width and y as height.
 */
using MeldeMex;
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace DawnOfMan
{
	public class SerializableTreeInstance : SelfSerializable
	{
		private class State
		{
			public int PrototypeIndex;
			public Vector2 Scale;
			public Vector3 Position;
			public Color32 Color;
			public float Rotation;

			public Vector2i ChunkIndex;

			public int Index;
		}

		public SerializableTreeInstance()
		{
		}

		public SerializableTreeInstance(TreeInstance treeInstance, Vector2i chunkIndex, int index)
        {
			mState.PrototypeIndex = treeInstance.prototypeIndex;
			mState.Scale.y = treeInstance.heightScale;
			mState.Scale.x = treeInstance.widthScale;
			mState.Color = treeInstance.color;
			mState.Position = treeInstance.position;
			mState.Rotation = treeInstance.rotation;
			mState.Index = index;
			mState.ChunkIndex = chunkIndex;
		}

		public TreeInstance createInstance()
        {
			TreeInstance instance = new TreeInstance
			{
				prototypeIndex = mState.PrototypeIndex,
				heightScale = mState.Scale.y,
				widthScale = mState.Scale.x,
				color = mState.Color,
				rotation = mState.Rotation,
				position = mState.Position
			};

			return instance;
        }

		public int getIndex()
        {
			return mState.Index;
        }

		public Vector2i getChunkIndex()
        {
			return mState.ChunkIndex;
        }

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serializeCondensed(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserializeCondensed(mState, deserializerState);
		}

		/// <summary>
		/// Compares each field exactly, colour channel by channel; floats use ==, so any rounding
		/// difference counts as unequal.
		/// </summary>
		public static bool equals(TreeInstance a, TreeInstance b)
		{
			return 
				a.prototypeIndex == b.prototypeIndex &&
				a.position == b.position &&
				a.rotation == b.rotation && 
				a.color.r == b.color.r && 
				a.color.g == b.color.g && 
				a.color.b == b.color.b && 
				a.color.a == b.color.a && 
				a.widthScale == b.widthScale && 
				a.heightScale == b.heightScale;
		}

		State mState = new State();
    }
}
