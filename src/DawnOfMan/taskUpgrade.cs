/*
 * A task that upgrades a structure by running recycling with the upgrade flag set. Pending
 * crafting is cancelled when the task is bound, and finalizing waits until no craft recipes
 * remain. Targets that are not structures count as done immediately and throw if asked for a
 * state.
 */
using UnityEngine;

namespace DawnOfMan {
	public class TaskUpgrade : TaskEntity {

		public override void init() {
			base.init ();

			mObject.transform.position = mEntitySaveState.Entity.Value.getSignPosition ();
		}

		public override void initState(int id, PhysicalEntity entity) {
			// The base call runs first so that the entity is stored before getStructure reads it.
			base.initState (id, entity);

			Structure structure = getStructure ();

			if (structure != null) {
				structure.cancelPendingCrafting ();
			}
		}

		public override BeingState createState() {
			Structure structure = getStructure ();

			if (structure != null) {
				// True marks this as an upgrade, where the recycle task passes false.
				return BeingStateRecycling.create (getStructure (), true);
			}

			// Reached only when the target is not a Structure, since the as-cast then yields null.
			throw new System.Exception ("Invalid upgrade task: " + mEntitySaveState.Entity.Value);
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Upgrade);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Upgrade);
		}

		public override bool isDone() {
			Structure structure = getStructure ();

			// A target that is not a Structure counts as already done.
			if (structure != null) {
				return structure.isRecycled ();
			}

			return true;
		}

		Structure getStructure() {
			return mEntitySaveState.Entity.Value as Structure;
		}

		Resource getResource() {
			return mEntitySaveState.Entity.Value as Resource;
		}

		public override float getTargetDistance(Human human) {
			// Reads the entity directly, so it also works when the target is not a Structure.
			return mEntitySaveState.Entity.Value.getMaxHalfSize ();
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Build;
		}

		/// <summary>
		/// Unlike the recycle task, locked entities inside the structure do not block finalizing;
		/// only remaining craft recipes do.
		/// </summary>
		public override bool canFinalize(Human human) {
			Structure structure = getStructure ();

			if (structure != null) {
				return structure.getCraftRecipeCount () == 0;
			}

			return false;
		}
	}
}
