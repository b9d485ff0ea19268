/*
 * Has an adult being that pulls a transport not flagged VeryHeavy drag it back when the nearest
 * storage structure is more than 100 units from the transport. The destination is the active
 * navigation node nearest the front of that structure. While this rule drives the being,
 * areTasksAllowed returns false.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleBringTransportToTown : AiRule
	{
		private const float MaxDistance = 100.0f;
		/// <summary>
		/// 10000, compared with sqrMagnitude to avoid a square root.
		/// </summary>
		public const float SqrMaxDistance = MaxDistance * MaxDistance;

		public AiRuleBringTransportToTown() { }

		public override bool run(Being being) {
			if (being.getAge() >= Age.Adult) {
				Transport transport = being.getAttached<Transport>();

				if (transport != null && !transport.hasAnyFlag(EntityFlags.VeryHeavy)) {
					Vector3 transportPosition = transport.getPosition();
					Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestStorageStructure(being);

					if (structure != null) {
						if ((structure.getPosition() - transportPosition).sqrMagnitude > SqrMaxDistance) {
							// Offsetting by direction times max half size aims at the structure's
							// front edge rather than its centre.
							NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(structure.getPosition() + structure.getDirection() * structure.getMaxHalfSize());

							if (node != null) {
								being.goTo(node.getPosition(), 1.0f, this);
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			being.setIdle(AnimationType.Count, 0.0f);
		}

		public override bool areTasksAllowed() {
			return false;
		}
	}
}
