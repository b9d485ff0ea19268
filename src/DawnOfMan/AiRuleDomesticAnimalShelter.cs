/*
 * Moves a player-owned domestic plant eater with no attachments into the nearest available shelter
 * when hasToShelter is true or any alert is active. It skips animals targeted by a TaskSlaughter.
 * During an alert it sprints with tolerance 1; otherwise it walks. onTarget starts sheltering only
 * if the shelter is still operational and can store this entity type, and idles otherwise.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalShelter : AiRule
	{
		public AiRuleDomesticAnimalShelter() { }

		public override bool run(Being being) {
			Animal animal = (Animal) being;

			if (animal.getTeam() == Team.Player && animal.hasAnyFlag(EntityFlags.Domestic) && animal.getAnimalType().canEatPlants() && animal.getAttachmentCount() == 0) {
				if (animal.hasToShelter() || TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() != AlertLevel.NoAlert) {
					if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting<TaskSlaughter>(animal)) {
						Structure structure = TransientSingleton<EntityManager>.CurrentInstance.findNearestAvailableShelter(animal, animal.getAnimalType());

						if (structure != null) {
							animal.detachAll();

							if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() != AlertLevel.NoAlert)
								animal.actionTo(structure, 1.0f, float.MaxValue, this, MoveFlags.Sprint);
							else
								animal.goTo(structure, this);

							return true;
						}
					}
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			Structure target = (Structure) being.getTargetEntity();

			if (target != null && target.isOperational() && target.canStoreEntity(being.getPhysicalEntityType()))
				being.setState(BeingStateAnimalSheltering.create(target));
			else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
