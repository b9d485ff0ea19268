/*
 * A task that mines a terrain minable through its MinableRef. init caches the resource type and
 * the starting amount, and isDone compares against that amount, so removing a single unit ends the
 * task. Heavy resource types may be finalized with transport.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class TaskMine : TaskTerrain {
		ResourceType mResourceType;
		MineState mMineState = new MineState ();

		public override void init() {
			base.init ();

			mResourceType = getMinable ().getResourceType ();
			// Places the marker 2 units above the saved task position.
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * 2.0f;

			// A value of -1 means no amount has been recorded yet, so a later init on the same
			// instance keeps the first amount.
			if (mMineState.OriginalAmount == -1) {
				mMineState.OriginalAmount = getMinable ().getAmount ();
			}
		}

		public override BeingState createState() {
			return BeingStateMining.create ((MinableRef)mTerrainSaveState.TerrainRef, mResourceType);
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
		/// Done when the minable is empty, when the first performer has no free resource slot, or
		/// when the amount has dropped below the recorded start. For example, a start of 10 and a
		/// current amount of 9 ends the task.
		/// </summary>
		public override bool isDone() {
			return getMinable ().getAmount () == 0 || !getFirstPerformer ().anySpaceLeft (SlotType.Resource) || getMinable ().getAmount () < mMineState.OriginalAmount;
		}

		Minable getMinable() {
			return ((MinableRef)mTerrainSaveState.TerrainRef).getMinable ();
		}

		public override string getTargetDescription() {
			return mResourceType.getName ();
		}

		public override Texture2D getTargetIcon() {
			return mResourceType.getIcon ();
		}

		public override float getTargetDistance(Human human) {
			return getMinable ().getRadius ();
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.CollectMaterials;
		}

		public override bool canFinalizeWithTransport() {
			return mResourceType.hasAnyFlag (EntityFlags.Heavy);
		}

		public override bool canDoHungry() {
			return false;
		}

		public virtual bool requiresFed() {
			return false;
		}

		/// <summary>
		/// Never attached to mTerrainSaveState, so OriginalAmount lives only on this instance.
		/// </summary>
		class MineState {
			public int OriginalAmount = -1;
		}
	}
}
