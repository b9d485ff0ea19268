/*
 * Feeds a being from either a dead animal or a single resource, depending on which create overload
 * is used. The food is consumed once, in onInit, guarded by a saved flag. After that, each tick
 * raises nutrition by 1/30 per unit until nutrition.increase reports true or more than 0.5 has
 * been recovered, which takes 15 units. An inactive being is extracted from its parent structure
 * before going idle.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateEating : BeingState {
		public const float NutritionIncrease = (float)1/30;

		private EatingSaveState mEatingSaveState = new EatingSaveState();
		
		public BeingStateEating() {
			mSaveState.DerivedState = mEatingSaveState;
		}

		public static BeingStateEating create( Animal deadAnimal = null ) {
			BeingStateEating state = new BeingStateEating ();
			state.initState( deadAnimal );
			return state;
		}

		public static BeingStateEating create( Resource resource ) {
			BeingStateEating state = new BeingStateEating ();
			state.initState( resource );
			return state;
		}

		private void initState( Animal deadAnimal ) {
			// An animal that is still alive is rejected. A null animal is allowed and sets no
			// animal reference.
			if ( deadAnimal != null && !deadAnimal.isDead() ) {
				throw new System.Exception( "Animal: " + deadAnimal.getName() + " should be dead" );
			}

			if ( deadAnimal != null ) {
				mEatingSaveState.DeadAnimal = new EntityRef<Animal>( deadAnimal );
				deadAnimal.resetDecayTime();
			}
		}

		private void initState( Resource resource ) {
			mEatingSaveState.Resource = new EntityRef<Resource>( resource );
		}

		public override void onInit() {
			if ( mBeing.isActive() ) {
				mBeing.playAnimation( AnimationType.Eating, WrapMode.Loop );
				Human humanInstance = ( mBeing as Human );
				if ( humanInstance != null ) {
					humanInstance.setActiveProp( null, null, null );
				}
			}

			// The saved flag makes the food be consumed only once, even if onInit runs again for
			// this state.
			if ( !mEatingSaveState.Consumed ) {
				consumeFood();
				mEatingSaveState.Consumed = true;
			}

			Animal deadAnimal = mEatingSaveState.DeadAnimal.Value;
			if ( deadAnimal != null ) {
				Vector3 deadAnimalDirection = deadAnimal.getPosition() - mBeing.getPosition();
				// Facing only changes when the squared distance exceeds 0.1 (about 0.32 units),
				// which avoids normalizing a near-zero vector.
				if ( deadAnimalDirection.sqrMagnitude > 0.1f ) {
					mBeing.setDirection( deadAnimalDirection.normalized );
				}
			}
		}
		
		public override void tick( float timeStep ) {
			Stat nutrition = mBeing.getNutrition();
			float nutritionIncrease = NutritionIncrease * timeStep;
			mEatingSaveState.NutritionRecovered += nutritionIncrease;
			if ( nutrition.increase( nutritionIncrease ) || mEatingSaveState.NutritionRecovered > 0.5f ) {
				// If the being is a human that is not active (e.g. in a home), extract it
				if ( !mBeing.isActive() ) {
					Structure parentStructure = mBeing.getParentStructure();
					if ( parentStructure == null ) {
						throw new GameException( "Inactive being finished eating but has no parent structure: " + mBeing );
					}
					parentStructure.extractItem( mBeing );
				}

				mBeing.setIdle( AnimationType.Count );
			}
		}

		private void consumeFood() {
			Animal eatenAnimal = mEatingSaveState.DeadAnimal.Value;
			if ( eatenAnimal != null ) {
				ResourceType resource = eatenAnimal.extractResource();
				while ( resource != null && !resource.hasAnyFlag( EntityFlags.Food ) ) { // Just in case an animal drops the weapon that killed it when it got eaten...
					resource = eatenAnimal.extractResource();
				}
			}
			else {
				Resource eatenResource = mEatingSaveState.Resource.Value;
				if ( eatenResource != null ) {
					Human humanInstance = ((Human)mBeing);
					// Eating an uncooked raw-edible resource costs 0.2 morale; the resource is
					// destroyed either way.
					if ( !eatenResource.isCooked() && eatenResource.hasAnyFlag( EntityFlags.RawEdible ) ) {
						Stat morale = humanInstance.getMorale();
						morale.decay( 0.2f );
					}

					EntityManager.CurrentInstance.destroyPhysicalEntity( eatenResource );
				}
			}
		}

		public override bool isRecovering() {
			return true;
		}

		/// <summary>
		/// Lets the state run while the being is stored in a structure, as it is when indoor
		/// cooking hands over to eating.
		/// </summary>
		public override bool requiresActive() {
			return false;
		}

		private class EatingSaveState {
			public EntityRef<Animal> DeadAnimal;
			public EntityRef<Resource> Resource;
			public bool Consumed;
			public float NutritionRecovered;
		}
	}
}
