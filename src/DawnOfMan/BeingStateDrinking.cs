/*
 * Raises hydration each tick, at a smaller rate for animals. The being either drinks from a
 * carried drink resource found in onInit or, without one, drinks in place. It ends when
 * hydration.increase reports true or, with a drink resource, once more than 0.75 has been
 * recovered: at 1/30 per unit that takes 22.5 units. end destroys a drink resource that still
 * exists.
 */
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateDrinking : BeingState {
		private Resource mDrinkableResource;

		public const float HydrationIncrease = (float)1/30;
		public const float HydrationIncreaseAnimal = 0.011100001f;

		private DrinkingSaveState mDrinkingSaveState = new DrinkingSaveState();
	
		public BeingStateDrinking() {
			mSaveState.DerivedState = mDrinkingSaveState;
		}

		public static BeingStateDrinking create() {
			return new BeingStateDrinking ();
		}

		public override void end() {
			// Remove the drinkable resource if it has not been completely drank
			if ( mDrinkableResource != null && !mDrinkableResource.isDestroyed() ) {
				EntityManager.CurrentInstance.destroyPhysicalEntity( mDrinkableResource );
			}
		}

		public override void onInit() {
			mDrinkableResource = mBeing.findResource( EntityFlags.Drink );
			if ( mDrinkableResource != null ) {
				Human humanInstance = (Human)mBeing;
				humanInstance.setActiveProp( EntityTypeConstants.CurrentInstance.getWaterType(), null, null );
				humanInstance.playAnimation( AnimationType.DrinkingStanding, UnityEngine.WrapMode.Loop );
			}
			else {
				mBeing.playAnimation( AnimationType.Drinking, UnityEngine.WrapMode.Loop );
			}
		}

		public override void tick( float timeStep ) {
			Stat hydration = mBeing.getHydration();
			float hydrationIncrease = ( mBeing is Animal ? HydrationIncreaseAnimal : HydrationIncrease ) * timeStep;
			mDrinkingSaveState.HydrationRecovered += hydrationIncrease;

			if ( hydration.increase( hydrationIncrease ) || ( mDrinkableResource != null && mDrinkingSaveState.HydrationRecovered > 0.75f ) ) {
				mBeing.setIdle( AnimationType.Count );

				Human humanInstance = mBeing as Human;
				if ( humanInstance != null ) {
					// Replaces the water prop set in onInit, and only for humans.
					humanInstance.setAutoResourceProp();
				}
			}
		}

		public override bool isRecovering() {
			return true;
		}

		private class DrinkingSaveState {
			public float HydrationRecovered;
		}
	}
}
