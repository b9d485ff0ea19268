using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	public class LoadingStages
	{
		private List<BoolCallback> mStages = new List<BoolCallback>();
		private PerformanceTimer mTimer;
		private int mCurrent;
		// --------------------------------------------------

		public LoadingStages()
		{
			
		}

		public void add(BoolCallback stage)
		{
			mStages.Add(stage);
		}

		// Updates the loading a little, calling the next
		// step in the loading.
		public void updateLoad()
		{
			if(mTimer == null)
			{
				mTimer = new PerformanceTimer();
				mTimer.start();
			}

			// Each stage returns true when done. Stages that return false are called again on the
			// next update, and calling this after everything is loaded throws.
			bool loaded = mStages[mCurrent]();

			if(loaded)
			{
				// The timer is restarted between stages, so each log line shows the time for one
				// stage only.
				mTimer.log("Stage: " + mStages[mCurrent].Method.Name);

				mCurrent++;
				if(!isLoaded())
					mTimer.start();
			}
		}

		// Returns if all these stages are loaded
		public bool isLoaded()
		{
			return mCurrent >= mStages.Count;
		}

		public float getProgress()
		{
			// With no stages the progress reads 0, even though isLoaded is already true.
			if(mStages.Count == 0)
				return 0;

			return (float)mCurrent / (float)mStages.Count;
		}
	}
}
