/*
 * run never fires. On arrival the human is attached to the transport if it accepts humans. For a
 * VeryHeavy transport that already had an attached entity, the human then follows that entity;
 * otherwise it idles.
 */
namespace DawnOfMan
{
	public class CommandGetTransport : AiRule
	{
		public CommandGetTransport() { }

		public override bool run(Being being) {
			return false;
		}

		public override void onTarget(Being being) {
			Transport transport = being.getTargetEntity() as Transport;
			PhysicalEntity pinnedTarget = null;

			if (transport != null && transport.canAttachHuman()) {
				if (transport.hasAnyFlag(EntityFlags.VeryHeavy) && transport.getAttachmentCount() > 0)
					pinnedTarget = transport.getAttachedEntity();

				transport.attachHuman((Human) being);
			}

			if (pinnedTarget != null)
				being.setState(BeingStateFollowing.create(pinnedTarget));
			else
				being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
