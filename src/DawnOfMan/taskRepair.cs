/*
 * A task that repairs a structure using materials the structure reports as still pending.
 * Performers may join while it runs, and it is done once the structure no longer needs repair.
 * Both the delivery distance and the working distance come from the structure's max half size.
 */
using UnityEngine;

namespace DawnOfMan {
	public class TaskRepair : TaskEntity {

		public override BeingState createState() {
			return BeingStateRepairing.create (getStructure ());
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Repair);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Repair);
		}

		public override EntityAmounts getRequiredMaterials() {
			return getStructure ().getPendingRepairMaterials ();
		}

		public override bool isDone() {
			Structure structure = getStructure ();

			// A missing structure does not count as done, so the task stays open in that case.
			if (structure != null) {
				return !structure.needsRepair ();
			}

			return false;
		}

		public override MaterialPurpose getMaterialPurpose() {
			return MaterialPurpose.Repair;
		}

		Structure getStructure() {
			return (Structure)mEntitySaveState.Entity.Value;
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Repair;
		}

		public override float getDeliverResourceTargetDistance() {
			return getStructure ().getMaxHalfSize ();
		}

		public override float getTargetDistance(Human human) {
			return getStructure ().getMaxHalfSize ();
		}

		public override bool isJoinable() {
			return true;
		}

		public override bool canDoHungry() {
			return false;
		}
	}
}
