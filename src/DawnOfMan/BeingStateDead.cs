/*
 * Holds a dead being until it starts decaying. onFirstInit reports the death with its type and
 * attacker, then snaps the body to the floor. Each tick adds to a saved timer that eventually
 * switches to the decaying state: after more than 15 units if the body has no extractable
 * resources, otherwise after more than DecayTime (360). resetTime zeroes the timer, pushing decay
 * back.
 */
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateDead : BeingState {
		private DeadSaveState mDeadSaveState = new DeadSaveState();

		private const float DecayTime = 360;
		public BeingStateDead() {
			mSaveState.DerivedState = mDeadSaveState;
		}

		public static BeingStateDead create( DeathType deathType, Being attacker ) {
			BeingStateDead state = new BeingStateDead ();
			state.initState( deathType, attacker );
			return state;
		}

		public void initState( DeathType deathType, Being attacker ) {
			mDeadSaveState.DeathType = deathType;
			mDeadSaveState.Attacker = new EntityRef<Being>( attacker );
		}
		
		public override void tick( float timeStep ) {
			mDeadSaveState.Time += timeStep;
			if ( shouldDecay() ) {
				mBeing.setState( BeingStateDecaying.create() );
			}
		}

		private bool shouldDecay() {
			// If the corpse contains no resources, it can decay shortly after death
			if ( mBeing.getExtractableResources() == null && mDeadSaveState.Time > 15 ) {
				return true;
			}
			
			if ( mDeadSaveState.Time > DecayTime ) {
				return true;
			}

			return false;
		}

		public override void onFirstInit() {
			base.onFirstInit();
			mBeing.onDeath( mDeadSaveState.DeathType, mDeadSaveState.Attacker.Value );
			mBeing.snapToFloor();
		}

		public override void onInit() {
			mBeing.playLastFrame( AnimationType.Dying );
		}

		public void resetTime() {
			mDeadSaveState.Time = 0;
		}

		/// <summary>
		/// Keeps this state valid for a being that is no longer alive.
		/// </summary>
		public override bool requiresAlive() {
			return false;
		}

		public override bool shouldReactToAttack(PhysicalEntity attacker) {
			return false;
		}

		private class DeadSaveState {
			public DeathType DeathType;
			public EntityRef<Being> Attacker;
			public float Time;
		}
	}
}
