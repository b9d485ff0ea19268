/*
 * Steps a player-team adult draught animal with one attachment clear of the nearest storage
 * structure when it is closer than the two max half sizes combined. It heads away from the
 * structure centre to a point 4 to 5 units beyond the structure's half size, shifted by its right
 * vector. That point is snapped to a navigation node, with 0.5 of jitter.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalUnclip : AiRule
	{
		public AiRuleDomesticAnimalUnclip() { }

		public override bool run(Being being) {
			if (being.getTeam() == Team.Player && being.getAge() >= Age.Adult && being.hasAnyFlag(EntityFlags.Draught) && being.getAttachmentCount() == 1) {
				Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestRegularStructure(being, EntityFlags.Storage);

				if (structure != null) {
					float distance = structure.flatDistance(being);

					if (distance < structure.getMaxHalfSize() + being.getMaxHalfSize()) {
						// Within 0.1 units the centre-to-being direction is unusable, so the
						// reverse of the animal's facing is used instead.
						Vector3 targetDirection = distance > 0.1f ? (being.getPosition() - structure.getPosition()).normalized : -being.getDirection();
						// Example: a half size of 6 puts the point 10 to 11 units from the centre
						// along that direction, plus one getRight() vector.
						Vector3 unpinPosition = structure.getPosition() + targetDirection * (structure.getMaxHalfSize() + Singleton<RandomGenerator>.Instance.range(4.0f, 5.0f)) + being.getRight();
						NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(unpinPosition);

						if (node != null) {
							being.goTo(node.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f), 0.25f, this);
							return true;
						}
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
