/*
 * run never fires, so only onTarget acts. It starts a melee attack if the target is operational
 * and within melee range on the horizontal plane, and idles otherwise.
 */
namespace DawnOfMan
{
	public class CommandAnimalAttack : AiRule
	{
		public CommandAnimalAttack() { }

		public override bool run(Being being) {
			return false;
		}

		public override void onTarget(Being being) {
			PhysicalEntity target = being.getTargetEntity();

			if (target != null && target.isOperational()) {
				UnityEngine.Vector3 difference = target.getPosition() - being.getPosition();
				// Zeroing y makes this a flat distance, so height differences do not push the
				// target out of range.
				difference.y = 0.0f;
				float distance = difference.magnitude;

				if (distance <= being.getMeleeAttackRange(target)) {
					being.setState(BeingStateAttackingMelee.create(target));
					return;
				}
			}

			being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
