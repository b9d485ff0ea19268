/*
 * A task that shears a specific animal; it uses the Butchering attribute. While the animal is
 * alive and active, the task follows it each update. It ends once the animal is gone or its
 * production is no longer ready.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class TaskShear : TaskEntity {

		public override BeingState createState() {
			Animal animal = getAnimal ();

			// If the animal is missing, dead or inactive, the performer idles instead of shearing.
			if (animal != null && animal.isAlive () && animal.isActive ()) {
				return BeingStateShearing.create (animal);
			}
			return BeingStateIdle.create ();
		}

		/// <summary>
		/// Copies the animal's position into the saved task position and moves the marker to its
		/// sign each update. Returns false once the animal is missing, inactive or dead.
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
			return GlobalResources.getTaskMarker (TaskMarker.Shear);
		}

		public override Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Shear);
		}

		/// <summary>
		/// Done when the animal is missing or no longer ready to produce, so one shearing ends the
		/// task.
		/// </summary>
		public override bool isDone() {
			Animal animal = getAnimal ();

			return animal == null || !animal.isProductionReady ();
		}

		public override ResourceAttribute getAttribute() {
			return ResourceAttribute.Butchering;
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
	}
}
