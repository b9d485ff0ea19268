/*
 * Build task for a Buildable entity: performers are put into the building state, the task needs
 * the pending construction materials delivered, and it is done once the buildable is built.
 * Cancelling recycles the buildable and destroys it. Its indicator is None, so the base tick hides
 * the marker while builders are close. Performer limits are special-cased for buildables whose
 * costs include the megalith type.
 */
using UnityEngine;
using MeldeMex;


namespace DawnOfMan
{
	public class TaskBuild : TaskEntity
	{
		public TaskBuild() : base()
		{
		}

		public override void init()
		{
			base.init();
		}

		public override BeingState createState()
		{
			return BeingStateBuilding.create(getBuildable());
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Build);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Build);
		}

		/// <summary>
		/// The pending amount shrinks as material is delivered. Because the base canFinalize
		/// refuses any non-empty set, finalizing waits until nothing is pending.
		/// </summary>
		public override EntityAmounts getRequiredMaterials()
		{
			Buildable buildable = getBuildable();
			return buildable.getPendingConstructionMaterials();
		}

		public override bool isDone()
		{
			Buildable buildable = getBuildable();
			return buildable.isBuilt();
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Construction;
		}

		private Buildable getBuildable()
		{
			return (Buildable)(object)mEntitySaveState.Entity.Value;
		}

		public override void onCancel()
		{
			Buildable buildable = getBuildable();
			buildable.recycle();
			EntityManager.CurrentInstance.destroyPhysicalEntity(buildable);
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Build;
		}

		public override TaskIndicator getTaskIndicator()
		{
			return TaskIndicator.None;
		}

		public override int getMaxPerformers()
		{
			BuildableType buildableType = getBuildable().getBuildableType();
			// Only applies while megalith-type materials are still pending.
			if (buildableType.getCosts().contains(EntityTypeConstants.CurrentInstance.getMegalithType()))
			{
				// Megaliths can be rolled, so if we have minions in Transport state and Megaliths available, we could dispatch multiple minions to a task
				EntityAmounts requiredMaterials = getBuildable().getPendingConstructionMaterials();
				if (requiredMaterials != null && requiredMaterials.calculateTotalCount() > 0)
				{
					int maxMegalithAttachments = EntityTypeConstants.CurrentInstance.getRollingMegalithType().getMaxAttachments();
					int availableMinions = EntityManager.CurrentInstance.countEntitiesWithFlags<Transport>(EntityFlags.VeryHeavy);
					int availableMegaliths = requiredMaterials.getAmount(EntityTypeConstants.CurrentInstance.getMegalithType());
					int availableFromMigrants = 3;
					// The limit is the smallest of three values: Transport entities with the
					// VeryHeavy flag, pending megaliths, and 3. That result is multiplied by the
					// rolling megalith's attachment limit. For example, 5 transports, 2 megaliths
					// and 4 attachments give 2 × 4 = 8. If any of the three is zero the limit is
					// 0, and needsAIPerformer then rejects new AI performers.
					return Mathf.Min(new int[] { availableMinions, availableMegaliths, availableFromMigrants }) * maxMegalithAttachments;
				}
			}
			return buildableType.getMaxBuilders();
		}

		public override bool isJoinable()
		{
			return true;
		}

		public override bool canDoHungry()
		{
			return false;
		}
	}
}
