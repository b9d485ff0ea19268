/*
 * A task that sends a performer to milk a specific animal. While the animal is active and alive,
 * the task follows it each update. The task ends once the animal is gone or its production is no
 * longer ready.
 */
using UnityEngine;

namespace DawnOfMan {
	public class TaskMilk : TaskEntity {

		public override BeingState createState() {
			Animal animal = getAnimal ();

			// If the animal is missing, inactive or dead, the performer is given an idle state
			// rather than a milking one.
			if (animal != null && animal.isActive () && animal.isAlive ()) {
				return BeingStateMilking.create (animal);
			}
			return BeingStateIdle.create ();
		}

		/// <summary>
		/// Copies the animal's position into the saved task position and moves the marker to the
		/// animal's sign position, so both follow a moving animal. Returns false once the animal is
		/// missing, inactive or dead.
		/// </summary>
		public override bool update(float realTime, float gameTime) {
			base.update (realTime, gameTime);

			Animal animal = getAnimal ();
			if (animal != null && animal.isActive () && animal.isAlive ()) {
				mTaskSaveState.Position = animal.getPosition ();
				mObject.transform.position = animal.getSignPosition ();

				return true;
			}

			return false;
		}

		public override Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Milk);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Milk);
		}

		public override bool isDone() {
			Animal animal = getAnimal ();

			return animal == null || !animal.isProductionReady ();
		}

		/// <summary>
		/// Casts the entity stored by TaskEntity directly, so the task expects its target to be an
		/// Animal.
		/// </summary>
		Animal getAnimal() {
			return (Animal)mEntitySaveState.Entity.Value;
		}

		public override RequiredEmptySlots getRequiredEmptySlots() {
			return RequiredEmptySlots.All;
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Hunt;
		}
	}
}
