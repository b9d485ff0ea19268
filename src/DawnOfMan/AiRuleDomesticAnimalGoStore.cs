/*
 * Keeps a player-team adult draught animal with exactly one attachment near the nearest storage
 * structure. If it is farther than the structure's max half size plus 5, or stands on a water
 * node, it walks back to within the half size plus a random 2 to 4. Arrival just idles.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalGoStore : AiRule
	{
		public AiRuleDomesticAnimalGoStore() { }

		public override bool run(Being being) {
			if (being.getTeam() == Team.Player && being.getAge() >= Age.Adult && being.hasAnyFlag(EntityFlags.Draught) && being.getAttachmentCount() == 1) {
				Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestRegularStructure(being, EntityFlags.Storage);

				if (structure != null) {
					float doorThreshold = structure.getMaxHalfSize() + 5.0f;

					// Example: a half size of 6 gives a threshold of 11. An animal inside that
					// threshold still moves if its node has the Water flag.
					if (structure.flatDistance(being) > doorThreshold || TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(being.getPosition()).hasAnyFlag(NodeFlags.Water)) {
						being.goTo(structure, structure.getMaxHalfSize() + Singleton<RandomGenerator>.Instance.range(2.0f, 4.0f), this);
						return true;
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
