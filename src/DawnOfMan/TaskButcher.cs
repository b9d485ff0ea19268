/*
 * Butchering task for an Animal entity. It requires a butchering tool and fully empty resource
 * slots, and keeps the task position and marker on the animal while the animal is active. The task
 * is done once the animal is dead and has nothing left to extract. The AI performer limit grows
 * with the animal type's byproducts, while direct performers are unlimited.
 */
using UnityEngine;
using MeldeMex;


namespace DawnOfMan
{
	public class TaskButcher : TaskEntity
	{
		/// <summary>
		/// Amount of byproducts that justifies one extra AI performer. The name is used as it
		/// stands.
		/// </summary>
		private const int ResorucesForAdditionalPerformer = 10;

		public TaskButcher() : base()
		{
		}

		public override BeingState createState()
		{
			return BeingStateButchering.create(getAnimal());
		}

		public override void init()
		{
			base.init();
			// Assumes the animal exists, because updateMarker reads its position without a null
			// check.
			updateMarker();
		}

		public override bool update(float realTime, float gameTime)
		{
			base.update(realTime, gameTime);

			Animal animal = getAnimal();
			if (animal != null && animal.isActive())
			{
				updateMarker();
				return true;
			}
			// Returns false when the animal is missing or inactive.
			return false;
		}

		private void updateMarker()
		{
			Animal animal = getAnimal();
			mTaskSaveState.Position = animal.getPosition();
			mObject.transform.position = animal.getSignPosition();
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Butchering;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Butcher);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Butcher);
		}

		public override bool isDone()
		{
			Animal animal = getAnimal();
			return animal.isDead() && (animal.getExtractableResources() == null || animal.getExtractableResources().getEntryCount() == 0);
		}

		private Animal getAnimal()
		{
			return (Animal)(object)mEntitySaveState.Entity.Value;
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override int getMaxPerformers()
		{
			Animal animal = getAnimal();
			if (animal != null)
			{
				// Integer division: 25 byproducts give 1 + 25 / 10 = 3 performers, and 9 give 1.
				return 1 + animal.getAnimalType().getByproducts().calculateTotalCount() / ResorucesForAdditionalPerformer;
			}

			return 1;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Butcher;
		}

		public override int getMaxDirectPerformers()
		{
			return int.MaxValue;
		}

		public override bool canFinalizeWithTransport()
		{
			PhysicalEntity target = getTargetEntity();
			if (target != null)
			{
				NavigationNode node = target.getNearestActiveNode();
				// Transport finishing is allowed only when the target's nearest active navigation
				// node exists and is not water.
				if (node != null && !node.hasAnyFlag(NodeFlags.Water))
				{
					return true;
				}
			}
			return false;
		}

		public override bool isJoinable()
		{
			return true;
		}
	}
}
