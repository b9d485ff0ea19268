/*
 * Runs a human fishing at a bank. A countdown, scaled by tool speed and the human's efficiency,
 * yields one raw fish per cycle, drains the bank's fish and uses the fishing tool. The human goes
 * idle when the bank runs low, the slots fill, a need to drink, eat, rest or shelter arises, the
 * tool check fires, or the temperature reaches its minimum.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateFishing : BeingState {
		private FishingSaveState mFishingSaveState = new FishingSaveState();

		public BeingStateFishing() {
			mSaveState.DerivedState = mFishingSaveState;
		}

		public static BeingStateFishing create(BankRef bankRef) {
			BeingStateFishing stateFishing = new BeingStateFishing();
			stateFishing.initState(bankRef);
			return stateFishing;
		}

		private void initState(BankRef bankRef) {
			mFishingSaveState.TimeLeft = 75.0f;
			mFishingSaveState.BankRef = bankRef;
		}
		
		public override void onInit() {
			Human human = (Human)mBeing;
			
			ResourceType toolType = mBeing.findToolType(ResourceAttribute.Fishing);
			// The fishing rod gets its own animation; any other fishing tool uses the harpoon
			// animation with its sound.
			if (toolType == TransientSingleton<EntityTypeConstants>.CurrentInstance.getFishingRodType()) {
				human.playAnimation(AnimationType.FishingRod, WrapMode.Loop);
			} else {
				human.playAnimation(AnimationType.FishingHarpoon, WrapMode.Loop, AudioList<AudioListGame>.Instance.FishingHarpoon);
			}

			human.setActiveProp(toolType, null, null);
		}
		
		public override void onFirstInit() {
			Human human = (Human)mBeing;
			// Tool speed is read once, in onFirstInit, and kept in the save state.
			mFishingSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Fishing);
		}

		public override void tick(float timeStep) {
			Human human = (Human)mBeing;

			// Better tools and efficiency make the countdown run faster. With a SpeedFactor of 1.5
			// and a ratio of 1.0, each 75-unit cycle takes 50 seconds.
			mFishingSaveState.TimeLeft -= timeStep * mFishingSaveState.SpeedFactor * human.getEfficiencyRatio();   
			
			bool searchNextAction = false;
			
			if (mFishingSaveState.TimeLeft <= 0.0f) {
				Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(TransientSingleton<EntityTypeConstants>.CurrentInstance.getRawFishType(), mBeing.getPosition());
				human.storeItem(resource, SlotType.Count);
				mFishingSaveState.TimeLeft = 75.0f;
				
				Bank bank = mFishingSaveState.BankRef.getBank();
				// The drain is the same 0.332 as for mud, so a bank with 1.0 fish yields three
				// catches before it falls below 0.332.
				bank.decreaseFishAMount(0.332f);
				TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mFishingSaveState.BankRef);
				
				TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(TransientSingleton<EntityTypeConstants>.CurrentInstance.getRawFishType(), mBeing.getPosition());
				
				if (bank.getFishAmount() < 0.332f || !human.anySpaceLeft(SlotType.Resource) || human.hasToDrink() || human.hasToEat() || human.hasToRest() || human.hasToShelter()) {
					searchNextAction = true;
				} else {
					Resource tool = mBeing.findTool(ResourceAttribute.Fishing, false);
					// A missing tool, or an onUsage result of true, also ends fishing.
					if (tool == null || tool.onUsage(1)) {
						searchNextAction = true;
					}
				}
			}
			
			// This runs every tick, not only after a catch, so cold interrupts fishing mid-cycle.
			if (human.getTemperature().isMin()) {
				searchNextAction = true;
			}
			
			if (searchNextAction) {
				mBeing.setIdle();
			}
		}

		private class FishingSaveState {
			public BankRef 	BankRef;
			public float		TimeLeft;
			public float		SpeedFactor = 1.0f;
		}
	}
}
