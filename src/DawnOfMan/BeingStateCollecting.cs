/*
 * Collects from a tree using the shared tree-action timing, passing 30 to the base state, and
 * remembers the plant to mark as collected. Each tick checks that the tree still has resources and
 * that its seasonal availability matches the current season. If either check fails, the being goes
 * idle instead of progressing.
 */
using UnityEngine;

namespace DawnOfMan {
	public class BeingStateCollecting : BeingStateTreeAction {
		private CollectingSaveState mCollectingSaveState = new CollectingSaveState();

		public BeingStateCollecting() {
			mTreeActionSaveState.DerivedState = mCollectingSaveState;
		}

		public static BeingStateCollecting create( TreeRef treeRef, Plant plant, GameplayParameters gameplayParameters ) {
			BeingStateCollecting state = new BeingStateCollecting ();
			state.initState( treeRef, plant, gameplayParameters );
			return state;
		}

		public void initState( TreeRef treeRef, Plant plant, GameplayParameters gameplayParameters ) {
			mCollectingSaveState.Plant.Value = plant;
			initState( treeRef, 30f, gameplayParameters );
		}

		public override void onInit() {
			mBeing.setActiveProp( null, null, null );
			mBeing.playAnimation( AnimationType.Collecting, UnityEngine.WrapMode.Loop );
		}
		
		public override void tick( float timeStep ) {
			if ( canCollect() ) {
				base.tick( timeStep );
			}
			else {
				mBeing.setIdle( AnimationType.Count );
			}
		}

		/// <summary>
		/// When done, the tree is collected and deselected, and its produced resources spawn at the
		/// being. The plant is then given the original tree returned by collectTree, and the GUI
		/// refreshes. The being goes idle whether or not collecting still applied.
		/// </summary>
		public override void onTreeActionDone() {
			if ( canCollect() ) {
				TreeRef originalTree = TerrainManager.CurrentInstance.collectTree( mTreeActionSaveState.Tree );
				Selection.CurrentInstance.deselect( mTreeActionSaveState.Tree );
				EntityManager.CurrentInstance.generateEntities( mTreeActionSaveState.ProducedResources, mBeing, GenerationFlags.None );

				if ( originalTree != null ) {
					Plant plant = mCollectingSaveState.Plant.Value;
					if ( plant != null ) {
						plant.setCollected( originalTree );
					}
				}

				GameGuiManager.CurrentInstance.requestRefresh( mTreeActionSaveState.Tree );
			}

			mBeing.setIdle( AnimationType.Count );
		}

		private bool canCollect() {
			return TerrainManager.CurrentInstance.treeHasResources( mTreeActionSaveState.Tree ) && mTreeActionSaveState.GameplayParameters.SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId();
		}

		private class CollectingSaveState {
			public EntityRef<Plant> Plant = new EntityRef<Plant> ();
		}
	}
}
