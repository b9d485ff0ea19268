/*
 * Keeps an ordered, growable list of entities stored as EntityRef values, so each element can be
 * saved as an id and resolved back to its entity on access. add grows the backing array and
 * removeAt shifts later elements down. serialize writes only the used prefix, whose length is
 * mCount, and deserialize reads it back.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class EntityList<T> : SelfSerializable where T : Entity
	{
		private EntityRef<T>[] mEntities;
		/// <summary>
		/// Number of used slots; slots at and beyond it are not part of the list.
		/// </summary>
		private int mCount;
		private const int MinElements = 2;

		public EntityList()
		{
		}

		public EntityList(EntityList<T> list)
		{
			if (list.mEntities != null) {
				mEntities = new EntityRef<T>[list.mEntities.Length];
				Array.Copy(list.mEntities, mEntities, mEntities.Length);
			}
			mCount = list.mCount;
		}

		public void add(Entity entity)
		{
			if (mEntities == null || mEntities.Length == 0) {
				// The array starts at 2 slots and doubles when full: the third add resizes 2 to 4,
				// and the fifth resizes 4 to 8.
				mEntities = new EntityRef<T>[MinElements];
			} else if (mEntities.Length <= mCount) {
				Array.Resize(ref mEntities, mEntities.Length * 2);
			}

			// The EntityRef constructor casts to T, so an entity that is not a T throws
			// InvalidCastException here.
			mEntities[mCount] = new EntityRef<T>(entity);
			mCount++;
		}

		public T this[int i]
		{
			get
			{
				return mEntities[i].Value;
			}
			set
			{
				mEntities[i] = new EntityRef<T>(value);
			}
		}

		public bool contains(T entity)
		{
			for (int i = 0; i < mCount; ++i) {
				if (entity == mEntities[i].Value) {
					return true;
				}
			}

			return false;
		}
		
		public void removeAt(int index)
		{
			// Shifts later elements left: removing index 0 from [a, b, c] gives [b, c] with Count
			// 2, and the freed last slot is reset to a default ref.
			for (int i = index; i < mCount - 1; ++i) {
				mEntities[i] = mEntities[i + 1];
			}
			mCount--;
			mEntities[mCount] = default(EntityRef<T>);
		}

		public void clear()
		{
			// Only resets the count; later adds overwrite the old slots.
			mCount = 0;
		}

		public int Count
		{
			get
			{
				return mCount;
			}
		}

		#region SelfSerializable implementation

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			mEntities = BaseTypeUtil.deserializeBaseTypeCollection(deserializerState.getNode(), typeof (EntityRef<T>[])) as EntityRef<T>[];
			// Count equals the loaded array length, so the array starts full and the next add
			// resizes it.
			mCount = mEntities.Length;
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			EntityRef<T>[] entityRefs = null;
			// An empty list writes no property at all.
			if (mEntities != null && mCount > 0) {
				entityRefs = new EntityRef<T>[mCount];
				Array.Copy(mEntities, entityRefs, mCount);
				serializer.serializeBaseTypeArray(serializerState.getPropertyName(), entityRefs, indentation: serializerState.getIndentation());
			}
		}

		#endregion SelfSerializable implementation

		public override String ToString()
		{
			string str = string.Empty;
			for (int i = 0; i < mCount; ++i) {
				str += mEntities[i].Value.getName() + " ";
			}

			return str;
		}
	}
}
