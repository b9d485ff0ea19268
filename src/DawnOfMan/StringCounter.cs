/*
 * Keeps a display string for an IntCounter and rebuilds it only when the real-time check passes
 * and the count has changed, padding one-digit values with a leading space when asked.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class StringCounter {
		private float mTime;
		private int mCount;
		private string mStringCount;
		private IntCounter mIntCounter;
		private bool mAddSpaceInSingleDigits;
		private const float Period = 1.392f;

		public StringCounter(IntCounter intCounter, bool addSpaceInSingleDigits = true) {
			mIntCounter = intCounter;
			mAddSpaceInSingleDigits = addSpaceInSingleDigits;
			if (addSpaceInSingleDigits) {
				mStringCount = " 0";
			} else {
				mStringCount = "0";
			}
		}

		public string getCountString() {
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if (realtimeSinceStartup > mTime + Period) {
				int count = mIntCounter.getCount();
				if (count != mCount) {
					mCount = count;
					mStringCount = mCount.ToString();
					// Padding example: count 7 becomes " 7" while 12 stays "12", so one- and
					// two-digit values have the same width.
					if (mAddSpaceInSingleDigits && mStringCount.Length == 1) {
						mStringCount = " " + mStringCount;
					}
				}
			}
			return mStringCount;
		}

		public int getCount() {
			return mIntCounter.getCount();
		}
	}
}
