/*
 * run never fires. On arrival the being rests in a Restplace, or shelters in any other structure
 * that can store its being type. It idles if the target is not such a structure.
 */
namespace DawnOfMan
{
	public class CommandEnterStructure : AiRule
	{
		public CommandEnterStructure() { }

		public override bool run(Being being) {
			return false;
		}

		public override void onTarget(Being being) {
			Structure structure = being.getTargetEntity() as Structure;

			if (structure != null && structure.canStoreEntity(being.getBeingType())) {
				if (structure.hasAnyFlag(EntityFlags.Restplace))
					being.setState(BeingStateResting.create(structure));
				else
					being.setState(BeingStateSheltering.create(structure));
			} else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
