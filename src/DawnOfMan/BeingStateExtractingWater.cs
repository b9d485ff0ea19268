/*
 * Runs a human fetching water from either a bank or a structure, depending on which create
 * overload is used. Every 10 seconds of ticks it creates one water resource, stores it and reports
 * it. It then returns the human to idle when the resource slots are full or when only one resource
 * was asked for. On the structure path the human is placed at the structure's next anchor and is
 * registered as a targeter of the structure, from onFirstInit until destroy. No bank amount is
 * reduced here.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateExtractingWater : BeingState {
		private ResourceType mWaterResourceType;
		private ExtractingSaveState mExtractingWaterSaveState = new ExtractingSaveState();

		public BeingStateExtractingWater() {
			mSaveState.DerivedState = mExtractingWaterSaveState;
		}

		public static BeingStateExtractingWater create(BankRef bank) {
			BeingStateExtractingWater stateCollecting = new BeingStateExtractingWater();
			stateCollecting.initState(bank);
			return stateCollecting;
		}

		public static BeingStateExtractingWater create(Structure structure, bool multipleResources = true) {
			BeingStateExtractingWater stateCollecting = new BeingStateExtractingWater();
			stateCollecting.initState(structure, multipleResources);
			return stateCollecting;
		}
		
		/// <summary>
		/// The bank path sets no Structure, and MultipleResources keeps its default of true, so
		/// this path keeps extracting until the slots fill.
		/// </summary>
		public void initState(BankRef bank) {
			mExtractingWaterSaveState.Bank = bank;
			mExtractingWaterSaveState.TimeLeft = 10.0f;
		}
		
		public void initState(Structure structure, bool multipleResources) {
			// The structure is kept in the save state as an EntityRef.
			mExtractingWaterSaveState.Structure = new EntityRef<Structure>(structure);
			mExtractingWaterSaveState.TimeLeft = 10.0f;
			mExtractingWaterSaveState.MultipleResources = multipleResources;
		}

		public override void onInit() {
			Human human = (Human)mBeing;
			// With a structure the human uses the well animation and, if the structure hands out
			// an anchor, takes that anchor's position and facing. Otherwise the plain extraction
			// animation plays.
			Structure structure = mExtractingWaterSaveState.Structure.Value;
			if (structure != null) {
				human.playAnimation(AnimationType.ExtractingWaterWell, WrapMode.Loop);
				GameObject anchor = structure.nextHumanAnchor();
				if (anchor != null) {
					human.setTransform(anchor.transform.position, anchor.transform.forward);
				}
			} else {
				human.playAnimation(AnimationType.ExtractingWater, WrapMode.Loop);
			}
			
			mWaterResourceType = TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType();
			human.setActiveProp(mWaterResourceType, null, null);
		}

		/// <summary>
		/// Targeter registration sits in onFirstInit and is undone in destroy; both use the same
		/// null check on the structure.
		/// </summary>
		public override void onFirstInit() {
			Structure structure = mExtractingWaterSaveState.Structure.Value;
			if (structure != null) {
				structure.addTargeter(mBeing);
			}
		}

		public override void destroy() {
			Structure structure = mExtractingWaterSaveState.Structure.Value;
			if (structure != null) {
				structure.removeTargeter(mBeing);
			}
		}

		public override void tick(float timeStep) {
			Human human = (Human)mBeing;
			mExtractingWaterSaveState.TimeLeft -= timeStep;  
			
			if (mExtractingWaterSaveState.TimeLeft <= 0.0f) {
				Resource resource = TransientSingleton<EntityManager>.CurrentInstance.createResource(mWaterResourceType, mBeing.getPosition());
				human.storeItem(resource, SlotType.Count);
				mExtractingWaterSaveState.TimeLeft = 10.0f;
				TransientSingleton<KnowledgeManager>.CurrentInstance.onResourceAcquired(mWaterResourceType, mBeing.getPosition());
				
				// With MultipleResources false the state ends after the first water resource.
				if (!human.anySpaceLeft(SlotType.Resource) || !mExtractingWaterSaveState.MultipleResources) {
					human.setIdle();
				}			
			}
		}
		
		public override string getTargetDescription() {
			return mWaterResourceType.getName();
		}

		private class ExtractingSaveState {
			public float			TimeLeft;					// Time left until the next resource is extracted
			public BankRef 		Bank;						// Reference to the bank
			public EntityRef<Structure> Structure;			// Structure the being is fetching water from
			public bool			MultipleResources = true;	// Whether the being keeps fetching water after the first resource
		}
	}
}
