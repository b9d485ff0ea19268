/*
 * Adapts an IntCallback delegate to IntCounter: getCount invokes the stored delegate each time and
 * returns its result.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class CallbackIntCounter : IntCounter
  {
    private IntCallback mIntCallback;

    public CallbackIntCounter(IntCallback intCallback)
    {
      mIntCallback = intCallback;
    }

    public int getCount()
    {
      return mIntCallback();
    }
  }
}
