/*
 * Sends an adult Defender at the best attacker it finds on sight, or else at the raider
 * EntityManager.findBestRaiderToAttack returns for 20. It sprints until the gap is the target's
 * min half size plus its own max half size. onTarget then starts melee, or idles if the target is
 * null or dead.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalDefend : AiRule
	{
		public AiRuleDomesticAnimalDefend() { }

		public override bool run(Being being) {
			if (being.hasAnyFlag(EntityFlags.Defender) && being.getAge() >= Age.Adult) {
				Being target = being.findBestAttacker(null, AttackerFlags.OnSight | AttackerFlags.WeighByTargeters);

				if (target == null)
					target = TransientSingleton<EntityManager>.CurrentInstance.findBestRaiderToAttack(being, 20.0f);

				if (target != null) {
					being.actionTo(target, target.getMinHalfSize() + being.getMaxHalfSize(), float.MaxValue, this, MoveFlags.Sprint);
					return true;
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			Being target = (Being) being.getTargetEntity();

			if (target != null && target.isAlive())
				being.setState(BeingStateAttackingMelee.create(target));
			else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
