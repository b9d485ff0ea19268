/*
 * The alcoholic drink is destroyed up front in onFirstInit, and an error is thrown if the being
 * carries none. Each tick then raises morale by 1/60 and hydration by 1/30 per unit of time. The
 * being goes idle when morale.increase reports true or once more than 0.5 morale has been
 * recovered, which takes 30 units.
 */
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateDrinkingAlcohol : BeingState {
		private Resource mDrinkableResource;

		public const float MoraleRecovered = (float)1/60;
		public const float HydrationRecovered = (float)1/30;

		private DrinkingAlcoholSaveState mDrinkingAlcoholSaveState = new DrinkingAlcoholSaveState();
	
		public BeingStateDrinkingAlcohol() {
			mSaveState.DerivedState = mDrinkingAlcoholSaveState;
		}

		public static BeingStateDrinkingAlcohol create() {
			return new BeingStateDrinkingAlcohol ();
		}

		public override void onFirstInit() {
			Resource alcoholicDrink = mBeing.findResource( EntityFlags.Alcoholic );
			if ( alcoholicDrink == null ) {
				throw new System.Exception( "Could not find alcoholic drink" );
			}

			EntityManager.CurrentInstance.destroyPhysicalEntity( alcoholicDrink );
		}

		public override void onInit() {
			mBeing.playAnimation( AnimationType.DrinkingStanding, UnityEngine.WrapMode.Loop );
		}
		public override void tick( float timeStep ) {
			// The being is cast straight to Human here, so this state is only for humans.
			Human humanInstance = (Human)mBeing;

			Stat morale = humanInstance.getMorale();
			float moraleIncrease = MoraleRecovered * timeStep;
			mDrinkingAlcoholSaveState.MoraleRecovered += moraleIncrease;
			humanInstance.getHydration().increase( HydrationRecovered * timeStep );

			if ( morale.increase( moraleIncrease ) || mDrinkingAlcoholSaveState.MoraleRecovered > 0.5f ) {
				mBeing.setIdle( AnimationType.Count );
			}
		}

		public override bool isRecovering() {
			return true;
		}

		private class DrinkingAlcoholSaveState {
			public float MoraleRecovered;
		}
	}
}
