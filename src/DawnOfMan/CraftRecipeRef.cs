/*
 * Refers to a craft recipe by its owning structure and its numeric recipe id, caching the recipe
 * object once it is resolved. It serializes as "structureId:recipeId" or "none". After fromString
 * the recipe object is cleared and looked up again through the structure on the next Value read.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
	public struct CraftRecipeRef : StringSerializable 
	{
		private EntityRef<Structure> mStructure;
		private CraftRecipe mCraftRecipe;
		/// <summary>
		/// Recipe id; 0 means no recipe, and Value then returns null without a lookup.
		/// </summary>
		private int mId;

		public CraftRecipeRef(Structure structure, CraftRecipe craftRecipe)
		{
			mStructure = new EntityRef<Structure>(structure);
			mId = craftRecipe.getId();
			mCraftRecipe = craftRecipe;
		}
		
		public CraftRecipe Value
		{
			get
			{
				if (mCraftRecipe == null && mId > 0) {
					// Because this is a struct, the resolved recipe is cached only in the copy
					// whose getter ran. A failed lookup zeroes mId, so later reads skip the
					// search.
					mCraftRecipe = mStructure.Value.findCraftRecipe(mId);
					if (mCraftRecipe == null) {
						mId = 0;
					}
				}

				return mCraftRecipe;
			}
		}

		#region StringSerializable

		public string toString()
		{
			if (mStructure.Value != null) {
				return "" + mStructure.Value.getId() + ":" + mId;
			} else {
				return "none";
			}
		}

		public void fromString(string str)
		{
			if (str != "none") {
				// Expects the "structureId:recipeId" form that toString writes; a string without
				// ':' has no parts[1], and indexing it throws.
				string[] parts = str.Split(':');
				int structureId;
				if (!Int32.TryParse(parts[0], out structureId)) {
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize craft recipe (structure part)");
				}
				if (!Int32.TryParse(parts[1], out mId)) {
					throw new Exception("String '" + str + "' is not a valid int, trying to deserialize craft recipe (recipe part)");
				}
				mStructure = new EntityRef<Structure>(structureId);
				mCraftRecipe = null;
			} else {
				mStructure = new EntityRef<Structure>(null);
				mCraftRecipe = null;
				mId = 0;
			}
		}

		#endregion StringSerializable

		public int getId()
		{
			return mId;
		}
	}
}
