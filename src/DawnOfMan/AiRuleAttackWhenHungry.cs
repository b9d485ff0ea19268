/*
 * Makes an adult animal flagged AttackWhenHungry, once its nutrition is critical, sprint at the
 * threat EntityManager finds for it. It approaches to its melee range for that target and fights
 * in melee on arrival. onTarget idles if the target is null or dead.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleAttackWhenHungry : AiRule
	{
		public AiRuleAttackWhenHungry() { }

		public override bool run(Being being) {
			if (being.hasAnyFlag(EntityFlags.AttackWhenHungry) && being.getAge() >= Age.Adult && being.getNutrition().isCritical()) {
				Animal animal = (Animal) being;
				Being targetEntity = TransientSingleton<EntityManager>.CurrentInstance.findThreatForAnimal(animal);

				if (targetEntity != null) {
					animal.actionTo(targetEntity, being.getMeleeAttackRange(targetEntity), float.MaxValue, this, MoveFlags.Sprint);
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
