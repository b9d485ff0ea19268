/*
 * Sends a thirsty animal that has no human attached toward shallow water, then switches it to
 * drinking when it arrives. If getReference returns null, the animal picks a bank whose nearest
 * static danger is far away. It then takes the shallow-water node nearest a point pulled from the
 * bank centre toward itself. An animal that has a reference waits until that animal is drinking,
 * unless it is player controlled, and then uses the shallow node nearest itself. The node is
 * refined by AiRuleDrink.getDrinkingNodeNearby before goTo, and onTarget runs on arrival.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleAnimalGoDrink : AiRule
	{
		private const float MaxDangerDistance = 50.0f;

		public AiRuleAnimalGoDrink() { }

		public override bool run(Being being) {
			Stat hydration = being.getHydration();

			if (hydration.isLow() && being.getAttached<Human>() == null) {
				Animal animal = (Animal) being;
				Animal leader = animal.getReference();
				NavigationNode drinkNode = null;

				if (leader == null) {
					BankRef targetBankRef = findDrinkBank(animal.getAnimalType(), animal.getPosition());
					Vector3 targetPosition = targetBankRef.getPosition();
					Vector3 difference = animal.getPosition() - targetPosition;

					// Example: with the bank centre 30 units away, the target moves 10 units back
					// toward the animal along the line between them. Within 1 unit of the centre
					// the shift is skipped, so a near-zero vector is never normalized.
					if (difference.sqrMagnitude > 1.0f) // Go to shore not flat center of bank
						targetPosition += difference.normalized * 10.0f;

					drinkNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(targetPosition, NodeFlags.ShallowWater);
				} else if (leader.isDrinking() || animal.isPlayerControlled()) {
					drinkNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(animal.getPosition(), NodeFlags.ShallowWater);
				}

				if (drinkNode != null) {
					drinkNode = AiRuleDrink.getDrinkingNodeNearby(drinkNode);					
					// A random flat offset of up to 0.5 spreads the arrival points, and 0.5 is the
					// arrival tolerance. Returning true means this rule now drives the being.
					being.goTo(drinkNode.getPosition() + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f), 0.5f, this);
					return true;
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			being.setState(BeingStateDrinking.create());
		}

		/// <summary>
		/// Starts from the nearest bank. If its nearest static danger is under 50 units away, it
		/// probes positions shifted along that bank's tangent by +50, -50, +100 and -100. It takes
		/// the first probe whose danger distance exceeds 50, or else the probe with the largest
		/// danger distance seen. Example: nearest danger at 20, probes at 30, 45, 60 return the
		/// third probe without trying -100.
		/// </summary>
		private BankRef findDrinkBank(AnimalType animalType, Vector3 position) {
			BankRef nearestBank = TransientSingleton<BankManager>.CurrentInstance.findNearest(position);
			float nearestDistance = calculateDangerDistance(nearestBank, animalType);

			if (nearestDistance < MaxDangerDistance) {
				Vector3 bankTangent = nearestBank.getBank().getTangent();
				float[] offsets = {MaxDangerDistance, -50.0f, 100.0f, -100.0f};

				for (int i = 0; i < offsets.Length; i++) {
					BankRef bankRef = TransientSingleton<BankManager>.CurrentInstance.findNearest(position + bankTangent * offsets[i]);
					float tangentDistance = calculateDangerDistance(bankRef, animalType);

					if (tangentDistance > MaxDangerDistance) {
						nearestBank = bankRef;
						break;
					} else if (tangentDistance > nearestDistance) {
						nearestBank = bankRef;
						nearestDistance = tangentDistance;
					}
				}
			}

			return nearestBank;
		}

		/// <summary>
		/// Measures from the bank position to the nearest static danger for this animal type.
		/// Returns float.MaxValue when there is no danger, so a danger-free bank always passes the
		/// 50-unit test in findDrinkBank.
		/// </summary>
		private float calculateDangerDistance(BankRef bank, AnimalType animalType) {
			PhysicalEntity dangerEntity = TransientSingleton<EntityManager>.CurrentInstance.findNearestStaticDanger(bank.getPosition(), animalType);

			if (dangerEntity != null)
				return Vector3.Distance(dangerEntity.getPosition(), bank.getPosition());
			else
				return float.MaxValue;
		}

		public override string getDescription() {
			return StringList.get("description_going_to_drink");
		}
	}
}
