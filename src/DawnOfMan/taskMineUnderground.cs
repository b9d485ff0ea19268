/*
 * A task that mines inside a mine structure. It records the structure's resources left when it
 * starts and finishes as soon as any are taken, the mine runs out, or the mine has no resource
 * space. The performer only starts mining if the mine is operational and can hold a primitive
 * human.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class TaskMineUnderground : TaskEntity {
		MineUndergroundState mMineUndergroundState = new MineUndergroundState ();

		public TaskMineUnderground() {
			// Hangs this task's state off the entity save state, so it is reachable wherever that
			// save state goes.
			mEntitySaveState.DerivedState = mMineUndergroundState;
		}

		public override void init() {
			base.init ();

			// The -1 check keeps a value that is already present instead of overwriting it on a
			// later init.
			if (mMineUndergroundState.OriginalResourcesLeft == -1) {
				mMineUndergroundState.OriginalResourcesLeft = getMine ().getResourcesLeft ();
			}
		}

		public override BeingState createState() {
			Structure mine = getMine ();
			// Being able to store a primitive human is required, presumably so the performer can
			// enter the mine; otherwise the performer idles.
			if (mine != null && mine.isOperational () && mine.canStoreEntity (TransientSingleton<EntityTypeConstants>.CurrentInstance.getPrimitiveHumanType ())) {
				return BeingStateMiningUnderground.create (mine);
			}
			return BeingStateIdle.create ();
		}

		public override RequiredEmptySlots getRequiredEmptySlots() {
			return RequiredEmptySlots.All;
		}

		public override ResourceAttribute getAttribute() {
			return ResourceAttribute.Mining;
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Mine);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Mine);
		}

		/// <summary>
		/// A missing mine counts as done. Otherwise, for example, a start of 50 with 49 left ends
		/// the task, as does a full resource store.
		/// </summary>
		public override bool isDone() {
			Structure mine = getMine ();

			if (mine != null) {
				if (mine.getResourcesLeft () == 0) {
					return true;
				} else {
					return mine.getResourcesLeft () < mMineUndergroundState.OriginalResourcesLeft || !mine.anySpaceLeft (SlotType.Resource);
				}
			}

			return true;
		}

		public override string getTargetDescription() {
			return getMine ().getName ();
		}

		public override Texture2D getTargetIcon() {
			return getMine ().getIcon ();
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.CollectMaterials;
		}

		public override bool canDoHungry() {
			return false;
		}

		Structure getMine() {
			return (Structure)mEntitySaveState.Entity.Value;
		}

		class MineUndergroundState {
			public int OriginalResourcesLeft = -1;
		}
	}
}
