/*
 * Chops down a tree in two phases. First, the shared tree-action timing runs toward 120, scaled by
 * the human's woodcutting tool speed. When it completes, the terrain tree is cut down and replaced
 * by a separate falling-tree object that update rotates over FallTime units. When the fall
 * finishes, the produced resources spawn at the human, the object is destroyed and the being goes
 * idle with the Loading animation. If someone else removes the tree before the chop ends, the
 * state falls back once to the original tree.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateCuttingDown : BeingStateTreeAction {
		/// <summary>
		/// Not part of the saved state; onInit rebuilds it when the saved Time shows the chop had
		/// already finished.
		/// </summary>
		private GameObject mFallingTree;
		private CuttingDownSaveState mCuttingDownSaveState = new CuttingDownSaveState ();

		private const float FallTime = 8.0f;
		public BeingStateCuttingDown() {
			mTreeActionSaveState.DerivedState = mCuttingDownSaveState;
		}

		public static BeingStateCuttingDown create( TreeRef tree, TreeRef originalTree, GameplayParameters gameplayParameters ) {
			BeingStateCuttingDown state = new BeingStateCuttingDown ();
			state.initState( tree, originalTree, gameplayParameters );
			return state;
		}

		public void initState( TreeRef tree, TreeRef originalTree, GameplayParameters gameplayParameters ) {
			initState( tree, 120f, gameplayParameters );
			mCuttingDownSaveState.FallProgress = 0;
			mCuttingDownSaveState.OriginalTree = originalTree;
		}

		public override void onInit() {
			base.onInit();

			Human humanInstance = (mBeing as Human);
			// Once the saved Time has reached the 120 given to initState, the tree was already
			// cut. A falling tree is then rebuilt from the prototype instead of resuming the chop
			// animation, and the saved FallProgress lets the fall continue from its angle.
			if ( mTreeActionSaveState.Time >= 120f ) {
				TerrainManager terrainManager = TerrainManager.CurrentInstance;
				mFallingTree = GameObject.Instantiate( terrainManager.getTreePrototype( mTreeActionSaveState.Tree ).Prefab );
				mFallingTree.transform.position = mTreeActionSaveState.Tree.getPosition();
			}
			else {
				humanInstance.playAnimation( AnimationType.CuttingDown, WrapMode.Loop, AudioList<AudioListGame>.Instance.CuttingDown );
				humanInstance.setActiveProp( mBeing.findToolType( ResourceAttribute.Woodcutting ), null, null );
			}
		}

		public override void onFirstInit() {
			Human humanInstance = ( mBeing as Human );
			mTreeActionSaveState.SpeedFactor = humanInstance.getToolSpeedFactor( ResourceAttribute.Woodcutting );
		}

		public override void end() {
			base.end();

			// A falling tree still present here means the fall never finished, so its resources
			// are dropped at the tree's position rather than lost.
			if ( mFallingTree != null ) {
				EntityManager.CurrentInstance.generateEntities( mTreeActionSaveState.ProducedResources, mFallingTree.transform.position, GenerationFlags.None );
			}
		}

		public override void destroy() {
			if ( mFallingTree != null ) {
				GameObject.Destroy( mFallingTree );
				mFallingTree = null;
			}
		}

		public override void onTreeActionDone() {
			GameObject treeModel = TerrainManager.CurrentInstance.getTreeModel( mTreeActionSaveState.Tree.getTreePrototypeIndex() ).getModel();
			mBeing.playAnimation( AnimationType.Idle, WrapMode.Loop );

			mFallingTree = GameObject.Instantiate( treeModel );
			mFallingTree.transform.position = mTreeActionSaveState.Tree.getPosition();
			float heightScale = TerrainManager.CurrentInstance.getTreeInstance( mTreeActionSaveState.Tree ).heightScale;
			mFallingTree.transform.localScale = new Vector3( heightScale, heightScale, heightScale );
			mFallingTree.name = "Falling Tree";
			mFallingTree.SetActive( true );

			SfxPlayer.Instance.play3D( AudioList<AudioListGame>.Instance.TreeFalling, mFallingTree.transform.position );

			mBeing.playAnimation( AnimationType.Idle, WrapMode.Loop );

			TerrainManager.CurrentInstance.cutDownTree( mTreeActionSaveState.Tree, 14400f );
			Selection.CurrentInstance.deselect( mTreeActionSaveState.Tree );

			Resource axe = mBeing.findTool( ResourceAttribute.Woodcutting, false );
			if ( axe != null ) {
				// The woodcutting tool is charged a usage of 3 per felled tree; if no tool is
				// found, nothing is charged.
				axe.onUsage(3);
			}
		}

		public override void update( float timeStep ) {
			Human humanInstance = ( mBeing as Human );

			if ( mFallingTree != null ) {
				mCuttingDownSaveState.FallProgress += timeStep / FallTime;
				Vector3 eulerAngle = mFallingTree.transform.rotation.eulerAngles;
				// The angle fraction is p² + 0.2p, capped at 1 and scaled to 90 degrees about X.
				// At p = 0.5 it is 0.35, or 31.5 degrees. The cap is reached near p = 0.905, so
				// the tree lies flat briefly before the resources appear at p > 1.
				float angle = mCuttingDownSaveState.FallProgress * mCuttingDownSaveState.FallProgress;
				angle += mCuttingDownSaveState.FallProgress * 0.2f;
				angle = Mathf.Min( angle, 1 );
				mFallingTree.transform.rotation = Quaternion.Euler( angle * 90, eulerAngle.y, 0 );
				
				if ( mCuttingDownSaveState.FallProgress > 1 ) {
					EntityManager.CurrentInstance.generateEntities( mTreeActionSaveState.ProducedResources, humanInstance, GenerationFlags.None );

					humanInstance.setAutoResourceProp();

					GameObject.Destroy( mFallingTree );
					mFallingTree = null;

					mBeing.setIdle( AnimationType.Loading );
				}
			}
		}

		public override string getTargetDescription() {
			return StringList.get( TerrainManager.CurrentInstance.getTreePrototype( mTreeActionSaveState.Tree ).Name );
		}

		public override void tick( float timeStep ) {
			// If the tree is gone (i.e. some other being has taken it down), fall back to the original tree
			bool canAct = true;
			// Only checked before the action is done, because after felling its own tree this
			// being would otherwise see it as removed. Clearing OriginalTree limits the fallback
			// to once; a second removal sends the being idle.
			if ( !mTreeActionSaveState.ActionDone && TerrainManager.CurrentInstance.treeIsRemoved( mTreeActionSaveState.Tree ) ) {
				if ( mCuttingDownSaveState.OriginalTree != null ) {
					mTreeActionSaveState.Tree = mCuttingDownSaveState.OriginalTree;
					mCuttingDownSaveState.OriginalTree = null;
				}
				else {
					canAct = false;
				}
			}

			if ( canAct ) {
				base.tick( timeStep );
			}
			else {
				mBeing.setIdle( AnimationType.Count );
			}
		}

		private class CuttingDownSaveState {
			public float FallProgress;
			public TreeRef OriginalTree;
		}
	}
}
