/*
 * Walks a draught animal with nothing attached to the nearest unpowered transport and hitches it
 * on arrival. onTarget attaches only if the transport is still free, first forcing a young animal
 * to adult. It always idles afterwards.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class AiRuleDomesticAnimalGoTransport : AiRule
	{
		public AiRuleDomesticAnimalGoTransport() { }

		public override bool run(Being being) {
			if (being.hasAnyFlag(EntityFlags.Draught) && being.getAttachedEntity() == null) {
				Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestUnpoweredTransport(being);

				if (transport != null) {
					being.goTo(transport, this);
					return true;
				}
			}

			return false;
		}

		public override void onTarget(Being being) {
			Transport transport = (Transport) being.getTargetEntity();

			if (transport != null && transport.getAttachedEntity() == null) {
				if (being.getAge() == Age.Young)
					being.forceAdult();

				being.attach(transport);
			}

			being.setIdle(AnimationType.Count, 0.0f);
		}
	}
}
