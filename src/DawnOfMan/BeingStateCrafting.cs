/*
 * Has a human work a labor recipe at a structure. Each tick passes the time step to the
 * structure's increaseRecipeCraftingProgress. The being goes idle once that call reports true, or
 * once the structure or recipe can no longer be used. The structure's crafter count is raised in
 * onFirstInit and lowered in destroy, pairing the two for the state's whole life. The recipe is
 * held through a reference built from both the structure and the recipe, saved together with the
 * structure reference.
 */
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateCrafting : BeingState {
		private CraftingSaveState mCraftingSaveState = new CraftingSaveState ();

		public BeingStateCrafting() {
			mSaveState.DerivedState = mCraftingSaveState;
		}

		public static BeingStateCrafting create( Structure structure, CraftRecipe craftRecipe ) {
			BeingStateCrafting state = new BeingStateCrafting ();
			state.initState( structure, craftRecipe );
			return state;
		}

		public void initState( Structure structure, CraftRecipe craftRecipe ) {
			mCraftingSaveState.Structure = new EntityRef<Structure>( structure );
			mCraftingSaveState.CraftRecipe = new CraftRecipeRef( structure, craftRecipe );

			// Starting a recipe that isn't ready is an error. A recipe that stops being ready
			// later only sends the being idle through canPerform.
			if ( !craftRecipe.isReady() ) {
				throw new System.Exception( "Trying to start crafting recipe that is not ready: " + craftRecipe.getRecipe().getName() + " at " + structure );
			}
		}

		public override void onFirstInit() {
			mCraftingSaveState.Structure.Value.addCrafter();
		}

		public override void destroy() {
			Structure structure = mCraftingSaveState.Structure.Value;
			// Skipped when the structure no longer exists, since there is no count left to
			// decrement.
			if ( structure != null ) {
				structure.removeCrafter();
			}
		}

		public override void onInit() {
			Human humanInstance = (mBeing as Human);
			StructureType structureType = mCraftingSaveState.Structure.Value.getStructureType();
			humanInstance.playAnimation( structureType.getCraftingAnimation(), UnityEngine.WrapMode.Loop );
			humanInstance.setActiveProp( structureType.getCraftingProp(), null, null );

			UnityEngine.GameObject humanAnchor = mCraftingSaveState.Structure.Value.nextHumanAnchor();
			if ( humanAnchor != null ) {
				mBeing.setTransform( humanAnchor.transform.position, humanAnchor.transform.forward );
			}
		}

		public override void tick( float timeStep ) {
			if ( canPerform() ) {
				Human humanInstance = (Human)mBeing;

				CraftRecipe craftRecipe = mCraftingSaveState.CraftRecipe.Value;
				Structure structure = mCraftingSaveState.Structure.Value;

				if ( structure.increaseRecipeCraftingProgress( craftRecipe, timeStep, humanInstance ) ) {
					mBeing.setIdle( AnimationType.Count );
				}
			}
			else {
				mBeing.setIdle( AnimationType.Count );
			}
		}

		private bool canPerform() {
			Structure structure = mCraftingSaveState.Structure.Value;
			if ( structure == null ) {
				return false;
			}

			if ( !structure.isOperational() ) {
				return false;
			}

			CraftRecipe craftRecipe = mCraftingSaveState.CraftRecipe.Value;
			if ( craftRecipe == null ) {
				return false;
			}

			// A recipe with no labor requirement must never reach this state, so this throws
			// instead of returning false.
			if ( !craftRecipe.getRecipe().isLaborRequired() ) {
				throw new System.Exception( "Trying to craft recipe that doesn't require labor: " + craftRecipe.getRecipe().getName() );
			}

			if ( !craftRecipe.isReady() ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Describes the target by the resource type of the recipe's first output entry.
		/// </summary>
		public override string getTargetDescription() {
			return mCraftingSaveState.CraftRecipe.Value.getRecipe().getOutputs().getEntry( 0 ).getResourceType().getName();
		}

		private class CraftingSaveState {
			public EntityRef<Structure> Structure;
			public CraftRecipeRef CraftRecipe;
		}
	}
}
