/*
 * A task that slaughters an animal, tracking its position for as long as it lives. It is done once
 * the animal is gone or dead, and it may be finalized with transport.
 */
using UnityEngine;

namespace DawnOfMan {
	public class TaskSlaughter : TaskEntity {

		/// <summary>
		/// No liveness check is made here; the animal is passed as is.
		/// </summary>
		public override BeingState createState() {
			return BeingStateSlaughtering.create (getAnimal ());
		}

		/// <summary>
		/// Unlike milking or shearing, the position keeps following an inactive but living animal.
		/// Only the marker waits for the animal to be active, so the task still returns true then.
		/// </summary>
		public override bool update(float realTime, float gameTime) {
			base.update (realTime, gameTime);

			Animal animal = getAnimal ();
			if (animal != null && animal.isAlive ()) {
				mTaskSaveState.Position = animal.getPosition ();

				if (animal.isActive ()) {
					mObject.transform.position = animal.getSignPosition ();
				}
				return true;
			}

			return false;
		}

		public override ResourceAttribute getAttribute() {
			return ResourceAttribute.Butchering;
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Slaughter);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Slaughter);
		}

		public override bool isDone() {
			Animal animal = getAnimal ();

			return animal == null || animal.isDead ();
		}

		Animal getAnimal() {
			return (Animal)mEntitySaveState.Entity.Value;
		}

		public override RequiredEmptySlots getRequiredEmptySlots() {
			return RequiredEmptySlots.All;
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Hunt;
		}

		public override bool canFinalizeWithTransport() {
			return true;
		}
	}
}
