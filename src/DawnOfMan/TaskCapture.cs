/*
 * Capture task for an Animal: performers tame the animal while it is alive, and stay idle
 * otherwise. Each update moves the task position and marker to the animal, and returns false once
 * the animal reference is empty. The task is done when the animal's health reaches its minimum.
 * Performers sprint, give up when dehydrated, and use a 40-unit action distance.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class TaskCapture : TaskEntity
	{
		public TaskCapture() : base()
		{
		}

		public override BeingState createState()
		{
			Animal animal = getAnimal();
			if (animal != null && animal.isAlive())
			{
				return BeingStateTaming.create(getAnimal());
			}
			return BeingStateIdle.create();
		}

		public override bool update(float realTime, float gameTime)
		{
			base.update(realTime, gameTime);

			Animal animal = getAnimal();
			if (animal != null)
			{
				mTaskSaveState.Position = animal.getPosition();
				mObject.transform.position = animal.getSignPosition();
				return true;
			}
			return false;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Capture);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Capture);
		}

		public override float getActionDistance()
		{
			return 40.0f;
		}

		public override bool isDone()
		{
			return getAnimal().getHealth().isMin();
		}

		private Animal getAnimal()
		{
			return (Animal)(object)mEntitySaveState.Entity.Value;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Tame;
		}

		public override MoveFlags getMoveFlags()
		{
			return MoveFlags.Sprint | MoveFlags.AbortWhenDehydrated;
		}

		/// <summary>
		/// Sum of both half sizes plus 0.5. For example, 1.0 + 0.4 + 0.5 = 1.9.
		/// </summary>
		public override float getTargetDistance(Human human)
		{
			return getAnimal().getMaxHalfSize() + human.getMaxHalfSize() + 0.5f;
		}
	}
}
