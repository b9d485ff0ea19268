/*
 * Makes an adult animal flagged ZealousOfYoung sprint at whatever EntityManager reports as a
 * threat to its young followers, but only when the threat lies ahead of it. A Resident threat also
 * raises the AttackManager danger alarm. On arrival onTarget starts a melee attack, or idles if
 * the target is null or dead.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleAnimalGuardYoung : AiRule
	{
		public AiRuleAnimalGuardYoung() { }

		public override bool run(Being being) {
			if (being.hasAnyFlag(EntityFlags.ZealousOfYoung) && being.getAge() == Age.Adult) {
				Animal animal = (Animal) being;

				if (animal.anyYoungFollowers()) {
					Being threat = TransientSingleton<EntityManager>.CurrentInstance.findThreatToYoung(animal);

					if (threat != null) {						
						// A positive dot product with the facing direction means the threat is in
						// front; threats behind are ignored.
						if (UnityEngine.Vector3.Dot(threat.getPosition() - being.getPosition(), being.getDirection()) > 0.0f) {
							if (threat is Resident)
								TransientSingleton<AttackManager>.CurrentInstance.onDanger(being);

							animal.actionTo(threat, being.getMeleeAttackRange(threat), float.MaxValue, this, MoveFlags.Sprint);
							return true;
						}
					}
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
