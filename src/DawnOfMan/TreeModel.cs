using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// One tree prototype of the terrain: the model it shows, the tree prototype parameters it came
	/// from, its stem volumes for ray tests, and the model indices that a tree of it turns into when
	/// harvested, diseased or replanted young (-1 when there is none).
	/// </summary>
	public class TreeModel
	{
		private int mIndex;
		private GameObject mModel;
		private TreeModelType mType;
		private BoundingVolume[] mBounds;
		private int mHarvestedIndex = -1;
		private int mDiseasedIndex = -1;
		private int mYoungIndex = -1;

		public TreeModel(int index, GameObject model, TreeModelType type, BoundingVolume[] bounds)
		{
			mIndex = index;
			mModel = model;
			mType = type;
			mBounds = bounds;
		}

		/// <summary>
		/// Index of the tree prototype parameters, shared by all models of one prototype.
		/// </summary>
		public int getIndex()
		{
			return mIndex;
		}

		public GameObject getModel()
		{
			return mModel;
		}

		public TreeModelType getType()
		{
			return mType;
		}

		/// <summary>
		/// Volumes in the model's local space.
		/// </summary>
		public BoundingVolume[] getBounds()
		{
			return mBounds;
		}

		public int getHarvestedIndex()
		{
			return mHarvestedIndex;
		}

		public void setHarvestedIndex(int index)
		{
			mHarvestedIndex = index;
		}

		public int getDiseasedIndex()
		{
			return mDiseasedIndex;
		}

		public void setDiseasedIndex(int index)
		{
			mDiseasedIndex = index;
		}

		public int getYoungIndex()
		{
			return mYoungIndex;
		}

		public void setYoungIndex(int index)
		{
			mYoungIndex = index;
		}
	}
}
