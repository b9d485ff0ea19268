/*
 * Advances a raider toward the nearest rest place, storage, gate or watchtower until it is within
 * 30 units. Inside 100 units it reports danger to the AttackManager and moves at a sprint. A
 * raider other than the first Raider entity first regroups on that one when more than 10 away.
 * Otherwise each step aims at a dry node ahead, with up to 5 units of spread.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleRaiderApproachSettlement : AiRule
	{
		private const float SettlementAproachDistance = 30.0f;
		private const float SettlementWarnDistance = 100.0f;
		private const float LeaderFollowDistance = 10.0f;

		public AiRuleRaiderApproachSettlement() { }

		public override bool run(Being being) {
			Raider raider = (Raider) being;
			Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestRegularStructure(raider, EntityFlags.Restplace | EntityFlags.Storage | EntityFlags.Gate | EntityFlags.Watchtower);

			if (structure != null) {
				EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
				Vector3 difference = structure.getPosition() - raider.getPosition();
				float distance = difference.magnitude;

				if (distance < SettlementWarnDistance)
					TransientSingleton<AttackManager>.CurrentInstance.onDanger(raider);

				if (distance > SettlementAproachDistance) {
					Raider leader = entityManager.getFirstEntity<Raider>();

					// The first Raider entity advances on its own, as does any raider within 10
					// units of it.
					if (leader != raider && leader.isAlive() && leader.distance(raider) > LeaderFollowDistance) {
						raider.actionTo(leader, 5.0f, float.MaxValue, this, MoveFlags.Sprint);
						return true;
					} else {
						Vector3 direction = difference.normalized;
						// Example: at distance 120 the step target is 60 units ahead; at 40 it is
						// 25 units ahead.
						float extraDistance = Mathf.Max(25.0f, distance * 0.5f);
						Vector3 position = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestDryNode(raider.getPosition() + direction * extraDistance + Singleton<RandomGenerator>.Instance.rangeFlatVector(5.0f)).getPosition();
						position += Singleton<RandomGenerator>.Instance.rangeFlatVector(1.0f);
						// Sprinting starts at the same 100-unit distance that triggers the danger
						// report above.
						MoveFlags moveFlag = distance < SettlementWarnDistance ? MoveFlags.Sprint : MoveFlags.None;
						raider.actionTo(position, 5.0f, float.MaxValue, this, moveFlag);
						return true;
					}
				}
			}

			return false;
		}
	}
}
