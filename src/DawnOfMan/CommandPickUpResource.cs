/*
 * run never fires. On arrival the being loads the target resource from a structure or the ground,
 * but only if it is within the resource's target distance and not locked. It then idles with the
 * loading animation; otherwise it idles plainly.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class CommandPickUpResource : AiRule
	{
		public CommandPickUpResource() { }

		public override bool run(Being being) {
			return false;
		}

		public override void onTarget(Being being) {
			Resource resource = being.getTargetEntity() as Resource;

			if (resource != null && being.flatDistance(resource) < resource.getTargetDistance() && !resource.isLocked()) {
				being.loadResourceFromStructureOrGround(resource, SlotType.Count);
				being.setIdle(AnimationType.Loading, 0.0f);
			} else {
				being.setIdle(AnimationType.Count, 0.0f);
			}
		}
	}
}
