/*
 * Picks a wandering destination for an animal that is free to roam, trying radius 20, then 40,
 * then 100 until one attempt succeeds. A domestic animal aims either near the nearest regular
 * structure or within 5 of the nearest active animal of its type, chosen by a random bool. A wild
 * animal aims around itself. A target is accepted only on a node that is not in water, has a slope
 * under 0.25, and has no static danger within 40. Success resets the wander time.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleAnimalWander : AiRule
	{
		private const float MaxDangerDistance = 40.0f;
		/// <summary>
		/// 1600, compared with sqrMagnitude so the danger check needs no square root.
		/// </summary>
		private const float SqrMaxDangerDistance = MaxDangerDistance * MaxDangerDistance;
		private const float WanderDistance = 20.0f;

		public AiRuleAnimalWander() { }

		public override bool run(Being being) {
			Animal animal = (Animal) being;

			if (canPerform(animal)) {
				if (tryWander(animal, WanderDistance))
					return true;

				if (tryWander(animal, MaxDangerDistance))
					return true;

				if (tryWander(animal, 100.0f))
					return true;
			}

			return false;
		}

		private bool tryWander(Animal animal, float radius) {
			Vector3? targetPosition = null;
			RandomGenerator random = Singleton<RandomGenerator>.Instance;
			EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;

			if (animal.hasAnyFlag(EntityFlags.Domestic)) {
				if (Singleton<RandomGenerator>.Instance.randomBool()) {
					Structure structure = entityManager.findNearestRegularStructure(animal);
				
					if (structure != null)
						targetPosition = structure.getPosition() + random.rangeFlatVector(radius);
				} else {
					Animal closestAnimal = entityManager.findNearestActive<Animal>(animal.getPosition(), animal.getAnimalType());

					if (closestAnimal != null)
						targetPosition = closestAnimal.getPosition() + random.rangeFlatVector(5.0f);
				}
			} else {
				targetPosition = animal.getPosition() + random.rangeFlatVector(radius);
			}

			if (targetPosition != null) {
				NavigationNode targetNode = entityManager.getNavigationGraph().findNearestDryNode(targetPosition.Value);

				// Any failed check returns false, so run moves on to the next, larger radius.
				if (targetNode != null && !targetNode.isInWater() && targetNode.calculateSlope() < 0.25f) {
					Vector3 position = targetNode.getPosition();
					PhysicalEntity danger = entityManager.findNearestStaticDanger(position, animal.getAnimalType());

					if (danger == null || (danger.getPosition() - position).sqrMagnitude > SqrMaxDangerDistance) {
						// Adds 1 unit of jitter and uses an arrival tolerance of 2.
						// resetWanderTime changes the wander time that canPerform requires to be
						// negative.
						animal.goTo(position + random.rangeFlatVector(1.0f), 2.0f, this);
						animal.resetWanderTime();
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Always false for an animal with a Human attached or for the settlement's controllable
		/// animal type. Standing in water always allows wandering. Otherwise the wander time must
		/// be negative, and the animal must have no reference animal and no attached Transport.
		/// </summary>
		private bool canPerform(Animal animal) {
			if (animal.getAttached<Human>() != null)
				return false;

			if (TransientSingleton<SettlementManager>.CurrentInstance.getControllableAnimal() == animal.getAnimalType())
				return false;

			if (animal.getNearestActiveNode().isInWater())
				return true;

			if (animal.getWanderTime() < 0.0f || animal.getNearestActiveNode().isInWater()) {
				if (animal.getReference() == null && animal.getAttached<Transport>() == null)
					return true;
			}

			return false;
		}

		public override string getDescription() {
			return StringList.get("description_wandering");
		}
	}
}
