/*
 * Runs a being's butchering of another being's body. Each tick adds time scaled by the butchering
 * tool's speed factor. Every time that total passes 30, the body gives up a chunk of resources,
 * which spawn beside the butcher. The saved state holds the target reference and the accumulated
 * time, so both survive a save. The being goes idle when the tool or the body is gone, when tool
 * usage reports true, or when the body is empty or the human has a pressing need.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateButchering : BeingState {
		/// <summary>
		/// Upper bound on how many resources one chunk extracts from the body.
		/// </summary>
		public const int ChunkResources = 5;

		private ButcheringSaveState mButcheringSaveState = new ButcheringSaveState ();

		public BeingStateButchering() {
			mSaveState.DerivedState = mButcheringSaveState;
		}

		public static BeingStateButchering create( Being being ) {
			BeingStateButchering state = new BeingStateButchering ();
			state.initState (being);
			return state;
		}

		public void initState( Being being ) {
			mButcheringSaveState.ButcheredBeing = new EntityRef<Being>( being );
		}

		public override void onInit() {
			mBeing.playAnimation (AnimationType.Butchering, UnityEngine.WrapMode.Loop);
			mBeing.setActiveProp (mBeing.findToolType (ResourceAttribute.Butchering), null, null);
		}

		public override void onFirstInit() {
			Human humanInstance = mBeing as Human;
			Human otherHumanPerformer = null;
			// When another performer is already nearby, the human is moved to a random point
			// around the body at its target distance and turned to face it through the negated
			// direction, so the two don't stand on the same spot.
			if ( humanInstance.isNearOtherPerformer( ref otherHumanPerformer ) ) {
				Being targetBeing = mButcheringSaveState.ButcheredBeing.Value;
				Vector3 randomFlatDirection = RandomGenerator.Instance.randomFlatDirection();
				Vector3 targetPosition = GameUtil.floorPosition( targetBeing.getPosition() + randomFlatDirection * targetBeing.getTargetDistance() );
				humanInstance.setTransform( targetPosition, -randomFlatDirection );
			}
		}

		public override void tick( float timeStep ) {
			Human humanInstance = mBeing as Human;

			Resource tool = null;
			if ( canButcher( out tool ) ) {
				Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
				if ( !butcheredBeing.isTransitioning() ) {
					// Time only runs while the body isn't transitioning. For example, with a speed
					// factor of 1.5 a chunk takes 20 units of time instead of 30.
					mButcheringSaveState.Time += timeStep * tool.getResourceType().getSpeedFactor( ResourceAttribute.Butchering );

					if ( mButcheringSaveState.Time > 30 ) {
						mButcheringSaveState.Time = 0;

						int emptySlotCount = mBeing.countEmptySlots( SlotType.Resource );
						int butcherCount = ( emptySlotCount > 0 ) ? emptySlotCount : ChunkResources;

						butcher( butcheredBeing, butcherCount );

						// When onUsage reports true, the human stops and its held prop is cleared.
						// Otherwise the stop conditions are checked, and only right after a chunk
						// has been produced.
						if ( tool.onUsage(1) ) {
							humanInstance.setIdle( AnimationType.Count );
							humanInstance.setActiveProp(null, null, null );
						}
						else if ( hasToStopButchering() ) {
							humanInstance.setIdle( AnimationType.Count );
						}
					}
				}
			}
			else {
				humanInstance.setIdle( AnimationType.Count );
			}
		}

		private bool canButcher( out Resource tool ) {
			Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
			if ( butcheredBeing == null || butcheredBeing.getExtractableResources() == null ) {
				tool = null;
				return false;
			}

			tool = mBeing.findTool( ResourceAttribute.Butchering, false );
			if ( tool == null ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Stops when the body exists but has nothing left to extract, or when the human needs to
		/// drink, eat, rest or shelter.
		/// </summary>
		private bool hasToStopButchering() {
			Being butcheredBeing = mButcheringSaveState.ButcheredBeing.Value;
			if ( butcheredBeing != null && butcheredBeing.getExtractableResources() == null ) {
				return true;
			}

			Human humanInstance = mBeing as Human;
			if ( humanInstance.hasToDrink() || humanInstance.hasToEat() || humanInstance.hasToRest() || humanInstance.hasToShelter() ) {
				return true;
			}

			return false;
		}

		private void butcher( Being butcheredBeing, int count ) {
			EntityAmounts resources = new EntityAmounts ();
			// Stops at the first null from extractResource, so a nearly empty body yields fewer
			// than ChunkResources.
			for ( int i = 0; i < ChunkResources; i++ ) {
				ResourceType produced = butcheredBeing.extractResource ();
				if ( produced != null ) {
					resources.add( produced, 1 );
				}
				else {
					break;
				}
			}

			if ( !resources.isEmpty () ) {
				// Resources spawn one unit to the being's right; nothing is generated when the
				// chunk came out empty.
				EntityManager.CurrentInstance.generateEntities( resources, mBeing.getPosition () + mBeing.getRight(), mBeing, GenerationFlags.None );
			}
		}

		public override PhysicalEntity getTargetEntity() {
			return mButcheringSaveState.ButcheredBeing.Value;
		}

		private class ButcheringSaveState {
			public float Time;
			public EntityRef<Being> ButcheredBeing;
		}
	}
}
