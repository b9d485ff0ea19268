/*
 * Holds a being in the milked animation on entry and makes it ignore attacks while this state is
 * active.
 */
namespace DawnOfMan
{
  public class BeingStateBeingMilked: BeingState
  {
    public BeingStateBeingMilked()
    {
    }

    public static BeingStateBeingMilked create()
    {
      return new BeingStateBeingMilked();
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.BeingMilked);
    }

    public override bool shouldReactToAttack(PhysicalEntity attacker) { return false; }
  }
}
