/*
 * Describes what a task aims at: either a physical entity or a terrain reference, with only one of
 * them set.
 */
using MeldeMex;

namespace DawnOfMan {
	public class TaskTarget {
		PhysicalEntity mEntity;
		TerrainRef mTerrainRef;

		public TaskTarget(PhysicalEntity entity) {
			// An entity that wraps a terrain entity is targeted through its TerrainRef, and
			// getEntity then returns null.
			mTerrainRef = entity.getWrappedTerrainEntity ();

			if (mTerrainRef == null) {
				mEntity = entity;

				// Only direct entity targets are checked, so a temporary entity that wraps a
				// terrain entity is still accepted.
				if (entity.isTemporary ()) {
					throw new GameException ("Temporary entities can't be task targets");
				}
			}
		}

		public TaskTarget(TerrainRef terrainRef) {
			mTerrainRef = terrainRef;
		}

		public PhysicalEntity getEntity() {
			return mEntity;
		}

		public TerrainRef getTerrainRef() {
			return mTerrainRef;
		}
	}
}
