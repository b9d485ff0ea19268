/*
 * Refers to an entity type by its string id, resolving the type through the current
 * EntityTypeManager on the first Value read and caching it. A null id means no type. toString and
 * fromString round-trip the id, and an empty string is read back as null.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct EntityTypeRef<T> : StringSerializable where T : EntityType
	{
		public class State
		{
			public string EntityType;
		}

		private T mEntityType;
		private string mId;

		public EntityTypeRef(string id)
		{
			mId = id;
			mEntityType = null;
		}

		public EntityTypeRef(EntityType entityType)
		{
			mId = entityType.getId();
			mEntityType = (T)entityType;
		}

		#region StringSerializable
		
		public string toString()
		{
			return mId;
		}
		
		public void fromString(string str)
		{
			mId = null;
			if (str != null && str.Length > 0) {
				mId = str;
			}
			mEntityType = null;
		}
		
		#endregion StringSerializable

		public T Value 
		{
			get 
			{
				if (mEntityType == null && mId != null) {
					mEntityType = (T)TransientSingleton<EntityTypeManager>.CurrentInstance.findById(mId);
					if (mEntityType == null) {
						// Unlike the entity references, an unknown id is not cleared: each read
						// retries the lookup and throws again.
						throw new Exception("Could not find entity type: '" + mId + "'");
					}
				}
				return mEntityType;
			}
			
			set
			{
				mEntityType = value;
				if (mEntityType != null) {
					mId = mEntityType.getId();
				} else {
					mId = null;
				}
			}
		}

		public string getId()
		{
			return mId;
		}

		public override string ToString()
		{
			if (mEntityType != null) {
				return mEntityType.getName() + ":" + mId;
			}
			
			return "null:" + mId;
		}
	}
}
