/*
 * Plays a looping victory animation for the length of the longest Victory variant, with a victory
 * sound at the start, then returns the being to idle. onInit clears the Victorious flag. The
 * remaining time is saved, so a loaded state resumes its countdown.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateCelebrating : BeingState {
		private CelebratingSaveState mCelebratingSaveState = new CelebratingSaveState ();

		public BeingStateCelebrating() {
			mSaveState.DerivedState = mCelebratingSaveState;
		}

		public static BeingStateCelebrating create() {
			return new BeingStateCelebrating ();
		}

		public override void onInit() {
			mBeing.clearStatusFlag (StatusFlags.Victorious);
			mBeing.playAnimation (AnimationType.Victory, UnityEngine.WrapMode.Loop);
		}

		public override void onFirstInit() {
			mCelebratingSaveState.TimeLeft = mBeing.getLongestVariant( AnimationType.Victory );
			Human human = ( mBeing as Human );
			SfxPlayer.Instance.play3D( human.getVictorySound(), human.getPosition() );
		}

		public override void update( float timeStep ) {
			// Counts down in update rather than tick and goes idle at zero or below.
			mCelebratingSaveState.TimeLeft -= timeStep;

			if ( mCelebratingSaveState.TimeLeft <= 0 ) {
				mBeing.setIdle( AnimationType.Count );
			}
		}

		private class CelebratingSaveState {
			public float TimeLeft;
		}
	}
}
