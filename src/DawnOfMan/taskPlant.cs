/*
 * A task that plants a Plant entity. It is done once the plant reports itself planted. Cancelling
 * destroys the plant if its production mode is Collection.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class TaskPlant : TaskEntity {

		public override BeingState createState() {
			return BeingStatePlanting.create (getPlant ());
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Plant);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Plant);
		}

		/// <summary>
		/// The target is not null-checked here, unlike in onCancel.
		/// </summary>
		public override bool isDone() {
			return getPlant().isPlanted();
		}

		public Plant getPlant() {
			return (Plant)mEntitySaveState.Entity.Value;
		}

		/// <summary>
		/// Only Collection-mode plants are removed on cancel; plants in other modes stay in the
		/// world.
		/// </summary>
		public override void onCancel() {
			Plant plant = getPlant ();

			if (plant != null) {
				if (plant.getProductionMode () == ProductionMode.Collection) {
					TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity (plant);
				}
			}
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Plant;
		}

		public override RequiredEmptySlots getRequiredEmptySlots() {
			return RequiredEmptySlots.All;
		}
	}
}
