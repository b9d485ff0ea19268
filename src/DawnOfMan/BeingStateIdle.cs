/*
 * Idle state that drives the being's AI. On the first update it checks for an age switch and runs
 * the AI once; after that, tick reruns the AI whenever a five-second countdown expires. Entering
 * the state picks an idle animation from the held weapon, settles a human's finished or
 * overstaffed task and sets an automatic tool prop. The first entry also idles an attached animal
 * and may play an idle sound. Both update and tick throw if the being is dead or inactive.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateIdle	: BeingState {
		private const float MinAiTime = 5.0f;

		private IdleSaveState mIdleSaveState = new IdleSaveState();

		public BeingStateIdle() {
			mSaveState.DerivedState = mIdleSaveState;
		}
		
		public static BeingStateIdle create() {
			return new BeingStateIdle();
		}

		public override void onInit() {
			if (mBeing.isActive()) {
				// Count means no follow-up animation. Spears get the large-weapon idle, and axes
				// and swords get the small-weapon idle.
				AnimationType nextAnimation = AnimationType.Count;
				ResourceType toolType = mBeing.getActiveProp() as ResourceType;
				if (toolType != null) {
					SubCategory subCategory = toolType.getSubCategory();
					if (subCategory == SubCategory.Spear) {
						nextAnimation = AnimationType.IdleLargeWeapon;
					} else if (toolType.getSubCategory() == SubCategory.Axe || subCategory == SubCategory.Sword) {
						nextAnimation = AnimationType.IdleSmallWeapon;
					}
				}

				mBeing.playAnimation(AnimationType.Idle, nextAnimation, WrapMode.Loop);
				
				Human human = mBeing as Human;
				
				if (human != null) {
					Task task = human.getTask();
					if (task != null && task.isInited()) {
						// A finished task is completed and destroyed here. For an indirect task
						// with more performers than its maximum, this human drops the task.
						if (task.isDone()) {
							task.onDone();
							TransientSingleton<TaskManager>.CurrentInstance.destroyTask(task);
						} else if (!task.isDirect() && task.getPerformerCount() > task.getMaxPerformers()) {
							human.clearTask();
						}
					}

					human.setAutoToolProp();
				}
			}
		}
		
		public override void onFirstInit() {
			Animal animal = mBeing.getAttached<Animal>();
			if (animal != null) {
				animal.setIdle();
			}
			
			// Idle sounds are skipped while primal vision is enabled.
			if (!TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled()) {
				float playChance;
				SfxDefinition idleSound = mBeing.getIdleSound(out playChance);
				if (idleSound != null && Singleton<RandomGenerator>.Instance.randomBool(playChance)) {
					Singleton<SfxPlayer>.Instance.play3D(idleSound, mBeing.getPosition(), AudioFlags.None);
				}
			}
		}

		public override void update(float timeStep) {
			if (!mBeing.isAlive()) {
				throw new Exception("Being should be alive when idle: " + mBeing);
			}

			if (!mBeing.isActive()) {
				throw new Exception("Being should be active when idle: " + mBeing);
			}
				
			if (mIdleSaveState.FirstFrame) {
				mBeing.checkAgeSwitch();
				runAi();
				mIdleSaveState.FirstFrame = false;
			}
		}
		
		public override void tick(float timeStep) {
			if (!mBeing.isAlive()) {
				throw new Exception("Being should be alive when idle: " + mBeing);
			}

			if (!mBeing.isActive()) {
				throw new Exception("Being should be active when idle: " + mBeing);
			}
				
			// AiTimeLeft starts at 0, so the first tick runs the AI unless update has already
			// reset it.
			mIdleSaveState.AiTimeLeft -= timeStep;
			if (mIdleSaveState.AiTimeLeft <= 0.0f) {
				runAi();
			}
		}
		
		private void runAi() {
			if (mBeing.canRunAi()) {
				mBeing.runAi();
			}
			// The countdown resets even when canRunAi refuses, so a refused AI run is retried five
			// seconds later.
			mIdleSaveState.AiTimeLeft = MinAiTime;
		}
		
		public override bool canUnclip() {
			// Returns false until the first update has run; canGoGetResourcesToStore waits for the
			// same frame.
			return !mIdleSaveState.FirstFrame;	// Skip this frame to leave time for check age
		}
		
		public override bool canGoGetResourcesToStore() {
			return !mIdleSaveState.FirstFrame;
		}
		
		public override bool isUnproductive() {
			return true;
		}
		
		public class IdleSaveState {
			public float	AiTimeLeft;
			public bool	FirstFrame = true;
		}
	}
}
