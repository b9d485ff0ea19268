/*
 * Stores a tree prototype index together with a time of year, read back through two getters.
 */
using UnityEngine;

namespace DawnOfMan
{
    public class RestoreHarvestedTreeEvent
	{
		public RestoreHarvestedTreeEvent(int prototypeIndex, float timeOfYear)
		{
			mPrototypeIndex = prototypeIndex;
			mTimeOfYear = timeOfYear;
		}

		public float getTimeOfYear()
		{
			return mTimeOfYear;
		}

		public int getPrototypeIndex()
		{
			return mPrototypeIndex;
		}

		private int mPrototypeIndex;
		private float mTimeOfYear;
    }
}
