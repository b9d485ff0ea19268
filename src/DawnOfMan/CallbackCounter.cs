/*
 * StringCounter whose number comes from a caller-supplied IntCallback, routed through
 * CallbackIntCounter.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class CallbackCounter : StringCounter
  {
    public CallbackCounter(IntCallback intCallback, bool addSpaceInSingleDigits = true) : base(new CallbackIntCounter(intCallback), addSpaceInSingleDigits)
    {
    }
  }
}
