/*
 * Cooks a resource at a structure. onInit starts the structure's fire, then either stores the
 * being inside an interior structure or places it at the next human anchor. After more than Time
 * (30) units of progress, the fire is marked done, the resource is set cooked and the being
 * switches straight to eating it. If the structure or resource disappears, a stored being is taken
 * back out and goes idle.
 */
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateCooking : BeingState {
		public const float Time = 30;

		private CookingSaveState mCookingSaveState = new CookingSaveState();

		public BeingStateCooking() {
			mSaveState.DerivedState = mCookingSaveState;
		}
		
		public static BeingStateCooking create( Structure structure, Resource resource ) {
			BeingStateCooking state = new BeingStateCooking();
			state.initState( structure, resource );
			return state;
		}
		
		public void initState( Structure structure, Resource resource ) {
			mCookingSaveState.Structure = new EntityRef<Structure>( structure );
			mCookingSaveState.Resource = new EntityRef<Resource>( resource );
		}

		public override void onInit() {
			Human humanInstance = (mBeing as Human);
			humanInstance.playAnimation( AnimationType.Cooking, UnityEngine.WrapMode.Loop );
			if ( humanInstance.isActive() ) {
				mBeing.setActiveProp( EntityTypeConstants.CurrentInstance.getCookingProp(), null, null );
			}

			mCookingSaveState.Structure.Value.startFire();

			Structure structure = mCookingSaveState.Structure.Value;
			if ( mCookingSaveState.Structure.Value.getStructureType().isInterior() ) {
				// The saved flag stops the being from being stored twice if onInit runs again for
				// this state. An interior structure with no free slot is treated as an error.
				if ( !mCookingSaveState.BeingDeactivated ) {
					if ( !structure.storeItem( mBeing, SlotType.Count ) ) {
						throw new System.Exception( "Trying to cook indoors in a building with no free slots: " + mBeing.getName() + " at " + structure.getName() );
					}
					mCookingSaveState.BeingDeactivated = true;
				}
			}
			else {
				UnityEngine.GameObject humanAnchor = mCookingSaveState.Structure.Value.nextHumanAnchor();
				if ( humanAnchor != null ) {
					mBeing.setTransform( humanAnchor.transform.position, humanAnchor.transform.forward );
				}
			}
		}

		public override void tick( float timeStep ) {
			if ( canCook() ) {
				mCookingSaveState.Progress += timeStep;

				if ( mCookingSaveState.Progress > Time ) {
					mCookingSaveState.Structure.Value.fireDone();
					Resource resource = mCookingSaveState.Resource.Value;
					resource.setCooked();
					mBeing.setState( BeingStateEating.create( resource ) );
				}
			}
			else {
				// A being that isn't active here was stored in the structure by onInit, so it is
				// extracted before going idle.
				if ( !mBeing.isActive() ) {
					mCookingSaveState.Structure.Value.extractItem( mBeing );
				}
				mBeing.setIdle( AnimationType.Count );
			}
		}

		public override bool isRecovering() {
			return true;
		}

		private bool canCook() {
			return mCookingSaveState.Structure.Value != null && mCookingSaveState.Resource.Value != null;
		}

		private class CookingSaveState {
			public EntityRef<Structure> Structure;
			public EntityRef<Resource> Resource;
			public float Progress;
			public bool BeingDeactivated;
		}
	}
}
