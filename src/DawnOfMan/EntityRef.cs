/*
 * Refers to an entity by numeric id while caching the entity object, so a reference can be saved
 * as a plain id and resolved through the current EntityManager on first access. An id of 0 stands
 * for no entity. A failed lookup, or a cached entity that has been destroyed, drops the reference
 * to null and 0.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct EntityRef<T> : StringSerializable where T : Entity
	{
		private T mEntity;
		private int mId;

		public EntityRef(Entity entity)
		{
			mEntity = (T)entity;
			if (entity != null) {
				mId = entity.getId();
			} else {
				mId = 0;
			}
		}

		public EntityRef(int id)
		{
			mId = id;
			mEntity = null;
		}

		public T Value 
		{
			get 
			{
				if (mEntity == null) {
					if (mId > 0) {
						// The cast to T throws if the found entity has another type.
						mEntity = (T)TransientSingleton<EntityManager>.CurrentInstance.findById(mId);
						if (mEntity == null) {
							mId = 0;
						}
					}
				} else {
					checkValid();
				}

				return mEntity;
			}
			
			set
			{
				mEntity = value;
				if (value != null) {
					mId = mEntity.getId();
				} else {
					mId = 0;
				}
			}
		}

		#region StringSerializable implementation
		
		public string toString()
		{
			if (mEntity != null) {
				checkValid();
			}

			// checkValid runs first, so a destroyed entity is written as 0 rather than its stale
			// id.
			return "" + mId;
		}
		
		public void fromString(string str)
		{
			if (!Int32.TryParse(str, out mId)) {
				throw new Exception("String '" + str + "' is not a valid int, trying to deserialize entity of type: " + typeof(T).Name);
			}
			mEntity = null;
		}

		#endregion StringSerializable implementation

		private void checkValid()
		{
			if (mEntity.isDestroyed()) {
				mEntity = null;
				mId = 0;
			}
		}

		public override string ToString()
		{
			if (mEntity != null && !mEntity.isDestroyed()) {
				return mEntity.getName() + ":" + mId;
			}

			return "null:" + mId;
		}
	}
}
