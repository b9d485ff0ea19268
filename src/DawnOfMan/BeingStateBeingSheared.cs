/*
 * Holds a being in the sheared animation on entry and makes it ignore attacks while this state is
 * active.
 */
namespace DawnOfMan
{
  public class BeingStateBeingSheared: BeingState
  {
    public BeingStateBeingSheared()
    {
    }

    public static BeingStateBeingSheared create()
    {
      return new BeingStateBeingSheared();
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.BeingSheared);
    }

    public override bool shouldReactToAttack(PhysicalEntity attacker) { return false; }
  }
}
