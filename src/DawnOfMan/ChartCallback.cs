/*
 * Returns, as an array, the values ChartsManager tracks for one variable index, fetched again on
 * each getValues call.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class ChartCallback
  {
    private int mVariableIndex;

    public ChartCallback(int variableIndex)
    {
      mVariableIndex = variableIndex;
    }

    public int[] getValues()
    {
      return ChartsManager.CurrentInstance.getTrackedVariableValues(mVariableIndex).ToArray();
    }
  }
}
