/*
 * Moves a flying being toward a target point along Hermite splines and runs its AI once it is
 * within the target distance. update checks for arrival and otherwise advances along the current
 * spline, building a new one from the current position and heading whenever none is active. tick
 * refreshes the looping animation from the vertical heading and rolls an idle sound every
 * SoundPeriod seconds. The spline progress fields are kept outside FlyingSaveState, while the
 * target, AI rule and sound timer are in it.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateFlying	: BeingState {
		private FlyingSaveState mFlyingSaveState = new FlyingSaveState();

		/// <summary>
		/// Starts at Count, so the first playAnimation call with any other animation plays it.
		/// </summary>
		private AnimationType mLastAnimation = AnimationType.Count;
		
		/// <summary>
		/// The current spline, its parameter mT running from 0 to 1, and mTDelta, the parameter
		/// advance per second.
		/// </summary>
		private HermiteSpline mNextSpline;
		private float mT;
		private float mTDelta;
		
		public const float SoundPeriod = 10.0f;
		
		/// <summary>
		/// The minimum spline length; a target closer than this makes calculateSpline fail.
		/// </summary>
		public const float TargetDistance = 0.1f;
		public const float RecalculatePathDistance = 10.0f;
		public const float SqrRecalculatePathDistance = RecalculatePathDistance * RecalculatePathDistance;

		public BeingStateFlying() {
			mSaveState.DerivedState = mFlyingSaveState;
		}

		public static BeingStateFlying create(Vector3 position, float targetDistance, AiRule aiRule, PhysicalEntity parameter) {
			BeingStateFlying stateFlying = new BeingStateFlying();
			stateFlying.initState(position, targetDistance, aiRule, parameter);
			return stateFlying;
		}

		private void initState(Vector3 position, float targetDistance, AiRule aiRule, PhysicalEntity parameter) {
			mFlyingSaveState.TargetPosition = position;
			mFlyingSaveState.TargetDistance = targetDistance;
			mFlyingSaveState.Parameter = new EntityRef<PhysicalEntity>(parameter);
			if (aiRule != null) {
				mFlyingSaveState.AiRule = new AiRuleRef(aiRule);
			}
		}
		
		public override void onInit() {
			updateAnimation();

		}
		
		public override void update(float timeStep) {
			float targetDistance = mFlyingSaveState.TargetDistance;
			// Arrival uses the per-instance TargetDistance passed to create, compared squared to
			// avoid a square root.
			if ((mFlyingSaveState.TargetPosition - mBeing.getPosition()).sqrMagnitude < targetDistance * targetDistance) {
				onTargetReached();
			} else {
				moveAlongPath(timeStep);
			}
		}
		
		public override void tick(float timeStep) {
			updateAnimation();
			updateSound(timeStep);
		}
		
		private void updateAnimation() {
			// A rising heading plays Moving; a level or descending heading plays Idle.
			if (mBeing.getDirection().y > 0.0f) {
				playAnimation(AnimationType.Moving);
			} else {
				playAnimation(AnimationType.Idle);
			}
		}
		
		private void updateSound(float timeStep) {
			mFlyingSaveState.SoundTimer -= timeStep;
			if (mFlyingSaveState.SoundTimer < 0.0f) {
				SfxDefinitionEntityIdle idleSound = AudioList<AudioListGameEntities>.Instance.getIdleSound(mBeing.getEntityType());
				// Each period the entity type's idle sound plays with its PlayChance. The timer
				// resets whether or not the sound played.
				if (idleSound != null && Singleton<RandomGenerator>.Instance.randomBool(idleSound.PlayChance)) {
					Singleton<SfxPlayer>.Instance.play3D(idleSound, mBeing.getPosition(), AudioFlags.None);
				}
				mFlyingSaveState.SoundTimer = SoundPeriod;
			}
		}

		private void playAnimation(AnimationType animationType) {
			if (mLastAnimation != animationType) {
				mBeing.playAnimation(animationType, WrapMode.Loop);
				mLastAnimation = animationType;
			}
		}

		public override string getDescription() {
			string result = string.Empty;
			result += "TargetPosition: " + mFlyingSaveState.TargetPosition + "\n";
			AiRule aiRule = mFlyingSaveState.AiRule.getValue(mBeing);
			if (aiRule != null) {
				result += "AIRule: " + aiRule.GetType().Name + "\n";
			}
			return result;
		}
		
		private void moveAlongPath(float timeStep) {
			if (mNextSpline == null) {
				// A failed spline build means the target is under 0.1 units away, and the being
				// goes idle without running its AI.
				if (!calculateSpline()) {
					mBeing.setIdle();
					return;
				}
			} 
			
			if (mNextSpline != null) {
				mBeing.setTransform(mNextSpline.calculatePosition(mT), mNextSpline.calculateTangent(mT).normalized);

				// mT can overshoot 1; calculateSpline carries the excess into the next spline.
				mT += mTDelta * timeStep;
				if (mT > 1.0f) {			// We arrived to end of spline
					mNextSpline = null;
				}
			}
			
			float targetDistance = mFlyingSaveState.TargetDistance;
			// Arrival is checked again after moving, so reaching the target this frame runs the AI
			// at once.
			if ((mFlyingSaveState.TargetPosition - mBeing.getPosition()).sqrMagnitude < targetDistance * targetDistance) {
				onTargetReached();
			}
		}
		
		private bool calculateSpline() {
			Vector3 a = mBeing.getPosition();
			Vector3 b = mFlyingSaveState.TargetPosition;
			float distance = (b - a).magnitude;
			if (distance < TargetDistance) {
				return false;
			}
			// The start tangent is the current heading scaled by distance and the end tangent is
			// the straight line to the target, so the curve leaves smoothly along the current
			// facing.
			mNextSpline = new HermiteSpline(a, b, mBeing.getDirection() * distance, b - a);
			// If the last spline ended at an mT of 1.3, the next one starts at 0.3; from the
			// initial 0 it stays at 0.
			mT = Mathf.Clamp01(mT - 1.0f);	// Leave remaining time to next spline (if any)
			// Speed divided by length makes a traversal take about distance divided by speed. For
			// 20 units at speed 4, mTDelta is 0.2, which is about 5 seconds.
			mTDelta = mBeing.getMoveSpeed() / distance;
			return true;
        }
        
        public override Vector3 getTargetPosition() {
        	return base.getTargetPosition();
        }
			
		private void onTargetReached() {
			mBeing.runAi();
		}
		
		public override HermiteSpline getSpline() {
			return mNextSpline;
		}
		
		private class FlyingSaveState {
			public EntityRef<PhysicalEntity>	Parameter;
			public Vector3					TargetPosition;
			public float					TargetDistance;
			public AiRuleRef				AiRule = AiRuleRef.Invalid;
			public float					SoundTimer = SoundPeriod;
	    }
	}
}
