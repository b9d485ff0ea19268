/*
 * During any settlement alert, sends an active adult Defender animal sprinting to the best animal
 * combat position the SettlementManager finds. An animal already within 4 units of that position
 * stays where it is. Otherwise the position gets up to 2 units of flat jitter before the move.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalCombatPositions : AiRule
	{
		public AiRuleDomesticAnimalCombatPositions() { }

		public override bool run(Being being) {
			AlertLevel alertLevel = TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel();

			if (alertLevel != AlertLevel.NoAlert && being.isActive() && being.hasAnyFlag(EntityFlags.Defender) && being.getAge() >= Age.Adult)
				return sendToGate(being);

			return false;
		}

		private bool sendToGate(Being being) {
			Vector3? combatPosition = TransientSingleton<SettlementManager>.CurrentInstance.findBestAnimalCombatPosition((Animal) being);

			if (combatPosition != null && Vector3.Distance(combatPosition.Value, being.getPosition()) > 4.0f) {
				combatPosition = combatPosition + Singleton<RandomGenerator>.Instance.rangeFlatVector(2.0f);
				being.actionTo(combatPosition.Value, 3.0f, 200.0f, this, MoveFlags.Sprint);
				return true;
			}

			return false;
		}
	}
}
