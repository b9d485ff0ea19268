/*
 * run never fires; arrival is handed to AiRuleCombat.onCombatTarget with this rule.
 */
namespace DawnOfMan
{
	public class CommandAttack : AiRule
	{
		public CommandAttack() { }

		public override bool run(Being being) {
			return false;
		}

		public override void onTarget(Being being) {
			AiRuleCombat.onCombatTarget(being, this);
		}
	}
}
