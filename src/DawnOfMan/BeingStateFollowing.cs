/*
 * Keeps a human in formation behind a moving target while it is attached to a transport. Each
 * update works out a slot from the human's attachment index, steps toward it at move speed and
 * copies the target's nearest node. The human detaches everything and goes idle if the target or
 * transport is gone, the target is inactive or has nothing attached, or the human needs drink,
 * food or shelter.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateFollowing : BeingState {
		private Vector3 mTargetPosition;
		private FollowingSaveState mFollowingSaveState = new FollowingSaveState();
		
		public BeingStateFollowing() {
			mSaveState.DerivedState = mFollowingSaveState;
		}

		public static BeingStateFollowing create(PhysicalEntity target) {
			BeingStateFollowing stateFollowing = new BeingStateFollowing();
			stateFollowing.initState(target);
			return stateFollowing;
		}

		public void initState(PhysicalEntity target) {
			mFollowingSaveState.Target = new EntityRef<PhysicalEntity>(target);
		}
		
		public override void onInit() {
			// The animation comes from the attached transport's type, so a transport must be
			// attached when the state starts.
			mBeing.playAnimation(mBeing.getAttached<Transport>().getTransportType().getAnimation(), WrapMode.Loop);
			mBeing.setActiveProp(null, null, null);
		}

		public override void update(float timeStep) {
			PhysicalEntity target = mFollowingSaveState.Target.Value;
			Transport transport = mBeing.getAttached<Transport>();
			Human human = (Human)mBeing;
			if (target != null && transport != null && target.isActive() && !human.hasToDrink() && !human.hasToEat() && !human.hasToShelter()&& target.getAttachedEntity() != null) {
				int i = transport.getAttachmentIndex(mBeing);
				int attachmentCount = transport.getAttachmentCount();
				// Even indices go right and odd ones go left, and the offset grows every two
				// indices through integer division: index 1 gives -1, index 3 gives -2 and index 4
				// gives 2. The distance back equals the size of the sideways offset.
				float x = (i % 2 == 0) ? 1.0f : -1.0f;
				x *= 1 + (i - 1) / 2;
				float distanceCompensation = Mathf.Abs(x);
				// With two attachments, or the fourth of four, the slot is centred 2 units
				// straight behind the target.
				if (attachmentCount == 2 || (attachmentCount == 4 && i == 3)) {
					x = 0.0f;
					distanceCompensation = 2.0f;
				}
				mTargetPosition = target.getPosition() + x * target.getRight() - target.getDirection() * distanceCompensation;
				Vector3 toTarget = mTargetPosition - mBeing.getPosition();
				float distance = toTarget.magnitude;
				// Within 0.1 units the human snaps to the slot and takes the target's heading.
				if (distance < 0.1f) {
					mBeing.setPosition(mTargetPosition);
					mBeing.setDirection(target.getDirection());
				} else {
					Vector3 direction = toTarget.normalized;
					// The step is capped at the remaining distance, so the human never overshoots
					// the slot.
					float numMillimeters = Mathf.Min(mBeing.getMoveSpeed() * timeStep, distance);
					mBeing.setTransform(mBeing.getPosition() + direction * numMillimeters, direction);
				}
				mBeing.setNearestActiveNode(target.getNearestActiveNode());
			} else {
				mBeing.detachAll();
				mBeing.setIdle();
			}
		}

		public override PhysicalEntity getTargetEntity() {
			return mFollowingSaveState.Target.Value;
		}
		
		private class FollowingSaveState {
			public EntityRef<PhysicalEntity>	Target;
		}
	}
}
