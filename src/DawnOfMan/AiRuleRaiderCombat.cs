/*
 * Makes an adult armed human go after the best attacker it has on sight. It sets its weapon as the
 * tool prop, closes in using the weapon type, and plays a battle cry. A dead attacker throws an
 * exception. Arrival is handled by AiRuleRaiderAttackSettlement.onRaiderTarget.
 */
using System;

namespace DawnOfMan
{
	public class AiRuleRaiderCombat : AiRule
	{
		public AiRuleRaiderCombat() { }

		public override bool run(Being being) {
			Human raider = (Human) being;
			Being target = raider.findBestAttacker(null, AttackerFlags.OnSight | AttackerFlags.WeighByTargeters);

			if (target != null) {
				if (!target.isAlive())
					throw new Exception("Trying to attack dead threat: " + target);

				Resource weapon = raider.findWeapon();

				if (weapon != null && being.getAge() >= Age.Adult) {
					raider.setToolProp(weapon.getResourceType());
					raider.goAttack(target, weapon.getResourceType(), this);
					raider.playBattlecrySound(target);
					return true;
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			AiRuleRaiderAttackSettlement.onRaiderTarget(being, this);
		}
	}
}
