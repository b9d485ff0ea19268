/*
 * Sinks a dead being's renderer one unit per unit of elapsed time, starting from where it stood at
 * onInit. The entity is destroyed once more than Time (3) has passed. The elapsed time is saved,
 * but the start position is recaptured on each onInit.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateDecaying : BeingState {
		private Vector3 mDeathPosition;

		private const float Time = 3;

		private DecayingSaveState mDecayingSaveState = new DecayingSaveState();

		public BeingStateDecaying() {
			mSaveState.DerivedState = mDecayingSaveState;
		}

		public static BeingStateDecaying create() {
			return new BeingStateDecaying ();
		}

		public override void onInit() {
			mBeing.playLastFrame( AnimationType.Dying );
			mDeathPosition = mBeing.getPosition();
		}

		public override void update( float timeStep ) {
			mDecayingSaveState.Time += timeStep;

			Vector3 sunkPosition = mDeathPosition;
			sunkPosition.y -= mDecayingSaveState.Time;
			mBeing.setRendererPosition( sunkPosition );

			if ( mDecayingSaveState.Time > Time ) {
				EntityManager.CurrentInstance.destroyPhysicalEntity( mBeing );
			}
		}

		public override bool requiresAlive() {
			return false;
		}

		private class DecayingSaveState {
			public float Time;
		}
	}
}
