/*
 * Knocks a being a fixed distance along a direction, then hands it to idle with a stand-up
 * animation. onFirstInit records the start and landing points and detaches everything. update then
 * moves the being along that line over one second, easing out with a square root.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateFalling	: BeingState {
		private const float Displacement = 5.0f;
		private const float Time = 1.0f;
		private const float StandUpTime = 1.0f;

		private FallingSaveState mFallingSaveState = new FallingSaveState();

		public BeingStateFalling() {
			mSaveState.DerivedState = mFallingSaveState;
		}
		
		public static BeingStateFalling create(Vector3 direction) {
			BeingStateFalling stateFalling = new BeingStateFalling();
			stateFalling.initState(direction);
			return stateFalling;
		}

		public void initState(Vector3 direction) {
			mFallingSaveState.Direction = direction;
		}
		
		public override void onFirstInit() {
			mFallingSaveState.OriginalPosition = mBeing.getPosition();
			// The landing point is 5 units along Direction plus a random flat offset of up to 1,
			// snapped by floorPosition. update uses it only for the heading, and the distance is
			// always Displacement.
			mFallingSaveState.LandingPosition = GameUtil.floorPosition(mBeing.getPosition() + mFallingSaveState.Direction * Displacement + Singleton<RandomGenerator>.Instance.rangeFlatVector(1.0f));
			mBeing.detachAll();
		}
			
		public override void onInit() {
			if (mBeing.isActive()) {
				Human human = (Human)mBeing;
				human.playAnimation(AnimationType.Falling, WrapMode.Once);
				human.dropHeavyItemsAndTransport();
				human.setActiveProp(null, null, null);
			}
		}

		public override void update(float timeStep) {
			mFallingSaveState.Time += timeStep;
			float u = Mathf.Clamp01(mFallingSaveState.Time / Time);
			// The square root makes the motion fast at first and slow at the end. At 0.25 seconds
			// u is 0.5, so the being has moved 2.5 of the 5 units.
			u = Mathf.Sqrt(u);
			Vector3 direction = (mFallingSaveState.LandingPosition - mFallingSaveState.OriginalPosition).normalized;
			mBeing.setPosition(mFallingSaveState.OriginalPosition + direction * u * Displacement);
			// Once Time passes one second the being goes idle and plays StandingUp for
			// StandUpTime.
			if (mFallingSaveState.Time > Time) {
				mBeing.setIdle(AnimationType.StandingUp, StandUpTime);
			}
		}
		
		/// <summary>
		/// A falling being does not react to attacks.
		/// </summary>
		public override bool shouldReactToAttack(PhysicalEntity attacker) {
			return false;
		}

		private class FallingSaveState {
			public float		Time;
			public Vector3 	Direction;
			public Vector3	OriginalPosition;
			public Vector3	LandingPosition;
		}
	}
}
