/*
 * Runs a human's mud extraction at a bank. After a countdown it creates one mud resource, stores
 * it on the human, reports it and drains the bank, and it repeats until the bank or the human's
 * resource slots run out. The countdown and the bank reference live in a nested save state
 * attached to the base save state.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateExtractingMud : BeingState {
		private ResourceType mMudResourceType;
		private ExtractingSaveState mCollectingSaveState = new ExtractingSaveState();

		public BeingStateExtractingMud() {
			mSaveState.DerivedState = mCollectingSaveState;
		}

		public static BeingStateExtractingMud create(BankRef bankRef) {
			BeingStateExtractingMud stateCollecting = new BeingStateExtractingMud();
			stateCollecting.initState(bankRef);
			return stateCollecting;
		}

		public void initState(BankRef bankRef) {
			mCollectingSaveState.BankRef = bankRef;
			// The first mud arrives after 30 seconds; later ones wait for the 50-second reset in
			// tick.
			mCollectingSaveState.TimeLeft = 30.0f;
		}

		public override void onInit() {
			mBeing.playAnimation(AnimationType.ExtractingMud, WrapMode.Loop);
			mMudResourceType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<ResourceType>("mud");
		}

		public override void tick(float timeStep) {
			Human human = (Human)mBeing;
			mCollectingSaveState.TimeLeft -= timeStep;
			
			if (mCollectingSaveState.TimeLeft <= 0.0f) {
				Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(mMudResourceType, mBeing.getPosition());
				TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(mMudResourceType, mBeing.getPosition());
				human.storeItem(resource, SlotType.Count);
				mCollectingSaveState.TimeLeft = 50.0f;
				
				Bank bank = mCollectingSaveState.BankRef.getBank();
				// Each extraction removes 0.332 from the bank. A bank holding 1.0 goes to 0.668,
				// then 0.336, then 0.004, so the third extraction leaves less than 0.332 and the
				// check below ends the state.
				bank.decreaseMudAMount(0.332f);
				TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mCollectingSaveState.BankRef);

				if (bank.getMudAmount() < 0.332f || !human.anySpaceLeft(SlotType.Resource)) {
					human.setIdle();
				}
			}
		}
		
		public override string getTargetDescription() {
			return mMudResourceType.getName();
		}

		private class ExtractingSaveState {
			public float	TimeLeft;						// Time left until the next resource is extracted
			public BankRef	BankRef;						// Reference to the bank
		}
	}
}
