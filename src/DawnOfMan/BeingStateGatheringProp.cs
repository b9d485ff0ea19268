/*
 * Mines a minable at one unit per 30-second cycle, storing each resource on the human and
 * reporting it. It stops when the minable is empty or the human's resource slots are full. The
 * selection is cleared once the minable is no longer active.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateGatheringProp : BeingState {
		private GatheringPropSaveState mGatheringPropSaveState = new GatheringPropSaveState();

		public BeingStateGatheringProp() {
			mSaveState.DerivedState = mGatheringPropSaveState;
		}

		public static BeingStateGatheringProp create(MinableRef minableRef, ResourceType resourceType) {
			BeingStateGatheringProp stateGathering = new BeingStateGatheringProp();
			stateGathering.initState(minableRef, resourceType);
			return stateGathering;
		}

		private void initState(MinableRef minableRef, ResourceType resourceType) {
			mGatheringPropSaveState.TimeLeft = 30.0f;
			mGatheringPropSaveState.MinableRef = minableRef;
			mGatheringPropSaveState.ResourceType = new EntityTypeRef<ResourceType>(resourceType);
		}
		
		public override void onInit() {
			Human human = (Human)mBeing;
			human.playAnimation(AnimationType.Gathering, WrapMode.Loop);
			// The held prop is whatever mining tool findToolType returns.
			human.setActiveProp(mBeing.findToolType(ResourceAttribute.Mining), null, null);
		}

		public override void tick(float timeStep) {
			Human human = (Human)mBeing;
			mGatheringPropSaveState.TimeLeft -= timeStep;
			if (mGatheringPropSaveState.TimeLeft <= 0.0f) {
				Minable minable = mGatheringPropSaveState.MinableRef.getMinable();
				// A minable already at zero yields nothing, but the timer still resets and the
				// check below sends the human idle.
				if (minable.getAmount() > 0) {
					Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(mGatheringPropSaveState.ResourceType.Value, mBeing.getPosition());
					TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(resource.getResourceType(), resource.getPosition());
					human.storeItem(resource, SlotType.Count);
					// An amount of 2 gives two resources over 60 seconds, and then the state ends.
					minable.decreaseAmount(1);
					if (!minable.isActive()) {
						// Deselecting keeps the selection from pointing at a minable that is no
						// longer active.
						TransientSingleton<Selection>.CurrentInstance.deselect(mGatheringPropSaveState.MinableRef);
					}
				}
				mGatheringPropSaveState.TimeLeft = 30.0f;
				
				if (minable.getAmount() <= 0 || !human.anySpaceLeft(SlotType.Resource)) {
					human.setIdle();
				}
			}
		}
		
		public override string getTargetDescription() {
			return mGatheringPropSaveState.ResourceType.Value.getName();
		}

		private class GatheringPropSaveState {
			public MinableRef 		MinableRef;
			public float				TimeLeft;
			public EntityTypeRef<ResourceType> 	ResourceType;
		}
	}
}
