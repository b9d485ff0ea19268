/*
 * A task that recycles a structure. Pending crafting is cancelled when the task is bound, and
 * recycling itself only starts or finalizes once no craft recipes remain and no entities are
 * locked inside. Walls allow one performer; anything else allows two.
 */
namespace DawnOfMan {
	public class TaskRecycle : TaskEntity {

		public override void init() {
			base.init ();

			Structure structure = getStructure ();
			// The structure is used without a null check, so init needs a valid Structure target.
			mObject.transform.position = structure.getSignPosition ();
		}

		public override BeingState createState() {
			Structure structure = getStructure ();

			// Mirrors canFinalize. While crafting or locked entities remain, the performer idles
			// instead of recycling. The false argument differs from the true passed by the upgrade
			// task.
			if(structure != null && structure.getCraftRecipeCount() == 0 && !structure.containsAnyLockedEntities()) {
				return BeingStateRecycling.create (structure, false);
			}

			return BeingStateIdle.create ();
		}

		public override void initState(int id, PhysicalEntity entity) {
			// The base call runs first so that getStructure can read the entity it stores. Queued
			// crafting is then cancelled so the recipe count can reach zero.
			base.initState (id, entity);

			Structure structure = getStructure ();

			if (structure != null) {
				structure.cancelPendingCrafting ();
			}
		}

		public override UnityEngine.Texture2D getMarker() {
			return GlobalResources.getTaskMarker (TaskMarker.Recycle);
		}

		public override UnityEngine.Texture2D getIcon() {
			return GlobalResources.getTaskIcon (TaskMarker.Recycle);
		}

		public override bool isDone() {
			return getStructure ().isRecycled ();
		}

		Structure getStructure() {
			return (Structure)mEntitySaveState.Entity.Value;
		}

		public override float getTargetDistance(Human human) {
			return getStructure ().getMaxHalfSize ();
		}

		/// <summary>
		/// Wall structures limit the task to one performer; every other structure allows two.
		/// </summary>
		public override int getMaxPerformers() {
			Structure structure = getStructure ();

			if (structure != null && structure.hasAnyFlag (EntityFlags.Wall)) {
				return 1;
			}

			return 2;
		}

		public override TaskPriorityGroup getPriorityGroup() {
			return TaskPriorityGroup.Recycle;
		}

		public override bool canDoHungry() {
			return false;
		}

		public override bool canFinalize(Human human) {
			Structure structure = getStructure ();

			if (structure != null) {
				return structure.getCraftRecipeCount () == 0 && !structure.containsAnyLockedEntities ();
			}

			return false;
		}
	}
}
