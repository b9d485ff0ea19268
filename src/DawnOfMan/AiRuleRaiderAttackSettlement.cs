/*
 * Chooses how an armed raider engages the settlement. Its target is its closest attacker, or else
 * the best target EntityManager finds within 50 units, using the weapon's fighting and hunting
 * attributes. Any target triggers a danger report and the wall or gate callback. Then it takes one
 * of four actions: a ranged attack when a hunting tool is in range and in sight, melee when a
 * fighting tool is in range, a firing spot near a watchtower, or a plain approach. Arrival is
 * resolved by onRaiderTarget, which AiRuleRaiderCombat also uses.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleRaiderAttackSettlement : AiRule
	{
		private const float MaxBeingAttackDistamce = 50.0f;

		public AiRuleRaiderAttackSettlement() { }

		public override bool run(Being being) {
			Raider raider = (Raider) being;
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
			Resource weapon = raider.findWeapon();

			// Without a weapon there are no ranges or attributes to work from, so the rule does
			// not apply.
			if (weapon == null)
				return false;

			ResourceType weaponType = weapon.getResourceType();
			PhysicalEntity closestEntity = raider.getClosestAttacker();

			if (closestEntity == null)
				closestEntity = entityManager.findBestRaiderTarget(raider, MaxBeingAttackDistamce, weaponType.getAttribute(ResourceAttribute.Fighting) > 0, weaponType.getAttribute(ResourceAttribute.Hunting) > 0);

			bool hasBehavior = false;

			if (closestEntity != null) {
				TransientSingleton<AttackManager>.CurrentInstance.onDanger(raider);

				if (closestEntity.hasAnyFlag(EntityFlags.Wall))
					raider.onWallAttacked();
				else if (closestEntity.hasAnyFlag(EntityFlags.Gate))
					raider.onGateAttacked();

				float huntingRange = weaponType.getRange(ResourceAttribute.Hunting);
				float combatRange = weaponType.getRange(ResourceAttribute.Fighting);
				float distance = closestEntity.distance(being);

				// Ranged is tested before melee, so a raider with both tools shoots when the
				// target is in range and in sight.
				if (being.hasTool(ResourceAttribute.Hunting, false) && distance < huntingRange && being.canSee(closestEntity)) {
					raider.setState(BeingStateAttackingRanged.create(closestEntity));
					hasBehavior = true;
				} else if (being.hasTool(ResourceAttribute.Fighting) && distance < combatRange) {
					raider.setState(BeingStateAttackingMelee.create(closestEntity));
					hasBehavior = true;
				} else if (closestEntity.hasAnyFlag(EntityFlags.Watchtower) && weaponType.getAttribute(ResourceAttribute.Hunting) > 0) {
					RandomGenerator random = Singleton<RandomGenerator>.Instance;
					Structure wall = entityManager.findNearestStructure(closestEntity.getPosition(), EntityFlags.Wall);
					Vector3 originDirection;

					// If a wall lies within 0.75 of the hunting range of the tower, the spot is on
					// the wall's side of the tower; otherwise it is on the raider's side.
					if (wall != null && wall.distance(closestEntity) < huntingRange * 0.75f)
						originDirection = (wall.getPosition() - closestEntity.getPosition()).normalized;
					else
						originDirection = (raider.getPosition() - closestEntity.getPosition()).normalized;

					Vector3 orthoNormal = Vector3.Cross(originDirection, Constants.Vector3Up);
					// The spot is 1 to 2.5 units inside hunting range from the tower and shifted
					// up to 3 units sideways along the horizontal perpendicular. Example: range 20
					// gives 17.5 to 19.
					NavigationNode node = entityManager.getNavigationGraph().findNearestDryNode(closestEntity.getPosition() + originDirection * random.range(huntingRange - 2.5f, huntingRange - 1.0f) + orthoNormal * random.range(-3.0f, 3.0f));

					// If no dry node is found, hasBehavior stays false and run returns false.
					if (node != null) {
						raider.goAttack(closestEntity, node.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.75f), this);
						hasBehavior = true;
					}
				} else {
					// Mobile targets are chased at a sprint.
					MoveFlags moveFlag = closestEntity.isMobile() ? MoveFlags.Sprint : MoveFlags.None;
					raider.goAttack(closestEntity, weaponType, this, moveFlag);
					hasBehavior = true;
				}
			}

			if (hasBehavior) {
				raider.playBattlecrySound(closestEntity);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns whichever non-null target is nearer by squared distance, with ties going to
		/// target2. Returns null only when both are null.
		/// </summary>
		private PhysicalEntity chooseTarget(Being being, PhysicalEntity target1, PhysicalEntity target2) {
			Vector3 position = being.getPosition();

			if (target1 == null)
				return target2;

			if (target2 == null)
				return target1;

			return (target1.getPosition() - position).sqrMagnitude < (target2.getPosition() - position).sqrMagnitude ? target1 : target2;
		}

		public override void onTarget(Being being) {
			onRaiderTarget(being, this);
		}

		/// <summary>
		/// If the raider is active, armed and its target is still a valid attack target, it attacks
		/// when it can see the target. With a hunting tool it re-approaches to 2.5 units inside the
		/// current distance. Every other case idles.
		/// </summary>
		public static void onRaiderTarget(Being being, AiRule rule) {
			Human raider = (Human) being;
			Resource weapon = raider.findWeapon();
			PhysicalEntity target = being.getTargetEntity();

			if (raider != null && raider.isActive() && weapon != null && target != null && target.isValidAttackTarget()) {
				if (raider.canSee(target)) {
					raider.attack(target);
				} else if (raider.hasToolsAttribute(ResourceAttribute.Hunting)) {
					raider.goAttack(target, raider.distance(target) - 2.5f, 30.0f, rule);
				} else {
					being.setIdle(AnimationType.Count, 0.0f);
				}
			} else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
