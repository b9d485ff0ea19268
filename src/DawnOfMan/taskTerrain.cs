/*
 * Base for tasks aimed at a terrain reference rather than an entity. It attaches its own save
 * state to the task save state and matches targets through TerrainRef.isEquivalent.
 */
using UnityEngine;

namespace DawnOfMan {
	public abstract class TaskTerrain : Task {
		protected TerrainSaveState mTerrainSaveState = new TerrainSaveState ();

		public TaskTerrain() {
			// Makes the terrain state reachable through the task save state.
			mTaskSaveState.DerivedState = mTerrainSaveState;
		}

		/// <summary>
		/// Rejects a null ref, then initialises the base task at the ref's position before storing
		/// the ref itself.
		/// </summary>
		public virtual void initState(int id, TerrainRef terrainRef) {
			if (terrainRef == null) {
				throw new System.Exception ("Trying to create terrain task with null terrain ref: " + GetType ());
			}

			initState (id, terrainRef.getPosition ());
			mTerrainSaveState.TerrainRef = terrainRef;
		}

		/// <summary>
		/// Relies on the stored ref's own equivalence rule; for a DetailRef, that means the same
		/// chunk and cell.
		/// </summary>
		public override bool isTargetting(TaskTarget taskTarget) {
			return mTerrainSaveState.TerrainRef.isEquivalent (taskTarget.getTerrainRef ());
		}

		public TerrainRef getTerrainRef() {
			return mTerrainSaveState.TerrainRef;
		}

		public override TerrainRef getTargetTerrainRef() {
			return mTerrainSaveState.TerrainRef;
		}

		protected class TerrainSaveState {
			public TerrainRef TerrainRef;
			public object DerivedDtate;
		}
	}
}
