/*
 * Gathers from a terrain detail in one go. The human plays the gathering animation, and after 30
 * seconds of ticks the stored entity amounts are generated for the human. The detail is then
 * marked harvested through the season manager and the human goes idle.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateGatheringDetail : BeingState {
		private GatheringSaveState mGatheringSaveState = new GatheringSaveState();

		public BeingStateGatheringDetail() {
			mSaveState.DerivedState = mGatheringSaveState;
		}

		public static BeingStateGatheringDetail create(DetailRef detailRef, EntityAmounts resourceAmounts) {
			BeingStateGatheringDetail stateGathering = new BeingStateGatheringDetail();
			stateGathering.initState(detailRef, resourceAmounts);
			return stateGathering;
		}

		private void initState(DetailRef detailRef, EntityAmounts resourceAmounts) {
			mGatheringSaveState.TimeLeft = 30.0f;
			mGatheringSaveState.DetailRef = detailRef;
			mGatheringSaveState.ProducedEntities = resourceAmounts;
		}
		
		public override void onInit() {
			mBeing.playAnimation(AnimationType.Gathering, WrapMode.Loop);
		}

		public override void tick(float timeStep) {
			Human human = (Human)mBeing;
			mGatheringSaveState.TimeLeft -= timeStep;
			if (mGatheringSaveState.TimeLeft <= 0.0f) {
				TransientSingleton<EntityManager>.CurrentInstance.generateEntities(mGatheringSaveState.ProducedEntities, mBeing, GenerationFlags.None);
				TransientSingleton<SeasonManager>.CurrentInstance.harvestDetail(mGatheringSaveState.DetailRef);
				human.setIdle();
			}
		}
		
		public override string getTargetDescription() {
			// The description uses only the first entry, so ProducedEntities needs at least one
			// entry.
			return mGatheringSaveState.ProducedEntities.getEntry(0).getResourceType().getName();
		}

		private class GatheringSaveState {
			public EntityAmounts		ProducedEntities;
			public float				TimeLeft;
			public DetailRef			DetailRef;
		}
	}
}
