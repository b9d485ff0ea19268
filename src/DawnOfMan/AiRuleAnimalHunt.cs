/*
 * Sends a hungry adult predator to sneak toward the best prey found by EntityManager and attack it
 * in melee when it arrives. onTarget idles instead if the prey is null, dead or destroyed by then.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleAnimalHunt : AiRule
	{
		public AiRuleAnimalHunt() { }

		public override bool run(Being being) {
			Animal animal = (Animal) being;

			if (animal.getAge() >= Age.Adult && animal.getAnimalType().isPredator()) {
				Stat nutrition = being.getNutrition();

				if (nutrition.isLow()) {
					Being prey = TransientSingleton<EntityManager>.CurrentInstance.findBestAnimalPrey(animal);

					if (prey != null) {
						being.goAttack(prey, 30.0f, this, MoveFlags.Sneak);
						return true;
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			Being target = (Being) being.getTargetEntity();

			if (target != null && target.isAlive() && !target.isDestroyed())
				being.setState(BeingStateAttackingMelee.create(target));
			else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
