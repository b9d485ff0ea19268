/*
 * Holds a being in the tamed animation on entry and makes it ignore attacks while this state is
 * active.
 */
namespace DawnOfMan
{
  public class BeingStateBeingTamed: BeingState
  {
    public BeingStateBeingTamed()
    {
    }

    public static BeingStateBeingTamed create()
    {
      return new BeingStateBeingTamed();
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.BeingTamed);
    }

    public override bool shouldReactToAttack(PhysicalEntity attacker) { return false; }
  }
}
