/*
 * Refers to a slot by its owning physical entity and its slot index, saved as "entityId:index" or
 * "none". After fromString the slot object is fetched again from the entity by index, as long as
 * the entity still resolves.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct SlotRef : StringSerializable
	{
		private EntityRef<PhysicalEntity> mEntity;
		private Slot mSlot;
		/// <summary>
		/// Slot index; -1 means no slot.
		/// </summary>
		private int mIndex;

		public SlotRef(Slot slot)
		{
			if (slot != null) {
				mEntity = new EntityRef<PhysicalEntity>(slot.getParent());
				mIndex = slot.getIndex();
				// Stores the slot that the parent returns for this index, not the passed slot
				// itself.
				mSlot = slot.getParent().getSlot(mIndex);
			} else {
				mEntity = new EntityRef<PhysicalEntity>(null);
				mSlot = null;
				mIndex = -1;
			}
		}

		public Slot Value
		{
			get
			{
				// Returns null while the entity does not resolve; a cached slot is returned
				// without checking the entity again.
				if (mSlot == null && mIndex >= 0 && mEntity.Value != null) {
					mSlot = mEntity.Value.getSlot(mIndex);
				}

				return mSlot;
			}
		}
		
		#region StringSerializable implementation
		
		public string toString()
		{
			// Writes "none" once the entity no longer resolves, even if an index is set.
			if (mEntity.Value != null) {
				return "" + mEntity.Value.getId() + ":" + mIndex;
			} else {
				return "none";
			}
		}
		
		public void fromString(string str)
		{
			if (str != "none") {
				string[] parts = str.Split(':');
				int entityId;
				if (!Int32.TryParse(parts[0], out entityId)) {
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize slot (entity part)");
				}
				if (!Int32.TryParse(parts[1], out mIndex)) {
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize slote (slot part)");
				}

				mEntity = new EntityRef<PhysicalEntity>(entityId);
				mSlot = null;
			} else {
				mEntity = new EntityRef<PhysicalEntity>(null);
				mSlot = null;
				mIndex = -1;
			}
		}
		
		#endregion StringSerializable implementation
	}
}
